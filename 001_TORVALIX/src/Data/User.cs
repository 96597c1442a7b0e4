namespace TORVALIX.Data
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    #endregion

    /// <summary>
    /// This class represent a goodreads user
    /// </summary>
    [Serializable, XmlRootAttribute("User")]
    public class User
    {
        #region Properties

        /// <summary>
        /// This property gets or set the goodreadUserId
        /// </summary>
        public string GoodreadUserId { get; set; }

        /// <summary>
        /// This property gets or set the name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// This property gets or set the location
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// This property gets or set the goodreadUserLink
        /// </summary>
        public string GoodreadUserLink { get; set; }

        /// <summary>
        /// This property gets or set the status
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// This property gets or set the currentBook
        /// </summary>
        public Book CurrentBook { get; set; }

        /// <summary>
        /// This property gets or set the book for the user
        /// </summary>
        public List<Book> Books { get; set; }

        /// <summary>
        /// This property gets or set the review
        /// review attribute conntains whether friend or user can review a book or not
        /// </summary>
        public Review Review { get; set; }

        /// <summary>
        /// This property gets or set the imageUrl of thu user
        /// </summary>
        [XmlIgnore]
        public Uri ImageUrl { get; set; }

        /// <summary>
        /// This property gets or set the smallImageUrl of the user
        /// </summary>
        [XmlIgnore]
        public Uri SmallImageUrl { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// This method copies user information.
        /// </summary>
        /// <param name="userSrc">Get current logged in user</param>
        /// <returns>Returns copy of current user logged in.</returns>
        public static User CopyUser(User userSrc)
        {
            // The copy is shallow: CurrentBook, the Books list and Review are shared with userSrc,
            // so changes through either user show in both. ImageUrl and SmallImageUrl are not
            // copied and stay null. userSrc must not be null.
            User user = new User
            {
                GoodreadUserId = userSrc.GoodreadUserId,
                Name = userSrc.Name,
                Location = userSrc.Location,
                GoodreadUserLink = userSrc.GoodreadUserLink,
                Status = userSrc.Status,
                CurrentBook = userSrc.CurrentBook,
                Books = userSrc.Books,
                Review = userSrc.Review,
            };
            return user;
        }
        #endregion
    }
}

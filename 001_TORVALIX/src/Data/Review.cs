namespace TORVALIX.Data
{ 
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// This class represents review of a book
    /// </summary>
    [Serializable, XmlRootAttribute("Review")]
    public class Review
    {
        #region Api member
        
        /// <summary>
        /// This property gets a review id
        /// </summary>
        public string GoodreadReviewId { get; set; }

        /// <summary>
        /// This property gets a review name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// This property gets a review reviewAuthor
        /// </summary>
        public User ReviewAuthor { get; set; }

        /// <summary>
        /// This property gets or set the reviewBook
        /// </summary>
        public Book ReviewBook { get; set; }

        /// <summary>
        /// This property gets or sets the description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// This property gets or set the rating
        /// </summary>
        public double? Rating { get; set; }

        /// <summary>
        /// This property gets or set the count of voting
        /// </summary>
        public int? Votes { get; set; }

        /// <summary>
        /// This property gets or sets the voted status
        /// </summary>
        public bool Voted { get; set; }

        /// <summary>
        /// This property gets or set the spoiler string
        /// </summary>
        public string Spoiler { get; set; }

        /// <summary>
        /// This property gets or sets the recommended for
        /// </summary>
        public string RecommendedFor { get; set; }

        /// <summary>
        /// This property gets or sets the recommended by
        /// </summary>
        public string RecommendedBy { get; set; }

        /// <summary>
        /// This gets or sets the start date
        /// </summary>
        public string StartedAt { get; set; }

        /// <summary>
        /// This property gets or set the date of reading
        /// </summary>
        public string ReadAt { get; set; }

        /// <summary>
        /// This property gets or sets the date added
        /// </summary>
        public string DateAdded { get; set; }

        /// <summary>
        /// This property gets or sets the date updated
        /// </summary>
        public string DateUpdated { get; set; }

        /// <summary>
        /// This property gets or sets the read count
        /// </summary>
        public string ReadCount { get; set; }

        /// <summary>
        /// This property gets or sets the body
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// This property gets or sets the comment count
        /// </summary>
        public int? CommentCnt { get; set; }

        /// <summary>
        /// This property gets or sets the review uri
        /// </summary>
        public string ReviewLiink { get; set; }

        /// <summary>
        /// This property gets or sets the user status
        /// </summary>
        public string UserStatus { get; set; }

        /// <summary>
        /// This property gets or sets the image uri
        /// </summary>
        public string ImageUrl { get; set; }

        /// <summary>
        /// This property gets or sets the see friend profile
        /// </summary>
        public string SeeFriendProfile { get; set; }

        /// <summary>
        /// This property gets or sets the small image uri
        /// </summary>
        public string SmallImageUrl { get; set; }

        /// <summary>
        /// This property gets or sets the location
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// This property gets or sets the user id
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// This property gets or sets the compare books
        /// </summary>
        public string CompareBooks { get; set; }

        /// <summary>
        /// This property gets or sets the book small image uri
        /// </summary>
        public string BookSmallImageUrl { get; set; }

        /// <summary>
        /// This property gets or sets the book title
        /// </summary>
        public string BookTitle { get; set; }

        /// <summary>
        /// This property gets or sets the comparison rating
        /// </summary>
        public double? ComparisonRating { get; set; }

        /// <summary>
        /// This field holds the shelf list
        /// </summary>
        public List<Shelf> shelves =
            new List<Shelf>();
        #endregion
    }
}

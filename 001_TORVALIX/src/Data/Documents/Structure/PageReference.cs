namespace TORVALIX.Data.Documents.Structure
{
    /// <summary>
    /// Defines a page relative to the parts and page in each part.
    /// 
    /// IsInvalid is true if either the part index or the page within
    /// the part is less than 0.
    /// </summary>
    public struct PageReference
    {
        /// <summary>
        /// The sentinel uses -1 for both fields, but any negative field makes a reference invalid.
        /// Equality with Invalid therefore matches only (-1, -1), not every invalid value, so test
        /// IsInvalid rather than comparing to Invalid.
        /// </summary>
        private static readonly PageReference _invalid = new PageReference(partIndex : -1,
                                                                           pageWithinPart : -1);

        /// <summary>
        /// Gets the part index.
        /// </summary>
        /// <value>The the part index.</value>
        public int PartIndex { get; private set; }

        /// <summary>
        /// Gets the page number within part.
        /// This numbering scheme is not the same as 
        /// is physically marked in the document, but
        /// rather, is based on 0 being the first 
        /// physical page in the part.
        /// </summary>
        /// <value>The the page number in the part.</value>
        public int PageWithinPart { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsValid
            {
                get
                {
                    // IsValid and IsInvalid are exact complements and must be changed together.
                    return PartIndex >= 0 &&
                           PageWithinPart >= 0;
                }
            }

        /// <summary>
        /// Gets a value indicating whether this instance is invalid.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is invalid; otherwise, <c>false</c>.
        /// </value>
        public bool IsInvalid
            {
                get
                {
                    // This must stay the negation of IsValid: true when either field is below 0.
                    return PartIndex < 0 ||
                           PageWithinPart < 0;
                }
            }

        /// <summary>
        /// Gets the invalid page reference.
        /// </summary>
        public static PageReference Invalid
            {
                // Invalid is a shared copy of the static value; callers get their own struct copy
                // each time.
                get { return _invalid; }
            }




        /// <summary>
        /// Initializes a new instance of the <see cref="PageReference"/> struct.
        /// </summary>
        /// <param name="partIndex">
        /// Index of the part.
        /// </param>
        /// <param name="pageWithinPart">
        /// The page number within the part.
        /// The first page is 0.
        /// </param>
        public PageReference(int partIndex,
                             int pageWithinPart)
            :this()
        {
            // The :this() call is needed because a struct constructor must assign every field
            // before it can call the auto-property setters.
            PartIndex = partIndex;
            PageWithinPart = pageWithinPart;
        }

        /// <summary>
        /// Gets a hash code for this page reference.
        /// </summary>
        /// <returns>The hash code for this object.</returns>
        public override int GetHashCode()
        {
            // XOR makes swapped values collide. For example, (1, 2) and (2, 1) both hash to 3, and
            // (5, 5) hashes to 0. Equal references still hash equally, which is all equality
            // requires.
            return PartIndex ^
                   PageWithinPart;
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object.</param>
        public override bool Equals(object obj)
        {
            // A null, or an object of any other type, gives false before the cast is attempted.
            return obj is PageReference &&
                   this == (PageReference)obj;
        }

        /// <summary>
        /// Determines if the specified <paramref name="pageReference1"/>
        /// is equal to the specified <paramref name="pageReference2"/>.
        /// </summary>
        /// <param name="pageReference1">The first page reference.</param>
        /// <param name="pageReference2">The second page reference.</param>
        /// <returns><c>true</c> if <paramref name="pageReference1"/>
        /// und <paramref name="pageReference2"/> are equal,
        /// <c>false</c> otherwise.</returns>
        public static bool operator ==(
            PageReference pageReference1,
            PageReference pageReference2)
        {
            // Fields are compared raw, so two invalid references such as (-1, 5) and (-1, -1) are
            // unequal.
            return pageReference1.PartIndex == pageReference2.PartIndex &&
                   pageReference1.PageWithinPart == pageReference2.PageWithinPart;
        }

        /// <summary>
        /// Determines if the specified <paramref name="pageReference1"/>
        /// is not equal to the specified <paramref name="pageReference2"/>.
        /// </summary>
        /// <param name="pageReference1">The first page reference.</param>
        /// <param name="pageReference2">The second page reference.</param>
        /// <returns><c>true</c> if <paramref name="pageReference1"/>
        /// und <paramref name="pageReference2"/> are not equal,
        /// <c>false</c> otherwise.</returns>
        public static bool operator !=(
            PageReference pageReference1,
            PageReference pageReference2)
        {
            return !(pageReference1 == pageReference2);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return string.Format("(PartIndex: {0}, PageWithinPart: {1})",
                                 PartIndex,
                                 PageWithinPart);
        }
    }
}

using System;
using System.Globalization;
namespace TORVALIX.Data.Documents.Structure
{
    /// <summary>
    /// Defines a text range of an indeterminate length based on a 
    /// <see cref="TextPosition" />.
    /// 
    /// A valid <see cref="TextRange" /> must have both a valid 
    /// <see cref="Start" /> and <see cref="End" />.
    /// </summary>
    public struct TextRange
    {
        /// <summary>
        /// Both ends equal TextPosition.Invalid, so the constructor's swap does nothing here.
        /// </summary>
        private static readonly TextRange _invalid
            = new TextRange(TextPosition.Invalid,
                            TextPosition.Invalid);

        /// <summary>
        /// Gets the invalid text range.
        /// </summary>
        /// <value>
        /// The invalid text range.
        /// </value>
        public static TextRange Invalid { get { return _invalid; } }

        /// <summary>
        /// Gets the start of the range.
        /// </summary>
        /// <value>
        /// The start of the range.
        /// </value>
        public TextPosition Start { get; set; }
        /// <summary>
        /// Gets the end of the range.
        /// </summary>
        /// <value>
        /// The end of the range.
        /// </value>
        public TextPosition End { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="TextRange"/> is valid.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsValid { 
            get 
            { 
                // Both ends must be valid; their order is not checked here.
                return Start.IsValid &&
                       End.IsValid;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="TextRange"/> is invalid.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is invalid; otherwise, <c>false</c>.
        /// </value>
        public bool IsInvalid { 
            get 
            { 
                return Start.IsInvalid ||
                       End.IsInvalid;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this text range is degenerate.
        /// A degenerate text range has a <see cref="Start" /> that is equal
        /// to the <see cref="End" />.  In other words, the text range
        /// is empty.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this text range is degenerate; otherwise, <c>false</c>.
        /// </value>
        public bool IsDegenerate { 
            get 
            { 
                // An invalid range with equal ends also counts as degenerate, so Invalid itself is
                // degenerate.
                return this.Start == this.End;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextRange"/> struct.
        /// 
        /// If <paramref name="start"/> is after <paramref name="end"/>, then
        /// the two values are swapped.
        /// </summary>
        /// <param name="start">
        /// The start.
        /// </param>
        /// <param name="end">
        /// The end.
        /// </param>
        public TextRange(TextPosition start,
                         TextPosition end)
            :this()
        {
            // The constructor orders the ends so that Start <= End. Start and End have public
            // setters, so this order holds only for ranges built here. Intersection, Contains and
            // ClosestPosition rely on it.
            if (start <= end)
            {
                Start = start;
                End = end;
            }
            else
            {
                // The ends are swapped by raw comparison, which also applies when either position
                // is invalid.
                Start = end;
                End = start;
            }
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // XOR of the end hashes makes every degenerate range hash to 0, since x ^ x = 0. Equal
            // ranges still hash equally.
            return Start.GetHashCode() ^
                   End.GetHashCode();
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
            return obj is TextRange &&
                    this == (TextRange)obj;
        }


        /// <summary>
        /// Determines if the specified <paramref name="textRange1"/>
        /// is equal to the specified <paramref name="textRange2"/>.
        /// </summary>
        /// <param name="textRange1">The first text range.</param>
        /// <param name="textRange2">The second text range.</param>
        /// <returns><c>true</c> if <paramref name="textRange1"/>
        /// und <paramref name="textRange2"/> are equal,
        /// <c>false</c> otherwise.</returns>
        public static bool operator ==(
            TextRange textRange1,
            TextRange textRange2)
        {
            // Because the constructor orders the ends, new TextRange(a, b) == new TextRange(b, a).
            return textRange1.Start == textRange2.Start &&
                   textRange1.End == textRange2.End;
        }

        /// <summary>
        /// Determines if the specified <paramref name="textRange1"/>
        /// is not equal to the specified <paramref name="textRange2"/>.
        /// </summary>
        /// <param name="textRange1">The first text range.</param>
        /// <param name="textRange2">The second text range.</param>
        /// <returns><c>true</c> if <paramref name="textRange1"/>
        /// und <paramref name="textRange2"/> are not equal,
        /// <c>false</c> otherwise.</returns>
        public static bool operator !=(
            TextRange textRange1,
            TextRange textRange2)
        {
            return !(textRange1 == textRange2);
        }

        /// <summary>
        /// Determines if this instance intersects (i.e. has a common area)
        /// with the specified <paramref name="otherTextRange" />.
        /// </summary>
        /// <param name="otherTextRange">The other text range.</param>
        /// <returns><c>true</c> if the two text ranges intersect, 
        /// <c>false</c> otherwise.</returns>
        public bool Intersects(TextRange otherTextRange)
        {
            // Ranges that only touch, such as a-b and b-c, do intersect: their intersection is the
            // degenerate range b-b, which is valid. This treats End as inclusive, unlike
            // Contains(TextPosition).
            return Intersection(this, otherTextRange).IsValid;
        }

        /// <summary>
        /// Determines if this instance contains the specified 
        /// <paramref name="otherTextRange" />.
        /// </summary>
        /// <param name="otherTextRange">The other text range.</param>
        /// <returns><c>true</c> if this instance contains the specified
        /// text range, <c>false</c> otherwise.</returns>
        public bool Contains(TextRange otherTextRange)
        {
            // Both ends are inclusive here, so a range contains itself, and a degenerate range at
            // End is contained.
            return this.IsValid &&
                   otherTextRange.IsValid &&
                   this.Start <= otherTextRange.Start &&
                   this.End >= otherTextRange.End;
        }

        /// <summary>
        /// Determines if this instance contains the specified 
        /// <paramref name="textPosition" />.
        /// If position is between <see cref="Start" /> and <see cref="End" />,
        /// inclusive on the <see cref="Start" /> and exclusive on the 
        /// <see cref="End" />, <c>true</c> is returned.
        /// </summary>
        /// <param name="textPosition">The text position.</param>
        /// <returns><c>true</c> if this instance contains the specified
        /// text position, <c>false</c> otherwise.</returns>
        public bool Contains(TextPosition textPosition)
        {
            // The range is half-open: End itself is outside, and a degenerate range contains no
            // position.
            return this.IsValid &&
                   textPosition.IsValid &&
                   this.Start <= textPosition &&
                   textPosition < this.End;
        }

        /// <summary>
        /// Returns the position closes to the specified
        /// <paramref name="textPosition"/>.
        /// </summary>
        /// <param name="textPosition">The test position.</param>
        /// <returns>The position closes the specified
        /// <paramref name="textPosition"/>.</returns>
        public TextPosition ClosestPosition(TextPosition textPosition)
        {
            // An invalid range yields Invalid whatever the argument is.
            if (IsInvalid)
            {
                return TextPosition.Invalid;
               
            }
            // An invalid argument has negative indexes that sort before any valid Start, so it is
            // clamped to Start.
            if (textPosition < Start)
            {
                return Start;
            }
            // End is returned as a position inside the range, even though Contains(TextPosition)
            // excludes End.
            if (textPosition > End)
            {
                return End;
            }
            return textPosition;
        }

        /// <summary>
        /// Gets the intersection of the two specified text ranges.
        /// </summary>
        /// <param name="textRange1">The first text range.</param>
        /// <param name="textRange2">The second text range.</param>
        /// <returns>The intersection of the first and second text ranges,
        /// or <see cref="Invalid" /> if either specified text range is 
        /// invalid or there is no intersection.</returns>
        public static TextRange Intersection(
            TextRange textRange1,
            TextRange textRange2)
        {
            // Either invalid input makes the result Invalid.
            if (textRange1.IsInvalid ||
                textRange2.IsInvalid)
            {
                return Invalid;
            }
            // The overlap runs from the later start to the earlier end. For example,
            // (0,0,0,0)-(0,2,0,0) and (0,1,0,0)-(0,3,0,0) give (0,1,0,0)-(0,2,0,0).
            TextPosition newStart = 
                TextPosition.Max(textRange1.Start, 
                                 textRange2.Start);
            TextPosition newEnd = 
                TextPosition.Min(textRange1.End, 
                                 textRange2.End);
            // Using <= rather than < keeps touching ranges as a degenerate result instead of
            // Invalid.
            if (newStart <= newEnd)
            {
                return new TextRange(newStart,
                                     newEnd);
            }
            return Invalid;
        }

        /// <summary>
        /// Gets the union of the two specified text ranges.
        /// </summary>
        /// <param name="textRange1">The first text range.</param>
        /// <param name="textRange2">The second text range.</param>
        /// <returns>The union of the first and second text ranges,
        /// or the valid text range if one of the two text ranges is
        /// invalid.  If both are invalid, <see cref="Invalid" /> is
        /// returned.</returns>
        public static TextRange Union(
            TextRange textRange1,
            TextRange textRange2)
        {
            // The union spans any gap between the ranges. For example, (0,0,0,0)-(0,1,0,0) and
            // (0,5,0,0)-(0,6,0,0) give (0,0,0,0)-(0,6,0,0), which includes text in neither range.
            // When textRange1 is invalid, textRange2 is returned unchanged, whatever its own
            // state.
            return textRange1.IsInvalid
                    ? textRange2
                    : textRange2.IsInvalid
                        ? textRange1
                        : new TextRange(TextPosition.Min(
                                            textRange1.Start, 
                                            textRange2.Start),
                                        TextPosition.Max(
                                            textRange1.End, 
                                            textRange2.End));
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Any range with an invalid end prints as "invalid".
            return IsInvalid
                    ? "invalid"
                    : string.Format(CultureInfo.InvariantCulture,
                                    "{0}-{1}",
                                    Start.ToString(),
                                    End.ToString());
        }
    }
}

using System;
using System.Globalization;
namespace TORVALIX.Data.Documents.Structure
{
    /// <summary>
    /// Defines a text position (i.e. cursor-type position) in a document.
    /// An invalid position can be retrieved by calling 
    /// <see cref="Invalid" />.
    /// </summary>
    public struct TextPosition : IComparable<TextPosition>
    {
        /// <summary>
        /// All four indexes are -1, but any single negative index makes a position invalid. Use
        /// IsInvalid, not equality with Invalid, to detect invalid positions.
        /// </summary>
        private static readonly TextPosition _invalid
            = new TextPosition(partIndex : -1,
                               blockIndex : -1,
                               wordIndex : -1,
                               characterIndex : -1);

        /// <summary>
        /// Gets the invalid text position.
        /// </summary>
        /// <value>
        /// The invalid text position.
        /// </value>
        public static TextPosition Invalid { get { return _invalid; } }

        /// <summary>
        /// Gets the part index.
        /// </summary>
        /// <value>The the part index.</value>
        public int PartIndex { get; set; }

        /// <summary>
        /// Gets the zero-based block index.
        /// </summary>
        /// <value>The the block index.</value>
        public int BlockIndex { get; set; }

        /// <summary>
        /// Gets the zero-based word index.
        /// </summary>
        /// <value>The the word index.</value>
        public int WordIndex { get; set; }

        /// <summary>
        /// Gets the zero-based character index.
        /// </summary>
        /// <value>The the character index.</value>
        public int CharacterIndex { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="TextPosition" />
        /// is valid.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsValid
        {
            get
            {
                // A position is valid only if every index is 0 or more. This must stay the exact
                // complement of IsInvalid.
                return (PartIndex >= 0) &&
                       (BlockIndex >= 0) &&
                       (WordIndex >= 0) &&
                       (CharacterIndex >= 0);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="TextPosition" />
        /// is invalid.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is invalid; otherwise, <c>false</c>.
        /// </value>
        public bool IsInvalid
        {
            get
            {
                // This must stay the negation of IsValid.
                return (PartIndex < 0) ||
                       (BlockIndex < 0) ||
                       (WordIndex < 0) ||
                       (CharacterIndex < 0);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextPosition"/> struct.
        /// </summary>
        /// <param name="partIndex">
        /// Index of the part.
        /// </param>
        /// <param name="blockIndex">
        /// Index of the block.
        /// </param>
        /// <param name="wordIndex">
        /// Index of the word.
        /// </param>
        /// <param name="characterIndex">
        /// Index of the character.
        /// If not specified, 0 is used.
        /// </param>
        public TextPosition(int partIndex,
                            int blockIndex,
                            int wordIndex,
                            int characterIndex = 0)
            :this()
        {
            // Setters are public, so a position can be changed after construction. A position read
            // from a property such as TextRange.Start is a copy, so changes to it do not reach the
            // range.
            PartIndex = partIndex;
            BlockIndex = blockIndex;
            WordIndex = wordIndex;
            CharacterIndex = characterIndex;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Don't worry about the numbers not being unique,
            // it just helps keep large numbers for one field
            // from mucking up small numbers for other fields.
            return (PartIndex << 24) ^
                   (BlockIndex << 16) ^
                   (WordIndex << 5) ^
                   CharacterIndex;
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
            // A null, or an object of any other type, gives false.
            return obj is TextPosition &&
                   this == (TextPosition)obj;
        }

        /// <summary>
        /// Determines if the specified <paramref name="tp1"/> <see cref="TextPosition" />
        /// is equal to the specified <paramref name="tp2"/> <see cref="TextPosition" />.
        /// </summary>
        public static bool operator ==(TextPosition tp1,
                                       TextPosition tp2)
        {
            // Fields are compared raw, so two differently negative invalid positions are unequal.
            return tp1.PartIndex == tp2.PartIndex &&
                   tp1.BlockIndex == tp2.BlockIndex &&
                   tp1.WordIndex == tp2.WordIndex &&
                   tp1.CharacterIndex == tp2.CharacterIndex;
        }

        /// <summary>
        /// Determines if the specified <paramref name="tp1"/> <see cref="TextPosition" />
        /// is not equal to the specified <paramref name="tp2"/> <see cref="TextPosition" />.
        /// </summary>
        public static bool operator !=(TextPosition tp1,
                                       TextPosition tp2)
        {
            return !(tp1 == tp2);
        }

        /// <summary>
        /// Determines if the specified <paramref name="tp1"/> <see cref="TextPosition" />
        /// is less than the specified <paramref name="tp2"/> <see cref="TextPosition" />.
        /// </summary>
        public static bool operator <(TextPosition tp1,
                                      TextPosition tp2)
        {
            // The order is lexicographic: part, then block, word, character. For example, (0, 9,
            // 9, 9) < (1, 0, 0, 0). Negative indexes are compared as ordinary numbers, so Invalid
            // sorts before every valid position.
            return (tp1.PartIndex < tp2.PartIndex) ||
                    ((tp1.PartIndex == tp2.PartIndex) &&
                    ((tp1.BlockIndex < tp2.BlockIndex) ||
                     ((tp1.BlockIndex == tp2.BlockIndex) &&
                      ((tp1.WordIndex < tp2.WordIndex) ||
                        ((tp1.WordIndex == tp2.WordIndex) &&
                         (tp1.CharacterIndex < tp2.CharacterIndex))))));
        }

        /// <summary>
        /// Determines if the specified <paramref name="tp1"/> <see cref="TextPosition" />
        /// is greater than the specified <paramref name="tp2"/> <see cref="TextPosition" />.
        /// </summary>
        public static bool operator >(TextPosition tp1,
                                      TextPosition tp2)
        {
            // This is defined through < with the arguments swapped, so the two operators can never
            // disagree.
            return tp2 < tp1;
        }

        /// <summary>
        /// Determines if the specified <paramref name="tp1"/> <see cref="TextPosition" />
        /// is less than or equal to the specified <paramref name="tp2"/> <see cref="TextPosition" />.
        /// </summary>
        public static bool operator <=(TextPosition tp1,
                                       TextPosition tp2)
        {
            // This repeats the < chain with <= on the last field, which makes it equal to (tp1 <
            // tp2 || tp1 == tp2). Any change to operator < must be copied here.
            return (tp1.PartIndex < tp2.PartIndex) ||
                    ((tp1.PartIndex == tp2.PartIndex) &&
                    ((tp1.BlockIndex < tp2.BlockIndex) ||
                     ((tp1.BlockIndex == tp2.BlockIndex) &&
                      ((tp1.WordIndex < tp2.WordIndex) ||
                        ((tp1.WordIndex == tp2.WordIndex) &&
                         (tp1.CharacterIndex <= tp2.CharacterIndex))))));
        }

        /// <summary>
        /// Determines if the specified <paramref name="tp1"/> <see cref="TextPosition" />
        /// is greater than or equal to the specified <paramref name="tp2"/> <see cref="TextPosition" />.
        /// </summary>
        public static bool operator >=(TextPosition tp1,
                                       TextPosition tp2)
        {
            // This is defined through <= with the arguments swapped, keeping both operators
            // consistent.
            return tp2 <= tp1;
        }

        /// <summary>
        /// Gets the minimum value of the specified <see cref="TextPosition" />
        /// values, or <see cref="Invalid" /> if either <see cref="TextPosition" />
        /// is invalid.
        /// </summary>
        public static TextPosition Min(TextPosition tp1,
                                       TextPosition tp2)
        {
            // Unlike the comparison operators, Min and Max reject invalid input rather than
            // ordering negative indexes.
            if (tp1.IsInvalid ||
                tp2.IsInvalid)
            {
                return Invalid;
            }
            // When the positions are equal, tp2 is returned; it is identical to tp1.
            return tp1 < tp2 ? tp1 : tp2;
        }

        /// <summary>
        /// Gets the maximum value of the specified <see cref="TextPosition" />
        /// values, or <see cref="Invalid" /> if either <see cref="TextPosition" />
        /// is invalid.
        /// </summary>
        public static TextPosition Max(TextPosition tp1,
                                       TextPosition tp2)
        {
            if (tp1.IsInvalid ||
                tp2.IsInvalid)
            {
                return Invalid;
            }
            // When the positions are equal, tp2 is returned.
            return tp1 > tp2 ? tp1 : tp2;
        }

        /// <summary>
        /// Compares the this <see cref="TextPosition" />
        /// to the specified <see cref="TextPosition" />.
        /// </summary>
        /// <returns>
        /// -1 if this <see cref="TextPosition" /> is 
        /// less than <paramref name="other"/> <see cref="TextPosition" />,
        /// 0 if this <see cref="TextPosition" /> is equal to
        /// <paramref name="other"/> <see cref="TextPosition" />,
        /// 1 if this <see cref="TextPosition" /> is greater 
        /// than <paramref name="other"/> <see cref="TextPosition" />.
        /// </returns>
        public int CompareTo(TextPosition other)
        {
            // This returns only -1, 0 or 1, and it agrees with == and <, so sorting stays
            // consistent with equality. Invalid positions are ordered by their raw values here,
            // unlike in Min and Max.
            if (this < other)
            {
                return -1;
            }
            if (this == other)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Every invalid position prints as "invalid", so distinct invalid values look the
            // same.
            return IsInvalid
                    ? "invalid"
                    : string.Format(CultureInfo.InvariantCulture,
                                    "(part {0}, block {1}, word {2}, char {3})",
                                    PartIndex,
                                    BlockIndex,
                                    WordIndex,
                                    CharacterIndex);
        }
    }
}

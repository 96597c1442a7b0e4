/*
 * Extension methods over IDocumentStructure that convert between three ways of locating content.
 * These are a global page index counted across all parts, a PageReference of part plus page within
 * part, and a TextPosition of part, block, word and character. Page conversions walk the parts in
 * order and add up GetPartPageCount. A part that is not yet paginated therefore counts as zero
 * pages and shifts every later index. Text lookups go from part to block to word through
 * GetPartInfo, GetBlockInfo and GetWordInfo, each returning null when an index is out of range.
 * GetTextWithinTextRange builds readable text on top of the word enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TORVALIX.Data.Documents.Navigation;
using TORVALIX.Globalization;

namespace TORVALIX.Data.Documents.Structure
{
    public static class DocumentStructureHelper
    {
        public static bool IsPartPaginated(this IDocumentStructure documentStructure, int partIndex)
        {
            // A part counts as paginated once it reports at least one page.
            // DocumentStructureCache, for example, reports 0 when it has no PartInfo for the
            // index.
            return documentStructure.GetPartPageCount(partIndex) > 0;
        }

        public static PageInfo GetPageInfo(this IDocumentStructure documentStructure, PageReference pageReference)
        {
            PartInfo partInfo = documentStructure.GetPartInfo(pageReference.PartIndex);
            return (partInfo == null) ? null : partInfo.GetPageInfo(pageReference.PageWithinPart);
        }

        /// <summary>
        /// True only when every part is paginated. A document with zero parts counts as completed.
        /// </summary>
        public static bool GetIsPaginationCompleted(this IDocumentStructure documentStructure)
        {
            for (int partIndex = 0; partIndex < documentStructure.PartCount; ++partIndex)
            {
                if (!documentStructure.IsPartPaginated(partIndex))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The total document page count or zero if no page information is available.
        /// </summary>
        /// <param name="documentStructure"></param>
        /// <returns></returns>
        public static int GetTotalPageCount(this IDocumentStructure documentStructure)
        {
            // Parts without page information add nothing, so the total grows as pagination
            // proceeds.
            int totalPageCount = 0;
            for (int partIndex = 0; partIndex < documentStructure.PartCount; ++partIndex)
            {
                totalPageCount += documentStructure.GetPartPageCount(partIndex);
            }
            return totalPageCount;
        }

        /// <summary>
        /// Example: with parts of 10 and 8 pages, the reference (part 1, page 3) gives 10 + 3 = 13.
        /// An invalid reference gives null. PageWithinPart is not checked against the part's page
        /// count.
        /// </summary>
        public static int? GetPageIndex(this IDocumentStructure documentStructure, PageReference pageReference)
        {
            int? pageIndex = null;

            if (pageReference.IsValid)
            {
                pageIndex = 0;

                // Calculate the global page index
                for (int partIndex = 0; partIndex < pageReference.PartIndex; ++partIndex)
                {
                    pageIndex = pageIndex + documentStructure.GetPartPageCount(partIndex);
                }

                pageIndex = pageIndex + pageReference.PageWithinPart;
            }

            return pageIndex;
        }

        /// <summary>
        /// Subtracts each part's page count until the index falls inside a part. Example: with
        /// counts 10 and 8, index 13 leaves 3 after part 0 and becomes (1, 3). Parts with zero
        /// pages are passed over. A negative index or one past the last page returns
        /// PageReference.Invalid.
        /// </summary>
        public static PageReference GetPageReference(this IDocumentStructure documentStructure, int pageIndex)
        {
            for (int partIndex = 0;
                 partIndex < documentStructure.PartCount && pageIndex >= 0;
                 ++partIndex)
            {
                var partPageCount = documentStructure.GetPartPageCount(partIndex);
                if (pageIndex < partPageCount)
                    return new PageReference(partIndex, pageIndex);

                pageIndex -= partPageCount;
            }

            return PageReference.Invalid;
        }

        /// <summary>
        /// Scans the part's pages in order and returns the first whose TextRange contains the
        /// position. The result is Invalid when the position is invalid, the part has no info, or
        /// no page contains it.
        /// </summary>
        public static PageReference GetPageReference(this IDocumentStructure documentStructure, TextPosition textPosition)
        {
            if (textPosition.IsValid)
            {
                PartInfo partInfo = documentStructure.GetPartInfo(textPosition.PartIndex);
                if (partInfo != null)
                {
                    for (int pageIndex = 0; pageIndex < partInfo.PageCount; ++pageIndex)
                    {
                        PageInfo pageInfo = partInfo.GetPageInfo(pageIndex);
                        if (pageInfo != null && pageInfo.TextRange.Contains(textPosition))
                            return new PageReference(textPosition.PartIndex, pageIndex);
                    }
                }
            }

            return PageReference.Invalid;
        }

        public static int? GetPageIndex(this IDocumentStructure documentStructure, TextPosition textPosition)
        {
            int? pageIndex = null;

            if (textPosition.IsValid)
            {
                pageIndex = 0;

                // Calculate the global page index
                for (int partIndex = 0; partIndex < textPosition.PartIndex; ++partIndex)
                {
                    pageIndex = pageIndex + documentStructure.GetPartPageCount(partIndex);
                }

                // Find the page index within the same part as the text position
                var partInfo = documentStructure.GetPartInfo(textPosition.PartIndex);
                // If the part has no info, or no page contains the position, the result stays at
                // the index of the part's first page instead of becoming null.
                if (partInfo != null)
                {
                    for (int pageIndexWithinPart = 0; pageIndexWithinPart < partInfo.PageCount; ++pageIndexWithinPart)
                    {
                        PageInfo pageInfo = partInfo.GetPageInfo(pageIndexWithinPart);
                        if (pageInfo != null && pageInfo.TextRange.Contains(textPosition))
                        {
                            pageIndex += pageIndexWithinPart;

                            break;
                        }
                    }
                }
            }

            return pageIndex;
        }

        public static TextRange GetTextRangeForPage(this IDocumentStructure documentStructure, PageReference pageReference)
        {
            if (pageReference.IsValid)
            {
                PageInfo pageInfo = documentStructure.GetPageInfo(pageReference);
                if (pageInfo != null)
                    return pageInfo.TextRange;
            }

            return TextRange.Invalid;
        }

        public static TextRange GetTextRangeForPage(this IDocumentStructure documentStructure, int pageIndex)
        {
            PageReference pageReference = documentStructure.GetPageReference(pageIndex);
            return documentStructure.GetTextRangeForPage(pageReference);
        }

        public static TextPosition GetFirstPositionOnPage(this IDocumentStructure documentStructure, int pageIndex)
        {
            // Returns TextPosition.Invalid when the page index does not resolve to a page with
            // text information.
            TextRange pageTextRange = documentStructure.GetTextRangeForPage(pageIndex);
            return pageTextRange.IsInvalid ? TextPosition.Invalid : pageTextRange.Start;
        }

        /// <summary>
        /// Builds an end position for the last part. It uses the last block and a word index one
        /// past that block's final word, with character 0. Example: a last block with 12 words
        /// gives word index 12.
        /// </summary>
        public static TextPosition GetLastPosition(this IDocumentStructure documentStructure)
        {
            int partIndex = documentStructure.PartCount - 1;

            PartInfo partInfo = documentStructure.GetPartInfo(partIndex);

            if (partInfo == null)
            {
                // we're not going to be able to find the last paragraph or last word, but we can at least return the last part
                return new TextPosition(partIndex, 0, 0, 0);
            }

            int blockIndex = partInfo.Blocks.Count - 1;
            int wordIndex = partInfo.Blocks[blockIndex].Words.Count;
            return new TextPosition(partIndex, blockIndex, wordIndex, 0);
        }

        public static PartInfo GetPartInfo(this IDocumentStructure documentStructure, TextPosition textPosition)
        {
            return textPosition.IsValid ? documentStructure.GetPartInfo(textPosition.PartIndex) : null;
        }

        public static BlockInfo GetBlockInfo(this IDocumentStructure documentStructure, TextPosition textPosition)
        {
            if (textPosition.IsValid)
            {
                PartInfo partInfo = documentStructure.GetPartInfo(textPosition);
                // Only the upper bound of BlockIndex is checked here; an index at or past the
                // block count gives null.
                if (partInfo != null && textPosition.BlockIndex < partInfo.Blocks.Count)
                    return partInfo.Blocks[textPosition.BlockIndex];
            }

            return null;
        }

        public static WordInfo GetWordInfo(this IDocumentStructure documentStructure, TextPosition textPosition)
        {
            if (textPosition.IsValid)
            {
                BlockInfo blockInfo = documentStructure.GetBlockInfo(textPosition);
                // A WordIndex at or past the block's word count gives null.
                if (blockInfo != null && textPosition.WordIndex < blockInfo.Words.Count)
                    return blockInfo.Words[textPosition.WordIndex];
            }

            return null;
        }

        public static IEnumerable<TextPosition> GetWordPositions(this IDocumentStructure documentStructure, TextRange textRange)
        {
            // Wraps the structure and range in a WordEnumerable, whose enumeration yields the
            // position of each word in the range.
            return new WordEnumerable(documentStructure, textRange);
        }

        public static string GetTextWithinTextRange(this IDocumentStructure documentStructure, TextRange textRange, int maxLength = -1, bool includeImages = false)
        {
            // A negative maxLength means no limit. Invalid or degenerate ranges give an empty
            // string.
            if (textRange.IsInvalid || textRange.IsDegenerate)
                return String.Empty;

            var result = new System.Text.StringBuilder();

            TextPosition previousTextPosition = textRange.Start;
            foreach (TextPosition textPosition in documentStructure.GetWordPositions(textRange))
            {
                // The length is checked before each word is added, so the text can run past
                // maxLength by one word. The trim after the loop cuts that overshoot.
                if (maxLength >= 0 && result.Length >= maxLength) break;

                // A newline goes between words of different blocks or parts, but never before the
                // first word.
                if (result.Length > 0)
                {
                    // Add a newline at the start of a new block
                    if (textPosition.PartIndex != previousTextPosition.PartIndex || textPosition.BlockIndex != previousTextPosition.BlockIndex)
                        result.Append(Environment.NewLine);
                }

                var wordInfo = documentStructure.GetWordInfo(textPosition);

                // Image words are left out unless includeImages is set. previousTextPosition is
                // still updated for them so that block breaks are detected correctly.
                if (wordInfo.IsImage)
                {
                    if (includeImages)
                    {
                        // add image to the response in format "[Image] ALT-TEXT "
                        result.Append(LocalizedStrings.Lookup("reading_view_image_accessibility_text"));
                        result.Append(' ');
                        result.Append(wordInfo.Word);
                        result.Append(' ');
                    }
                    previousTextPosition = textPosition;
                    continue;
                }

                // The end clip runs before the start clip. Example: in "hello ", an end character
                // index of 3 gives "hel". An end index of 5 only drops the trailing space. When
                // start 1 and end 4 fall in the same word, "hello " first becomes "hell" and then
                // "ell".
                string wordStr = wordInfo.Word + ' ';
                if (textPosition.PartIndex == textRange.End.PartIndex)
                {
                    if (textPosition.BlockIndex == textRange.End.BlockIndex)
                    {
                        if (textPosition.WordIndex == textRange.End.WordIndex && textRange.End.CharacterIndex < wordStr.Length)
                        {
                            wordStr = wordStr.Substring(0, textRange.End.CharacterIndex);
                        }
                    }
                }

                if (textPosition.PartIndex == textRange.Start.PartIndex)
                {
                    if (textPosition.BlockIndex == textRange.Start.BlockIndex)
                    {
                        if (textPosition.WordIndex == textRange.Start.WordIndex && textRange.Start.CharacterIndex > 0)
                        {
                            wordStr = wordStr.Substring(textRange.Start.CharacterIndex);
                        }
                    }
                }

                result.Append(wordStr);
                previousTextPosition = textPosition;
            }

            // Cuts off any overshoot from the last word so the result is at most maxLength
            // characters long.
            if (maxLength >= 0 && result.Length > maxLength)
            {
                result.Remove(maxLength, result.Length - maxLength);
            }

            return result.ToString();
        }
    }
}

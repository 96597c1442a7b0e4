/*
 * Exposes a page canvas's document text to UI Automation clients as a movable text range. Each
 * instance holds a TextRange with a start and an end TextPosition. The navigation methods first
 * snap an endpoint to the start of the requested unit with a DocumentNavigator, then step it unit
 * by unit, counting the steps that succeed, and assign a new TextRange in place of the old one.
 * Screen rectangles are built from per-word rectangles, which are trimmed at the range ends and
 * merged along each line. Operations that take a second range accept only instances of this class,
 * and selection is handed to the peer's canvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORVALIX.Data.Documents.Structure;
using System.Windows.Automation.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Provider;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Accessibility
{
    /// <summary>
    /// The range is never edited in place: every navigation method builds a new TextRange and
    /// assigns it, so a clone keeps its own value after this provider moves.
    /// </summary>
    public class TextRangeProvider : ITextRangeProvider
    {
        public TextRangeProvider(PageCanvasAutomationPeer peer, IDocumentStructure documentStructure, TextRange textRange)
        {
            Peer = peer;
            DocumentStructure = documentStructure;
            TextRange = textRange;
        }

        public PageCanvasAutomationPeer Peer { get; private set; }

        public IDocumentStructure DocumentStructure { get; private set; }
 
        /// <summary>
        /// Replaced by the Expand, Move and MoveEndpoint methods and read by all the others; an
        /// invalid range makes the navigation methods leave it unchanged.
        /// </summary>
        public TextRange TextRange { get; private set; }

        public override string ToString()
        {
            return TextRange.ToString();
        }

        /// <summary>
        /// Text extraction is delegated to DocumentStructureHelper, which is passed the caller's
        /// maxLength as given.
        /// </summary>
        public string GetText(int maxLength)
        {
            string text = DocumentStructureHelper.GetTextWithinTextRange(DocumentStructure, TextRange, maxLength, true);
            return text;
        }
        
        /// <summary>
        /// The start snaps back to the start of its unit, and the end is one unit further on. For
        /// example, a start at character 3 of a word moves to character 0, and the end becomes the
        /// start of the next word. For Document, the forward step goes to the end of the document,
        /// so the whole text is covered.
        /// </summary>
        public void ExpandToEnclosingUnit(TextUnit unit)
        {
            if (TextRange.IsValid)
            {
                TextPosition start = MoveToStartOfUnit(TextRange.Start, unit);
                int completedCount;
                // The completed count is ignored, so if the step fails the end is wherever the
                // navigator stopped.
                TextPosition end = MoveByUnit(start, unit, 1, out completedCount);
                TextRange = new TextRange(start, end);
            }
        }

        /// <summary>
        /// The range is re-formed as a one-unit range after moving. For example, Move(Word, 2) from
        /// mid-word snaps to the word start, takes two next-word steps and then one more step for
        /// the end. With count 0 the loop does nothing, so the range becomes the enclosing unit.
        /// The result counts only the steps of the main move, and it is 0 for an invalid range.
        /// </summary>
        public int Move(TextUnit unit, int count)
        {
            int completedCount = 0;
            if (TextRange.IsValid)
            {
                TextPosition start = MoveToStartOfUnit(TextRange.Start, unit);
                start = MoveByUnit(start, unit, count, out completedCount);
                int completedCount2;
                TextPosition end = MoveByUnit(start, unit, 1, out completedCount2);
                TextRange = new TextRange(start, end);
            }
            return completedCount;
        }

        /// <summary>
        /// The endpoint snaps to the start of its unit even when count is 0. If the moved start
        /// passes the end, the end is dragged along, giving an empty range at that point; the end
        /// endpoint is handled the same way against the start.
        /// </summary>
        public int MoveEndpointByUnit(TextPatternRangeEndpoint endpoint, TextUnit unit, int count)
        {
            int completedCount = 0;
            if (TextRange.IsValid)
            {
                TextPosition position = GetEndpointPosition(endpoint);
                position = MoveToStartOfUnit(position, unit);
                position = MoveByUnit(position, unit, count, out completedCount);

                if (endpoint == TextPatternRangeEndpoint.Start)
                {
                    TextRange = new TextRange(position, position > TextRange.End ? position : TextRange.End);
                }
                else
                {
                    TextRange = new TextRange(position < TextRange.Start ? position : TextRange.Start, position);
                }
            }
            return completedCount;
        }

        /// <summary>
        /// A foreign range type throws before validity is checked, but an invalid range on either
        /// side returns silently with no change. As in MoveEndpointByUnit, an endpoint that crosses
        /// the other one collapses the range onto it.
        /// </summary>
        public void MoveEndpointByRange(TextPatternRangeEndpoint endpoint, ITextRangeProvider targetRange, TextPatternRangeEndpoint targetEndpoint)
        {
            var target = targetRange as TextRangeProvider;
            if (target == null)
            {
                throw new ArgumentException("TextRangeProvider can only move to an endpoint of a range of the same type.");
            }
            if (TextRange.IsValid)
            {
                if (target.TextRange.IsValid)
                {
                    TextPosition position = target.GetEndpointPosition(targetEndpoint);
                    if (endpoint == TextPatternRangeEndpoint.Start)
                    {
                        TextRange = new TextRange(position, position > TextRange.End ? position : TextRange.End);
                    }
                    else
                    {
                        TextRange = new TextRange(position < TextRange.Start ? position : TextRange.Start, position);
                    }
                }
            }
        }

        /// <summary>
        /// Equality is decided by TextRange's == operator.
        /// </summary>
        public bool Compare(ITextRangeProvider range)
        {
            var target = range as TextRangeProvider;
            if (target == null)
            {
                throw new ArgumentException("TextRangeProvider can only compare with a range of the same type.");
            }
            return TextRange == target.TextRange;
        }

        /// <summary>
        /// Validity is not checked here; the result is the sign-bearing CompareTo value of the two
        /// chosen positions.
        /// </summary>
        public int CompareEndpoints(TextPatternRangeEndpoint endpoint, ITextRangeProvider targetRange, TextPatternRangeEndpoint targetEndpoint)
        {
            var target = targetRange as TextRangeProvider;
            if (target == null)
            {
                throw new ArgumentException("TextRangeProvider can only compare endpoints with a range of the same type.");
            }
            TextPosition position = GetEndpointPosition(endpoint);
            TextPosition targetPosition = target.GetEndpointPosition(targetEndpoint);
            return position.CompareTo(targetPosition);
        }

        /// <summary>
        /// The new provider shares the peer and the document structure and starts from this
        /// provider's current TextRange.
        /// </summary>
        public ITextRangeProvider Clone()
        {
            return new TextRangeProvider(Peer, DocumentStructure, TextRange);
        }

        /// <summary>
        /// No text attributes are exposed, so every attribute id gets the NotSupported sentinel.
        /// </summary>
        public object GetAttributeValue(int attribute)
        {
            return AutomationElement.NotSupported;
        }

        /// <summary>
        /// Only words with info and a non-empty rectangle count. The last word is cut at the end's
        /// character, and the first word is started at the start's character. For example, a start
        /// word at X=100 with width 50, whose start character sits at x=120, becomes X=120 with
        /// width 30.
        /// </summary>
        public double[] GetBoundingRectangles()
        {
            var rects = new List<Rect>();
            Rect last = Rect.Empty;

            var textRange = TextRange;
            var positionList = DocumentStructureHelper.GetWordPositions(DocumentStructure, textRange);
            foreach (var position in positionList)
            {
                WordInfo wordInfo = DocumentStructureHelper.GetWordInfo(DocumentStructure, position);
                Rect rect = wordInfo == null ? Rect.Empty : wordInfo.WordRect;
                if (wordInfo != null && !rect.IsEmpty)
                {
                    // Limit to TextRange
                    if (position.PartIndex == textRange.End.PartIndex &&
                        position.BlockIndex == textRange.End.BlockIndex &&
                        position.WordIndex == textRange.End.WordIndex)
                    {
                        // The end is trimmed only when it falls inside the word. The end trim runs
                        // before the start trim, so when both fall in one word the width becomes
                        // endX minus startX.
                        if (textRange.End.CharacterIndex < wordInfo.WordLength)
                        {
                            rect.Width = wordInfo.GetHorizontalPosition(textRange.End.CharacterIndex) - rect.X;
                        }
                    }
                    if (position.PartIndex == textRange.Start.PartIndex &&
                        position.BlockIndex == textRange.Start.BlockIndex &&
                        position.WordIndex == textRange.Start.WordIndex)
                    {
                        if (textRange.Start.CharacterIndex > 0)
                        {
                            var x = wordInfo.GetHorizontalPosition(textRange.Start.CharacterIndex);
                            rect.Width -= (x - rect.X);
                            rect.X = x;
                        }
                    }
                    // A new rectangle begins for the first word, for a word that is not to the
                    // right of the previous one (a line wrap), or for one that does not overlap it
                    // vertically. Otherwise the word is unioned into the last rectangle, so words
                    // at x=10 and x=60 on one line become one rectangle.
                    if (rects.Count == 0 || last.IsEmpty ||
                        rect.Left <= last.Left || rect.Top > last.Bottom || rect.Bottom < last.Top)
                    {
                        rects.Add(rect);
                    }
                    else
                    {
                        rects[rects.Count - 1] = Rect.Union(rects[rects.Count - 1], rect);
                    }
                    // The comparison uses the trimmed rectangle of the previous word, not the
                    // merged one.
                    last = rect;
                }
            }

            // The rectangles are flattened into groups of four doubles (left, top, width, height),
            // the array shape UI Automation uses for bounding rectangles.
            var rectList = new List<double>(4 * rects.Count);
            foreach (var r in rects)
            {
                rectList.Add(r.Left);
                rectList.Add(r.Top);
                rectList.Add(r.Width);
                rectList.Add(r.Height);
            }
            return rectList.ToArray();
        }

        /// <summary>
        /// The enclosing element is always the peer's provider, whatever the range covers.
        /// </summary>
        public IRawElementProviderSimple GetEnclosingElement()
        {
            return this.Peer.RawElementProviderSimple;
        }

        public ITextRangeProvider FindText(string text, bool backward, bool ignoreCase)
        {
            // No search in document reader
            return null;
        }

        public ITextRangeProvider FindAttribute(int attribute, object value, bool backward)
        {
            // No TextAttributes supported by document reader
            return null;
        }

        /// <summary>
        /// Selection is single and is handled by the canvas, which is why AddToSelection and
        /// RemoveFromSelection throw.
        /// </summary>
        public void Select()
        {
            Peer.PageCanvas.Select(TextRange);
        }

        public void AddToSelection()
        {
            throw new InvalidOperationException("TextRangeProvider does not support multiple selection.");
        }

        public void RemoveFromSelection()
        {
            throw new InvalidOperationException("TextRangeProvider does not support multiple selection.");
        }

        public void ScrollIntoView(bool alignToTop)
        {
            // No need to actually scroll since Peer provides complete TextRange
        }

        /// <summary>
        /// The range reports no embedded child elements.
        /// </summary>
        public IRawElementProviderSimple[] GetChildren()
        {
            return null;
        }

        private TextPosition GetEndpointPosition(TextPatternRangeEndpoint endpoint)
        {
            return endpoint == TextPatternRangeEndpoint.Start ? TextRange.Start : TextRange.End;
        }

        /// <summary>
        /// Format is treated as Word, and Character keeps the position. Units outside the switch
        /// also return the position unchanged, because the navigator is created at it.
        /// </summary>
        private TextPosition MoveToStartOfUnit(TextPosition textPosition, TextUnit unit)
        {
            var nav = new DocumentNavigator(DocumentStructure, textPosition);
            switch (unit)
            {
                case TextUnit.Character:
                    break;
                case TextUnit.Word:
                case TextUnit.Format:
                    nav.MoveToStartOfWord();
                    break;
                case TextUnit.Line:
                    nav.MoveToStartOfLine();
                    break;
                case TextUnit.Paragraph:
                    nav.MoveToStartOfParagraph();
                    break;
                case TextUnit.Page:
                    nav.MoveToStartOfPage();
                    break;
                case TextUnit.Document:
                    nav.MoveToStartOfDocument();
                    break;
            }
            return nav.CurrentPosition;
        }

        /// <summary>
        /// A fresh navigator starts at the given position, and the unit is stepped Math.Abs(count)
        /// times, in the direction given by count's sign. completedCount counts the successful
        /// steps and is never negative, even for backward moves.
        /// </summary>
        private TextPosition MoveByUnit(TextPosition textPosition, TextUnit unit, int count, out int completedCount)
        {
            var nav = new DocumentNavigator(DocumentStructure, textPosition);

            completedCount = 0;
            bool forward = count > 0;
            for (int i = 0; i < Math.Abs(count); i++)
            {
                bool moved = false;
                switch (unit)
                {
                    case TextUnit.Character:
                        moved = forward ? nav.MoveToNextCharacter() : nav.MoveToPreviousCharacter();
                        break;
                    case TextUnit.Word:
                    case TextUnit.Format:
                        moved = forward ? nav.MoveToNextWord() : nav.MoveToPreviousWord();
                        break;
                    case TextUnit.Line:
                        moved = forward ? nav.MoveToNextLine() : nav.MoveToPreviousLine();
                        break;
                    case TextUnit.Paragraph:
                        moved = forward ? nav.MoveToNextParagraph() : nav.MoveToPreviousParagraph();
                        break;
                    case TextUnit.Page:
                        moved = forward ? nav.MoveToNextPage() : nav.MoveToPreviousPage();
                        break;
                    case TextUnit.Document:
                        // For Document, each step jumps straight to the end or the start of the
                        // document instead of moving one unit.
                        moved = forward ? nav.MoveToEndOfDocument() : nav.MoveToStartOfDocument();
                        break;
                }
                // Stopping at the first failed step makes completedCount report the steps actually
                // taken, for example 1 when two are asked for at the second-to-last word.
                if (!moved) break;
                completedCount++;
            }
            return nav.CurrentPosition;
        }
    }
}

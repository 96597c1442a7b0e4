/*
 * Keeps a cursor over a document structure and moves it by character, word, line, paragraph, page,
 * section and whole document. The cursor is a TextPosition made of part, block, word and character
 * indexes. Blocks act as paragraphs, pages come from DocumentStructureHelper and sections come
 * from table-of-contents entries. Lines are not stored: they are inferred from word rectangles,
 * and neighbouring words in a block share a line when the later one sits further right and their
 * vertical extents overlap. The word moves and the first/last/closest helpers step over words
 * whose WordRect is empty. Most moves return whether CurrentPosition changed, and many queries run
 * a throwaway navigator on a copy of the position so that probing never moves this one.
 */
using System;
using System.Linq;
using System.Windows;

namespace TORVALIX.Data.Documents.Structure
{
    /// <summary>
    /// Encapsulates document navigation.
    /// </summary>
    public sealed class DocumentNavigator
    {
        /// <summary>
        /// Set only by the constructors. The probe navigators created inside this class share it.
        /// </summary>
        private IDocumentStructure _documentStructure;

        /// <summary>
        /// Index order is part, block, word, character. CharacterIndex runs from 0 up to the word's
        /// length, so a word has one more caret slot than it has characters, and the last slot sits
        /// just after its final character.
        /// </summary>
        public TextPosition CurrentPosition { get; private set; }

        public PartInfo CurrentPartInfo
        {
            get
            {
                // Null when the position is invalid, when no structure was supplied, or when
                // GetPartInfo returns null for the index.
                PartInfo partInfo = null;

                if (CurrentPosition.IsValid && _documentStructure != null)
                    partInfo = _documentStructure.GetPartInfo(CurrentPosition.PartIndex);

                return partInfo;
            }
        }

        public BlockInfo CurrentBlockInfo
        {
            get
            {
                BlockInfo block = null;

                if (CurrentPosition.IsValid)
                {
                    PartInfo partInfo = CurrentPartInfo;
                    // A block index past the end of the block list yields null instead of indexing
                    // out of range. Callers treat null as 'no block here'.
                    if (partInfo != null && CurrentPosition.BlockIndex < partInfo.Blocks.Count)
                        block = partInfo.Blocks[CurrentPosition.BlockIndex];
                }

                return block;
            }
        }

        public WordInfo CurrentWordInfo
        {
            get
            {
                WordInfo wordInfo = null;

                if (CurrentPosition.IsValid)
                {
                    BlockInfo block = CurrentBlockInfo;
                    // A word index past the end of the block's word list yields null. The word
                    // moves use a null result as their stop condition.
                    if (block != null && CurrentPosition.WordIndex < block.Words.Count)
                        wordInfo = block.Words[CurrentPosition.WordIndex];
                }

                return wordInfo;
            }
        }

        public DocumentNavigator(IDocumentStructure documentStructure)
        {
            _documentStructure = documentStructure;
        }

        /// <summary>
        /// The probe navigators are built with this constructor: starting at a copy of a position
        /// lets a method look ahead or back without moving the caller's cursor.
        /// </summary>
        public DocumentNavigator(IDocumentStructure documentStructure, TextPosition currentPosition)
        {
            _documentStructure = documentStructure;
            CurrentPosition = currentPosition;
        }

        public bool MoveToPreviousCharacter()
        {
            if (CurrentPosition.IsInvalid) return false;

            // Example: (0,0,2,3) becomes (0,0,2,2).
            if (CurrentPosition.CharacterIndex > 0)
            {
                CurrentPosition = new TextPosition(CurrentPosition.PartIndex, CurrentPosition.BlockIndex,
                    CurrentPosition.WordIndex, CurrentPosition.CharacterIndex - 1);

                return true;
            }
            else
            {
                // At character 0 the caret crosses to the end of the previous laid-out word.
                // Example: from (0,0,3,0), where word 2 is "cat", the word step gives (0,0,2,0)
                // and setting the length gives (0,0,2,3).
                TextPosition previousPosition = CurrentPosition;

                if (!MoveToPreviousWord())
                    return false;

                WordInfo wordInfo = CurrentWordInfo;

                if (wordInfo != null)
                {
                    CurrentPosition = new TextPosition(CurrentPosition.PartIndex, CurrentPosition.BlockIndex,
                        CurrentPosition.WordIndex, wordInfo.Word.Length);
                }
                
                // Compared with the position before the word step, so a failed crossing reports
                // false.
                return CurrentPosition != previousPosition;
            }
        }

        public bool MoveToNextCharacter()
        {
            if (CurrentPosition.IsInvalid) return false;

            WordInfo wordInfo = CurrentWordInfo;

            if (wordInfo != null)
            {
                // An index equal to Word.Length is the slot after the last character. Stepping
                // past it jumps to character 0 of the next laid-out word, so both (w, length) and
                // (w+1, 0) get visited.
                if (CurrentPosition.CharacterIndex < wordInfo.Word.Length)
                {
                    CurrentPosition = new TextPosition(CurrentPosition.PartIndex, CurrentPosition.BlockIndex,
                        CurrentPosition.WordIndex, CurrentPosition.CharacterIndex + 1);

                    return true;
                }
                else
                {
                    return MoveToNextWord();
                }
            }

            // Without a word at the current position there is nothing to step through.
            return false;
        }

        public bool MoveToPreviousWord()
        {
            if (CurrentPosition.IsInvalid) return false;

            TextPosition previousPosition = CurrentPosition;
            PartInfo partInfo = _documentStructure.GetPartInfo(CurrentPosition.PartIndex);

            // The do-while repeats the backward step until it lands on a word with a non-empty
            // WordRect, so words without layout are passed over. A null word also ends the loop.
            if (partInfo != null)
            {
                // Need to handle the fact that the positions may represent empty data
                do
                {
                    // A caret inside a word first snaps to that word's start, so the result is the
                    // start of the current word. Only from character 0 does the cursor reach an
                    // earlier word.
                    if (CurrentPosition.CharacterIndex > 0)
                    {
                        CurrentPosition = new TextPosition(CurrentPosition.PartIndex, CurrentPosition.BlockIndex, CurrentPosition.WordIndex, 0);
                    }
                    else if (CurrentPosition.WordIndex > 0)
                    {
                        CurrentPosition = new TextPosition(CurrentPosition.PartIndex, CurrentPosition.BlockIndex, CurrentPosition.WordIndex - 1, 0);
                    }
                    else if (CurrentPosition.BlockIndex > 0)
                    {
                        // Crossing into the previous block lands on that block's last word, at
                        // character 0.
                        CurrentPosition = new TextPosition(CurrentPosition.PartIndex, CurrentPosition.BlockIndex - 1, partInfo.Blocks[CurrentPosition.BlockIndex - 1].Words.Count - 1, 0);
                    }
                    else // start at end of previous part with blocks
                    {
                        int partIndex = CurrentPosition.PartIndex - 1;
                        partInfo = _documentStructure.GetPartInfo(partIndex);

                        // Walks back past parts that have no blocks. A negative index or a null
                        // part means nothing earlier exists, so the original position is restored
                        // and false is returned.
                        while (partIndex >= 0 && partInfo != null && partInfo.Blocks.Count == 0)
                        {
                            partIndex--;
                            partInfo = _documentStructure.GetPartInfo(partIndex);
                        }

                        if (partIndex < 0 || partInfo == null)
                        {
                            CurrentPosition = previousPosition;
                            return false;
                        }

                        int blockIndex = partInfo.Blocks.Count - 1;
                        BlockInfo blockInfo = partInfo.Blocks[blockIndex];

                        CurrentPosition = new TextPosition(partIndex, blockIndex, blockInfo.Words.Count - 1, 0);
                    }
                } while (CurrentWordInfo != null && CurrentWordInfo.WordRect.IsEmpty);
            }

            return CurrentPosition != previousPosition;
        }

        public bool MoveToNextWord()
        {
            if (CurrentPosition.IsInvalid) return false;

            TextPosition previousPosition = CurrentPosition;

            do
            {
                // Raw steps continue until one lands on a laid-out word. If no further position
                // exists, the loop stops where the last step left the cursor, which can be a word
                // with an empty rectangle.
                if (!MoveToNextValidWordPosition())
                    break;

                if (CurrentWordInfo == null)
                    break;
            } while (CurrentWordInfo.WordRect.IsEmpty);

            return CurrentPosition != previousPosition;
        }

        public bool MoveToStartOfWord()
        {
            if (CurrentPosition.IsInvalid) return false;

            // Only a caret inside or after a word moves. At character 0 the method returns false.
            if (CurrentPosition.CharacterIndex > 0)
            {
                CurrentPosition = new TextPosition(CurrentPosition.PartIndex, CurrentPosition.BlockIndex,
                    CurrentPosition.WordIndex, 0);

                return true;
            }

            return false;
        }

        public bool MoveToPreviousLine()
        {
            // From the start of a line, the backward word step crosses onto the line above and the
            // line-start step finishes there. From anywhere else, the word step stays on the
            // current line, so the result is the start of the current line. The return value
            // reports only the word step.
            bool foundWord = MoveToPreviousWord();
            MoveToStartOfLine();

            return foundWord;
        }

        public bool MoveToNextLine()
        {
            TextPosition previousPosition = CurrentPosition;
            // Going to the line's last word first means the following word step crosses the line
            // break and lands on the next line's first laid-out word.
            MoveToLastWordOfLine();
            MoveToNextWord();

            return CurrentPosition != previousPosition;
        }

        public bool MoveToPreviousParagraph()
        {
            // Follows the same pattern as the line move. From character 0 of a block's first word
            // it reaches the start of the previous block; from elsewhere it reaches the start of
            // the current block.
            bool foundWord = MoveToPreviousWord();
            MoveToStartOfParagraph();

            return foundWord;
        }

        public bool MoveToNextParagraph()
        {
            TextPosition previousPosition = CurrentPosition;

            // MoveToEndOfParagraph already leaves the cursor on the first word position after the
            // block. This then steps forward to a laid-out word, with no upper limit.
            if (MoveToEndOfParagraph())
                CurrentPosition = GetFirstNonemptyWordPosition(CurrentPosition, TextPosition.Invalid);

            return CurrentPosition != previousPosition;
        }

        public bool MoveToPreviousPage()
        {
            bool foundWord = MoveToPreviousWord();
            MoveToStartOfPage();

            return foundWord;
        }

        public bool MoveToNextPage()
        {
            // Moving to the end of the current page's text range serves as the page-forward move.
            return MoveToEndOfPage();
        }

        public bool MoveToPreviousSection(int tableOfContentsLevel)
        {
            TextPosition previousPosition = CurrentPosition;

            if (CurrentPosition.IsValid && _documentStructure.TableOfContents != null)
            {
                // An entry qualifies when its Level is at most the requested level, its position
                // is before the cursor, and its first laid-out word is also before the cursor. The
                // last condition passes over a heading whose first word the cursor already sits
                // on, so repeated calls keep moving back. LastOrDefault takes the final match in
                // table order.
                TableOfContentsEntry previousTocEntry = _documentStructure.TableOfContents.LastOrDefault(
                    e => e.Level <= tableOfContentsLevel && e.GetTextPosition(_documentStructure) < CurrentPosition &&
                        GetFirstNonemptyWordPosition(e.GetTextPosition(_documentStructure), TextPosition.Invalid) < CurrentPosition);

                if (previousTocEntry != null)
                {
                    TextPosition tocTextPosition = previousTocEntry.GetTextPosition(_documentStructure);
                    // Bounding by the current position keeps the result from going past where the
                    // move began.
                    CurrentPosition = GetFirstNonemptyWordPosition(tocTextPosition, CurrentPosition);
                }                
            }

            return CurrentPosition != previousPosition;
        }

        public bool MoveToNextSection(int tableOfContentsLevel)
        {
            TextPosition previousPosition = CurrentPosition;

            if (CurrentPosition.IsValid && _documentStructure.TableOfContents != null)
            {
                // Takes the first entry, in table order, whose Level is at most the requested
                // level and whose position is strictly after the cursor.
                TableOfContentsEntry nextTocEntry = _documentStructure.TableOfContents.FirstOrDefault(
                    e => e.Level <= tableOfContentsLevel && e.GetTextPosition(_documentStructure) > CurrentPosition);

                if (nextTocEntry != null)
                {
                    TextPosition tocTextPosition = nextTocEntry.GetTextPosition(_documentStructure);
                    CurrentPosition = GetFirstNonemptyWordPosition(tocTextPosition, TextPosition.Invalid);
                }
            }

            return CurrentPosition != previousPosition;
        }

        public bool MoveToStartOfLine()
        {
            if (CurrentPosition.IsInvalid) return false;

            PartInfo partInfo = _documentStructure.GetPartInfo(CurrentPosition.PartIndex);

            if (partInfo == null)
                return false;

            Rect currentWordRect = CurrentWordInfo.WordRect;
            BlockInfo blockInfo = partInfo.Blocks[CurrentPosition.BlockIndex];
            int wordIndex = CurrentPosition.WordIndex;
            // Walks back within the block while each previous word lies further left and overlaps
            // the current one vertically. The rectangle being compared moves along with the index.
            // Example: with words at Left 10, 50 and 90 on one row and the cursor on index 2, the
            // walk gives index 0. A previous word at Left 300 belongs to the line above after a
            // wrap and stops the walk.
            while (wordIndex > 0)
            {
                int previousWordIndex = wordIndex - 1;
                Rect previousWordRect = blockInfo.Words[previousWordIndex].WordRect;

                if (previousWordRect.Left < currentWordRect.Left &&
                    previousWordRect.Top <= currentWordRect.Bottom &&
                    previousWordRect.Bottom >= currentWordRect.Top)
                {
                    wordIndex = previousWordIndex;
                    currentWordRect = previousWordRect;
                }
                else
                {
                    break;
                }
            }

            // A zero character index also signifies the start of the line
            if (wordIndex != CurrentPosition.WordIndex || CurrentPosition.CharacterIndex != 0)
            {
                CurrentPosition = new TextPosition(CurrentPosition.PartIndex, CurrentPosition.BlockIndex, wordIndex, 0);
                return true;
            }

            return false;
        }

        public bool MoveToEndOfLine()
        {
            TextPosition previousPosition = CurrentPosition;
            MoveToLastWordOfLine();

            WordInfo wordInfo = CurrentWordInfo;
            // An empty word keeps character 0. Otherwise the caret goes to the slot after the
            // word's last character.
            if (wordInfo != null && wordInfo.Word.Length > 0) 
                CurrentPosition = new TextPosition(CurrentPosition.PartIndex, CurrentPosition.BlockIndex,
                    CurrentPosition.WordIndex, wordInfo.Word.Length);

            return CurrentPosition != previousPosition;
        }

        private bool MoveToLastWordOfLine()
        {
            if (CurrentPosition.IsInvalid) return false;

            PartInfo partInfo = _documentStructure.GetPartInfo(CurrentPosition.PartIndex);

            if (partInfo == null)
                return false;

            Rect currentWordRect = CurrentWordInfo.WordRect;
            BlockInfo blockInfo = partInfo.Blocks[CurrentPosition.BlockIndex];
            int wordIndex = CurrentPosition.WordIndex;
            // Mirrors the start-of-line walk: the cursor moves forward while each next word lies
            // further right and vertically overlaps the last accepted word.
            while (wordIndex < blockInfo.Words.Count - 1)
            {
                int nextWordIndex = wordIndex + 1;
                Rect nextWordRect = blockInfo.Words[nextWordIndex].WordRect;

                if (nextWordRect.Left > currentWordRect.Left &&
                    nextWordRect.Top <= currentWordRect.Bottom &&
                    nextWordRect.Bottom >= currentWordRect.Top)
                {
                    wordIndex = nextWordIndex;
                    currentWordRect = nextWordRect;
                }
                else
                {
                    break;                    
                }
            }

            TextPosition previousPosition = CurrentPosition;
            // The character index is reset to 0 even when the word stays the same, so a caret
            // inside the last word counts as a change.
            CurrentPosition = new TextPosition(CurrentPosition.PartIndex, CurrentPosition.BlockIndex, wordIndex, 0);
            return CurrentPosition != previousPosition;
        }

        public bool MoveToStartOfParagraph()
        {
            TextPosition previousPosition = CurrentPosition;

            if (CurrentPosition.IsValid)
            {
                // The search starts at the block's first word and is bounded by the current
                // position. If no laid-out word precedes the cursor, the cursor stays put.
                TextPosition startAt = new TextPosition(CurrentPosition.PartIndex, CurrentPosition.BlockIndex, 0, 0);
                CurrentPosition = GetFirstNonemptyWordPosition(startAt, CurrentPosition);
            }

            return CurrentPosition != previousPosition;
        }

        public bool MoveToEndOfParagraph()
        {
            TextPosition previousPosition = CurrentPosition;
            BlockInfo blockInfo = CurrentBlockInfo;

            if (blockInfo != null)
            {
                // Jumps to the block's last word and then takes one raw step past it. The cursor
                // therefore ends on the first word position of the following block or part; in the
                // document's last block it stays on the last word.
                CurrentPosition = new TextPosition(CurrentPosition.PartIndex, CurrentPosition.BlockIndex, blockInfo.Words.Count - 1, 0);
                MoveToNextValidWordPosition();
            }

            return CurrentPosition != previousPosition;            
        }

        public bool MoveToStartOfPage()
        {
            TextPosition previousPosition = CurrentPosition;
            PageReference pageRef = DocumentStructureHelper.GetPageReference(_documentStructure, CurrentPosition);

            if (pageRef.IsValid)
            {
                // The page start comes from the page's text range. Bounding by the current
                // position keeps the cursor from moving forward when the page has no laid-out word
                // before it.
                TextPosition start = DocumentStructureHelper.GetTextRangeForPage(_documentStructure, pageRef).Start;
                CurrentPosition = GetFirstNonemptyWordPosition(start, CurrentPosition);
            }

            return CurrentPosition != previousPosition;
        }

        public bool MoveToEndOfPage()
        {
            TextPosition previousPosition = CurrentPosition;
            PageReference pageRef = DocumentStructureHelper.GetPageReference(_documentStructure, CurrentPosition);

            if (pageRef.IsValid)
            {
                // If the range end holds no word, the word step moves on to the next laid-out
                // word.
                CurrentPosition = DocumentStructureHelper.GetTextRangeForPage(_documentStructure, pageRef).End;
                if (CurrentWordInfo == null)
                    MoveToNextWord();
            }

            return CurrentPosition != previousPosition;
        }

        public bool MoveToStartOfDocument()
        {
            TextPosition previousPosition = CurrentPosition;
            TextPosition firstPosition = new TextPosition(0, 0, 0, 0);

            // Bounded by the current position, so this never moves the cursor forward. An invalid
            // current position leaves the search unbounded.
            CurrentPosition = GetFirstNonemptyWordPosition(firstPosition, CurrentPosition);

            return CurrentPosition != previousPosition;
        }

        public bool MoveToEndOfDocument()
        {
            TextPosition previousPosition = CurrentPosition;
            TextPosition lastPosition = DocumentStructureHelper.GetLastPosition(_documentStructure);
            
            // Finds the last laid-out word at or before the document's last position. It falls
            // back to the current position unless that word lies after it. The raw step that
            // follows then moves one word position further, if any remains.
            CurrentPosition = GetLastNonemptyWordPosition(CurrentPosition, lastPosition);

            MoveToNextValidWordPosition();

            return CurrentPosition != previousPosition;
        }

        public bool MoveToClosestPositionInPreviousLine()
        {
            TextPosition previousPosition = CurrentPosition;

            // Three cases. At a line start the cursor goes to the previous line's start. At a line
            // end it goes to the previous line's end. Elsewhere it goes to the character on the
            // previous line that is horizontally closest to the caret.
            if (IsAtStartOfLine())
            {
                MoveToPreviousLine();
            }
            else if (IsAtEndOfLine())
            {
                MoveToStartOfLine();
                MoveToPreviousLine();
                MoveToEndOfLine();
            }
            else
            {
                WordInfo wordInfo = CurrentWordInfo;

                if (wordInfo != null)
                {
                    // The caret's horizontal coordinate is captured first, because the later moves
                    // discard the character index.
                    double horizontalPosition = wordInfo.GetHorizontalPosition(CurrentPosition.CharacterIndex);
                    // The line start is needed because MoveToPreviousLine only crosses lines from
                    // a line start. If there is no previous line, the cursor is left at the start
                    // of the current line.
                    MoveToStartOfLine();

                    if (MoveToPreviousLine())
                    {
                        TextPosition startOfLine = CurrentPosition;
                        MoveToEndOfLine();
                        TextPosition endOfLine = CurrentPosition;

                        // Searches the words between the two line ends for the character closest
                        // to the saved coordinate.
                        CurrentPosition = GetClosestNonemptyPosition(startOfLine, endOfLine, horizontalPosition);
                    }
                }
            }

            return CurrentPosition != previousPosition;
        }

        public bool MoveToClosestPositionInNextLine()
        {
            TextPosition previousPosition = CurrentPosition;

            if (IsAtStartOfLine())
            {
                MoveToNextLine();
            }
            else if (IsAtEndOfLine())
            {
                MoveToNextLine();
                MoveToEndOfLine();
            }
            else
            {
                WordInfo wordInfo = CurrentWordInfo;

                if (wordInfo != null)
                {
                    double horizontalPosition = wordInfo.GetHorizontalPosition(CurrentPosition.CharacterIndex);
                    
                    // MoveToNextLine crosses from anywhere on a line, so no line-start step is
                    // needed first.
                    if (MoveToNextLine())
                    {
                        TextPosition startOfLine = CurrentPosition;
                        MoveToEndOfLine();
                        TextPosition endOfLine = CurrentPosition;

                        CurrentPosition = GetClosestNonemptyPosition(startOfLine, endOfLine, horizontalPosition);
                    }
                }
            }
            return CurrentPosition != previousPosition;
        }

        public bool IsAtStartOfLine()
        {
            // A caret inside a word is never at a line start, and the first word of a block always
            // is.
            if (CurrentPosition.CharacterIndex > 0)
                return false;

            if (CurrentPosition.WordIndex == 0)
                return true;

            WordInfo wordInfo = CurrentWordInfo;

            if (wordInfo != null && !wordInfo.WordRect.IsEmpty)
            {
                // A probe navigator finds the previous laid-out word without moving this one.
                DocumentNavigator navigator = new DocumentNavigator(_documentStructure, CurrentPosition);
                if (navigator.MoveToPreviousWord())
                {
                    // If this is the start of a block we don't need to check any further
                    if (navigator.CurrentPosition.BlockIndex != CurrentPosition.BlockIndex)
                        return true;

                    WordInfo prevWordInfo = navigator.CurrentWordInfo;

                    if (prevWordInfo != null && !prevWordInfo.WordRect.IsEmpty)
                    {
                        Rect currentWordRect = wordInfo.WordRect;
                        Rect prevWordRect = prevWordInfo.WordRect;

                        // A line break is assumed when the previous word is not further left or
                        // the two rectangles do not overlap vertically. Example: a previous word
                        // at Left 400 with the current word at Left 20 means the text wrapped.
                        return (prevWordRect.Left >= currentWordRect.Left ||
                            prevWordRect.Top > currentWordRect.Bottom ||
                            prevWordRect.Bottom < currentWordRect.Top);
                    }
                }
            }

            // A current word without layout, or a failed probe, counts as not being at a line
            // start.
            return false;
        }

        public bool IsAtEndOfLine()
        {
            WordInfo wordInfo = CurrentWordInfo;

            // Only the slot after a word's last character can be a line end.
            if (wordInfo == null || wordInfo.Word == null || CurrentPosition.CharacterIndex != wordInfo.Word.Length)
                return false;

            BlockInfo blockInfo = CurrentBlockInfo;

            // At that slot, the last word of a block always ends a line.
            if (blockInfo != null && CurrentPosition.WordIndex == (blockInfo.Words.Count - 1))
                return true;

            if (wordInfo != null && !wordInfo.WordRect.IsEmpty)
            {
                DocumentNavigator navigator = new DocumentNavigator(_documentStructure, CurrentPosition);
                if (navigator.MoveToNextWord())
                {
                    // If this is the start of a block we don't need to check any further
                    if (navigator.CurrentPosition.BlockIndex != CurrentPosition.BlockIndex)
                        return true;

                    WordInfo nextWordInfo = navigator.CurrentWordInfo;

                    if (nextWordInfo != null && !nextWordInfo.WordRect.IsEmpty)
                    {
                        Rect currentWordRect = wordInfo.WordRect;
                        Rect nextWordRect = nextWordInfo.WordRect;

                        // True when the next word is not further right or lies on a different row.
                        return (currentWordRect.Left >= nextWordRect.Left ||
                            currentWordRect.Top > nextWordRect.Bottom ||
                            currentWordRect.Bottom < nextWordRect.Top);
                    }
                }
            }

            return false;
        }

        private bool MoveToNextValidWordPosition()
        {
            TextPosition previousPosition = CurrentPosition;
            // Takes a raw step that ignores layout: next word in the block, else the first word of
            // the next block, else the first word of the next part that has blocks. Example: from
            // the last word of part 2, with part 3 empty and part 4 populated, the result is
            // (4,0,0,0). If no populated part follows, the position is restored and false is
            // returned.
            PartInfo partInfo = CurrentPartInfo;

            if (partInfo != null)
            {
                if (CurrentPosition.BlockIndex < partInfo.Blocks.Count &&
                    CurrentPosition.WordIndex < (partInfo.Blocks[CurrentPosition.BlockIndex].Words.Count - 1))
                {
                    CurrentPosition = new TextPosition(CurrentPosition.PartIndex, CurrentPosition.BlockIndex, CurrentPosition.WordIndex + 1, 0);
                }
                else if (CurrentPosition.BlockIndex < (partInfo.Blocks.Count - 1))
                {
                    CurrentPosition = new TextPosition(CurrentPosition.PartIndex, CurrentPosition.BlockIndex + 1, 0, 0);
                }
                else
                {
                    int partIndex = CurrentPosition.PartIndex + 1;
                    partInfo = _documentStructure.GetPartInfo(partIndex);

                    // The loop stops one short of PartCount, so the check below rejects the final
                    // part when it also has no blocks.
                    while (partIndex < _documentStructure.PartCount - 1 &&
                        partInfo != null && partInfo.Blocks.Count == 0)
                    {
                        partIndex++;
                        partInfo = _documentStructure.GetPartInfo(partIndex);
                    }

                    if (partIndex >= _documentStructure.PartCount || partInfo == null || partInfo.Blocks.Count == 0)
                    {
                        CurrentPosition = previousPosition;
                        return false;
                    }

                    CurrentPosition = new TextPosition(partIndex, 0, 0, 0);
                }
            }

            return CurrentPosition != previousPosition;
        }

        /// <summary>
        /// Returns the first valid word position on a word boundary.
        /// </summary>
        /// <param name="start">where start</param>
        /// <param name="end">will look no further than, but can equal</param>
        private TextPosition GetFirstNonemptyWordPosition(TextPosition start, TextPosition end)
        {
            // If the word at start is laid out, it is used directly. Otherwise the probe steps
            // forward to the next laid-out word.
            DocumentNavigator navigator = new DocumentNavigator(_documentStructure, start);

            WordInfo wordInfo = navigator.CurrentWordInfo;
            if (wordInfo != null && (!wordInfo.WordRect.IsEmpty || navigator.MoveToNextWord()))
            {
                // A found word counts only if it lies before end. With a valid end, anything at or
                // past it makes end the result, so the cursor never passes the bound. With no end,
                // the probe's position is returned even if no laid-out word was found.
                if (end.IsInvalid || navigator.CurrentPosition < end)
                    return navigator.CurrentPosition;
            }

            // Valid start may be after end
            if (!end.IsValid)
                return navigator.CurrentPosition;
            else
                return end;
        }

        /// <summary>
        /// Returns the last valid word position on a word boundary.
        /// </summary>
        /// <param name="end">where end</param>
        /// <param name="start">will look no further than, but can equal</param>
        private TextPosition GetLastNonemptyWordPosition(TextPosition start, TextPosition end)
        {
            DocumentNavigator navigator = new DocumentNavigator(_documentStructure, end);

            WordInfo wordInfo = navigator.CurrentWordInfo;
            // Operator precedence groups this as (word laid out) or (backward step succeeds), so a
            // missing word also triggers the backward search.
            if (wordInfo != null && !wordInfo.WordRect.IsEmpty || navigator.MoveToPreviousWord())
            {
                // The found word is accepted only when it lies strictly after start. Otherwise
                // start is returned.
                if (start.IsInvalid || navigator.CurrentPosition > start)
                    return navigator.CurrentPosition;
            }

            // Valid end may be before start
            if (!start.IsValid)
                return navigator.CurrentPosition;
            else
                return start;
        }

        private TextPosition GetClosestNonemptyPosition(TextPosition start, TextPosition end, double horizontalPosition)
        {
            DocumentNavigator navigator = new DocumentNavigator(_documentStructure, start);
            // Starting at MaxValue makes the first laid-out word the initial best. If no word is
            // laid out, the result stays Invalid.
            double closestDistance = Double.MaxValue;
            TextPosition closestPosition = TextPosition.Invalid;

            // Walk through all of the words and compare the horiztonal position to determine which
            // one is closest. Keep track of the smallest difference.
            do
            {
                // The do-while examines the start word before any bound check. The walk ends at
                // the first position not before end, or when no further word exists.
                WordInfo wordInfo = navigator.CurrentWordInfo;

                // Only consider valid words
                if (wordInfo != null && !wordInfo.WordRect.IsEmpty)
                {
                    int characterIndex = wordInfo.GetClosestCharacterIndex(horizontalPosition);
                    double wordHorizontalPosition = wordInfo.GetHorizontalPosition(characterIndex);

                    double distance = Math.Abs(wordHorizontalPosition - horizontalPosition);

                    // The strict comparison keeps the earlier word on ties. Example: with a target
                    // of 120, word A's closest character at 110 (distance 10) and word B's at 125
                    // (distance 5), B wins.
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        closestPosition = new TextPosition(navigator.CurrentPosition.PartIndex,
                            navigator.CurrentPosition.BlockIndex, navigator.CurrentPosition.WordIndex, characterIndex);
                    }
                }                
            } while (navigator.MoveToNextWord() && navigator.CurrentPosition < end);

            return closestPosition;
        }
    }
}

/*
 * Lists the word-start positions of a document structure that lie inside a text range, in reading
 * order across parts, blocks and words. WordEnumerable stores only the structure and the range,
 * and it creates a fresh WordEnumerator on each GetEnumerator call, so separate loops do not share
 * a cursor. The enumerator yields the range start first. It then steps word by word, crossing into
 * the next block or into the next part that has blocks, and stops once a step reaches the range
 * end. Positions after the first have character index 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Data.Documents.Navigation
{
    public class WordEnumerable : IEnumerable<TextPosition>
    {
        public IDocumentStructure DocumentStructure { get; private set; }

        public TextRange TextRange { get; private set; }

        public WordEnumerable(IDocumentStructure documentStructure, TextRange textRange)
        {
            DocumentStructure = documentStructure;
            TextRange = textRange;
        }

        public IEnumerator<TextPosition> GetEnumerator()
        {
            return new WordEnumerator(DocumentStructure, TextRange);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class WordEnumerator : IEnumerator<TextPosition>
    {
        /// <summary>
        /// Separates 'not started' from 'finished', since Current is Invalid in both states.
        /// </summary>
        private bool _isBeforeFirstPosition;

        public IDocumentStructure DocumentStructure { get; private set; }

        public TextRange TextRange { get; private set; }

        public TextPosition Current { get; private set; }

        object IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }

        public WordEnumerator(IDocumentStructure documentStructure)
        {
            DocumentStructure = documentStructure;
            // Covers the whole document. Because the end is exclusive, a step that reaches the
            // last position itself ends the walk.
            TextRange = new TextRange(new TextPosition(0, 0, 0, 0), DocumentStructureHelper.GetLastPosition(documentStructure));

            Reset();
        }

        public WordEnumerator(IDocumentStructure documentStructure, TextRange textRange)
        {
            DocumentStructure = documentStructure;
            TextRange = textRange;

            Reset();
        }

        public void Reset()
        {
            _isBeforeFirstPosition = true;
            Current = TextPosition.Invalid;
        }

        public bool MoveNext()
        {
            // Dispose sets the structure to null, and this check is how use after disposal is
            // detected.
            if (DocumentStructure == null)
                throw new InvalidOperationException("Enumerator has already been disposed.");

            if (_isBeforeFirstPosition)
            {
                _isBeforeFirstPosition = false;
                // The start is yielded without checking that a word exists there. A range flagged
                // invalid or degenerate yields nothing.
                Current = (!TextRange.IsInvalid && !TextRange.IsDegenerate) ? TextRange.Start : TextPosition.Invalid;
                return Current.IsValid;
            }
            
            if (Current.IsInvalid) return false;

            TextPosition nextPosition = TextPosition.Invalid;
            PartInfo partInfo = DocumentStructure.GetPartInfo(Current.PartIndex);

            if (partInfo != null)
            {
                // Example: at (2,1,4,0) in a block of five words, index 4 is the last word, so the
                // next block gives (2,2,0,0).
                if (Current.WordIndex < partInfo.Blocks[Current.BlockIndex].Words.Count - 1)
                {
                    nextPosition = new TextPosition(Current.PartIndex, Current.BlockIndex,
                        Current.WordIndex + 1, 0);
                }
                else if (Current.BlockIndex < partInfo.Blocks.Count - 1)
                {
                    nextPosition = new TextPosition(Current.PartIndex, Current.BlockIndex + 1, 0, 0);
                }
                else
                {
                    int partIndex = Current.PartIndex + 1;

                    partInfo = DocumentStructure.GetPartInfo(partIndex);

                    // Parts with no blocks are skipped. Once GetPartInfo returns null,
                    // nextPosition stays Invalid and the enumeration ends.
                    while (partInfo != null)
                    {
                        if (partInfo.Blocks.Count > 0)
                        {
                            nextPosition = new TextPosition(partIndex, 0, 0, 0);
                            break;
                        }
                        else
                        {
                            partIndex++;
                            partInfo = DocumentStructure.GetPartInfo(partIndex);
                        }
                    }
                }
            }

            // End is exclusive. Once Current is Invalid, every later call returns false.
            if (nextPosition >= TextRange.End)                                                    
                nextPosition = TextPosition.Invalid;

            Current = nextPosition;
            return nextPosition.IsValid;
        }

        public void Dispose()
        {
            DocumentStructure = null;
            TextRange = TextRange.Invalid;
            Current = TextPosition.Invalid;
        }
    }
}

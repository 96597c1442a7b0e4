using System.Collections.Generic;
using System.Linq;
using TORVALIX.Data.Documents.Structure;
using TORVALIX.Messaging;
using Microsoft.Practices.ServiceLocation;

namespace TORVALIX.Data.Documents.Settings
{
    /// <summary>
    /// Highlights and notes for one book. Items with a Note are never merged, split or erased by
    /// the highlight logic below.
    /// </summary>
    public class AnnotationCollection : BookLocationCollection<AnnotationInfo>
    {
        private readonly IEventAggregator _eventAggregator;

        public AnnotationCollection()
        {
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
        }

        /// <summary>
        /// Each insertion prunes note-less items with an invalid range, including the one just
        /// added if its range is invalid.
        /// </summary>
        protected override void InsertItem(int index, AnnotationInfo item)
        {
            base.InsertItem(index, item);
            RemoveDeadAnnotations();
        }
        /// <summary>
        /// Order matters: overlaps are merged or trimmed first. A transparent item then removes any
        /// note-less highlight on its page that still shares words with it (trimmed pieces only
        /// touch it), and removes itself too, so it acts as an eraser and is never kept.
        /// </summary>
        public void MergeHighlight(AnnotationInfo item)
        {
            if (item.Note != null)
                return;
            
            if (OverlapsWithExistingHighlights(item))
                MergeHighlights(item);

            if (item.Color.Equals(System.Windows.Media.Colors.Transparent))
            {

                var intersectingHighlights = Items.Where(info => info.PageIndex.Equals(item.PageIndex)
                                         && !info.Equals(item)
                                         && info.Note == null
                                         && !TextRange.Intersection(item.TextRange, info.TextRange).IsDegenerate)
                                         .ToList();
                intersectingHighlights.ForEach(highlight => Remove(highlight));
                // Collection removal compares by Created (AnnotationInfo.Equals), not by
                // reference.
                Remove(item);
            }
            
        }

        /// <summary>
        /// An invalid range never overlaps anything. Uses the same filter as MergeHighlights, so
        /// the two always agree.
        /// </summary>
        protected bool OverlapsWithExistingHighlights(AnnotationInfo item)
        {
           if (item.TextRange.IsInvalid) return false;

           var overlapping = Items.Where(info => info.PageIndex.Equals(item.PageIndex)
                                          && !info.Equals(item)
                                          && info.Note == null
                                          && item.TextRange.Intersects(info.TextRange));
           return overlapping.Any();
        }

        protected void MergeHighlights(AnnotationInfo item)
        {
            var overlappingList = Items.Where(info => info.PageIndex.Equals(item.PageIndex)
                                          && !info.Equals(item)
                                          && info.Note == null
                                          && item.TextRange.Intersects(info.TextRange))
                                          .ToList();
            // Same-colour merging runs first and widens item's range. SeparateDifferent then trims
            // against the widened range.
            var overlappingSame = overlappingList.Where(info => info.Color == item.Color);
            var overlappingDiff = overlappingList.Where(info => info.Color != item.Color);

            MergeSame(item, overlappingSame.ToList());
            SeparateDifferent(item, overlappingDiff.ToList());
        }

        /// <summary>
        /// For each different-colour highlight: it is dropped if item covers it. It is
        /// split in two if it strictly covers item. Otherwise the end that item overlaps is cut
        /// off. Ranges end before their End word, so the cut pieces end or start where item
        /// starts or ends. Text is cut by space-separated words, so each word index is assumed to
        /// be one word of Text.
        /// </summary>
        private void SeparateDifferent(AnnotationInfo item, List<AnnotationInfo> overlappingDiff)
        {
            if (overlappingDiff.Count == 0)
                return;
            var deleteList = overlappingDiff.Where(info => item.TextRange.Contains(info.TextRange)).ToList();

            overlappingDiff.RemoveAll(m => deleteList.Contains(m));
            foreach (var annot in overlappingDiff)
            {
                var originalText = annot.Text;

                TextPosition updateStart;
                if (IsCompletelyOverlapping(annot, item))
                {
                    // The clone is the first half and gets a Created that no other item has, so
                    // the two halves do not compare equal. Items.Add and Items.Remove write to
                    // the inner list and do not pass through InsertItem.
                    AnnotationInfo oldAnnot = annot.Clone();
                    oldAnnot.Created = Items.Max(info => info.Created).AddTicks(1);
                    var newAnnot = annot;
                    updateStart = new TextPosition(item.TextRange.Start.PartIndex, item.TextRange.Start.BlockIndex,
                                                   item.TextRange.Start.WordIndex, 0);
                    oldAnnot.TextRange = new TextRange(oldAnnot.TextRange.Start, updateStart);
                    // Example: annot covers words 3 to 10 (range 3..11) and item words 5 and 6
                    // (5..7). The first part becomes 3..5 and takes 5-3 = 2 words.
                    oldAnnot.Text = string.Join(" ", originalText.Split(new[] {' '}, System.StringSplitOptions.RemoveEmptyEntries)
                                          .Take(item.TextRange.Start.WordIndex - oldAnnot.TextRange.Start.WordIndex)
                                          .ToArray());
              
                    Items.Add(oldAnnot);
                    updateStart = new TextPosition(item.TextRange.End.PartIndex, item.TextRange.End.BlockIndex,
                                                   item.TextRange.End.WordIndex, 0);
                    newAnnot.TextRange = new TextRange(updateStart, newAnnot.TextRange.End);
                    // oldAnnot kept annot's original start. Continuing the example: index = 7-3
                    // = 4, so the second part is 7..11 and skips 4 words.
                    var index = item.TextRange.End.WordIndex - oldAnnot.TextRange.Start.WordIndex;
                    newAnnot.Text = string.Join(" ", originalText.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)
                                                 .Skip(index).ToArray());
                    _eventAggregator.Publish(new InvalidateHighlightMessage(oldAnnot));
                    _eventAggregator.Publish(new InvalidateHighlightMessage(newAnnot));
                }
                else if (item.TextRange.End < annot.TextRange.End && item.TextRange.End >= annot.TextRange.Start)
                {
                    // Example: annot 3..11 and item 1..6. index = 6-3 = 3, so annot becomes
                    // 6..11 and drops its first 3 words.
                    var index = item.TextRange.End.WordIndex - annot.TextRange.Start.WordIndex;
                    updateStart = new TextPosition(item.TextRange.End.PartIndex, item.TextRange.End.BlockIndex,
                                                   item.TextRange.End.WordIndex, 0);
                    annot.TextRange = new TextRange(updateStart, annot.TextRange.End);
                    annot.Text = string.Join(" ", originalText.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)
                              .Skip(index).ToArray());
                    _eventAggregator.Publish(new InvalidateHighlightMessage(annot));

                }
                else if (item.TextRange.Start > annot.TextRange.Start && item.TextRange.Start <= annot.TextRange.End)
                {
                    updateStart = new TextPosition(item.TextRange.Start.PartIndex, item.TextRange.Start.BlockIndex,
                                                   item.TextRange.Start.WordIndex, 0);
                    annot.TextRange = new TextRange(annot.TextRange.Start, updateStart);
                    // annot's start is unchanged at this point. Example: annot 3..11 and item
                    // 7..12 gives 3..7, taking 7-3 = 4 words.
                    annot.Text = string.Join(" ",
                                             originalText.Split(new[] {' '}, System.StringSplitOptions.RemoveEmptyEntries)
                                                         .Take(item.TextRange.Start.WordIndex -
                                                               annot.TextRange.Start.WordIndex)
                                                         .ToArray());
                    _eventAggregator.Publish(new InvalidateHighlightMessage(annot));
                }
            }
            // Deleted only after the loop, so the list being iterated is never modified.
            foreach( var a in deleteList)
                Items.Remove(a);
        }

        /// <summary>
        /// Item absorbs the union of all same-colour ranges and their words: the earlier one's
        /// words, then the later one's words past the earlier one's end (word indices as in
        /// SeparateDifferent). The absorbed highlights are then removed.
        /// </summary>
        private void MergeSame(AnnotationInfo item, List<AnnotationInfo> overlappingSame)
        {
            if (overlappingSame.Count == 0) return;

            foreach (var annot in overlappingSame)
            {
                var first = annot.TextRange.Start < item.TextRange.Start ? annot : item;
                var last = annot.TextRange.Start < item.TextRange.Start ? item : annot;
                if (last.TextRange.End > first.TextRange.End)
                {
                    item.Text = string.Join(" ", first.Text.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)
                        .Concat(last.Text.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)
                                    .Skip(first.TextRange.End.WordIndex - last.TextRange.Start.WordIndex))
                        .ToArray());
                }
                else
                {
                    item.Text = first.Text;
                }
                item.TextRange = TextRange.Union(item.TextRange, annot.TextRange);
            }
            _eventAggregator.Publish(new InvalidateHighlightMessage(item));

            foreach (var annot in overlappingSame)
            {
                Items.Remove(annot);
            }
        }

        /// <summary>
        /// Notes are kept even when their range is invalid.
        /// </summary>
        protected void RemoveDeadAnnotations()
        {
            AnnotationInfo[] deadItems = Items.Where(info => info.Note == null && info.TextRange.IsInvalid).ToArray();
            foreach (AnnotationInfo item in deadItems)
                Items.Remove(item);
        }

        /// <summary>
        /// True only when newHighlight lies inside originalHighlight and shares neither its start
        /// nor its end. A range touching either edge is not split.
        /// </summary>
        private static bool IsCompletelyOverlapping(AnnotationInfo originalHighlight, AnnotationInfo newHighlight)
        {
            return originalHighlight.TextRange.Contains(newHighlight.TextRange) &&
                   (originalHighlight.TextRange.Start != newHighlight.TextRange.Start &&
                    originalHighlight.TextRange.End != newHighlight.TextRange.End);
        }
    }
}

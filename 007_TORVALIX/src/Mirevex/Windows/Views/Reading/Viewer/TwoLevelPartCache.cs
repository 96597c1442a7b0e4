/*
 * Adds a small first level to the part cache. This level holds frozen WriteableBitmap copies of
 * the pages with the highest rendering priority, and GetPageBitmap serves only these copies.
 * Rendering a page marks it stale and rebuilds the level, and so does a priority change.
 * Repaginating a part drops that part's copies, and clearing the cache or opening a document
 * empties the level. The dictionary is read and changed only under the inherited SyncLock, and
 * UpdateWriteableBitmap relies on its caller already holding that lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using TORVALIX.Data.Documents.Rendering;
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Viewer
{
    public sealed class TwoLevelPartCache : PartCache
    {
        #region Constants

        /// <summary>
        /// Six pages by default. LevelOneCachSizeInPages can be changed, and each rebuild reads its
        /// current value.
        /// </summary>
        private const int _defaultLevelOneCacheSizeInPages = 6;

        #endregion

        #region Construction

        public TwoLevelPartCache()
        {
            LevelOneCachSizeInPages = _defaultLevelOneCacheSizeInPages;
        }
        #endregion
        
        #region Properties

        public int LevelOneCachSizeInPages { get; set; }

        #endregion
        
        #region Member Variables

        private Dictionary<PageReference, WriteableBitmap> _pageBitmapDictionary = new Dictionary<PageReference, WriteableBitmap>();

        /// <summary>
        /// Pages rendered again since their copy was made. A stale page gets a fresh copy even when
        /// its size is unchanged, or loses its copy if the base cache has no bitmap for it.
        /// </summary>
        private HashSet<PageReference> _stalePageReferences = new HashSet<PageReference>();
        
        #endregion

        /// <summary>
        /// Returns null for any page outside the first level, even if the base cache holds a bitmap
        /// for it.
        /// </summary>
        public override BitmapSource GetPageBitmap(PageReference pageReference)
        {
            WriteableBitmap pageBitmap = null;

            lock (SyncLock)
            {
                _pageBitmapDictionary.TryGetValue(pageReference, out pageBitmap);
            }

            return pageBitmap;
        }

        public override void Clear(bool clearPagination)
        {
            lock (SyncLock)
            {
                _pageBitmapDictionary.Clear();

                _stalePageReferences.Clear();
            }

            base.Clear(clearPagination);
        }

        protected override void OnDocumentOpened()
        {
            lock (SyncLock)
            {
                _pageBitmapDictionary.Clear();

                _stalePageReferences.Clear();
            }

            base.OnDocumentOpened();
        }
        
        protected override void OnPageRendered(int partIndex, int pageWithinPart)
        {
            PageReference pageReference = new PageReference(partIndex, pageWithinPart);

            // Marking the page stale before the rebuild forces the new pixels to be copied, even
            // when the old copy has the same size.
            _stalePageReferences.Add(pageReference);

            UpdateDictionary();

            base.OnPageRendered(partIndex, pageWithinPart);
        }

        protected override void OnPartPaginated(int partIndex, int partPageCount, Size paginatedPageSize, double paginatedScale, FlowRenderingSettings flowRenderingSettings)
        {
            lock (SyncLock)
            {
                // After repagination a page number within the part no longer points to the same
                // content, so every copy for that part is removed. ToArray takes a snapshot of the
                // keys before removal.
                PageReference[] allExistingPageReferences = _pageBitmapDictionary.Keys.Where(pageReference => pageReference.PartIndex == partIndex).ToArray();

                foreach (PageReference existingPageReference in allExistingPageReferences)
                {
                    _pageBitmapDictionary.Remove(existingPageReference);
                }
            }

            base.OnPartPaginated(partIndex, partPageCount, paginatedPageSize, paginatedScale, flowRenderingSettings);
        }

        protected override void OnPrioritiesChanged()
        {
            UpdateDictionary();

            base.OnPrioritiesChanged();
        }

        private void UpdateDictionary()
        {
            lock (SyncLock)
            {
                // Null parts and parts without page items add nothing. Example with the default
                // size: of ten page items, the six with the highest priority are kept, a copy of
                // the seventh is removed below, and the six are refreshed.
                IEnumerable<PageCacheItem> allPageCacheItems = _partCacheItems.SelectMany(item => item != null && item.PageCacheItems != null ? item.PageCacheItems : Enumerable.Empty<PageCacheItem>());

                IEnumerable<PageCacheItem> orderedPageCacheItems = allPageCacheItems.OrderByDescending(item => item.RenderingPriority);
                
                PageCacheItem[] levelOneCacheItems = orderedPageCacheItems.Take(LevelOneCachSizeInPages).ToArray();
                
                // If there are no page items at all, the dictionary is left as it is rather than
                // emptied.
                if (levelOneCacheItems.Length > 0)
                {
                    // remove any existing entries that do not correspond to cache items
                    PageReference[] allExistingPageReferences = _pageBitmapDictionary.Keys.ToArray();
                    
                    foreach (PageReference existingPageReference in allExistingPageReferences)
                    {
                        if (!levelOneCacheItems.Any(item => item.PartIndex == existingPageReference.PartIndex &&
                                                            item.PageWithinPart == existingPageReference.PageWithinPart))
                        {
                            _pageBitmapDictionary.Remove(existingPageReference);
                        }
                    }

                    // update all entries
                    foreach (PageCacheItem item in levelOneCacheItems)
                    {
                        UpdateWriteableBitmap(new PageReference(item.PartIndex, item.PageWithinPart));
                    }
                }
            }
        }

        /// <summary>
        /// A new copy is made when the page is stale, has no copy yet, or differs in pixel size
        /// from the base bitmap. Otherwise the existing frozen copy is kept.
        /// </summary>
        private void UpdateWriteableBitmap(PageReference pageReference)
        {
            WriteableBitmap pageBitmap = null;

            bool pageBitmapExists = _pageBitmapDictionary.TryGetValue(pageReference, out pageBitmap);

            bool isPageStale = _stalePageReferences.Contains(pageReference);

            try
            {
                BitmapSource writePageBitmap = base.GetPageBitmap(pageReference);
            
                if (writePageBitmap != null)
                {
                    bool needsNewBitmap = isPageStale || !pageBitmapExists || pageBitmap.PixelWidth != writePageBitmap.PixelWidth || pageBitmap.PixelHeight != writePageBitmap.PixelHeight;
                
                    if (needsNewBitmap)
                    {
                        Int32Rect pageRect = new Int32Rect(0, 0, writePageBitmap.PixelWidth, writePageBitmap.PixelHeight);

                        // The buffer size given to CopyPixels is stride times height. For example,
                        // 800 by 1000 Bgra32 pixels with a 3200-byte stride gives 3,200,000 bytes.
                        pageBitmap = new WriteableBitmap(writePageBitmap.PixelWidth, writePageBitmap.PixelHeight, 96f, 96.0f, System.Windows.Media.PixelFormats.Bgra32, null);

                        pageBitmap.Lock();

                        writePageBitmap.CopyPixels(pageRect, pageBitmap.BackBuffer, pageBitmap.BackBufferStride * writePageBitmap.PixelHeight, pageBitmap.BackBufferStride);

                        pageBitmap.AddDirtyRect(pageRect);

                        pageBitmap.Unlock();

                        // Freezing makes the copy read-only, so GetPageBitmap can hand it to other
                        // threads.
                        pageBitmap.Freeze();

                        _pageBitmapDictionary[pageReference] = pageBitmap;

                        if (isPageStale)
                        {
                            _stalePageReferences.Remove(pageReference);
                        }
                    }
                }
                else if (isPageStale)
                {
                    _pageBitmapDictionary.Remove(pageReference);

                    _stalePageReferences.Remove(pageReference);
                }
            }
            catch (OutOfMemoryException)
            {
                // do nothing
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // do nothing
            }
        }
    }
}

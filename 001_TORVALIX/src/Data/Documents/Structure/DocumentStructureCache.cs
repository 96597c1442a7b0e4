using System.Collections.Generic;
using System.Windows;
using TORVALIX.Data.Documents.Rendering;
using TORVALIX.Data.Documents.Settings;

namespace TORVALIX.Data.Documents.Structure
{
    /// <summary>
    /// This class is meant to wrap an instance of IDocumentStructure in order to provide a thread safe method of accessing the 'current'
    /// version of this document structure. The reason for this class is due to pagination of parts happening in a background thread so the
    /// document structure needs to be rebuilt as the pagination completes.  We can't modify the IDocumentStructure currently being used since
    /// it breaks the threading contract for these documents, instead we create a new instance of IDocumentStructure and produce a new one of
    /// these wrapper instances with that the new update document structure, then update the document structure provider which contains the latest
    /// document structure.
    /// 
    /// Pretty sure that the latest document structure should be completely up to date, but as a fall back we maintain the internal IDocumentStructure that
    /// this instance was created with.  
    /// </summary>
    public class DocumentStructureCache : IDocumentStructure, IPageLabeler
    {
        /// <summary>
        /// The wrapped structure. Pagination, anchors, the table of contents and the extensions all
        /// go through it.
        /// </summary>
        private IDocumentStructure _internalDocumentStructure;
        /// <summary>
        /// The part infos that readers see. Only Update replaces entries, and InvalidatePagination
        /// sets them to null. The array length fixes PartCount.
        /// </summary>
        private PartInfo[] _partInfos;

        /// <summary>
        /// Part infos produced by PaginatePart wait here until Update publishes them. A second
        /// pagination of the same part replaces the waiting entry.
        /// </summary>
        private Dictionary<int, PartInfo> _newPartInfos = new Dictionary<int, PartInfo>();
        private object _syncLock = new object();

        #region IDocumentStructure implementation
        public BookLocationCollection<TableOfContentsEntry> TableOfContents
        {
            get { return _internalDocumentStructure.TableOfContents; }
        }

        public int PartCount
        {
            get { return _partInfos.Length; }
        }

        public bool DoesPaginationChange
        {
            get { return _internalDocumentStructure.DoesPaginationChange; }
        }

        public IAudioExtensions AudioExtensions
        {
            get { return _internalDocumentStructure.AudioExtensions; }
        }

        public IReadLogicExtensions ReadLogicExtensions
        {
            get { return _internalDocumentStructure.ReadLogicExtensions; }
        }
        #endregion

        #region Constructors
        public DocumentStructureCache(IDocumentStructure documentStructure)
        {
            _internalDocumentStructure = documentStructure;
            // Snapshot of every part taken at construction, so readers see a complete structure
            // from the start.
            _partInfos = new PartInfo[documentStructure.PartCount];

            for (int i = 0; i < documentStructure.PartCount; i++)
            {
                _partInfos[i] = documentStructure.GetPartInfo(i);
            }
        }
        #endregion

        #region Public Methods
        public int GetPartPageCount(int partIndex)
        {
            PartInfo partInfo = GetPartInfo(partIndex);
            // Returns 0 for an index out of range and for an invalidated part. IsPartPaginated
            // treats both as not yet paginated.
            return partInfo == null ? 0 : partInfo.PageCount;
        }

        public PartInfo GetPartInfo(int partIndex)
        {
            if (partIndex < 0 || partIndex >= _partInfos.Length)
                return null;

            return _partInfos[partIndex];
        }

        /// <summary>
        /// Clears both the pending and the visible info under the lock, so a later Update cannot
        /// bring back the old pages of this part.
        /// </summary>
        public void InvalidatePagination(int partIndex)
        {
            lock (_syncLock)
            {
                _internalDocumentStructure.InvalidatePagination(partIndex);

                _newPartInfos.Remove(partIndex);

                _partInfos[partIndex] = null;
            }
        }

        public int PaginatePart(int partIndex, Size preferredPageSize, double outputScale, FlowRenderingSettings flowRenderingSettings)
        {
            // Layout runs outside the lock, so readers and other calls are not blocked while it
            // works. Only recording the result takes the lock.
            int result = _internalDocumentStructure.PaginatePart(partIndex, preferredPageSize, outputScale, flowRenderingSettings);

            lock (_syncLock)
            {
                PartInfo newPartInfo = _internalDocumentStructure.GetPartInfo(partIndex);

                _newPartInfos[partIndex] = newPartInfo;
            }

            return result;
        }

        public TextPosition GetAnchorPosition(int partIndex, string anchorId)
        {
            return _internalDocumentStructure.GetAnchorPosition(partIndex, anchorId);
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Copies every pending part info into the visible snapshot, then clears the pending set.
        /// Parts with no pending entry keep their current info.
        /// </summary>
        public void Update()
        {
            lock (_syncLock)
            {
                foreach (KeyValuePair<int, PartInfo> newInfo in _newPartInfos)
                {
                    int partIndex = newInfo.Key;
                    PartInfo info = newInfo.Value;

                    _partInfos[partIndex] = info;
                }

                _newPartInfos.Clear();
            }
        }

        #endregion


        #region Implementation of IPageLabeler

        public string GetPageLabel(int pageIndex)
        {
            // If document has custom page labels, display this instead of the raw index. 

            IPageLabeler labels = _internalDocumentStructure as IPageLabeler;

            if (labels != null)
                return ((IPageLabeler)_internalDocumentStructure).GetPageLabel(pageIndex);

     
            // One-based fallback label: page index 0 is shown as "1".
            return (pageIndex + 1).ToString();
        }

        #endregion
    }
}

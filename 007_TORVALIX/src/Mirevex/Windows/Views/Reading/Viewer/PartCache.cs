/*
 * Keeps a per-part, per-page cache of a document's pagination and rendered page bitmaps, filled by
 * one STA worker thread that Open starts. The worker loop in Update opens any newly requested
 * document and recomputes a memory limit. It then takes either the highest-priority part needing
 * pagination or the highest-priority page needing rendering, preferring pagination on ties, and
 * idles when neither remains. UI-side readers and priority setters share _syncLock with the
 * worker, and BeginPriorityUpdates/EndPriorityUpdates hold it across a batch so the worker cannot
 * pick work from half-updated priorities. Rendering evicts the lowest-priority rendered pages when
 * tracked memory would exceed the limit, and static gates let outside code pause the worker
 * between passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TORVALIX.Mirevex.Windows.Views.Messaging;
using TORVALIX.Data.Documents.Access;
using TORVALIX.Data.Documents.Rendering;
using TORVALIX.Data.Documents.Structure;
using TORVALIX.Messaging;
using TORVALIX.Models;
using Microsoft.Practices.ServiceLocation;
using Microsoft.VisualBasic.Devices;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Viewer
{
	/// <summary>
	/// Disposal only flags the worker to stop; the worker itself closes the document and clears the
	/// cache when its loop exits.
	/// </summary>
	public class PartCache : IDisposable
	{
		#region Constants
		private const long _oneMegabyte = 0x100000;
		private const long _oneGigabyte = 0x40000000;
		/// <summary>
		/// 50 MiB; UpdateMemoryLimit never lets the limit fall below this, even when the machine or
		/// process reports less headroom.
		/// </summary>
		private const long _defaultMinimumMemoryLimit = 52428800;
		/// <summary>
		/// 1 GiB of process virtual memory; UpdateMemoryLimit subtracts the process's current
		/// virtual size from it.
		/// </summary>
		private const long _processVirtualMemoryLimit = 0x40000000;
		/// <summary>
		/// Share of total physical memory that the process, excluding cached pages, may use; 0.6 of
		/// 8 GiB allows about 4.8 GiB.
		/// </summary>
		private const double _defaultFractionOfPhysicalMemory = 0.6;
		private const double _defaultOutputScale = 1.0;
		/// <summary>
		/// Milliseconds the worker sleeps per pass when there is nothing to paginate or render.
		/// </summary>
		private const int _idleSleepTime = 200;
		#endregion

		#region Fields
		private readonly IEventAggregator _eventAggregator;
		/// <summary>
		/// Guards _partCacheItems, MemoryConsumed and the page items; the worker takes it per step,
		/// and BeginPriorityUpdates holds it across a whole batch of priority changes.
		/// </summary>
		private readonly object _syncLock;
		private readonly ComputerInfo _computerInfo;
		/// <summary>
		/// Dispatcher of the constructing thread; idle garbage collection is posted to it, and its
		/// shutdown disposes the cache.
		/// </summary>
		private readonly Dispatcher _dispatcher;
		private Thread _workerThread;
		/// <summary>
		/// Pending document set by Open and consumed at the start of the worker's next pass;
		/// cleared in OpenOnWorkerThread's finally whether or not the open succeeds.
		/// </summary>
		private IDocumentAccess _documentAccessToOpen;
		private IDocumentAccess _documentAccess;
		private ThumbnailRenderer _thumbnailRenderer;
		private IPageRenderer _pageRenderer;
		private DocumentStructureCache _documentStructureCache;
		/// <summary>
		/// Set by Dispose to end the worker loop, and reset by the worker after it has closed the
		/// document.
		/// </summary>
		private bool _isStopping;
		/// <summary>
		/// Set whenever bitmaps are dropped; Idle posts one collection to the dispatcher and clears
		/// it.
		/// </summary>
		private bool _needsGarbageCollection;
		/// <summary>
		/// Nesting depth of BeginPriorityUpdates calls; the Set...Priority methods throw while it
		/// is zero or less.
		/// </summary>
		private int _priorityUpdateCount;
		private PageViewType? _preferredViewType;

		/// <summary>
		/// One item per document part, indexed by part index; null until a document has been opened
		/// on the worker.
		/// </summary>
		protected PartCacheItem[] _partCacheItems;
		#endregion

		#region Events
		public event EventHandler DocumentOpened;
		public event EventHandler<ErrorEventArgs> DocumentOpenFailed;
		public event EventHandler<PartPaginatedEventArgs> PartPaginated;
		public event EventHandler PageRendered;
		#endregion

		#region Constructor
		/// <summary>
		/// Must be constructed on the UI thread, since it captures the current dispatcher, whose
		/// shutdown then disposes the cache and stops the worker.
		/// </summary>
		public PartCache()
		{
			_eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
			_syncLock = new object();
			_computerInfo = new ComputerInfo();
			_dispatcher = Dispatcher.CurrentDispatcher;
			_dispatcher.ShutdownStarted += delegate { Dispose(); };

			MinimumMemoryLimit = _defaultMinimumMemoryLimit;
			FractionOfPhysicalMemory = _defaultFractionOfPhysicalMemory;
			OutputScale = _defaultOutputScale;
			FlowRenderingSettings = FlowRenderingSettings.DefaultSettings;
		}
		#endregion

		#region Public properties
		public IDocumentStructure DocumentStructure
		{
			get { return _documentStructureCache; }
		}

		public Size PreferredPageSize { get; set; }

		public double OutputScale { get; set; }

		public FlowRenderingSettings FlowRenderingSettings { get; set; }

		/// <summary>
		/// True only when a document is open and every part has a page array; a document with no
		/// parts counts as complete, because All is true for an empty array.
		/// </summary>
		public bool IsPaginationComplete
		{
			get
			{
				var lockTaken = false;
				var locked = _syncLock;

				try
				{
					Monitor.Enter(locked, ref lockTaken);

					return _partCacheItems != null && _partCacheItems.All(item => item.IsPaginated);
				}
				finally
				{
					if (lockTaken) Monitor.Exit(locked);
				}
			}
		}

		public int PartCount
		{
			get
			{
				var lockTaken = false;
				var locked = _syncLock;

				try
				{
					Monitor.Enter(locked, ref lockTaken);

					return _partCacheItems == null ? 0 : _partCacheItems.Length;
				}
				finally
				{
					if (lockTaken) Monitor.Exit(locked);
				}

			}
		}

		/// <summary>
		/// Unpaginated parts report zero, so the total grows as pagination proceeds: parts with 3
		/// pages, unpaginated, and 5 pages give 8.
		/// </summary>
		public int PageCount
		{
			get
			{
				var lockTaken = false;
				var locked = _syncLock;

				try
				{
					Monitor.Enter(locked, ref lockTaken);

					return _partCacheItems == null ? 0 : _partCacheItems.Sum(item => item.PartPageCount);
				}
				finally
				{
					if (lockTaken) Monitor.Exit(locked);
				}
			}
		}

		/// <summary>
		/// Fixed page size reported by the renderer when the document opened, or null for content
		/// without one or after a failed open.
		/// </summary>
		public Size? PageSize { get; private set; }
		#endregion

		#region Protected properties
		protected object SyncLock
		{
			get { return _syncLock; }
		}
		#endregion

		#region Private properties
		private long MinimumMemoryLimit { get; set; }
		private double FractionOfPhysicalMemory { get; set; }
		/// <summary>
		/// MemoryLimit is recomputed on each worker pass; MemoryConsumed is the running total of
		/// PageMemoryConsumption over rendered pages, adjusted in RenderPage, MakeSpaceForOnePage,
		/// re-pagination and Clear.
		/// </summary>
		private long MemoryLimit { get; set; }
		private long MemoryConsumed { get; set; }
        #endregion

        #region Public methods
		/// <summary>
		/// Only records the request; the worker picks it up on its next pass, closes any current
		/// document and opens the new one, so a second call before then replaces the pending
		/// request. The first call starts the worker on an STA thread.
		/// </summary>
		public void Open(IDocumentAccess documentAccess, PageViewType? preferredViewType)
		{
			_documentAccessToOpen = documentAccess;
			_preferredViewType = preferredViewType;
            // Clears any pending pause, which is static and shared, so the worker does not block
            // at the start of its next pass.
            _pauseRequested = false;
			if (_workerThread == null)
			{
				_workerThread = new Thread(Update);
				_workerThread.SetApartmentState(ApartmentState.STA);
				_workerThread.Start();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Returns false for out-of-range indexes or when no document is open, rather than
		/// throwing.
		/// </summary>
		public bool IsPartPaginated(int partIndex)
		{
			var lockTaken = false;
			var locked = _syncLock;

			try
			{
				Monitor.Enter(locked, ref lockTaken);

				return (_partCacheItems != null &&
					partIndex >= 0 && partIndex < _partCacheItems.Length &&
					_partCacheItems[partIndex].IsPaginated);
			}
			finally
			{
				if (lockTaken) Monitor.Exit(locked);
			}
		}

		/// <summary>
		/// Zero both for unpaginated parts and for out-of-range indexes; IsPartPaginated tells
		/// these apart.
		/// </summary>
		public int GetPartPageCount(int partIndex)
		{
			var lockTaken = false;
			var locked = _syncLock;

			try
			{
				Monitor.Enter(locked, ref lockTaken);

				return (_partCacheItems != null &&
					partIndex >= 0 && partIndex < _partCacheItems.Length) ?
						_partCacheItems[partIndex].PartPageCount : 0;
			}
			finally
			{
				if (lockTaken) Monitor.Exit(locked);
			}
		}

		/// <summary>
		/// Returns null for any reference outside the current pagination; thumbnails are made by
		/// InitializePart at pagination time, so they exist before the full page bitmap is
		/// rendered.
		/// </summary>
		public BitmapSource GetThumbnailBitmap(PageReference pageReference)
		{
			var lockTaken = false;
			var locked = _syncLock;

			try
			{
				Monitor.Enter(locked, ref lockTaken);

				int partIndex = pageReference.PartIndex;
				if (_partCacheItems != null && partIndex >= 0 && partIndex < _partCacheItems.Length)
				{
					var partCacheItem = _partCacheItems[partIndex];
					int pageWithinPart = pageReference.PageWithinPart;
					if (partCacheItem.IsPaginated && pageWithinPart >= 0 && pageWithinPart < partCacheItem.PartPageCount)
					{
						return partCacheItem.PageCacheItems[pageWithinPart].ThumbnailBitmap;
					}
				}
			}
			finally
			{
				if (lockTaken) Monitor.Exit(locked);
			}

			return null;
		}

		/// <summary>
		/// Null while the page is not yet rendered, after MakeSpaceForOnePage evicted it, or for a
		/// reference outside the current pagination.
		/// </summary>
		public virtual BitmapSource GetPageBitmap(PageReference pageReference)
		{
			var lockTaken = false;
			var locked = _syncLock;

			try
			{
				Monitor.Enter(locked, ref lockTaken);

				int partIndex = pageReference.PartIndex;
				if (_partCacheItems != null && partIndex >= 0 && partIndex < _partCacheItems.Length)
				{
					var partCacheItem = _partCacheItems[partIndex];
					int pageWithinPart = pageReference.PageWithinPart;
					if (partCacheItem.IsPaginated && pageWithinPart >= 0 && pageWithinPart < partCacheItem.PartPageCount)
					{
						return partCacheItem.PageCacheItems[pageWithinPart].PageBitmap;
					}
				}
			}
			finally
			{
				if (lockTaken) Monitor.Exit(locked);
			}

			return null;
		}

		/// <summary>
		/// Must be paired with EndPriorityUpdates on the same thread, because the Monitor lock
		/// belongs to the calling thread; nested calls re-enter it, and while it is held the worker
		/// blocks at its next lock.
		/// </summary>
		public void BeginPriorityUpdates()
		{
			if (Interlocked.Increment(ref _priorityUpdateCount) >= 0)
			{
				// Acquire the lock indefinitely to block any background work until we have finished updating priorities
				Monitor.Enter(_syncLock);
			}
		}

		/// <summary>
		/// Higher values are paginated first; Update also compares this value against the best
		/// page's rendering priority.
		/// </summary>
		public void SetPartPaginationPriority(int partIndex, double priority)
		{
			if (_priorityUpdateCount <= 0)
				throw new InvalidOperationException("Must call BeginPriorityUpdates before calling SetPartPaginationPriority.");

			if (partIndex >= 0 && partIndex < _partCacheItems.Length)
			{
				_partCacheItems[partIndex].PaginationPriority = priority;
			}
		}

		/// <summary>
		/// Kept only for pages of already paginated parts; a reference into an unpaginated part is
		/// dropped, so callers set it again after PartPaginated.
		/// </summary>
		public void SetPageRenderingPriority(PageReference pageReference, double priority)
		{
			if (_priorityUpdateCount <= 0)
				throw new InvalidOperationException("Must call BeginPriorityUpdates before calling SetPageRenderingPriority.");
			if (pageReference.IsValid)
			{
				int partIndex = pageReference.PartIndex;
				if (partIndex < _partCacheItems.Length)
				{
					PartCacheItem partCacheItem = _partCacheItems[partIndex];
					if (partCacheItem.IsPaginated && pageReference.PageWithinPart < partCacheItem.PartPageCount)
					{
						partCacheItem.PageCacheItems[pageReference.PageWithinPart].RenderingPriority = priority;
					}
				}
			}
		}

		/// <summary>
		/// Releases one level of the lock taken by BeginPriorityUpdates, then calls
		/// OnPrioritiesChanged, which is empty here and can be overridden.
		/// </summary>
		public void EndPriorityUpdates()
		{
			// Release the lock and let background work take place until the next priority udate
			if (Interlocked.Decrement(ref _priorityUpdateCount) >= 0)
			{
				Monitor.Exit(_syncLock);
			}

			OnPrioritiesChanged();
		}

		/// <summary>
		/// Throws a NullReferenceException if no document has been opened, since the structure
		/// cache is created in OpenOnWorkerThread.
		/// </summary>
		public void UpdateDocumentStructure()
		{
			_documentStructureCache.Update();
		}

		/// <summary>
		/// With clearPagination false, only bitmaps are dropped, and page arrays, thumbnails and
		/// priorities stay; with true, page arrays go too and each part is re-paginated on later
		/// passes. MemoryConsumed resets to zero because every bitmap is gone either way.
		/// </summary>
		public virtual void Clear(bool clearPagination)
		{
			var lockTaken = false;
			var locked = _syncLock;

			try
			{
				Monitor.Enter(locked, ref lockTaken);

				if (_partCacheItems != null)
				{
					foreach (PartCacheItem partCacheItem in _partCacheItems)
					{
						partCacheItem.ClearPageCacheItems(clearPagination);
						if (clearPagination && DocumentStructure != null)
						{
							DocumentStructure.InvalidatePagination(partCacheItem.PartIndex);
						}
					}

					MemoryConsumed = 0;
					_needsGarbageCollection = true;

					// One message covers the whole clear, whereas re-pagination in
					// GetHighestPriorityPartToPaginate publishes one message per part index.
					if (clearPagination && !_isStopping)
					{
						_eventAggregator.Publish(new PaginationInvalidatedMessage(-1));
					}
				}
			}
			finally
			{
				if (lockTaken) Monitor.Exit(locked);
			}
		}
		#endregion

		#region Protected methods

		protected virtual void OnDocumentOpened()
		{
			var handler = DocumentOpened;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		protected virtual void OnPartPaginated(int partIndex, int partPageCount, Size paginatedPageSize, double paginatedScale, FlowRenderingSettings flowRenderingSettings)
		{
			// Only a pass cut short by stopping leaves the part unpaginated. Any other count, zero
			// included, gives the part its page array, so a part without pages is not paginated
			// again on every pass. A part already paginated meanwhile has its memory released
			// before being rebuilt.
			if (!_isStopping)
			{
				var partCacheItem = _partCacheItems[partIndex];

				if (partCacheItem.IsPaginated)
				{
					MemoryConsumed -= partCacheItem.PageCacheItems.Sum(item => item.PageMemoryConsumption);
					partCacheItem.ClearPageCacheItems(true);
				}

				// Thumbnails for every new page are rendered here while PaginatePart still holds
				// the lock, so UI reads wait until they finish.
				InitializePart(partCacheItem, partPageCount, paginatedPageSize, paginatedScale, flowRenderingSettings);

				var handler = PartPaginated;
				if (handler != null)
				{
					handler(this, new PartPaginatedEventArgs(partIndex));
				}
			}
		}

		/// <summary>
		/// Raised on the worker thread outside the lock; handlers that touch UI elements need to
		/// marshal to the dispatcher.
		/// </summary>
		protected virtual void OnPageRendered(int partIndex, int pageWithinPart)
		{
			var handler = PageRendered;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		protected virtual void OnPrioritiesChanged()
		{
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Sets the stop flag and aborts any render in progress so the worker leaves its loop; the
		/// document is closed on the worker thread when that loop exits.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Cancel any outstanding rendering task
				if (_pageRenderer != null)
				{
					_pageRenderer.AbortRendering();
				}

				_isStopping = true;
				// Clearing the reference lets a following Open start a fresh worker; the old
				// worker nulls the field at exit only if it still points to itself.
				_workerThread = null;
			}
		}

        /// <summary>
        /// Static, so one pause or resume affects the workers of every PartCache instance; Reset
        /// blocks a worker at the top of its next pass, and Set releases it.
        /// </summary>
        private static ManualResetEvent _renderingGate = new ManualResetEvent(true);
        /// <summary>
        /// Signalled to tell the PauseBackgroundProcessing caller that the worker is not busy or
        /// has stopped.
        /// </summary>
        private static AutoResetEvent pauseRequestorGate = null;
        private static bool _pauseRequested = false;
        /// <summary>
        /// Set by the worker while it paginates or renders and cleared when it goes idle;
        /// PauseBackgroundProcessing reads it to decide whether to wait for the worker.
        /// </summary>
        private static bool bIsProcessing = false;

        /// <summary>
        /// The caller waits on gate. It is set at once when the worker is idle, otherwise by the
        /// worker at its next pass, just before the worker blocks on _renderingGate until
        /// ResumeBackgroundProcessing. In the idle case the worker is not blocked.
        /// </summary>
        public static void PauseBackgroundProcessing(AutoResetEvent gate)
        {
            pauseRequestorGate = gate;
            if (bIsProcessing == false)
            {
                pauseRequestorGate.Set();
            }
            else
            {
                _pauseRequested = true;
                _renderingGate.Reset();
            }
        }

        public static void ResumeBackgroundProcessing()
        {
            _pauseRequested = false;
            _renderingGate.Set();
        }

        
		/// <summary>
		/// Each pass honours a pause, reopens if Open queued a document, then does at most one unit
		/// of work, so a new Open, a stop or new priorities take effect between units. An exception
		/// not raised while stopping publishes an error and ends the loop.
		/// </summary>
		private void Update()
		{
			var isIdle = false;

			while (!_isStopping)
			{
				try
				{
                    // The first pass counts as busy until the idle branch is reached.
                    bIsProcessing = !isIdle;

                    if (_pauseRequested)
                    {
                        pauseRequestorGate.Set();
                        _renderingGate.WaitOne();
                    }
					if (_documentAccessToOpen != null)
					{
						// Closing first releases the old renderer and all cached items before the
						// new document's renderer is created.
						CloseOnWorkerThread();
						OpenOnWorkerThread();
					}

					if (!_isStopping && _pageRenderer != null)
					{
						UpdateMemoryLimit();

						// Copied once per pass so choosing the work and doing it use the same
						// values even if the UI changes them meanwhile.
						Size preferredPageSize = PreferredPageSize;
						double outputScale = OutputScale;
						FlowRenderingSettings flowRenderingSettings = FlowRenderingSettings;
						// This also drops the pages of any part whose page size or settings
						// changed, so it must run before the page search, which then skips those
						// parts.
						PartCacheItem partCacheItemToPaginate = GetHighestPriorityPartToPaginate(preferredPageSize, flowRenderingSettings);
						PageCacheItem pageCacheItemToRender = GetHighestPriorityPageToRender(outputScale, flowRenderingSettings);

						// Pagination wins ties: a part and a page both at priority 5 means the
						// part is paginated first.
						if (partCacheItemToPaginate != null && (pageCacheItemToRender == null || partCacheItemToPaginate.PaginationPriority >= pageCacheItemToRender.RenderingPriority))
						{
							isIdle = false;
							bIsProcessing = true;
							PaginatePart(partCacheItemToPaginate, preferredPageSize, flowRenderingSettings);
                        }
						else if (pageCacheItemToRender != null)
						{
							isIdle = false;
							bIsProcessing = true;
							RenderPage(pageCacheItemToRender, outputScale, flowRenderingSettings);
						}
						else
						{
							if (!isIdle)
							{
                                // Published once per transition into idle, not on every sleeping
                                // pass.
                                _eventAggregator.Publish(new PartCacheLoadingStatus(PartCacheLoadingStatus.PartCacheActions.Idle));

								isIdle = true;
                                bIsProcessing = false;
							}
							Idle();
						}
					}
				}
				catch (Exception error)
				{
					// Errors raised while stopping are ignored, and the loop condition then ends
					// the loop.
					if (!_isStopping)
					{
						_eventAggregator.Publish(new PartCacheErrorMessage(error));
						break;
					}
				}
			}

			{
				var lockTaken = false;
				var locked = _syncLock;

				try
				{
					Monitor.Enter(locked, ref lockTaken);

					// Closing here keeps disposal of the renderer on the worker that created it;
					// the full collection then reclaims the dropped bitmaps.
					CloseOnWorkerThread();

					GC.Collect();
					GC.WaitForPendingFinalizers();
				}
				finally
				{
					if (lockTaken) Monitor.Exit(locked);
				}
			}

			// Reset so the next worker started by Open is not stopped at once.
			_isStopping = false;
			// Only clears the field if no newer worker has been assigned since Dispose nulled it.
			if (_workerThread == Thread.CurrentThread)
			{
				_workerThread = null;
			}
		}

		/// <summary>
		/// Builds the renderer, the structure cache and one empty item per part under the lock. For
		/// content with a fixed page size, it then takes each part's page count straight from the
		/// structure, so those parts need no PaginatePart call.
		/// </summary>
		private void OpenOnWorkerThread()
		{
			try
			{
				{
					var lockTaken = false;
					var locked = _syncLock;

					try
					{
						Monitor.Enter(locked, ref lockTaken);

						_thumbnailRenderer = new ThumbnailRenderer(_documentAccessToOpen);
						_pageRenderer = _documentAccessToOpen.CreatePageRenderer(_preferredViewType);
						_documentStructureCache = new DocumentStructureCache(_pageRenderer.DocumentStructure);
						PageSize = _pageRenderer.PageSize;
						_documentAccess = _documentAccessToOpen;

						int partCount = DocumentStructure.PartCount;
						_partCacheItems = new PartCacheItem[partCount];
						for (int partIndex = 0; partIndex < partCount; ++partIndex)
						{
							_partCacheItems[partIndex] = new PartCacheItem { PartIndex = partIndex };
						}
					}
					finally
					{
						if (lockTaken) Monitor.Exit(locked);
					}
				}

				Size? pageSize = _pageRenderer.PageSize;
				if (pageSize != null)
				{
					var lockTaken = false;
					var locked = _syncLock;

					try
					{
						Monitor.Enter(locked, ref lockTaken);

						// With PreferredPageSize equal to the fixed size, NeedsPagination is false
						// for parts initialized here, so they are not re-paginated unless the size
						// or pagination settings change later.
						PreferredPageSize = pageSize.Value;
						foreach (PartCacheItem partCacheItem in _partCacheItems)
						{
							int partPageCount = DocumentStructure.GetPartPageCount(partCacheItem.PartIndex);
							// Parts reporting zero pages get no page array, so the worker later
							// paginates them through PaginatePart.
							if (partPageCount > 0)
							{
								InitializePart(partCacheItem, partPageCount, PreferredPageSize, OutputScale, FlowRenderingSettings);
							}
						}
					}
					finally
					{
						if (lockTaken) Monitor.Exit(locked);
					}
				}

				OnDocumentOpened();
			}
			catch (Exception error)
			{
				// With _pageRenderer null, Update skips all rendering work. The finally clears
				// _documentAccessToOpen so a failed open is not retried on every pass. A renderer
				// already made is disposed here, on the thread that made it, so it lets go of the
				// web core that the next book needs.
				PageSize = null;
				_documentAccess = null;
				if (_pageRenderer != null)
				{
					_pageRenderer.Dispose();
				}
				_pageRenderer = null;

				var handler = DocumentOpenFailed;
				if (handler != null)
				{
					handler(this, new ErrorEventArgs(error));
				}
				_eventAggregator.Publish(new PartCacheOpenFailedMessage(error));
			}
			finally
			{
				_documentAccessToOpen = null;
			}
		}

		/// <summary>
		/// Replaces the part's page array with fresh, unrendered items and renders a thumbnail at
		/// scale 1.0 for each page synchronously; every caller holds _syncLock.
		/// </summary>
		private void InitializePart(PartCacheItem partCacheItem, int partPageCount, Size paginatedPageSize, double paginatedScale, FlowRenderingSettings flowRenderingSettings)
		{
			partCacheItem.CreatePageCacheItems(paginatedPageSize, paginatedScale, flowRenderingSettings, partPageCount);

			for (int pageWithinPart = 0; pageWithinPart < partPageCount; ++pageWithinPart)
			{
				partCacheItem.PageCacheItems[pageWithinPart].ThumbnailBitmap =
					_thumbnailRenderer.RenderThumbnail(partCacheItem.PartIndex, pageWithinPart, 1.0);
			}
		}

		/// <summary>
		/// Clear takes the lock again inside, which Monitor allows on the same thread; Clear(true)
		/// drops every page array and invalidates pagination in the structure cache.
		/// </summary>
		private void CloseOnWorkerThread()
		{
			var lockTaken = false;
			var locked = _syncLock;

			try
			{
				Monitor.Enter(locked, ref lockTaken);

				if (_pageRenderer != null)
				{
					_pageRenderer.Dispose();
					_pageRenderer = null;
				}
				_documentAccess = null;
				Clear(true);
			}
			finally
			{
				if (lockTaken) Monitor.Exit(locked);
			}
		}

		/// <summary>
		/// MemoryLimit is the smaller of two headrooms, raised to MinimumMemoryLimit. Example: 8
		/// GiB physical, 5 GiB used and 1 GiB of cached pages give appMemory 4 GiB, about 0.8 GiB
		/// below the 4.8 GiB share; a 600 MiB process leaves 424 MiB of the 1 GiB ceiling, so the
		/// limit is 424 MiB.
		/// </summary>
		private void UpdateMemoryLimit()
		{
			// Collect as much as we can - unreferenced bitmaps, etc.
			GC.Collect(1);

			// Compute total consumption for paginated parts
			{
				var lockTaken = false;
				var locked = _syncLock;

				try
				{
					Monitor.Enter(locked, ref lockTaken);

					_partCacheItems.Sum(item =>
						{
							if (item == null || !item.IsPaginated)
								return 0;

							return item.PageCacheItems.Sum(i => i.PageMemoryConsumption);
						});
				}
				finally
				{
					if (lockTaken) Monitor.Exit(locked);
				}
			}

			long physicalMemory = (long)_computerInfo.TotalPhysicalMemory;
			long availableMemory = (long)_computerInfo.AvailablePhysicalMemory;
			// Used memory is machine-wide; subtracting the cache's own consumption leaves what
			// everything else takes.
			long usedMemory = physicalMemory - availableMemory;
			long appMemory = usedMemory - MemoryConsumed;
			long maxAppMemory = (long)Math.Round(FractionOfPhysicalMemory * physicalMemory);
			long appAvailableMemory = Math.Max(0, maxAppMemory - appMemory);

			// Also compute remaining memory in a 1 GB process virtual memory space
			// (normally true only for 32-bit apps on a 64-bit system).
			var process = Process.GetCurrentProcess();
			// Clamped at zero, so a process already past 1 GiB of virtual size falls back to
			// MinimumMemoryLimit.
			long remainingProcessMemory = Math.Max(0, _processVirtualMemoryLimit - process.VirtualMemorySize64);

			long memoryAvailable = remainingProcessMemory;


			long memoryLimit = Math.Min(appAvailableMemory, memoryAvailable);
			memoryLimit = Math.Max(memoryLimit, MinimumMemoryLimit);
			MemoryLimit = memoryLimit;
		}

		/// <summary>
		/// A part that needs pagination but still has pages first has them dropped and its
		/// pagination invalidated, with a message per part. Among the candidates, ties keep the
		/// earliest part, because only a strictly greater priority replaces the current choice.
		/// </summary>
		private PartCacheItem GetHighestPriorityPartToPaginate(Size preferredPageSize, FlowRenderingSettings flowRenderingSettings)
		{
			var lockTaken = false;
			var locked = _syncLock;

			try
			{
				Monitor.Enter(locked, ref lockTaken);
				PartCacheItem highestPriorityPartCacheItem = null;
				if (_partCacheItems != null)
				{
					foreach (PartCacheItem partCacheItem in _partCacheItems)
					{
						if (partCacheItem.NeedsPagination(preferredPageSize, flowRenderingSettings))
						{
							if (partCacheItem.IsPaginated)
							{
								// We are re-paginating; free up any memory.
								MemoryConsumed -= partCacheItem.PageCacheItems.Sum(item => item.PageMemoryConsumption);
								partCacheItem.ClearPageCacheItems(true);
								DocumentStructure.InvalidatePagination(partCacheItem.PartIndex);
								_eventAggregator.Publish(new PaginationInvalidatedMessage(partCacheItem.PartIndex));
							}

							if (highestPriorityPartCacheItem == null || partCacheItem.PaginationPriority > highestPriorityPartCacheItem.PaginationPriority)
							{
								highestPriorityPartCacheItem = partCacheItem;
							}
						}
					}
				}

				return highestPriorityPartCacheItem;
			}
			finally
			{
				if (lockTaken) Monitor.Exit(locked);
			}
		}

		/// <summary>
		/// An unrendered page is returned only when no rendered page exists, when it fits under
		/// MemoryLimit, or when it outranks the lowest-priority rendered page. Otherwise the result
		/// is null, so a priority-1 page never displaces a rendered priority-3 page once memory is
		/// full. Ties keep the earliest page.
		/// </summary>
		private PageCacheItem GetHighestPriorityPageToRender(double outputScale, FlowRenderingSettings flowRenderingSettings)
		{
			var lockTaken = false;
			var locked = _syncLock;

			try
			{
				Monitor.Enter(locked, ref lockTaken);

				PageCacheItem highestPriorityPageCacheItem = null;
				PageCacheItem lowestPriorityRenderedPageCacheItem = null;
				if (_partCacheItems != null)
				{
					foreach (PartCacheItem partCacheItem in _partCacheItems)
					{
						if (partCacheItem.IsPaginated)
						{
							foreach (PageCacheItem pageCacheItem in partCacheItem.PageCacheItems)
							{
								if (pageCacheItem.NeedsRendering(outputScale, flowRenderingSettings))
								{
									if (highestPriorityPageCacheItem == null || pageCacheItem.RenderingPriority > highestPriorityPageCacheItem.RenderingPriority)
									{
										highestPriorityPageCacheItem = pageCacheItem;
									}
								}
								if (pageCacheItem.IsRendered)
								{
									if (lowestPriorityRenderedPageCacheItem == null || pageCacheItem.RenderingPriority < lowestPriorityRenderedPageCacheItem.RenderingPriority)
									{
										lowestPriorityRenderedPageCacheItem = pageCacheItem;
									}
								}
							}
						}
					}
				}

				if (highestPriorityPageCacheItem != null)
				{
					// A rendered page here only needs a new scale or settings, so it skips this
					// check; RenderPage still makes space before rendering it.
					if (highestPriorityPageCacheItem.IsRendered)
					{
						return highestPriorityPageCacheItem;
					}
					else
					{
						// Determine if we need to free up memory needed to render this page
						long pageMemoryConsumption = _pageRenderer.GetPageMemoryConsumption(outputScale);
						if (lowestPriorityRenderedPageCacheItem == null ||
						    MemoryConsumed + pageMemoryConsumption < MemoryLimit ||
						    highestPriorityPageCacheItem.RenderingPriority > lowestPriorityRenderedPageCacheItem.RenderingPriority)
						{
							return highestPriorityPageCacheItem;
						}
					}
				}


				return null;
			}
			finally
			{
				if (lockTaken) Monitor.Exit(locked);
			}
		}

		/// <summary>
		/// The full collection is posted to the UI dispatcher at ApplicationIdle, not run on the
		/// worker, and the flag is cleared so it is posted once per batch of evictions.
		/// </summary>
		private void Idle()
		{
			if (!_isStopping)
			{
				if (_needsGarbageCollection)
				{
					_dispatcher.BeginInvoke(new Action(
						delegate
							{
								// Collect as much as we can - unreferenced bitmaps, etc.
								GC.Collect();
							}),
						DispatcherPriority.ApplicationIdle,
						null);
					_needsGarbageCollection = false;
				}

				Thread.Sleep(_idleSleepTime);
			}
		}

		/// <summary>
		/// Slow pagination runs outside the lock, so the UI can read and set priorities meanwhile;
		/// the result is then recorded under the lock through OnPartPaginated.
		/// </summary>
		private void PaginatePart(PartCacheItem partCacheItem, Size preferredPageSize, FlowRenderingSettings flowRenderingSettings)
		{
			_eventAggregator.Publish(new PaginationStartedMessage(partCacheItem.PartIndex));
			// Read once so the scale passed to pagination matches the one stored on the part.
			double outputScale = OutputScale;

			// Paginate this part. This may take some time.
			int partPageCount = DocumentStructure.PaginatePart(partCacheItem.PartIndex, preferredPageSize, outputScale, flowRenderingSettings);

			// Update cache with paginations results
			{
				var lockTaken = false;
				var locked = _syncLock;

				try
				{
					Monitor.Enter(locked, ref lockTaken);

					OnPartPaginated(partCacheItem.PartIndex, partPageCount, preferredPageSize, outputScale, flowRenderingSettings);
				}
				finally
				{
					if (lockTaken) Monitor.Exit(locked);
				}
			}
		}

		/// <summary>
		/// Makes room first and renders outside the lock, then swaps in the bitmap under the lock
		/// and adjusts MemoryConsumed by the old and new consumption.
		/// </summary>
		private void RenderPage(PageCacheItem pageCacheItem, double outputScale, FlowRenderingSettings flowRenderingSettings)
		{
			long pageMemoryConsumption = _pageRenderer.GetPageMemoryConsumption(outputScale);

			// May need to free up memory used by least-recently-used pages
			MakeSpaceForOnePage(pageMemoryConsumption);

			// Render this page bitmap. This may take some time.
			BitmapSource pageBitmap = null;
			int retries = 0;
			// At most two attempts, with a full collection after an OutOfMemoryException; other
			// exceptions reach Update and end the worker.
			while ((pageBitmap == null) && (retries < 2))
			{
				try
				{
					retries++;
					pageBitmap = _pageRenderer.RenderPage(pageCacheItem.PartIndex, pageCacheItem.PageWithinPart, outputScale, flowRenderingSettings);
				}
				catch (OutOfMemoryException)
				{
					GC.Collect();
					GC.WaitForPendingFinalizers();
					GC.Collect();
				}
			}

			// Update cache with page bitmap
			{
				var lockTaken = false;
				var locked = _syncLock;

				try
				{
					Monitor.Enter(locked, ref lockTaken);

					// Subtracting first keeps a re-rendered page from being counted twice: an 8 MB
					// old and 10 MB new bitmap move the total by +2 MB.
					MemoryConsumed -= pageCacheItem.PageMemoryConsumption;
					if (pageBitmap == null)
					{
						// A failed render stores a null bitmap with zero consumption, leaving the
						// page unrendered so a later pass tries it again.
						pageMemoryConsumption = 0;
					}
					pageCacheItem.SetPageBitmap(pageBitmap, outputScale, flowRenderingSettings, pageMemoryConsumption);
					MemoryConsumed += pageMemoryConsumption;
				}
				finally
				{
					if (lockTaken) Monitor.Exit(locked);
				}
			}

			OnPageRendered(pageCacheItem.PartIndex, pageCacheItem.PageWithinPart);
		}

		/// <summary>
		/// Evicts from the lowest priority up until the page fits or none remain. Example: limit
		/// 100 MB, 96 MB consumed, 10 MB needed, rendered pages of 4 MB at priorities 1, 2 and 7.
		/// Evicting priority 1 leaves 92 + 10 = 102, evicting priority 2 gives 98, and the loop
		/// stops.
		/// </summary>
		private void MakeSpaceForOnePage(long pageMemoryConsumption)
		{
			var lockTaken = false;
			var locked = _syncLock;

			try
			{
				Monitor.Enter(locked, ref lockTaken);

				List<PageCacheItem> renderedPages = new List<PageCacheItem>();
				if (_partCacheItems != null)
				{
					foreach (PartCacheItem partCacheItem in _partCacheItems)
					{
						if (partCacheItem.IsPaginated)
						{
							renderedPages.AddRange(partCacheItem.PageCacheItems.Where(item => item.IsRendered));
						}
					}
				}

				// Order by priority. Keep in mind we won't have enough resources to keep
				// them all. The highest priority pages should remain; the others will
				// need to be re-rendered.
				List<PageCacheItem> orderedRenderedPages = renderedPages.OrderBy(item => item.RenderingPriority).ToList();
				while (orderedRenderedPages.Count > 0 && (MemoryConsumed + pageMemoryConsumption) > MemoryLimit)
				{
					var leastImportantPage = orderedRenderedPages[0];
					MemoryConsumed -= leastImportantPage.PageMemoryConsumption;
					leastImportantPage.ClearPageBitmap();
					orderedRenderedPages.RemoveAt(0);

					_needsGarbageCollection = true;
				}
			}
			finally
			{
				if (lockTaken) Monitor.Exit(locked);
			}
		}

		#endregion
		#region Nested helper classes
		/// <summary>
		/// Per-part record: a null page array means unpaginated, and the page size, scale and
		/// settings it was paginated with decide whether it must be paginated again.
		/// </summary>
		protected class PartCacheItem
		{
			public int PartIndex { get; set; }
			public bool IsPaginated { get { return PageCacheItems != null; } }
			public int PartPageCount { get { return (PageCacheItems != null) ? PageCacheItems.Length : 0; } }
			public PageCacheItem[] PageCacheItems { get; private set; }
			public Size PaginatedPageSize { get; private set; }
			public double PaginatedScale { get; private set; }
			public FlowRenderingSettings FlowRenderingSettings { get; private set; }
			public double PaginationPriority { get; set; }

			/// <summary>
			/// Scale is not part of the test, so changing OutputScale alone triggers no
			/// re-pagination; only page size, or settings that DifferInPaginationSettings reports,
			/// do.
			/// </summary>
			public bool NeedsPagination(Size preferredPageSize, FlowRenderingSettings flowRenderingSettings)
			{
				return (PageCacheItems == null) ||
						(PaginatedPageSize != preferredPageSize) ||
						FlowRenderingSettings.DifferInPaginationSettings(FlowRenderingSettings, flowRenderingSettings);
			}

			/// <summary>
			/// Replaces any existing array without clearing its bitmaps, so callers release old
			/// pages and their memory first.
			/// </summary>
			public void CreatePageCacheItems(Size paginatedPageSize, double paginatedScale, FlowRenderingSettings flowRenderingSettings, int partPageCount)
			{
				PaginatedPageSize = paginatedPageSize;
				PaginatedScale = paginatedScale;
				FlowRenderingSettings = flowRenderingSettings;
				PageCacheItems = new PageCacheItem[partPageCount];
				for (int pageWithinPart = 0; pageWithinPart < partPageCount; ++pageWithinPart)
				{
					PageCacheItems[pageWithinPart] = new PageCacheItem
						{
							PartIndex = PartIndex,
							PageWithinPart = pageWithinPart
						};
				}
			}

			/// <summary>
			/// Always drops bitmaps and their GC pressure; with clearPagination it also discards
			/// the page array, marking the part unpaginated.
			/// </summary>
			public void ClearPageCacheItems(bool clearPagination)
			{
				if (IsPaginated)
				{
					foreach (PageCacheItem pageCacheItem in PageCacheItems)
					{
						pageCacheItem.ClearPageBitmap();
					}
					if (clearPagination)
					{
						PageCacheItems = null;
					}
				}
			}
		}

		/// <summary>
		/// Per-page record of priority, thumbnail, and the rendered bitmap with the scale, settings
		/// and memory cost it was rendered at.
		/// </summary>
		protected class PageCacheItem
		{
			public int PartIndex { get; set; }
			public int PageWithinPart { get; set; }
			public double RenderingPriority { get; set; }
			public BitmapSource ThumbnailBitmap { get; set; }

			public BitmapSource PageBitmap { get; private set; }
			public double RenderedPageScale { get; private set; }
			public FlowRenderingSettings? FlowRenderingSettings { get; private set; }

			public long PageMemoryConsumption { get; private set; }
			public bool IsRendered { get { return PageBitmap != null; } }

			/// <summary>
			/// Any difference in scale or settings requires a re-render, a stricter test than the
			/// part's pagination check.
			/// </summary>
			public bool NeedsRendering(double targetPageScale, FlowRenderingSettings flowRenderingSettings)
			{
				return (PageBitmap == null) ||
						(RenderedPageScale != targetPageScale) ||
						FlowRenderingSettings != flowRenderingSettings;
			}

			/// <summary>
			/// Only the change is reported to the GC: replacing a 6 MB record with 10 MB adds 4 MB
			/// of pressure, and with 0 MB removes 6 MB.
			/// </summary>
			public void SetPageBitmap(BitmapSource pageBitmap, double renderedPageScale, FlowRenderingSettings flowRenderingSettings, long pageMemoryConsumption)
			{
				long memoryPressure = pageMemoryConsumption - PageMemoryConsumption;
				if (memoryPressure > 0)
				{
					GC.AddMemoryPressure(memoryPressure);
				}
				else if (memoryPressure < 0)
				{
					GC.RemoveMemoryPressure(-memoryPressure);
				}

				PageBitmap = pageBitmap;
				RenderedPageScale = renderedPageScale;
				FlowRenderingSettings = flowRenderingSettings;
				PageMemoryConsumption = pageMemoryConsumption;
			}

			/// <summary>
			/// Removes exactly the pressure SetPageBitmap added and resets the record; the
			/// thumbnail and priority are kept.
			/// </summary>
			public void ClearPageBitmap()
			{
				if (PageMemoryConsumption > 0)
				{
					GC.RemoveMemoryPressure(PageMemoryConsumption);
				}

				PageBitmap = null;
				RenderedPageScale = 0;
				FlowRenderingSettings = null;
				PageMemoryConsumption = 0;
			}
		}

		#endregion
	}
}

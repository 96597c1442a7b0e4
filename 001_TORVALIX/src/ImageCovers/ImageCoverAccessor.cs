using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using TORVALIX.Configuration;
using TORVALIX.Data;

namespace TORVALIX.ImageCovers
{
    /// <summary>
    /// Single shared accessor that downloads covers into a local cache, with at most
    /// concurrentDownloadLimit downloads running at once.
    /// </summary>
    public class ImageCoverAccessor
    {
        public const int debugCoverCreation = 0;

        private readonly Queue<CoverImageRequest> requestQueue = new Queue<CoverImageRequest>();
        private const int concurrentDownloadLimit = 12;  // This setting specifies the number of concurrent requests to be allowd against Mirevex Services
        private Timer timerQueueChecker;
        private static string imageCoversCacheDirectory;
        /// <summary>
        /// The cache directory is created before any instance exists, so the static helpers can
        /// build paths without the singleton.
        /// </summary>
        static ImageCoverAccessor()
        {
            InitCacheDirectory();
        }
        
        // Prevents singleton from being created externally and only allows 1 accessor to be created
        private ImageCoverAccessor()
        {
            StartTimer();
        }
        static ImageCoverAccessor access;
        public static ImageCoverAccessor Access
        {
            get
            {
                if (access == null)
                {
                    access = new ImageCoverAccessor();
                }
                return access;
            }
        }
        private int concurrentDownloadCount = 0;

        private static void InitCacheDirectory()
        {
            if (imageCoversCacheDirectory == null)
            {
                imageCoversCacheDirectory = Path.Combine(LibraryHelper.LibraryDirectory.FullName, "Covers");
                if (!Directory.Exists(imageCoversCacheDirectory))
                {
                    Directory.CreateDirectory(imageCoversCacheDirectory);
                }
            }
        }

        /// <summary>
        /// Large covers keep the plain name and other sizes carry the size name, e.g. ISBN "123"
        /// gives "123.jpg" for Large and "123.Medium.jpg" for Medium.
        /// </summary>
        public static string GenerateImageCoverCacheFileName(string isbn, CoverSize coverSize)
        {
            // keep the original naming for large covers
            // and create new covers:
            if (coverSize == CoverSize.Large)
            {
                return Path.Combine(imageCoversCacheDirectory, isbn + ".jpg");
            }
            else
            {
                return Path.Combine(imageCoversCacheDirectory, isbn + "." + coverSize + ".jpg");
            }
        }

        public static string GenerateCoverWebUrl(string isbn, CoverSize coverSize)
        {
            var request = new CoverImageRequest()
            {
                ISBN = isbn,
                CoverSize = coverSize
            };

            return GenerateCoverWebUrl(request);
        }

        /// <summary>
        /// Any size other than Large or Medium gets the small-cover URL.
        /// </summary>
        public static string GenerateCoverWebUrl(CoverImageRequest request)
        {
            if(request.CoverSize == CoverSize.Large)
            {
                return Platform.Instance.MirevexServicesUrls.EnvironmentUrls.GetImageCoverLargeUrl(request.ISBN);
            }
            else if (request.CoverSize == CoverSize.Medium)
            {
                return Platform.Instance.MirevexServicesUrls.EnvironmentUrls.GetImageCoverMediumUrl(request.ISBN);
            }
            else
            {
                return Platform.Instance.MirevexServicesUrls.EnvironmentUrls.GetImageCoverSmallUrl(request.ISBN);
            }
        }

        #region Timer methods

        private void StartTimer()
        {
            // AutoReset is false and the handler restarts the timer at its end, so checks never
            // overlap and run about every 500 ms.
            timerQueueChecker = new Timer(500.0);
            timerQueueChecker.AutoReset = false;
            timerQueueChecker.Elapsed += new ElapsedEventHandler(timerQueueChecker_Elapsed);
            timerQueueChecker.Start();
        }

        private void DecrementConcurrentIsbsBeingProcessed()
        {
            System.Threading.Interlocked.Decrement(ref concurrentDownloadCount);
            if (concurrentDownloadCount < 0)
                concurrentDownloadCount = 0;
        }

        /// <summary>
        /// Runs on a timer thread. lock(this) is shared with GetImageCoverAsync and the
        /// download-completed handler, which guard the same queue and request chains.
        /// </summary>
        private void timerQueueChecker_Elapsed(object sender, ElapsedEventArgs e)
        {
            
            try
            {
                // Lock down the queue array
            lock (this)
            {
                // While there are items in the queue and the allowable limit is not exceeded..
                // process another image cover
                while (requestQueue.Count > 0 &&
                    concurrentDownloadCount < concurrentDownloadLimit)
                {
                    var request = requestQueue.Dequeue();
                        GetImageCoverFromService(request);
                }
            } // of lock
            }
            finally
            {
                // restart the timer
                timerQueueChecker.Start();
            }
        }


        #endregion

        #region Async methods

        /// <summary>
        /// Starts one download for the head request. Merged requests linked through next are
        /// answered in the completion handler.
        /// </summary>
        private void GetImageCoverFromService(CoverImageRequest request)
        {
            using (WebDownload webDownloadToFile = new WebDownload(10000))
            {
                webDownloadToFile.DownloadFileCompleted += (sender, evArgs) =>
                    {
                        // On error the partly written file is deleted, so FindCover does not
                        // return a broken cache file later.
                        if (evArgs.Error != null)
                        {
                            var cacheFileName = ((CoverImageResponse)evArgs.UserState).CoverImageLocalFilePath;
                            try
                            {
                                var coverFile = new FileInfo(cacheFileName);
                                if (coverFile != null && coverFile.Exists)
                                {
                                    coverFile.Delete();
                                }
                            }
                            catch
                            {

                            }
                        }

                        lock (this)
                        {
                            // Requests may have been consolidated, that is several image cover requests
                            // for the same ISBN may become one image cover request made to Mirevex Services.
                            // If this is the case, we need to provide multiple responses (same source, different targets),
                            // one response per each original request.
                            var consolidatedRequest = request;
                            while (consolidatedRequest != null)
                            {
                                // Every request in the chain receives the same response object.
                                if (consolidatedRequest.Callback != null)
                                {
                                    consolidatedRequest.Callback(evArgs.UserState as CoverImageResponse);
                                }

                                consolidatedRequest = consolidatedRequest.next;
                            }
                        }

                        // Frees a download slot only after all callbacks have run.
                        DecrementConcurrentIsbsBeingProcessed();
                    };

                string targetFile = ImageCoverAccessor.GenerateImageCoverCacheFileName(request.ISBN, request.CoverSize);
                string webCoverUrl = GenerateCoverWebUrl(request);

                // Record the fact that we are about to process a request..
                // Doing this BEFORE we make the web request
                System.Threading.Interlocked.Increment(ref concurrentDownloadCount);

                // The response is passed as UserState so the completion handler can find the
                // target path and ISBN.
                webDownloadToFile.DownloadFileAsync(new Uri(webCoverUrl), targetFile, new CoverImageResponse
                {
                    CoverImageLocalFilePath = targetFile,
                    ImageCoverUrlOnServer = webCoverUrl,
                    ISBN = request.ISBN
                });
            }
        }

        #endregion

        #region Sync methods

        /// <summary>
        /// Never downloads anything. It returns the cache file's URI only when the file exists, is
        /// non-empty and can be opened, and otherwise the web URL.
        /// </summary>
        public static Uri FindCover(string Isbn, CoverSize coverSize)
        {
            string imageCoverCacheFile = GenerateImageCoverCacheFileName(Isbn, coverSize);
            FileInfo imageCoverCacheInfo = new FileInfo(imageCoverCacheFile);
            // A zero-length file counts as missing.
            if (!imageCoverCacheInfo.Exists || imageCoverCacheInfo.Length == 0)
            {
                string webCoverUrl = GenerateCoverWebUrl(Isbn, coverSize);
                return new Uri(webCoverUrl);
            }
            else
            {
                // check whether it's readable
                try
                {
                   // Opening and closing the file checks it can be read, e.g. that it is not
                   // locked by a download still in progress.
                   var fs= File.OpenRead(imageCoverCacheFile);
                   fs.Close();
                   return new Uri(imageCoverCacheFile);
                }
                catch
                {
                    string webCoverUrl = GenerateCoverWebUrl(Isbn, coverSize);
                    return new Uri(webCoverUrl);
                }
            

            }
        }

        #endregion

        // <summary>
        // Returns a image cover from the cache if available, otherwise
        // issues a request to Mirevex Services.
        // If a request to Mirevex Services is needed, the request is
        // first queued and the queue is checked every 500 milliseconds.
        // </summary>
        public void GetImageCoverAsync(object client, string isbn, CoverSize coverSize, Action<CoverImageResponse> callback)
        {
            CoverImageRequest request = new CoverImageRequest() { Client = client, ISBN = isbn, CoverSize = coverSize, Callback = callback };
            if (request.ISBN == null)
            {
                throw new ArgumentNullException("isbn", "The isbn parameter cannot be null");
            }

            // The ISBN is trimmed before the empty check and the queue match, so " 123 " and "123"
            // are treated as the same request.
            request.ISBN = request.ISBN.Trim();

            if (request.ISBN.Length < 1)
            {
                throw new ArgumentOutOfRangeException("isbn", "The isbn parameter cannot be empty or only filled with whitespace");
            }

            // Only requests still waiting in the queue are merged. Once a request has been
            // dequeued, a new request for the same ISBN is queued again.
            lock (this)
            {
                // see if this ISBN is already in the queue
                foreach (CoverImageRequest queued_request in requestQueue)
                {
                    // We have found a match - now find the end of the child request list
                    if (queued_request.ISBN == request.ISBN)
                    {
                        // A repeat from the same client for the same ISBN is dropped. Client is
                        // compared by reference.
                        for (CoverImageRequest child_request = queued_request; child_request != null; child_request = child_request.next)
                        {
                            // This child has the same ISBN and Client we are going to return immediately
                            if (child_request.Client == request.Client)
                            {
                                return;
                            }
                        }

                        // Adding to the end of child list chain at the same level
                        for (CoverImageRequest child_request = queued_request; child_request != null; child_request = child_request.next)
                        {
                            // Look for the last child in the chain
                            if (child_request.next == null)
                            {
                                // Appended at the end of the chain, so callbacks run in the order
                                // the requests arrived.
                                child_request.next = request;
                                return;
                            }
                        }

                        // We should never make it to this point because either the queued_request is null, 
                        // or else the child_request.next was NULL 
                        return;
                    }
                }

                // if we didn't find match in queue, add it to queue
                requestQueue.Enqueue(request);
            } // of lock
        }
    }
}

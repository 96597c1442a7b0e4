/*
 * Prepares a media item from a document for playback in one of two ways. BeginFileCreation
 * decrypts it on a BackgroundWorker into a numbered file under the temp folder.
 * StartMediaStreamServer starts an XpsAvStreamServer on a worker, so the item can be reached
 * through MediaStreamUri. Both raise Ready, and after file creation a listener reads Cancelled,
 * Error and MediaUri. Dispose stops the server, deletes the file and clears MediaInfo and
 * MediaFilename.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using TORVALIX.Data.Documents.Access;
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Mirevex.Windows.Views.Reading
{
    public class MediaHelper : IDisposable
    {
        /// <summary>
        /// Static, so the suffix grows across all instances in the process and each extraction gets
        /// a different file name.
        /// </summary>
        private static int uniqueId = 0;
        private IDocumentAccess _documentAccess;
        /// <summary>
        /// Holds the worker from the latest BeginFileCreation or StartMediaStreamServer call; each
        /// call replaces it.
        /// </summary>
        private BackgroundWorker _backgroundWorker;
        /// <summary>
        /// Raised when file creation completes, after Cancelled and Error are set, and by
        /// StartMediaStreamServer once it has queued the server start.
        /// </summary>
        public event EventHandler Ready;

        public MediaInfo MediaInfo
        {
            get;
            private set;
        }

        public Exception Error
        {
            get;
            private set;
        }

        public bool Cancelled
        {
            get;
            private set;
        }

        public bool HasVideo
        {
            get { return (MediaInfo.MediaType == MediaType.Video); }
        }

        public string MediaFilename
        {
            get;
            private set;
        }

        private Uri _mediaStreamUri;

        public Uri MediaStreamUri
        {
            get
            {
                // Built once and cached. Backslashes become slashes and a leading slash is added,
                // so a MediaUrl of Media\clip.mp4 becomes the path /Media/clip.mp4 on localhost at
                // the configured AV stream port.
                if (_mediaStreamUri == null)
                {
                    var port = Configuration.UserSettings.Instance.AVStreamPort;
                    string filename = Path.GetFileName(MediaInfo.MediaUrl);
                    string s = MediaInfo.MediaUrl.Replace("\\", "/");
                    if (!s.StartsWith("/")) s = "/" + s;
                    _mediaStreamUri = new Uri(string.Format("http://localhost:{0}{1}", port, s));
                }
                return _mediaStreamUri;
            }
        }

        public Uri MediaUri
        {
            // Builds a new Uri from MediaFilename on each read, so it is usable only after the
            // worker has set the file name.
            get {return new Uri(MediaFilename);}
        }

        private XpsAvStreamServer _xpsAvStreamServer;

        public MediaHelper(MediaInfo mediaInfo, IDocumentAccess documentAccess)
        {
            MediaInfo = mediaInfo;
            _documentAccess = documentAccess;
        }

        /// <summary>
        /// Decrypt XPS-internal video and write it to disk so MediaElement can play it.
        /// The "file" is written in a background thread.
        /// </summary>
        public void BeginFileCreation()
        {
            // RunWorkerCompleted runs on the starting thread when that thread has a
            // synchronization context, such as the UI thread; there the file is deleted on cancel
            // or error before Ready fires.
            _backgroundWorker = new BackgroundWorker {WorkerSupportsCancellation = true};
            _backgroundWorker.DoWork += BackgroundWorker_DoWork;
            _backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
            _backgroundWorker.RunWorkerAsync();
        }

        public void CancelFileCreation()
        {
            // Cancellation is cooperative: the copy loop checks it between 4 KB chunks, and the
            // partly written file remains until RunWorkerCompleted deletes it.
            if (_backgroundWorker != null)
                _backgroundWorker.CancelAsync();
        }

        public void Dispose()
        {
            // The server is stopped before the file is deleted; a failed delete is ignored inside
            // DeleteFile.
            ShutdownMediaServer();
            DeleteFile();

            MediaInfo = null;
            MediaFilename = null;
            GC.SuppressFinalize(this);
        }

        public void StartMediaStreamServer()
        {
            _backgroundWorker = new BackgroundWorker();
            _backgroundWorker.DoWork += BackgroundWorker_StartMediaStreamServer;
            _backgroundWorker.RunWorkerAsync();
            // Start it up and play it
            if (Ready != null)
                Ready(this, EventArgs.Empty);
        }

        public void ShutdownMediaServer()
        {
            if (_xpsAvStreamServer != null)
                _xpsAvStreamServer.StopAsyncServer();
        }

        void BackgroundWorker_StartMediaStreamServer(object starter, DoWorkEventArgs doWorkEventArgs)
        {
            // Runs on the worker thread; the server gets the same document access that decrypts
            // media for file creation.
            _xpsAvStreamServer = new XpsAvStreamServer(_documentAccess);
            _xpsAvStreamServer.StartAsyncServer();
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // For example, "Media/clip.mp4" with counter 3 becomes MirevexMedia\clip-3.mp4 under the
            // temp folder.
            var tempMediaPath = Path.Combine(Path.GetTempPath(), "MirevexMedia");
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(tempMediaPath);
            uniqueId++;
            MediaFilename = Path.Combine(tempMediaPath
                                         ,
                                         Path.GetFileNameWithoutExtension(MediaInfo.MediaUrl) + '-' + uniqueId.ToString
                                                (CultureInfo.InvariantCulture)
                                         + Path.GetExtension(MediaInfo.MediaUrl));

            // A leftover file with the same name is deleted, and the loop retries at most 4 more
            // times, 200 ms apart, because --tryCount gives 4, 3, 2, 1 before reaching 0.
            // FileMode.Create below truncates the file if it still exists.
            if (File.Exists(MediaFilename))
            {
                DeleteFile();
                var tryCount = 5;
                while (File.Exists(MediaFilename) && (--tryCount) > 0)
                {
                    System.Threading.Thread.Sleep(200);
                    DeleteFile();
                }
            }

            // Copies the decrypted stream in 4 KB chunks; an exception here reaches
            // RunWorkerCompleted as e.Error, where the partial file is deleted.
            using (Stream inStream = _documentAccess.GetDecryptedStream(MediaInfo.MediaUrl, true))
            using (Stream outStream = new FileStream(MediaFilename, FileMode.Create))
            {
                var buf = new byte[4096];
                int bytes = inStream.Read(buf, 0, buf.Length);
                while (bytes > 0)
                {
                    if (_backgroundWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }
                    outStream.Write(buf, 0, bytes);
                    bytes = inStream.Read(buf, 0, buf.Length);
                }
            }
        }

        private void BackgroundWorker_MediaStreamReady(object sender, RunWorkerCompletedEventArgs e)
        {
            if (Ready != null)
                Ready(this, EventArgs.Empty);
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs only for BeginFileCreation's worker; the server worker has no completed
            // handler.
            Cancelled = e.Cancelled;
            Error = e.Error;
            if (Cancelled || Error != null)
                DeleteFile();
            if (Ready != null)
                Ready(this, EventArgs.Empty);
        }

        private void DeleteFile()
        {
            // Does nothing when there is no name and swallows any delete failure, such as a file
            // still held open by a player.
            try
            {
                if (MediaFilename != null)
                    File.Delete(MediaFilename);
            } catch
            {
            }
        }
    }
}

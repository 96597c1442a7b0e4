/*
 * Downloads a query URI as a string and passes it to the subclass's getBooks parser, either
 * blocking in Search or on a background worker in SearchAsync. Each asynchronous query gets a new
 * worker plus a 15-second DispatcherTimer. Timeout, download error, cancellation, parse failure or
 * result are all reported through OnSearchCompleted. The XPath helpers give parsers null-tolerant
 * lookups.
 */
using TORVALIX.Web;
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Cache;
using System.Windows.Threading;
using System.Xml;

namespace TORVALIX.Web.Services
{
    public abstract class WebBookSource : BookSource
    {
        protected abstract SearchResult getBooks(string xmlString);
        private TimedBackgroundWorker backgroundWorker;

        protected WebBookSource(string Name, string Description) : base(Name, Description) { }

        /// <summary>
        /// Runs on the worker thread, and the download blocks, so cancellation is seen only after
        /// it ends; download exceptions reach the completion handler as e.Error.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            WebClient client = new WebClient();
            Uri queryUri = (Uri)e.Argument;
            BackgroundWorker worker = sender as BackgroundWorker;
            e.Result = client.DownloadString(queryUri);
            if (worker.CancellationPending) e.Cancel = true;
        }

        public void SearchAsync(Uri queryUri)
        {
             // Stop the old query first
            if (backgroundWorker != null && backgroundWorker.IsBusy)
            {
                // CancelAsync only sets a flag: the old worker keeps downloading and still reports
                // through its own completion handler, normally as cancelled.
                backgroundWorker.CancelAsync();
            }
     
            backgroundWorker = new TimedBackgroundWorker();
            backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            backgroundWorker.WorkerSupportsCancellation = true;
            // Ticks only if SearchAsync runs on a thread with an active dispatcher, since
            // DispatcherTimer uses the current one.
            var searchTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(15) };
            backgroundWorker.SearchTimer = searchTimer;
            searchTimer.Tick += (_, __) =>
                {
                    searchTimer.Stop();
                    OnSearchCompleted(new SearchCompletedEventArgs
                    {
                        Error = new TimeoutException()
                    });
                };
            backgroundWorker.SearchTimer.Start();
            backgroundWorker.RunWorkerAsync(queryUri);
        }

        void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            (sender as TimedBackgroundWorker).SearchTimer.Stop();

            if (e.Error != null)
            {
                OnSearchCompleted(new SearchCompletedEventArgs
                    {
                        Error = e.Error,
                        Result = null
                    });
                return;
            }

            // Cancelled is tested first because reading Result of a cancelled run throws
            // InvalidOperationException.
            if (e.Cancelled || e.Result == null)
            {
                OnSearchCompleted(new SearchCompletedEventArgs
                {
                    Result = null,
                    IsCanceled = true
                });
                return;
            }

            SearchResult result = null;

            try
            {
                var results = (string)e.Result;
                result = getBooks(results);
            }
            catch (Exception error)
            {
                // Parser failures are wrapped with a message from Lookup, keeping the original as
                // the inner exception.
                OnSearchCompleted(new SearchCompletedEventArgs
                {
                    Error = new Exception("booksource_error_processing".Lookup(), error)
                });
                return;
            }

            OnSearchCompleted(new SearchCompletedEventArgs
            {
                Result = result
            });
        }

        /// <summary>
        /// Blocking variant: download and parse exceptions reach the caller directly, and no
        /// 15-second timer applies.
        /// </summary>
        public SearchResult Search(Uri queryUri)
        {
            WebClient client = new WebClient();
            var s = client.DownloadString(queryUri);
            return getBooks(s);
        }

        protected string extractInnerText(XmlNode node, string xpath, XmlNamespaceManager nsMgr)
        {
            XmlNode text = node.SelectSingleNode(xpath, nsMgr);
            if (text == null) return null;
            return text.InnerText;
        }

        protected string extractAttribute(XmlNode node, string xpath, XmlNamespaceManager nsMgr, string attribute)
        {
            // Null only when no node matches; a matched node must carry the attribute.
            XmlNode text = node.SelectSingleNode(xpath, nsMgr);
            if (text == null) return null;
            return text.Attributes[attribute].Value;
        }
    }
}

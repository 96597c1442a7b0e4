/*
 * Loads book data for one key on a thread-pool thread and reports it through an event. The XML
 * reply comes from MemoryCache.Default under "BD" plus the key, or else is fetched over HTTP and
 * cached for 24 hours; it is then deserialized into a TORVALIX.Data.Book. Both methods use the
 * same "BD" prefix, so they share cache entries: one keys by btkey, the other by the book's Isbn.
 * Any failure is swallowed, so the completion event still fires, with a null Book. Handlers run on
 * the worker thread, not the caller's.
 */
using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using System.IO;
using System.Threading;

namespace TORVALIX.Store.Services.Async
{
    public class BookDataServiceClient
    {
        /// <summary>
        /// Raised once per LoadFromMajorsAsync call, on the worker thread; Book is null when the
        /// cache read, request or deserialization failed.
        /// </summary>
        public event EventHandler<BTLoadBookEventArgs> LoadFromMajorsCompleted;

        
        /// <summary>
        /// Returns at once; the result arrives only through LoadFromMajorsCompleted, so subscribe
        /// before calling.
        /// </summary>
        public void LoadFromMajorsAsync(string btkey)
        {
            ThreadPool.QueueUserWorkItem(state =>
                    {
                        XDocument xdocReply = null;
                        TORVALIX.Data.Book book = null;
                        try
                        {
                            // first try getting the content from the cache
                            var cache = System.Runtime.Caching.MemoryCache.Default;

                            // The 'as' cast yields null both for a missing key and for an entry of
                            // another type, and either case falls through to a fresh request.
                            var previousReply = cache["BD" + btkey] as XDocument;
                            if (previousReply != null)
                            {
                                xdocReply = previousReply;
                            }
                            else
                            {
                                var url = TORVALIX.Configuration.Platform.Instance.MirevexServicesUrls.EnvironmentUrls.GetBookDataUrl(TORVALIX.Configuration.Platform.Instance.StoreID, btkey);
                                System.Net.WebRequest client = System.Net.WebRequest.Create(url);
                                // Ten seconds for the synchronous GetResponse; a timeout throws
                                // WebException, which the catch below absorbs.
                                client.Timeout = 10000;
                                using (var response = client.GetResponse())
                                using (var stream = response.GetResponseStream())
                                using (var reader = System.Xml.XmlReader.Create(stream))
                                {
                                    xdocReply = XDocument.Load(reader);
                                }

                                // store the result in the cache
                                if (xdocReply != null)
                                {
                                    var cacheItem = new System.Runtime.Caching.CacheItem("BD" + btkey, xdocReply);
                                    var cacheItemPolicy = new System.Runtime.Caching.CacheItemPolicy();
                                    // Absolute expiry: the entry is dropped 24 hours after it was
                                    // stored, however often it is read.
                                    cacheItemPolicy.AbsoluteExpiration = DateTimeOffset.Now.AddHours(24);
                                    // MemoryCache.Add does not overwrite, so if another worker
                                    // stored the same key meanwhile, that first entry stays and
                                    // this reply is only used locally.
                                    cache.Add(cacheItem, cacheItemPolicy);
                                }
                            }

                            // The reply is turned back into text so XmlSerializer can read it; a
                            // root element that does not match Book throws
                            // InvalidOperationException and leaves book null.
                            var xmlString = xdocReply.ToString();
                            System.IO.StringReader stringReader = new StringReader(xmlString);
                            var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(TORVALIX.Data.Book));
                            book = (TORVALIX.Data.Book)xmlSerializer.Deserialize(stringReader);
                        }
                        catch (Exception)
                        {

                        }

                        if (LoadFromMajorsCompleted != null)
                        {
                            // ReturnCode is 0 whether or not the load worked, so callers tell
                            // failure by a null Book; state carries the same object as Book.
                            LoadFromMajorsCompleted(this, new BTLoadBookEventArgs {Book = book, ReturnCode = 0, state = book, Reply = xdocReply});
                        }
                    }
            );
            
        }

        public event EventHandler<BTLoadBookEventArgs> Completed;

        public void LoadFromBookDataServiceAsync(TORVALIX.Data.Book book)
        {
            // A book already marked as loaded from either source gets no request and no Completed
            // event, so callers waiting on the event must check these flags themselves.
            if (book.IsMajorsLoaded || book.IsContentCafeLoaded)
                return; // no need to load
            
            {
                ThreadPool.QueueUserWorkItem(state =>
                {
                    XDocument xdocReply = null;
                    TORVALIX.Data.Book newBook = null;
                    try
                    {
                        // The URL is built before the cache lookup, so an exception from the
                        // configuration lookup ends in the catch even when the reply is cached.
                        var url = TORVALIX.Configuration.Platform.Instance.MirevexServicesUrls.EnvironmentUrls.GetBookDataUrl(TORVALIX.Configuration.Platform.Instance.StoreID, book.Isbn);

                        // first try getting the content from the cache
                        var cache = System.Runtime.Caching.MemoryCache.Default;
                        
                        var previousReply = cache["BD" + book.Isbn] as XDocument;
                        if (previousReply != null)
                        {
                            xdocReply = previousReply;
                        }
                        else
                        {

                            WebRequest client = WebRequest.Create(url);
                            client.Timeout = 10000;
                            using (var response = client.GetResponse())
                            using (var stream = response.GetResponseStream())
                            using (var reader = System.Xml.XmlReader.Create(stream))
                            {
                                xdocReply = XDocument.Load(reader);
                            }

                            // store the result in the cache
                            if (xdocReply != null)
                            {
                                var cacheItem = new System.Runtime.Caching.CacheItem("BD" + book.Isbn, xdocReply);
                                var cacheItemPolicy = new System.Runtime.Caching.CacheItemPolicy();
                                cacheItemPolicy.AbsoluteExpiration = DateTimeOffset.Now.AddHours(24);
                                cache.Add(cacheItem, cacheItemPolicy);
                            }
                        }

                        var xmlString = xdocReply.ToString();
                        System.IO.StringReader stringReader = new StringReader(xmlString);
                        var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(TORVALIX.Data.Book));
                        newBook = (TORVALIX.Data.Book)xmlSerializer.Deserialize(stringReader);
                    }
                    catch (Exception)
                    {

                    }

                    if (Completed != null)
                    {
                        // newBook is a separate object from the book passed in; the argument is
                        // not updated here, so handlers must take what they need from Book.
                        Completed(this, new BTLoadBookEventArgs { Book = newBook, ReturnCode = 0, state = newBook, Reply = xdocReply });
                    }
                }
                );
            }

        }
    }
}

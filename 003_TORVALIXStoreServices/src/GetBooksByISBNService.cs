using System;
using System.Collections.Generic;
using System.Linq;
using TORVALIX.Data;
using TORVALIX.Store;
using TORVALIX.Configuration;
using System.Threading;
using TORVALIX.Store.Services.Async;
using System.ServiceModel;

namespace TORVALIX.Store.Services
{
    public class GetBooksByISBNService : IGetBooksByISBNService
    {
        /// <summary>
        /// The event that gets fired when the service is complete.
        /// </summary>
        public event EventHandler<GetBooksByISBNCompletedEventArgs> GetBooksCompleted;

        /// <summary>
        /// Number of miliseconds before the request times out; default is 10 seconds
        /// </summary>
        public int Timeout { get; set; }

        public GetBooksByISBNService()
        {
            this.Timeout = 10000;
        }

        private Timer timer;
        private bool eventFired;
        private int requestCount;
        private List<Book> books;
        private List<FailedStoreBookRequest> failedRequests;

        public void GetBooksAsync(List<string> isbns)
        {
            books = new List<Book>();
            failedRequests = new List<FailedStoreBookRequest>();
            eventFired = false;

            // The timer fires once after Timeout milliseconds. If the event has not been raised by
            // then, it reports whatever books have arrived so far.
            TimerCallback timerCallback = delegate(object s)
            {
                timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                if (!eventFired)
                {
                    FireGetBooksCompleted();
                }
            };

            // The timer is started before any request is sent, so the Timeout covers the whole
            // batch.
            timer = new Timer(timerCallback, null, Timeout, System.Threading.Timeout.Infinite);
            foreach (string isbn in isbns)
            {
                
                // Each ISBN gets its own client and its own request, so responses can come back in
                // any order.
                this.GetBookFromContentCafe(isbn);
            }
        }

        /// <summary>
        /// Calls the ContentCafe service asynchronously to get the info for the given ISBN
        /// </summary>
        /// <param name="isbn"></param>
        private void GetBookFromContentCafe(string isbn)
        {
            var address = new EndpointAddress("http://contentcafe2.btol.com/ContentCafe/ContentCafe.asmx");
            var client = new ContentCafe.ContentCafeSoapClient();
            client.DisplayInitializationUI();
            client.Open();
            
            string AccessID = "YOUR_ACCESS_ID";
            string AccessPass = "YOUR_ACCESS_PASSWORD";

            //"SingleCompleted" is an auto-generated event based on the op="SingleComplete" in the stub methods of ContentCafeClients.cs(*UserState" is an object user state that can be passed around))
            client.SingleCompleted += (object sender, ContentCafe.SingleCompletedEventArgs e) =>
            {
                try
                {
                    // A cancelled or failed call adds nothing here. It only counts down in the
                    // finally block.
                    if (!e.Cancelled && e.Error == null)
                    {
                        ContentCafe.ContentCafeXML result = e.Result;

                        StoreBook storeBook = StoreBookParser.CreateStoreBook(result);

                        //store the Store Book in the collection of results
                        books.Add(storeBook);
                        
                        
                    }

                }
                catch (Exception ex)
                {
                    FailedStoreBookRequest failedStoreBook = new FailedStoreBookRequest();
                    failedStoreBook.ISBN = (string)e.UserState;
                    failedStoreBook.RequestException = ex;
                    this.failedRequests.Add(failedStoreBook);

                    
                }
                finally
                {
                    // Every response counts down, whether it succeeded or not. Once the count
                    // reaches zero the completion event is raised, unless it has already been
                    // raised.
                    Interlocked.Decrement(ref requestCount);
                    lock (typeof(GetBooksByISBNService))
                    {
                        if (requestCount == 0 && !eventFired)
                        {
                            this.FireGetBooksCompleted();
                        }
                    }
                }
            };
            // The counter is raised before the call is sent, so a quick reply cannot bring it to
            // zero first.
            Interlocked.Increment(ref requestCount);//track number of calls to CC made.
            client.SingleAsync(AccessID, AccessPass, isbn, "ProductDetail", isbn);
        }

        private void FireGetBooksCompleted()
        {

            // The listener receives the live lists rather than copies.
            GetBooksByISBNCompletedEventArgs e = new GetBooksByISBNCompletedEventArgs();
            e.Books = this.books;
            e.FailedRequests = this.failedRequests;

            this.GetBooksCompleted(this, e);
            this.eventFired = true;
        }

    }
}

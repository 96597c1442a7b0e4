using System;
using TORVALIX.Data;
using TORVALIX.Configuration;
using System.Threading;
using TORVALIX.Store.Services.Async;
using System.ServiceModel;

namespace TORVALIX.Store.Services
{
    public class GetBooksByCategoryService : IGetBooksByCategoryService
    {
        /// <summary>
        /// Service used to get Book objects when given a list of ISBNs
        /// </summary>
        IGetBooksByISBNService getBooksByISBNService;

        /// <summary>
        /// The event that gets fired when the service is complete.
        /// </summary>
        public event EventHandler<GetBooksByCategoryCompletedEventArgs> GetBooksByCategoryCompleted;

        /// <summary>
        /// Number of miliseconds before the request times out; default is 10 seconds
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Each service instance gets its own async store client, created when the field is
        /// initialised.
        /// </summary>
        private TORVALIX.Store.Services.Async.DralaLixStoreAsync _dralaLixStoreAsync = new TORVALIX.Store.Services.Async.DralaLixStoreAsync();

        public GetBooksByCategoryService()
        {
            // The timeout is in milliseconds, so 10000 is ten seconds.
            this.Timeout = 10000;
        }
    }
}

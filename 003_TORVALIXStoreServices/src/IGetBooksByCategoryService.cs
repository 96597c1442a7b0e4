using System;
using TORVALIX.Data;

namespace TORVALIX.Store.Services
{
    /// <summary>
    /// This interface is implemented by classes that return a list of Books based on their associated category.
    /// </summary>
    public interface IGetBooksByCategoryService
    {
        /// <summary>
        /// Completion event only; no request method is declared here.
        /// </summary>
        event EventHandler<GetBooksByCategoryCompletedEventArgs> GetBooksByCategoryCompleted;
        int Timeout { get; set; }
    }
}

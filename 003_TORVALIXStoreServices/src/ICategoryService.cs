/*
 * Declares a category service exposing only a subcategory completion event and a Timeout.
 */
using System;
using TORVALIX.Data;

namespace TORVALIX.Store.Services
{
    public interface ICategoryService
    {
        event EventHandler<GetSubCategoriesCompletedEventArgs> GetSubCategoriesCompleted;
        int Timeout { get; set; }
    }
}

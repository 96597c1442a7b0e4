/*
 * Keeps a request timeout that the constructor sets to 10000 milliseconds, and exposes a
 * completion event whose arguments carry subcategories and featured books.
 */
using System;
using TORVALIX.Data;
using TORVALIX.Configuration;
using TORVALIX.Store;
using TORVALIX.Store.Data;
using TORVALIX.Store.Services.Async;
using System.ServiceModel;

namespace TORVALIX.Store.Services
{
	public class CategoryService : ICategoryService
	{
		private IGetBooksByISBNService getBooksByISBNService;

		public CategoryService()
		{
			this.Timeout = 10000;
		}

		public event EventHandler<GetSubCategoriesCompletedEventArgs> GetSubCategoriesCompleted;

        public int Timeout { get; set; }
    }
}

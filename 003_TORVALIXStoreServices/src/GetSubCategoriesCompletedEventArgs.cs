/*
 * Event data for a subcategory request: the subcategories and the featured books, next to the
 * standard error, cancellation and user-state values. Both lists stay null with the parameterless
 * or error-only constructors. Category is written out in full with its store data namespace, while
 * Book comes from the imported data namespace.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using TORVALIX.Data;

namespace TORVALIX.Store.Services
{
    public class GetSubCategoriesCompletedEventArgs : AsyncCompletedEventArgs
    {
        public GetSubCategoriesCompletedEventArgs(Exception error, bool cancelled, object userState) :
            base(error, cancelled, userState)
        {
        }

        public GetSubCategoriesCompletedEventArgs(List<TORVALIX.Store.Data.Category> subcategories, List<Book> featuredBooks, Exception error, 
            bool cancelled, object userState) : base(error, cancelled, userState)
        {
            Subcategories = subcategories;
            FeaturedBooks = featuredBooks;
        }

        public GetSubCategoriesCompletedEventArgs() : base(null, false, null)
        {
        }

        public GetSubCategoriesCompletedEventArgs(List<TORVALIX.Store.Data.Category> subcategories, List<Book> featuredBooks) : 
            base(null, false, null)
        {
            Subcategories = subcategories;
            FeaturedBooks = featuredBooks;
        }
        
        public List<TORVALIX.Store.Data.Category> Subcategories { get; set; }

        public List<Book> FeaturedBooks { get; set; }
    }
}

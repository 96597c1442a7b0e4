/*
 * Event data carrying a list of categories and a list of featured books, next to the standard
 * error, cancellation and user-state values. Unlike the subcategory result, the featured books
 * here are StoreBook items. Both lists stay null when the parameterless or error-only constructor
 * is used.
 */
using System;
using System.Collections.Generic;
using TORVALIX.Data;
using System.ComponentModel;
using TORVALIX.Configuration;
using TORVALIX.Store.Data;

namespace TORVALIX.Store.Services
{
    public class GetZonesCompletedEventArgs : AsyncCompletedEventArgs
    {
        public GetZonesCompletedEventArgs(Exception error, bool cancelled, object userState) :
            base(error, cancelled, userState)
        {
        }

        public GetZonesCompletedEventArgs(List<Category> categories, List<StoreBook> featuredBooks, Exception error,
                                          bool cancelled, object userState) : base(error, cancelled, userState)
        {
            Categories = categories;
            FeaturedBooks = featuredBooks;
        }

        public GetZonesCompletedEventArgs() : base(null, false, null)
        {
        }

        public GetZonesCompletedEventArgs(List<Category> categories, List<StoreBook> featuredBooks)
            : base(null, false, null)
        {
            Categories = categories;
            FeaturedBooks = featuredBooks;
        }


        public List<Category> Categories { get; set; }

        public List<StoreBook> FeaturedBooks { get; set; }
    }
}

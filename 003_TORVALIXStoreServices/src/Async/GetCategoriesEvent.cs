using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TORVALIX.Configuration;
using TORVALIX.Store.Services.DTO;
using TORVALIX.Data;

namespace TORVALIX.Store.Services.Async {
    /// <summary>
    /// Class to enapsulate getting Categories after
    /// </summary>
    public class GetCategoriesEvent : EventArgs
    {
        /// <summary>
        /// Empty, not null, when the request failed or gave up.
        /// </summary>
        public List<BrowseCategory> Categories { get; set; }
    }
}

/*
 * Abstract base for a named, described book source that offers a blocking Search and an
 * asynchronous SearchAsync, whose outcome subclasses report through the SearchCompleted event.
 */
using System.Collections.Generic;

namespace TORVALIX.Web.Services
{
    public abstract class BookSource
    {
        public string Name { get; protected set; }
        public string Description { get; protected set; }
        public abstract List<string> Criteria { get; set; }
        public abstract void SearchAsync(SearchCriteria search);
        public abstract SearchResult Search(SearchCriteria search);

        public event SearchCompletedEventHandler SearchCompleted;

        protected BookSource(string name, string description)
        {
            this.Name = name;
            this.Description = description;
        }

        /// <summary>
        /// Raises SearchCompleted with this source as sender; with no subscribers the outcome is
        /// simply dropped.
        /// </summary>
        protected void OnSearchCompleted(SearchCompletedEventArgs args)
        {
            if (this.SearchCompleted != null)
            {
                this.SearchCompleted(this, args);
            }
        }
    }
}

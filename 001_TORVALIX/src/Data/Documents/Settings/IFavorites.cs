using System.Collections.Specialized;
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Data.Documents.Settings
{
    /// <summary>
    /// The bookmarks (favourites) of a book.
    /// </summary>
    public interface IFavorites : INotifyCollectionChanged
    {
        void Add(FavoriteEntry entry);
        bool Remove(FavoriteEntry entry);
        void AddFavorite(FavoriteEntry entry);
        void RemoveFavorite(FavoriteEntry entry);

        /// <summary>
        /// The first bookmark within the range, or null.
        /// </summary>
        FavoriteEntry FavoriteForPosition(TextRange range);
    }
}

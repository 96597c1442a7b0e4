/*
 * Favourites exposed through IFavorites. Adding and removing go straight to the collection. A
 * lookup returns the first favourite whose position lies inside the given range, or null when none
 * does.
 */
using System.Linq;
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Data.Documents.Settings
{
    public class FavoriteCollection : BookLocationCollection<FavoriteEntry>, IFavorites
    {
        public void AddFavorite(FavoriteEntry entry)
        {
            Add(entry);
        }

        public void RemoveFavorite(FavoriteEntry entry)
        {
            Remove(entry);
        }

        public FavoriteEntry FavoriteForPosition(TextRange range)
        {
            var favorites = (from FavoriteEntry favorite in this
                            where range.Contains(favorite.Position)
                            select favorite);

            return favorites.FirstOrDefault();
        }
    }
}

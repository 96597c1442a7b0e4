/*
 * A class with no members, so an instance carries no data beyond its type.
 */
namespace TORVALIX.Mirevex.Windows.Views.Application
{
    public class ShoppingCartUpdatedMessage
    {
    }
}

/*
 * Declares shopping-cart operations keyed by a tsn string, plus cart display and checkout. Every
 * start method pairs with a Completed event. AddToCart, GetCurrentCart and Checkout lack the Async
 * suffix but report the same way, and Preview uses the general store result type.
 */
using System;

namespace TORVALIX.Store.Services
{
    public interface IShoppingCartService
    {
        int Timeout { get; set; }

        event EventHandler<ShoppingCartOperationCompletedEventArgs> ValidateCompleted;
        void ValidateAsync(string tsn);

        event EventHandler<ShoppingCartOperationCompletedEventArgs> BuyNowCompleted;
        void BuyNowAsync(string tsn);

        event EventHandler<StoreOperationCompletedEventArgs> PreviewCompleted;
        void PreviewAsync(string tsn);

        event EventHandler<ShoppingCartOperationCompletedEventArgs> AddToCartCompleted;
        void AddToCart(string tsn);

        event EventHandler<ShoppingCartDisplayOperationCompletedEventArgs> GetCurrentCartCompleted;
        void GetCurrentCart();

        event EventHandler<ShoppingCartOperationCompletedEventArgs> CheckoutCompleted;
        void Checkout();
    }
}

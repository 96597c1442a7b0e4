/*
 * Declares the enumerations for store image sizes and the kinds of book search.
 */
namespace TORVALIX.Store.Services.Async {

    public enum DralaLixStoreImageSize
    {
        Small,
        Medium,
        Large
    }

    public enum BookSearchType
    {
        All,
        Physical,
        EBook,
        FreeBook,
        eBooksOnly,
        myAxisOnly,
        myFreeBooksOnly
    }
}

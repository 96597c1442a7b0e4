using System;
using TORVALIX.Data;
using TORVALIX.Store.Services.DTO;

namespace TORVALIX.Models.Primitives
{
    /// <summary>
    /// The user's library: local books and the books held in the book vault.
    /// </summary>
    public interface ILibraryModel
    {
        /// <summary>Occurs when the local books are loaded.</summary>
        event EventHandler LocalBooksLoaded;

        /// <summary>Occurs when the vault's books are loaded.</summary>
        event EventHandler ArchivedBooksLoaded;

        /// <summary>Occurs when a refresh starts.</summary>
        event EventHandler Refreshing;

        /// <summary>Gets the books of the library.</summary>
        SafeObservableCollection<LibraryBook> Books { get; }

        /// <summary>Gets or sets the books the vault holds for the user.</summary>
        SafeObservableCollection<BookOwnershipInfoEx> BookVaultBooks { get; set; }

        /// <summary>Loads the local books again.</summary>
        void Load();

        /// <summary>Syncs with the book vault.</summary>
        void Refresh();

        /// <summary>Removes a book from this computer and, when it is only archived, from the vault.</summary>
        DeleteBookResult Delete(LibraryBook book);

        /// <summary>Restores a deleted book from the vault.</summary>
        void Restore(StoreBook storeBook);

        /// <summary>Adds a free book and downloads it.</summary>
        void Add(FreeBook book);

        /// <summary>Adds a store book and downloads it.</summary>
        void Add(StoreBook book);

        /// <summary>Adds a vault book by ISBN and downloads it.</summary>
        void Add(string isbn);

        /// <summary>Releases the model.</summary>
        void Release();
    }
}

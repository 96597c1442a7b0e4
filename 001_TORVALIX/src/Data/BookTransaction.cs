namespace TORVALIX.Data
{
    /// <summary>
    /// How the user holds a library book. The library model and the book set one spelling of a
    /// value and the library tile reads another; such spellings share one value here, so that
    /// the tile sees what the model set (a loan with its expiry, a pre-order).
    /// </summary>
    public enum BookTransaction
    {
        /// <summary>Held without a known transaction.</summary>
        Owned,
        /// <summary>Bought.</summary>
        Purchased,
        /// <summary>Free book.</summary>
        Free,
        /// <summary>Sample of a book.</summary>
        Sample,
        /// <summary>Opened as a preview before it was bought.</summary>
        Previewed,
        /// <summary>Library loan ("LND" in the vault); expires at OnLoanExpiration.</summary>
        LookNoDownload,
        /// <summary>Same as <see cref="LookNoDownload"/>.</summary>
        OnLoan = LookNoDownload,
        /// <summary>Same as <see cref="LookNoDownload"/>.</summary>
        Loan = LookNoDownload,
        /// <summary>Bought before release (vault ProductTypeId 2); not readable yet.</summary>
        PrePurchased,
        /// <summary>Same as <see cref="PrePurchased"/>.</summary>
        PreOrdered = PrePurchased,
        /// <summary>Same as <see cref="PrePurchased"/>.</summary>
        PreOrder = PrePurchased,
        /// <summary>Placed on hold at the library.</summary>
        HoldRequest,
        /// <summary>YMB title; the vault calls take code 2 for it.</summary>
        YMB,
        /// <summary>Bought through the reader's store.</summary>
        eReader
    }
}

using TORVALIX.Data;
using TORVALIX.IO;
using Xunit;

namespace Midezo.Tests.Library
{
    /// <summary>
    /// The library tile reads other names than the model, the book and the downloader set; they
    /// must be the same values, or the loan check, progress and errors never reach the tile.
    /// </summary>
    public class LibraryEnumTests
    {
        [Fact]
        public void VaultLoanIsTheLoanTheTileChecksForExpiry()
        {
            // LibraryModel marks vault loans LookNoDownload; the tile refuses an expired Loan.
            Assert.Equal(BookTransaction.LookNoDownload, BookTransaction.Loan);
            Assert.Equal(BookTransaction.LookNoDownload, BookTransaction.OnLoan);
            // LibraryModel marks ProductTypeId 2 PrePurchased; LibraryBook makes PreOrdered unavailable.
            Assert.Equal(BookTransaction.PrePurchased, BookTransaction.PreOrdered);
        }

        [Fact]
        public void DownloaderStatesAreTheTileStates()
        {
            Assert.Equal(DownloadProgressState.Downloading, DownloadProgressState.DownloadingBook);
            Assert.Equal(DownloadProgressState.Completed, DownloadProgressState.Download_Complete);
            Assert.Equal(BookStatus.Downloadable, BookStatus.DownloadNeeded);
            Assert.Equal(BookStatus.Readable, BookStatus.Ready);
        }
    }
}

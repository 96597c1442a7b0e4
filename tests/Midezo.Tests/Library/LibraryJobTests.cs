using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using StandIns.Servers;
using TORVALIX.Configuration;
using TORVALIX.Data;
using TORVALIX.ImageCovers;
using TORVALIX.IO;
using TORVALIX.Models;
using TORVALIX.Security;
using Xunit;

namespace Midezo.Tests.Library
{
    /// <summary>
    /// Library jobs whose code runs without WPF: covers through ImageCoverAccessor, downloads through
    /// BookDownloader against the stand-in vault and file host. (LibraryCache and LibraryModel read
    /// UserSettings, whose fields need PresentationFramework, so they do not load under Mono.)
    /// </summary>
    [Collection("Library")]
    public class LibraryJobTests : IDisposable
    {
        private const string XpsIsbn = "9780000000028";   // "Harbour Lights", Ada Marsh
        private const string EpubIsbn = "9780000000059";  // "Cooking with Rain", free
        private readonly StandInServer _server = new StandInServer();
        private readonly string _root = Path.Combine(Path.GetTempPath(), "midezo-library-" + Guid.NewGuid().ToString("N"));

        private class VaultSettings : IBookVaultSettings
        {
            public string BookVaultUrl { get; set; }
            public string MidezoVendorUrl { get { return null; } }
            public string SolmeliaAuthority { get { return null; } }
        }

        public LibraryJobTests()
        {
            _server.Start();
            LibraryHelper.LibraryDirectory = Directory.CreateDirectory(Path.Combine(_root, "Library"));
            LibraryHelper.PublicLibraryDirectory = Directory.CreateDirectory(Path.Combine(_root, "Public"));
            // The vault request names the platform in its client information.
            if (Platform.Instance == null)
            {
                Platform.Instance = new Platform { Name = "Midezo" };
            }
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        private static List<DownloadProgressEventArgs> RunToEnd(BookDownloader downloader, Action start)
        {
            var seen = new List<DownloadProgressEventArgs>();
            var done = new ManualResetEventSlim();
            downloader.DownloadProgressChanged += (s, e) =>
            {
                lock (seen)
                {
                    seen.Add(e);
                }
                if (e.State == DownloadProgressState.Completed)
                {
                    done.Set();
                }
            };
            start();
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "the download never completed");
            Thread.Sleep(200);
            return seen;
        }

        [Fact]
        public void CoverIsReadFromTheCacheOnceWritten()
        {
            string isbn = "97800000" + new Random().Next(10000, 99999);
            string cached = ImageCoverAccessor.GenerateImageCoverCacheFileName(isbn, CoverSize.Medium);
            new WebClient().DownloadFile(_server.BaseUrl + "cc2images/Image.aspx?IdentifierValue=" + XpsIsbn + "&Size=M", cached);

            Assert.Equal(new Uri(cached), ImageCoverAccessor.FindCover(isbn, CoverSize.Medium));
        }

        [Fact]
        public void FreeEpubIsDownloadedIntoTheLibrary()
        {
            var feed = XDocument.Load(_server.BaseUrl + "GutenbergFreeBooks.svc/get?max-results=10&start-index=1&q=rain");
            var book = new LibraryBook { Title = "Cooking with Rain", Author = "Lena Ost", Isbn = EpubIsbn, Source = BookSources.Gutenberg,
                DownloadUri = feed.Descendants(XName.Get("downloadurl", "http://www.w3.org/2005/Atom")).Single().Value };
            var downloader = new BookDownloader();

            var seen = RunToEnd(downloader, () => downloader.Download(book, new VaultSettings { BookVaultUrl = _server.BaseUrl }));

            Assert.All(seen, e => Assert.Null(e.Error));
            Assert.Contains(seen, e => e.State == DownloadProgressState.Downloading);
            Assert.Equal(".epub", Path.GetExtension(book.FilePath));
            Assert.True(new FileInfo(book.FilePath).Length > 0);
        }

        [Fact]
        public void FailedDownloadLeavesTheBookFreeToDownloadAgain()
        {
            var book = new LibraryBook { Title = "Cooking with Rain", Author = "Lena Ost", Isbn = EpubIsbn, Source = BookSources.Gutenberg,
                BookTransaction = BookTransaction.Free, BookSourceType = BookSourceType.Free, DownloadUri = _server.BaseUrl + "files/missing.epub" };
            var done = new ManualResetEventSlim();
            DownloadCompletedStatus status = DownloadCompletedStatus.Succeeded;
            book.DownloadCompleted += (s, e) => { status = e.Status; done.Set(); };

            book.StartDownloading();

            Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "the download never completed");
            Assert.Equal(DownloadCompletedStatus.FailedToDownload, status);
            Assert.NotEqual(BookStatus.Downloading, book.Status);
        }
    }
}

using System.Collections.Generic;
using TORVALIX.Navigation;
using Xunit;

namespace Midezo.Tests.Navigation
{
    /// <summary>
    /// The history behind the main, dialog, settings and store navigation: a back stack whose
    /// first page is the landing page, and a forward stack filled by going back.
    /// </summary>
    public class ApplicationNavigationTests
    {
        private class LibraryPage { }
        private class StorePage { }
        private class DetailPage { }

        private readonly ApplicationNavigation _navigation = new ApplicationNavigation();
        private readonly List<NavigationEventArgs> _raised = new List<NavigationEventArgs>();

        public ApplicationNavigationTests()
        {
            _navigation.Navigating += (sender, e) => _raised.Add(e);
        }

        [Fact]
        public void NavigateRaisesTheItemAndMakesItCurrent()
        {
            var library = new NavigationItem<LibraryPage>();
            _navigation.Navigate(library);

            Assert.Same(library, _navigation.CurrentItem);
            Assert.Same(library, Assert.Single(_raised).Item);
            Assert.Equal(NavigationDirection.Forward, _raised[0].Direction);
            Assert.False(_navigation.CanNavigateBackward);
        }

        [Fact]
        public void BackThenForwardWalksTheHistory()
        {
            var library = new NavigationItem<LibraryPage>();
            var store = new NavigationItem<StorePage>();
            _navigation.Navigate(library);
            _navigation.Navigate(store);

            _navigation.NavigateBack();
            Assert.Same(library, _navigation.CurrentItem);
            Assert.Equal(NavigationDirection.Back, _raised[2].Direction);
            Assert.Equal(NavigationTransition.SlideRight, library.Transition);
            Assert.True(_navigation.CanNavigateForward);
            Assert.False(_navigation.CanNavigateBackward);

            _navigation.NavigateForward();
            Assert.Same(store, _navigation.CurrentItem);
            Assert.False(_navigation.CanNavigateForward);
            Assert.True(_navigation.CanNavigateBackward);
        }

        [Fact]
        public void BackOnTheLandingPageDoesNothing()
        {
            _navigation.Navigate(new NavigationItem<LibraryPage>());

            _navigation.NavigateBack();
            _navigation.NavigateForward();

            Assert.Single(_raised);
        }

        [Fact]
        public void TheCurrentItemNavigatedAgainIsIgnored()
        {
            var library = new NavigationItem<LibraryPage>();
            _navigation.Navigate(library);
            _navigation.Navigate(library);

            Assert.Single(_raised);
        }

        [Fact]
        public void ANewPageDropsTheForwardHistory()
        {
            _navigation.Navigate(new NavigationItem<LibraryPage>());
            _navigation.Navigate(new NavigationItem<StorePage>());
            _navigation.NavigateBack();

            _navigation.Navigate(new NavigationItem<DetailPage>());

            Assert.False(_navigation.CanNavigateForward);
        }

        [Fact]
        public void GoingToTheNextForwardPageAgainKeepsTheRestOfTheForwardHistory()
        {
            var library = new NavigationItem<LibraryPage>();
            var store = new NavigationItem<StorePage>();
            var detail = new NavigationItem<DetailPage>();
            _navigation.Navigate(library);
            _navigation.Navigate(store);
            _navigation.Navigate(detail);
            _navigation.NavigateBack();
            _navigation.NavigateBack();

            _navigation.Navigate(store);
            _navigation.NavigateForward();

            Assert.Same(detail, _navigation.CurrentItem);
        }

        [Fact]
        public void ItemsWithMappedIsbnsAreTheSamePage()
        {
            TORVALIX.Windows.Data.IsbnMapper.Add("9780000000001", "9780000000002");
            var oldEdition = new NavigationItem<DetailPage> { ResourceId = "9780000000001" };
            var newEdition = new NavigationItem<DetailPage> { ResourceId = "9780000000002" };

            Assert.True(_navigation.IsSameItems(oldEdition, newEdition));
            Assert.False(_navigation.IsSameItems(oldEdition, new NavigationItem<StorePage> { ResourceId = "9780000000001" }));
        }
    }
}

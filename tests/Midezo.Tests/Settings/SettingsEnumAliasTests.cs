using System;
using System.Linq;
using TORVALIX;
using TORVALIX.Configuration;
using Xunit;

namespace Midezo.Tests.Settings
{
    public class SettingsEnumAliasTests
    {
        [Fact]
        public void SortPreferenceSetAsDateIsTheDateOrderOfEveryPanel()
        {
            // UserSettings defaults the panel preferences to Date; the panels switch on their own names.
            Assert.Equal(SortType.DateAdded, SortType.Date);
            Assert.Equal(SortType.ByDate, SortType.Date);
            Assert.Equal(SortType.SortOrder, SortType.Page);
            Assert.Equal(SortType.ByPage, SortType.Page);
            Assert.NotEqual(SortType.Date, SortType.Page);
        }

        [Fact]
        public void PageLayoutChosenInSettingsIsTheLayoutTheCanvasActsOn()
        {
            Assert.Equal(PageLayout.Automatic, PageLayout.Auto);
            Assert.Equal(PageLayout.Automatic, PageLayout.AutoDetect);
            Assert.Equal(PageLayout.Flow, PageLayout.SinglePage);
            Assert.Equal(PageLayout.DoublePage, PageLayout.DualPage);
            Assert.Equal(PageLayout.DoublePage, PageLayout.TwoPageSpread);
            // The flip transition and the settings page need these three apart.
            Assert.Equal(3, new[] { PageLayout.SinglePage, PageLayout.AutoSelect, PageLayout.DoublePage }.Distinct().Count());
        }

        [Fact]
        public void SavedLayoutNameReadsBackAsTheSameValue()
        {
            // UserSettings saves enum values by name and parses them on load.
            var saved = LibraryLayout.Thumbnails.ToString();
            Assert.Equal(LibraryLayout.Thumbnail, (LibraryLayout)Enum.Parse(typeof(LibraryLayout), saved));
            Assert.Equal(PageLayout.DualPage, (PageLayout)Enum.Parse(typeof(PageLayout), PageLayout.DualPage.ToString()));
        }
    }
}

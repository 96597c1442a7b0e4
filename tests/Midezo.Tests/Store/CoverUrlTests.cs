using TORVALIX.Configuration;
using Xunit;

namespace Midezo.Tests.Store
{
    /// <summary>
    /// Cover images come from the outside image host, except in the Test set, which serves them
    /// from its own CDN base (the stand-in's cc2images path).
    /// </summary>
    public class CoverUrlTests
    {
        [Fact]
        public void OnlyTheTestSetLeavesTheOutsideImageHost()
        {
            var production = new Platform.MirevexServicesUrlSet.ProductionUrls().GetImageCoverMediumUrl("9780000000001");
            var test = new Platform.MirevexServicesUrlSet.TestUrls().GetImageCoverMediumUrl("9780000000001");

            Assert.StartsWith("http://images.distributor.example/cc2images/Image.aspx?", production);
            Assert.DoesNotContain("distributor.example", test);
            Assert.Contains("cc2images/Image.aspx?SystemID=torvalix&IdentifierID=I&IdentifierValue=9780000000001&", test);
        }
    }
}

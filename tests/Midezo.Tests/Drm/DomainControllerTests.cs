using System;
using System.IO;
using System.Xml;
using TORVALIX.DRM;
using Xunit;

namespace Midezo.Tests.Drm
{
    /// <summary>
    /// DomainController keeps its list in domainlist.xml in the working directory, and each add
    /// reads the file and writes it whole again.
    /// </summary>
    public class DomainControllerTests : IDisposable
    {
        private const string DomainFile = "domainlist.xml";

        public DomainControllerTests()
        {
            File.Delete(DomainFile);
        }

        public void Dispose()
        {
            File.Delete(DomainFile);
        }

        private static DomainController.DomainData NewDomain(string friendlyName)
        {
            return new DomainController.DomainData { userName = "u1", category = "books", accountid = Guid.NewGuid(), serviceid = Guid.NewGuid(), FriendlyName = friendlyName };
        }

        [Fact]
        public void DomainSavedWithAnEmptyNameIsKeptByTheNextAdd()
        {
            var first = NewDomain("");

            DomainController.AddDomain(first);
            DomainController.AddDomain(NewDomain("Second"));

            Assert.Equal(first.accountid, DomainController.GetDomain("u1", 0).accountid);
            Assert.Equal("Second", DomainController.GetDomain("u1", 1).FriendlyName);
        }

        [Fact]
        public void UnreadableFileIsNotOverwritten()
        {
            File.WriteAllText(DomainFile, "<domainlist><domain>");

            Assert.ThrowsAny<XmlException>(() => DomainController.AddDomain(NewDomain("Second")));

            Assert.Equal("<domainlist><domain>", File.ReadAllText(DomainFile));
        }
    }
}

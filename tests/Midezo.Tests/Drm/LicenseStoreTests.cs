using System;
using ObvoRa;
using Xunit;

namespace Midezo.Tests.Drm
{
    /// <summary>
    /// The store's checks, in their order. The licence server's key is a hidden value not in the
    /// repository, so no licence can pass the signature check.
    /// </summary>
    public class LicenseStoreTests
    {
        private static readonly string Tomorrow = DateTime.Now.AddDays(1).ToString("s");

        /// <summary>
        /// LicenseAcquirer's request makes the device key, then signing with the app key fails.
        /// </summary>
        [Fact]
        public void RefusedRequestLeavesTheDeviceUnregistered()
        {
            var store = LicenseStore.Instance;

            Assert.NotEmpty(store.GetDevicePublicKey());
            Assert.Throws<SolmeliaException>(() => store.SignDataWithAppKey(new byte[] { 1 }));

            Assert.False(store.IsDeviceRegistered());
        }

        [Fact]
        public void ExpiredLicenceIsRefused()
        {
            var store = LicenseStore.Instance;

            var ex = Assert.Throws<SolmeliaException>(() => store.ImportLicense(DrmTestKeys.MakeLicense(store.GetHardwareHash(), "2001-01-01")));

            Assert.Equal("License expired.", ex.Message);
            Assert.Null(store.GetStoredLicense("9780000000002"));
        }

        [Fact]
        public void LicenceForAnotherMachineIsRefused()
        {
            var ex = Assert.Throws<SolmeliaException>(() => LicenseStore.Instance.ImportLicense(DrmTestKeys.MakeLicense("other", Tomorrow)));

            Assert.Equal("License is for another device.", ex.Message);
        }

        [Fact]
        public void LicenceNotSignedByTheServerIsRefused()
        {
            var store = LicenseStore.Instance;

            var ex = Assert.Throws<SolmeliaException>(() => store.ImportLicense(DrmTestKeys.MakeLicense(store.GetHardwareHash(), Tomorrow)));

            Assert.Contains("<LICENSE_SERVER_PUBLIC_KEY>", ex.Message);
        }

        [Fact]
        public void NoLicenceGivesNoDecryptor()
        {
            Assert.Throws<SolmeliaException>(() => LicenseStore.Instance.GetDecryptor(null));
        }

        [Fact]
        public void SelfCheckRunsUntilTheHiddenAppKey()
        {
            var ex = Assert.Throws<SolmeliaException>(() => MainClassTest.Main(new string[0]));

            Assert.Contains("<APP_PRIVATE_KEY>", ex.Message);
        }
    }
}

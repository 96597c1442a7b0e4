namespace ObvoRa
{
    /// <summary>
    /// States reported by LicenseAcquirer.ProgressChanged. The dialog names are aliases of the
    /// states the acquirer raises, so a switch on either set sees the same outcome.
    /// </summary>
    public enum LicenseAcquirerState
    {
        Acquiring,
        Completed,
        Failed,
        CheckingLicense,
        AcquiringLicense = Acquiring,
        AcquiredLicense = Completed,
        AcquisitionFailed = Failed
    }
}

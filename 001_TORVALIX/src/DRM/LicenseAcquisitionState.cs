namespace TORVALIX.DRM
{
    /// <summary>
    /// The steps of a PlayReady licence acquisition that <see cref="LicenseAcquirer"/> reports.
    /// </summary>
    public enum LicenseAcquisitionState
    {
        Individualizing,
        CheckingLocalStore,
        Acquiring,
        Completed
    }
}

using System;

namespace TORVALIX.DRM
{
    /// <summary>
    /// Progress of a PlayReady licence acquisition; a Completed state with an error is a failure.
    /// </summary>
    public class LicenseAcquisitionProgressEventArgs : EventArgs
    {
        /// <summary>
        /// The step reached.
        /// </summary>
        public LicenseAcquisitionState State { get; set; }

        /// <summary>
        /// The failure, or null.
        /// </summary>
        public Exception Error { get; set; }
    }
}

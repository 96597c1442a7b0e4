using System;

namespace ObvoRa {
    public class LicenseAcquirerProgressEventArgs : EventArgs {
        /// <summary>
        /// Gets or sets the current state of the license acquirer.
        /// </summary>
        public LicenseAcquirerState State {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the message that is helpful for the progress.
        /// </summary>
        public String Msg {
            get;
            set;
        }
    }
}

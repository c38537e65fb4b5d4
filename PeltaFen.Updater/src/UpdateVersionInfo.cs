using System;
using System.Collections.Generic;

namespace PeltaFen.Updater
{
    /// <summary>
    /// Application Update Information
    /// </summary>
    public class UpdateVersionInfo
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public UpdateVersionInfo()
        {
            // Defaults mean no known update: no versions, not required, zero size.
            this.AvailableVersion = null;
            this.IsUpdateRequired = false;
            this.MinimumRequiredVersion = null;
            this.UpdateSizeBytes = 0;
        }


        /// <summary>
        /// Constructor.
        /// </summary>
        public UpdateVersionInfo(Version available_version, bool is_required, Version required_version, long update_size)
        {
            // Values are stored as given; no check ties the available version to the minimum
            // required one.
            this.AvailableVersion = available_version;
            this.IsUpdateRequired = is_required;
            this.MinimumRequiredVersion = required_version;
            this.UpdateSizeBytes = update_size;
        }


        /// <summary>
        /// Available application update version.
        /// </summary>
        public Version AvailableVersion { get; protected internal set; }


        /// <summary>
        /// If update is required.
        /// </summary>
        public bool IsUpdateRequired { get; protected internal set; }


        /// <summary>
        /// Minimum required application version for update.
        /// </summary>
        public Version MinimumRequiredVersion { get; protected internal set; }


        /// <summary>
        /// Update image size in bytes.
        /// </summary>
        public long UpdateSizeBytes { get; protected internal set; }
    }

    /// <summary>
    /// WhatsNew is not set by the constructor and stays null until assigned from inside the
    /// assembly or by a subclass.
    /// </summary>
    public class WhatsNewUpdateInfo : UpdateVersionInfo
    {
        public List<string> WhatsNew { get; protected internal set; }

        public WhatsNewUpdateInfo()
        {
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;

namespace PeltaFen.Updater
{
    /// <summary>
    /// Application Update Info
    /// </summary>
    public class AppUpdateInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AppUpdateInfo()
        {
            // News starts empty rather than null, so Convert can enumerate it for an info built
            // without news.
            News = new Dictionary<CultureInfo, List<string>>();
        }

        /// <summary>
        /// Update news descriprion based on CultureInfo
        /// </summary>
        public Dictionary<CultureInfo, List<string>> News { get; set; }

        /// <summary>
        /// Check sum of the update file
        /// </summary>
        public string CheckSum { get; set; }

        /// <summary>
        /// URI of UpdateFile
        /// </summary>
        public Uri UpdateFile { get; set; }

        /// <summary>
        /// Size of update file
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Version of update
        /// </summary>
        public Version Version { get; set; }
   }
}

/*
 * Upgrade event type. It adds the version being replaced to the install-style result, source and
 * current-version fields.
 */
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Models.Telemetry {
    /// <summary>
    /// This class represents the DSA app upgrade Event within the XML returned from the backend when querying or logging info
    /// </summary>
    [XmlRoot("DSAAppUpgradeEvent", Namespace = "https://www.vendor.example")]
    public class TelemetryEventAppUpgrade : TelemetryEventAppBase {
        /// <summary>
        /// Gets or sets the DSA version that was upgraded
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string PreviousDSAVersion { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryEventAppUpgrade" /> class.
        /// </summary>
        public TelemetryEventAppUpgrade() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryEventAppUpgrade" /> class.
        /// </summary>
        /// <param name="previousVersion">Version of the app or software that's been reported on</param>
        /// <param name="result">Result of the app or software event</param>
        /// <param name="source">Source inside of the desktop app install where the install was initiated or user interface was raised</param>
        /// <param name="version">Version of the software that was installed</param>
        public TelemetryEventAppUpgrade(string previousVersion, string result, TelemetryInstallerType source, string version) : base(result, source, version) {
            // Sets the upgrade id after the base constructors, which have already filled Result,
            // Source, DSAVersion and OS.
            EventId = TelemetryEventIds.AppUpgrade;
            // Unlike DSAVersion, the previous version is stored exactly as given, with no newline
            // removal or length limit. Null is written as an explicit nil element.
            PreviousDSAVersion = previousVersion;
        }
    }
}

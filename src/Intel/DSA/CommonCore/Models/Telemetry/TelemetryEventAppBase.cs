/*
 * Adds the outcome of an install-type operation to the base event: a result string and the
 * installer source stored as an int. Derived install, uninstall and upgrade events call the full
 * constructor and then set their own EventId.
 */
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Models.Telemetry {
    /// <summary>
    /// This class represents the base class for the Event_ApplicationInstall and Event_ApplicationUninstall events
    /// </summary>
    [XmlRoot("DSAAppInstallEvent", Namespace = "https://www.vendor.example")]
    public class TelemetryEventAppBase : TelemetryEventBase {
        /// <summary>
        /// Gets or sets the result of the install 0 for success, 100 through 7999 for custom errors, or -1 for unknown
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string Result { get; set; }

        /// <summary>
        /// Gets or sets the results source
        /// </summary>
        public int Source { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryEventAppBase" /> class.
        /// </summary>
        public TelemetryEventAppBase() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryEventAppBase" /> class.
        /// </summary>
        /// <param name="result">Result code of app install or uninstall event</param>
        /// <param name="source">Source inside of the desktop app install exe where the install was initiated or user interface was raised</param>
        /// <param name="version">Version of the software installed</param>
        public TelemetryEventAppBase(string result, TelemetryInstallerType source, string version) : base(version) {
            // Result is kept exactly as given, with no newline removal or truncation, unlike the
            // version and OS fields.
            Result = result;
            // The enum is stored as its numeric value, so the XML carries a number rather than the
            // member name.
            Source = (int)source;
        }
    }
}

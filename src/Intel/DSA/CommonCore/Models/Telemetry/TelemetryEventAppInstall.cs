/*
 * Install event type. The full constructor fills result, source, version and OS details through
 * the base classes and then marks the event as an install.
 */
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Models.Telemetry {
    /// <summary>
    /// This class represents the DSA app install Event within the XML returned from the backend when querying or logging info
    /// </summary>
    [XmlRoot("DSAAppInstallEvent", Namespace = "https://www.vendor.example")]
    public class TelemetryEventAppInstall : TelemetryEventAppBase {
        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryEventAppInstall" /> class.
        /// </summary>
        public TelemetryEventAppInstall() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryEventAppInstall" /> class.
        /// </summary>
        /// <param name="result">Result code of app install or uninstall event</param>
        /// <param name="source">Source inside of the desktop app install exe where the install was initiated or user interface was raised</param>
        /// <param name="version">Version of the software installed</param>
        public TelemetryEventAppInstall(string result, TelemetryInstallerType source, string version) : base(result, source, version) {
            // EventId is XmlIgnore in TelemetryEventBase, so it is never written to XML. An
            // instance made by the parameterless constructor or by deserialization keeps the
            // enum's default value.
            EventId = TelemetryEventIds.AppInstall;
        }
    }
}

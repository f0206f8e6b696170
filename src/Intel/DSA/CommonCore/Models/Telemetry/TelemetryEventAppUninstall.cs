/*
 * Uninstall event type, serialized under its own root element name. Apart from that root name and
 * EventId, it carries the same fields as the install event.
 */
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Models.Telemetry {
    /// <summary>
    /// This class represents the Event_ApplicationUninstall element within the XML returned from the backend when querying or logging info
    /// </summary>
    [XmlRoot("DSAAppUninstallEvent", Namespace = "https://www.vendor.example")]
    public class TelemetryEventAppUninstall : TelemetryEventAppBase {
        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryEventAppUninstall" /> class.
        /// </summary>
        public TelemetryEventAppUninstall() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryEventAppUninstall" /> class.
        /// </summary>
        /// <param name="result">Result code of app install or uninstall event</param>
        /// <param name="source">Source inside of the desktop app install exe where the install was initiated or user interface was raised</param>
        /// <param name="version">Version of the software installed</param>
        public TelemetryEventAppUninstall(string result, TelemetryInstallerType source, string version) : base(result, source, version) {
            // Set after the base constructors have run, so it is the final value. As with the
            // install event, deserialized instances do not get it back from the XML.
            EventId = TelemetryEventIds.AppUninstall;
        }
    }
}

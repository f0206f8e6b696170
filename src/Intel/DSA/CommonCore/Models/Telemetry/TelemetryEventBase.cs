using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Models.Telemetry {
    /// <summary>
    /// This class represents the XML returned from the backend when querying or logging info for
    /// each of the various events from the DSA apps
    /// </summary>
    [XmlRoot("DSAEvent", Namespace = "https://www.vendor.example")]
    public class TelemetryEventBase : TelemetryBase {
        /// <summary>
        /// Gets or sets the Id of the event
        /// </summary>
        [XmlIgnore]
        public TelemetryEventIds EventId { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryEventBase" /> class.
        /// </summary>
        public TelemetryEventBase() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryEventBase" /> class.
        /// </summary>
        /// <param name="version">Version of software being reported on</param>
        public TelemetryEventBase(string version) : base(version) { }
    }
}

/*
 * Root of the telemetry event hierarchy, holding the operating system details and product version
 * serialized into each event's XML. The version constructor fills OS by reading the registry. The
 * parameterless one leaves OS null and serves XmlSerializer, which needs it to create instances.
 */
using Intel.DSA.CommonCore.Helpers;
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Models.Telemetry {
    /// <summary>
    /// This represents the DsaEvent base element within the XML returned from the backend when querying or logging info
    /// </summary>
    [XmlRoot("DSAEvent", Namespace = "https://www.vendor.example")]
    public class TelemetryBase {
        /// <summary>
        /// Holds the version only after the setter has processed it.
        /// </summary>
        private string _dsaVersion;

        /// <summary>
        /// Gets or sets the OS details for the telemetry event
        /// </summary>
        public TelemetryOSDetails OS { get; set; }

        /// <summary>
        /// Gets or sets the installed DSA version telemetry event details
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string DSAVersion {
            get { return _dsaVersion; }
            // Non-null values pass through RemoveNewLines and then Truncate(20) before being
            // stored. Null stays null and, because IsNullable is set, is written as an explicit
            // nil element.
            set { _dsaVersion = value != null ? value.RemoveNewLines().Truncate(20) : null; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryBase" /> class.
        /// </summary>
        public TelemetryBase() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryBase" /> class.
        /// </summary>
        /// <param name="version">Current eversion of the software being logged</param>
        public TelemetryBase(string version) : this() {
            // Constructing TelemetryOSDetails reads the registry at once, so this constructor
            // captures the OS state at the moment the event is created.
            OS = new TelemetryOSDetails();
            DSAVersion = version;
        }
    }
}

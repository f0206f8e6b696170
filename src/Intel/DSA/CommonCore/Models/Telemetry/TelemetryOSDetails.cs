/*
 * Captures operating system facts for telemetry by reading string values from the registry when an
 * instance is created. Each lookup goes through a private helper that turns any failure into null.
 * Each property setter then passes non-null values through RemoveNewLines and Truncate with its
 * own limit. An unreadable value therefore becomes a nil element instead of stopping the event.
 * Because XmlSerializer also calls the parameterless constructor, deserializing reads the local
 * registry first and then overwrites the properties present in the XML.
 */
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Win32;
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Models.Telemetry {
    /// <summary>
    /// This represents the OperatingSystem element within the XML returned from the server when querying or logging info
    /// </summary>
    public class TelemetryOSDetails {
        /// <summary>
        /// These backing fields hold only values already processed by the setters.
        /// </summary>
        private string _description;
        private string _version;
        private string _build;
        private string _release;

        /// <summary>
        /// Gets or sets the OS Description (Windows 10 Home 64-bit (10.0, Build 16299))
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string Description {
            get { return _description; }
            // The limit here is 50 characters, longer than the 10 used for Version, Build and
            // Release.
            set { _description = value != null ? value.RemoveNewLines().Truncate(50) : null; }
        }

        /// <summary>
        /// Gets or sets the OS Version
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string Version {
            get { return _version; }
            set { _version = value != null ? value.RemoveNewLines().Truncate(10) : null; }
        }

        /// <summary>
        /// Gets or sets the OS Build
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string Build {
            get { return _build; }
            set { _build = value != null ? value.RemoveNewLines().Truncate(10) : null; }
        }

        /// <summary>
        /// Gets or sets the OS Release (example 1511)
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string Release {
            get { return _release; }
            set { _release = value != null ? value.RemoveNewLines().Truncate(10) : null; }
        }

        /// <summary>
        /// Gets or sets the EpmId value, read from the registry.
        /// Stays empty when the registry entry is not present.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string EpmId { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryOSDetails" /> class.
        /// </summary>
        public TelemetryOSDetails() {
            // One registry controller is created per instance and used for all five reads, in the
            // order shown.
            IBaseRegistry osRegistry = new BaseRegistryController();
            Description = GetOSValueFromRegistry(osRegistry, "ProductName");
            Version = GetOSValueFromRegistry(osRegistry, "CurrentVersion");
            Build = GetOSValueFromRegistry(osRegistry, "CurrentBuild");
            Release = GetOSValueFromRegistry(osRegistry, "ReleaseId");
            // EpmId has no setter processing, so its registry text is stored unchanged.
            EpmId = GetOsIdValueFromRegistry(osRegistry);
        }

        /// <summary>
        /// Gets the OS values from registry
        /// </summary>
        /// <param name="registry">BaseRegistryController object</param>
        /// <param name="valueName">Name of the OS registry entry</param>
        /// <returns>Returns the registry data or null value</returns>
        private string GetOSValueFromRegistry(IBaseRegistry registry, string valueName) {
            try {
                // Reads under HKLM SOFTWARE\Microsoft\Windows NT\CurrentVersion. Any exception
                // from GetStringValue is caught and null is returned; what a missing value yields
                // depends on GetStringValue itself.
                return registry.GetStringValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", valueName);
            }
            catch {
            }
            return null;
        }

        /// <summary>
        /// Gets the DSA id value from registry
        /// </summary>
        /// <param name="registry">BaseRegistryController object</param>
        /// <returns>Returns the registry data or null value</returns>
        private string GetOsIdValueFromRegistry(IBaseRegistry registry) {
            try {
                // Reads the value named by Common.IDSA_OS_ID_REGISTRY_NAME from the product's own
                // key, not the Windows key used for the other fields.
                return registry.GetStringValue(RegistryHive.LocalMachine, @"Software\Intel\Driver and Support Assistant", Common.IDSA_OS_ID_REGISTRY_NAME);
            }
            catch {
            }
            return null;
        }
    }
}

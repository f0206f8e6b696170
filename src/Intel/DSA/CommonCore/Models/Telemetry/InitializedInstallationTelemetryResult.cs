using Intel.DSA.CommonCore.Enums;

namespace Intel.DSA.CommonCore.Models.Telemetry {
    /// <summary>
    /// Represents an initialized installation telemetry detail 
    /// </summary>
    public class InitializedInstallationTelemetryResult {
        /// <summary>
        /// Gets or sets current installation id
        /// </summary>
        public string InstallationId { get; set; }

        /// <summary>
        /// Gets or sets source environment from where the installation is initiated
        /// </summary>
        public SourceEnvironment SourceEnvironment { get; set; }

        /// <summary>
        /// Gets or sets installation telemetry details
        /// </summary>
        public InstallationTelemetryDetails InstallationTelemetryDetails { get; set; }
    }
}

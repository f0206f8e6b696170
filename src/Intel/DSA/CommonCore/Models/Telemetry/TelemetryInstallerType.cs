namespace Intel.DSA.CommonCore.Models.Telemetry {
    /// <summary>
    /// Part of the installer that raised an install event; written to the event XML as its number.
    /// </summary>
    public enum TelemetryInstallerType {
    }
}

namespace Intel.DSA.CommonCore.Models.Telemetry {
    /// <summary>
    /// Event log ids of the installer telemetry events.
    /// </summary>
    public enum TelemetryEventIds {
        AppInstall = 1,
        AppUninstall = 2,
        AppUpgrade = 3,
    }
}

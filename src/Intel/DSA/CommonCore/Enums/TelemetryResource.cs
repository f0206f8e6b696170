namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// What an installation telemetry event is about; its lowercase name is a segment of the request path.
    /// </summary>
    public enum TelemetryResource
    {
        Unknown,
        Install,
        Uninstall,
        Repair,
    }
}

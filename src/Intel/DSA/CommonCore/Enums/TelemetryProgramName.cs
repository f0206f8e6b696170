namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// Program named in the telemetry user agent.
    /// </summary>
    public enum TelemetryProgramName
    {
        DSAInstaller,
    }
}

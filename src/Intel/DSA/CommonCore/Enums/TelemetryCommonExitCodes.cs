namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// Result codes sent with telemetry for failures that have no installer exit code.
    /// </summary>
    public enum TelemetryCommonExitCodes
    {
        GenericError = 1,
        UncaughtException = 2,
    }
}

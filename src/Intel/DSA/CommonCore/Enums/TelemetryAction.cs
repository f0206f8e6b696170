namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// Outcome reported by an installation telemetry event; its lowercase name is a segment of the request path.
    /// </summary>
    public enum TelemetryAction
    {
        Success,
        Error,
        Cancel,
        SystemError,
        SystemBlock,
    }
}

namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// Telemetry arguments read from the installer command line as name=value; the member name is the argument name.
    /// </summary>
    public enum TelemetryCommandLineArg
    {
        DsaSourceEnvironment,
        DsaInvokedProgramName,
        DsaRequestInitiator,
    }
}

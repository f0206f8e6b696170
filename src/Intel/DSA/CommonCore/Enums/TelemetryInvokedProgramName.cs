namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// Program that started the installer; parsed by name from the command line.
    /// </summary>
    public enum TelemetryInvokedProgramName
    {
        Installer,
    }
}

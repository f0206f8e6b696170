namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// Who asked for the installation; parsed by name from the command line.
    /// </summary>
    public enum TelemetryRequestInitiator
    {
        Unknown,
        User,
        Msiexec,
    }
}

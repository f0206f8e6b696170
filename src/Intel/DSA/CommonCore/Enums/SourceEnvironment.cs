namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// Telemetry environment an installation reports to. Stored in the registry as its number in string form.
    /// </summary>
    public enum SourceEnvironment
    {
        Production = 0,
        Dev = 1,
        Qa = 2,
        Staging = 3,
    }
}

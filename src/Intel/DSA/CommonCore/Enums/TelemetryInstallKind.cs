namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// Kind of change a detected install makes: a first install, an upgrade of an older version, or a removal.
    /// </summary>
    public enum TelemetryInstallKind
    {
        Install,
        Upgrade,
        Uninstall,
    }
}

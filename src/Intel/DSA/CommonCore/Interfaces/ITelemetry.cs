using Intel.DSA.CommonCore.Models.Telemetry;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// Records install, uninstall and upgrade results as telemetry events.
    /// </summary>
    public interface ITelemetry
    {
        void RecordAppInstall(string installResult, TelemetryInstallerType source);
        void RecordAppUninstall(string uninstallResult, TelemetryInstallerType source);
        void RecordAppUpgrade(string upgradeResult, string previousVersion, TelemetryInstallerType source);
    }
}

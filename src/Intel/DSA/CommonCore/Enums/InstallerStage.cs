namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// Coarse stage of the installer run, sent as a number in telemetry details.
    /// </summary>
    public enum InstallerStage
    {
        Unknown = 0,
        DetectComplete,
        PlanComplete,
        ExecuteProgress,
        Progress,
        ApplyComplete,
        Error,
        Closing,
    }
}

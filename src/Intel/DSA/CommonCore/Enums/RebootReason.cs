namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// Why a finished run needs a reboot, sent as a number in telemetry details.
    /// </summary>
    public enum RebootReason
    {
        None = 0,
        RestartRequired = 1,
        RestartInitiated = 2,
    }
}

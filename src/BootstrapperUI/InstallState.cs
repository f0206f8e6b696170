/*
 * Installer states: cancellation steps, the running operation, and outcomes such as Finished or
 * Error.
 */
namespace BootstrapperUI
{
    public enum InstallState
    {
        EverythingElse,
        CancellationPending,
        Cancelled,

        Installing,
        Repairing,
        Uninstalling,

        Finished,
        Error,
        OlderVersion,
        Unknown
    }
}

namespace BootstrapperUI.ViewModels
{
    /// <summary>
    /// Installation state
    /// </summary>
    public enum InstallState
    {
        /// <summary>
        /// Everything else
        /// </summary>
        EverythingElse,

        /// <summary>
        /// Cancellation pending
        /// </summary>
        CancellationPending,

        /// <summary>
        /// Cancelled installation
        /// </summary>
        Cancelled,

        /// <summary>
        /// Installing
        /// </summary>
        Installing,

        /// <summary>
        /// Repairing
        /// </summary>
        Repairing,

        /// <summary>
        /// Uninstalling
        /// </summary>
        Uninstalling,

        /// <summary>
        /// Finished
        /// </summary>
        Finished,

        /// <summary>
        /// Finished with error
        /// </summary>
        Error,

        /// <summary>
        /// Failed cause to Older version
        /// </summary>
        OlderVersion,

        /// <summary>
        /// Unknown
        /// </summary>
        Unknown
    }
}

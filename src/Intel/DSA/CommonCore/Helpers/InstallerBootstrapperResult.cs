namespace Intel.DSA.CommonCore.Helpers
{
    using System;

    using Intel.DSA.CommonCore.Enums;

    /// <summary>
    /// Outcome of a bootstrapper run, used for telemetry.
    /// </summary>
    public class InstallerBootstrapperResult
    {
        public int ExitCode { get; set; }
        /// <summary>
        /// When an Exception is set, the text set through this property is left out. The message
        /// is an optional segment between the exception name and the error codes.
        /// </summary>
        public string ResultDetail
        {
            get
            {
                if (Exception != null)
                {
                    return string.Format("{0}/{1}{2}/{3}", ExitCode, Exception.GetType().Name, !string.IsNullOrEmpty(ExceptionMessage) ? "/" + ExceptionMessage : string.Empty, GetErrorCodesInternal());
                }

                return string.Format("{0}/{1}", ExitCode, _resultDetail);
            }
            set
            {
                _resultDetail = value;
            }
        }

        public TelemetryAction TelemetryAction { get; set; }
        public Exception Exception { get; set; }
        public string ExceptionMessage { get; set; }

        public bool SkipTelemetry { get; set; }

        private string _resultDetail;

        private string GetErrorCodesInternal()
        {
            return Exception == null ? "-1" : InstallationHelpers.GetErrorCodes(Exception);
        }
    }
}

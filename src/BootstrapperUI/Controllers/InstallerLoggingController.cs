/*
 * Adapts the ILogging contract to the WiX Burn engine, so shared code writes into the
 * bootstrapper's own log. Every Trace overload funnels into the private Log method, which formats
 * one line and hands it to Engine.Log. Errors map to LogLevel.Error, while information and
 * warnings both map to LogLevel.Standard. The file, event-log and setup members accept their
 * arguments and do nothing, so the only required call is the constructor that supplies the engine.
 */
using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;

namespace BootstrapperUI.Controllers {
    internal class InstallerLoggingController : ILogging {
        /// <summary>
        /// Set once by the constructor and used for every line written; a null engine makes
        /// IsActive false.
        /// </summary>
        private Engine _engine;

        bool ILogging.IsActive => _engine != null;

        public InstallerLoggingController(Engine bootstrapperEngine) {
            this._engine = bootstrapperEngine;
        }

        public void Dispose() {
            //do nothing
        }

        /// <summary>
        /// Opens nothing and keeps none of its settings; the logger is usable right after
        /// construction without calling this.
        /// </summary>
        public void Initialize(string logDirectory, string fileName = null, bool sharedLog = false, bool rollingLogs = true) {
            //do nothing
        }

        public void SaveLogFile(string contents, string fileName) {
            //do nothing
        }

        public void SaveLogFile(XmlDocument document, string fileName) {
            //do nothing
        }

        public void SaveLogFileNoBackup(string contents, string fileName) {
            //do nothing
        }

        public void TraceError(string message, Type type, [CallerMemberName] string callingMemberName = "") {
            Log(LogLevel.Error, type, message);
        }

        public void TraceError(string message, string data, Type type, [CallerMemberName] string callingMemberName = "") {
            Log(LogLevel.Error, type, message, data);
        }

        public void TraceError(Exception ex, Type type, [CallerMemberName] string callingMemberName = "") {
            Log(LogLevel.Error, type, null, null, ex);
        }

        public void TraceError(Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "") {
            Log(LogLevel.Error, type, null, data, ex);
        }

        public void TraceError(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "") {
            Log(LogLevel.Error, type, message, null, ex);
        }

        public void TraceError(string message, Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "") {
            Log(LogLevel.Error, type, message, data, ex);
        }

        public void TraceInformation(string message, Type type, [CallerMemberName] string callingMemberName = "") {
            Log(LogLevel.Standard, type, message);
        }

        public void TraceInformation(string message, string data, Type type, [CallerMemberName] string callingMemberName = "") {
            Log(LogLevel.Standard, type, message, data);
        }

        public void TraceWarning(string message, Type type, [CallerMemberName] string callingMemberName = "") {
            // Warnings share LogLevel.Standard with information, so in the engine log they differ
            // from informational lines only by their text.
            Log(LogLevel.Standard, type, message);
        }

        public void TraceWarning(string message, string data, Type type, [CallerMemberName] string callingMemberName = "") {
            Log(LogLevel.Standard, type, message, data);
        }

        public void TraceWarning(Exception ex, Type type, [CallerMemberName] string callingMemberName = "") {
            Log(LogLevel.Standard, type, null, null, ex);
        }

        public void TraceWarning(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "") {
            Log(LogLevel.Standard, type, message, null, ex);
        }

        public void TraceWarning(string message, Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "") {
            Log(LogLevel.Standard, type, message, data, ex);
        }

        public void WriteErrorToEventLog(string errorMessage, Type type, [CallerMemberName] string callingMemberName = "") {
            //do nothing
        }

        public void WriteInfoToEventLog(string infoMessage, Type type, [CallerMemberName] string callingMemberName = "") {
            //do nothing
        }

        public void WriteWarningToEventLog(string warningMessage, Type type, [CallerMemberName] string callingMemberName = "") {
            //do nothing
        }

        /// <summary>
        /// Builds '&lt;type&gt;: &lt;message&gt; &lt;data&gt; &lt;exception&gt;', adding each part
        /// after the type only when it is present. For example, type Foo.Bar with message 'start'
        /// and data 'id=7' gives 'Foo.Bar: start id=7'. The exception part is Exception.ToString(),
        /// so it includes the exception type, message and stack trace.
        /// </summary>
        private void Log(LogLevel level, Type type, string message = null, string data = null, Exception ex = null) {
            // The whole body sits in a try/catch, so any failure is swallowed and the line is
            // dropped instead of reaching the caller. This includes the NullReferenceException
            // from a null engine.
            try {
                //Add class name
                StringBuilder log = new StringBuilder();
                // string.Format renders a null type as an empty string, so the line then starts
                // with a bare colon.
                log.Append(string.Format("{0}:", type));

                //Add message
                if (!string.IsNullOrEmpty(message)) {
                    log.Append(" " + message);
                }

                //Add additional data
                if (!string.IsNullOrEmpty(data)) {
                    log.Append(" " + data);
                }

                //Add Exception information
                if (ex != null) {
                    log.Append(string.Format(" {0}", ex));
                }

                //Note: This will still show up in the log file
                _engine.Log(level, log.ToString());
            }
            catch {
                //Do nothing as we should not be throwing exceptions for logging failures
            }
        }
    }
}

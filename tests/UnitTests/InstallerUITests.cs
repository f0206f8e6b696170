/*
 * Checks the bootstrapper UI pieces against a fake engine host: the logging controller that
 * forwards shared-library traces into the engine log, the failure, progress and completion view
 * models, and the helpers that set bundle variables. Each test builds its objects on the shared
 * EngineHost and drives them through the host's engine callbacks or constructor arguments. It then
 * compares the resulting view-model text with resource strings and with the captured engine log
 * lines. xUnit creates a new class instance per test, so every test starts with a fresh host and
 * an empty log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BootstrapperUI;
using BootstrapperUI.Controllers;
using BootstrapperUI.ViewModels;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;
using InstallState = BootstrapperUI.ViewModels.InstallState;
using Text = BootstrapperUI.Resources.Resources;

namespace UnitTests
{
    public class InstallerUITests
    {
        /// <summary>
        /// Fake engine shared by the tests in one instance: its StandIn records what was logged,
        /// and its Callbacks raise engine events into the view models built on it.
        /// </summary>
        private readonly EngineHost _host = new EngineHost();

        /// <summary>
        /// Each logged entry becomes "level: message", e.g. "Standard: System.Uri: sent 200", so
        /// assertions compare plain strings in logging order.
        /// </summary>
        private List<string> Log => _host.StandIn.LogLines.Select(l => $"{l.Key}: {l.Value}").ToList();

        [Fact]
        public void CommonCoreLinesReachTheEngineLog()
        {
            var logging = new InstallerLoggingController(_host.Engine);

            // The unparseable initiator value makes the telemetry controller log an error, which
            // must land first as an ArgumentException line naming the controller type.
            new InstallationTelemetryController(logging).GetDetailsFromArgs(new[] { "DsaRequestInitiator=Nobody" });
            // Information lines join message and data with a space, after the source type's full
            // name.
            logging.TraceInformation("sent", "200", typeof(Uri));
            // The warning line carries the exception's string form, here "System.IO.IOException:
            // disk".
            logging.TraceWarning("slow", new System.IO.IOException("disk"), typeof(Uri));

            Assert.StartsWith("Error: Intel.DSA.CommonCore.Controllers.Telemetry.InstallationTelemetryController: Error telemetry detail arg DsaRequestInitiator System.ArgumentException", Log[0]);
            Assert.Equal("Standard: System.Uri: sent 200", Log[1]);
            Assert.Equal("Standard: System.Uri: slow System.IO.IOException: disk", Log[2]);
            Assert.True(((ILogging)logging).IsActive);
        }

        [Fact]
        public void LoggingWithoutEngineNeitherThrowsNorIsActive()
        {
            // With no engine, tracing must be swallowed without throwing, and the controller
            // reports itself inactive.
            var logging = new InstallerLoggingController(null);

            logging.TraceError("lost", typeof(Uri));

            Assert.False(((ILogging)logging).IsActive);
        }

        /// <summary>
        /// Each row pairs an apply status and engine result with the expected header and reason
        /// resources. The first four statuses choose their own text with Result.None, while the
        /// last five rows share one status and differ only by result.
        /// </summary>
        [Theory]
        [InlineData(unchecked((int)0x80070642), Result.None, "InstallCancelledHeader", "InstallCancelled")]
        [InlineData(unchecked((int)0x80072EE7), Result.None, "InternetConnectionRequiredHeader", "InternetConnectionRequired")]
        [InlineData(unchecked((int)0x80070652), Result.None, "InstallAlreadyRunningHeader", "InstallAlreadyRunning")]
        [InlineData(unchecked((int)0x800713EC), Result.None, "SetupFailed", "InstallFailedStopBlock")]
        [InlineData(unchecked((int)0x80070643), Result.None, "SetupFailed", "InstallUnknown")]
        [InlineData(unchecked((int)0x80070643), Result.Error, "SetupFailed", "InstallError")]
        [InlineData(unchecked((int)0x80070643), Result.Cancel, "SetupFailed", "InstallCancelled")]
        [InlineData(unchecked((int)0x80070643), Result.Abort, "SetupFailed", "InstallAborted")]
        [InlineData(unchecked((int)0x80070643), Result.Retry, "SetupFailed", "InstallUnexpected")]
        public void FailedApplyShowsCodeAndFriendlyReason(int status, Result result, string header, string reason)
        {
            // Result is set after construction, and for the shared status it is what selects the
            // reason text.
            var completeInfo = new ApplyCompleteEventArgs(status, ApplyRestart.None) { Result = result };

            var failure = new FailureVM(completeInfo, null, _host);

            string text = Text.ResourceManager.GetString(reason);
            Assert.Equal(Text.ResourceManager.GetString(header), failure.SetupFailed);
            // The cast to uint prints a negative status as eight hex digits, e.g.
            // unchecked((int)0x80070642) gives "0x80070642".
            Assert.Equal($"0x{(uint)status:X8}: {text}", failure.ErrorMessage);
            // The log line adds the engine result between the code and the reason, which the
            // on-screen message leaves out.
            Assert.Equal(new[] { $"Error: Failure from ApplyComplete: 0x{(uint)status:X8}: {result}: {text}" }, Log);
        }

        [Fact]
        public void EngineErrorsAreLoggedWithTheirData()
        {
            // Error code 1603 is shown in hex: 1603 = 0x643, padded to "0x00000643".
            var error = new ErrorEventArgs(ErrorType.WindowsInstaller, "Package", 1603, "Fatal error", 0, new[] { "a", "b" }, 0);

            var failure = new FailureVM(error, null, _host);

            Assert.Equal(Text.SetupFailed, failure.SetupFailed);
            Assert.Equal("0x00000643 - Fatal error.", failure.ErrorMessage);
            // The package id follows "in", and each data string becomes its own "Data:" line.
            Assert.Equal(new[] { "Error: Error (WindowsInstaller) in Package: 0x00000643 Fatal error", "Error: Data: a", "Error: Data: b" }, Log);
        }

        [Fact]
        public void AuthenticationErrorsChangeTheHeader()
        {
            // A null package id drops the " in ..." part from the log line.
            var error = new ErrorEventArgs(ErrorType.HttpProxyAuthentication, null, 5, "Denied", 0, new string[0], 0);

            var failure = new FailureVM(error, null, _host);

            Assert.Equal(Text.InstallErrorServerConnectionHeader, failure.SetupFailed);
            // Authentication failures switch the header and append the server-connection
            // explanation after the message.
            Assert.Equal($"0x00000005 - Denied. {Text.InstallErrorServerConnection}", failure.ErrorMessage);
            Assert.Equal(new[] { "Error: Error (HttpProxyAuthentication): 0x00000005 Denied" }, Log);
        }

        [Theory]
        [InlineData(InstallState.Installing, 40)]
        [InlineData(InstallState.Repairing, 70)]
        public void OnePackageFollowsExecuteProgress(InstallState state, int expected)
        {
            // The third argument marks whether several packages run; with one package, progress
            // tracks per-package execute events rather than overall progress.
            var progress = new ProgressVM(_host, null, false, state);

            // Installing expects 40, the first percentage, and Repairing expects 70, the second;
            // the later OnProgress(90, 95) must leave that value alone.
            _host.Callbacks.OnExecuteProgress("DriverSupportAssistantInstaller", 40, 70);
            _host.Callbacks.OnProgress(90, 95);

            Assert.Equal(expected, progress.Progress);
            Assert.Equal(Text.ProgramName, progress.Message);
            Assert.Equal(state == InstallState.Repairing ? Text.RepairProgress : Text.InstallProgress, progress.SetupProgress);
        }

        [Fact]
        public void SeveralPackagesFollowOverallProgressAndLockCancelLate()
        {
            // With several packages the message starts at Initializing until an MSI action starts.
            var progress = new ProgressVM(_host, null, true, InstallState.Uninstalling);
            Assert.Equal(Text.Initializing, progress.Message);
            Assert.Equal(Text.UninstallProgress, progress.SetupProgress);

            _host.Callbacks.OnExecuteProgress("DCAInstaller", 97, 50);
            // Overall progress now drives the bar: 60 comes from the OnProgress call, not from the
            // execute event's 50.
            _host.Callbacks.OnProgress(97, 60);
            Assert.Equal(60, progress.Progress);
            Assert.True(progress.CancelEnabled);

            // An action start from the other package replaces the Initializing text, and one from
            // this program's package shows the program name.
            _host.Callbacks.OnExecuteMsiMessage("DCAInstaller", InstallMessage.ActionStart, 0, "", 0, new string[0], 0);
            Assert.NotEqual(Text.Initializing, progress.Message);
            _host.Callbacks.OnExecuteMsiMessage("DriverSupportAssistantInstaller", InstallMessage.ActionStart, 0, "", 0, new string[0], 0);
            Assert.Equal(Text.ProgramName, progress.Message);

            // Cancel stays enabled after this package reaches 99 but is disabled once DCAInstaller
            // reaches 98, so the lock depends on which package reports.
            _host.Callbacks.OnExecuteProgress("DriverSupportAssistantInstaller", 99, 70);
            Assert.True(progress.CancelEnabled);
            _host.Callbacks.OnExecuteProgress("DCAInstaller", 98, 80);
            Assert.False(progress.CancelEnabled);
        }

        [Fact]
        public void OsVariablesAreSetForTheBundle()
        {
            Helpers.SetOsBitness(_host);
            Helpers.SetIsLtsc(_host);

            // Bitness follows the test machine, and the variables hold lowercase "true" or
            // "false".
            Assert.Equal(Environment.Is64BitOperatingSystem ? "true" : "false", _host.Engine.StringVariables["IsWin64Bit"]);
            Assert.Equal("false", _host.Engine.StringVariables["IsLTSC"]);
        }

        [Fact]
        public void CompletionAndRestartScreensNameTheirOperation()
        {
            // The completion screens get a null argument here and are checked only for their
            // resource texts.
            var repaired = new RepairCompleteVM(null);

            Assert.Equal(Text.RepairComplete, repaired.RepairComplete);
            Assert.Equal(Text.SoftwareRepaired, repaired.SoftwareRepaired);
            Assert.Equal(Text.UninstallComplete, new UninstallCompleteVM(null).UninstallComplete);
            // The restart detail text depends on the install state passed in.
            Assert.Equal(Text.RepairRestartRequiredDetail, new RestartVM(null, InstallState.Repairing).RestartRequiredDetail);
            Assert.Equal(Text.RestartRequiredDetail, new RestartVM(null, InstallState.Installing).RestartRequiredDetail);
        }
    }
}

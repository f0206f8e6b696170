/*
 * Hosts the custom WiX bootstrapper UI. Run first collects telemetry context from the command line
 * and registry, parses calling process id filters and gets an installation ID. Each of these steps
 * is wrapped so that a failure is logged and installation still goes on. It then builds a MEF
 * container, resolves the main window, starts detection, shows the window only for full or passive
 * display, and pumps the WPF dispatcher until it shuts down. Telemetry events run on the thread
 * pool through the shared static controller, and Run waits for the latest one before passing
 * Result to Engine.Quit.
 */
using BootstrapperUI.Controllers;
using BootstrapperUI.ViewModels;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Models.Network;
using Intel.DSA.CommonCore.Models.Telemetry;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using static BootstrapperUI.Helpers;
using LogLevel = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel;

[assembly: BootstrapperApplication(typeof(BootstrapperUI.BootstrapperUI))]

namespace BootstrapperUI
{
   /// <summary>
   /// Also acts as the IUIInteractionService for the UI. Its instance members post work to the main
   /// window's dispatcher, so they need Run to have resolved the window first.
   /// </summary>
   public class BootstrapperUI : BootstrapperApplication, IUIInteractionService
   {
      /// <summary>
      /// Set in Run to the current thread's dispatcher. MainWindow shuts it down when it closes,
      /// which makes Dispatcher.Run return.
      /// </summary>
      public static Dispatcher BootstrapperDispatcher { get; private set; }

      /// <summary>
      /// Exit code handed to Engine.Quit. Run overwrites it with an exception's HResult only while
      /// it is still 0.
      /// </summary>
      public static int Result { get; set; }
      public static TelemetryInstallKind? InstallKind { get; set; }
      public static string PreviousVersion { get; set; }

      /// <summary>
      /// Read through the telemetry controller, or set to a newly formatted GUID if that read
      /// throws.
      /// </summary>
      public static string InstallationId { get; private set; }
      /// <summary>
      /// Process ids parsed from callingProcessId arguments; values that are not integers are
      /// skipped.
      /// </summary>
      public static List<int> CallingProcessIdFilters { get; private set; } = new List<int>();

      public static InstallationTelemetryDetails TelemetryDetails { get; private set; }

      /// <summary>
      /// Holds only the most recently started telemetry task, because each RecordEvent call
      /// replaces it. Run waits on it before quitting.
      /// </summary>
      public static Task RecordEventTelemetryTask { get; set; } = null;
      public static readonly Version InstallerVersion = Assembly.GetExecutingAssembly().GetName().Version;

      private Window _installerMainWindow;
      /// <summary>
      /// Static so the static RecordEvent can reach it; while it is null, RecordEvent does nothing.
      /// </summary>
      private static InstallationTelemetryController _installationTelemetryController = null;

      protected override void Run()
      {
         // Handlers are attached before anything else so that failures later in Run are also
         // reported as error telemetry.
         AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
         Dispatcher.CurrentDispatcher.UnhandledException += Dispatcher_UnhandledException;

         try
         {
            Engine.Log(LogLevel.Verbose, "Launching custom Bootstrapper UI");

            BootstrapperDispatcher = Dispatcher.CurrentDispatcher;

            InstallerLoggingController installerLoggingController = new InstallerLoggingController(Engine);
            _installationTelemetryController = new InstallationTelemetryController(installerLoggingController);

            TelemetryDetails = new InstallationTelemetryDetails();

            // Command-line values take priority; the fallbacks below fill only the fields the
            // arguments left null.
            TelemetryDetails = _installationTelemetryController.GetDetailsFromArgs(Command.GetCommandLineArgs());
            TelemetryDetails.InvokedProgramName = TelemetryDetails.InvokedProgramName ?? TelemetryInvokedProgramName.Installer;
            TelemetryDetails.RequestInitiator = TelemetryDetails.RequestInitiator ?? TelemetryRequestInitiator.Unknown;

            TelemetrySettingsReadController accessor = new TelemetrySettingsReadController(installerLoggingController, new RegistryController());
            // The registry is consulted only when the command line gave no source environment.
            TelemetryDetails.SourceEnvironment = TelemetryDetails.SourceEnvironment ?? accessor.GetSourceEnvironment();

            Engine.Log(LogLevel.Verbose, $"Source environment: {TelemetryDetails.SourceEnvironment}");
            Engine.Log(LogLevel.Verbose, $"Invoked program: {TelemetryDetails.InvokedProgramName}");
            Engine.Log(LogLevel.Verbose, $"Request initiator: {TelemetryDetails.RequestInitiator}");
         }
         catch (Exception ex)
         {
            // don't let this prevent installation
            Engine.Log(LogLevel.Error, $"Error acquiring telemetry details: {ex}");
         }

         try
         {
            const string argName = "callingProcessId";
            IEnumerable<string> filters = InstallationHelpers.GetArgValues(argName, Command.GetCommandLineArgs());
            foreach (string filter in filters)
            {
               // Values that are not numbers are dropped silently, e.g. the values "1200" and
               // "abc" leave only 1200 in the list.
               if (int.TryParse(filter, out int processId))
               {
                  CallingProcessIdFilters.Add(processId);
                  Engine.Log(LogLevel.Verbose, $"Calling process id filter: {processId}");
               }
            }
         }
         catch (Exception ex)
         {
            // don't let this prevent installation
            Engine.Log(LogLevel.Error, $"Error acquiring calling process id filters: {ex}");
         }

         try
         {
            InstallationId = _installationTelemetryController.GetInstallationId();

            Engine.Log(LogLevel.Verbose, $"Acquired installation ID {InstallationId}");
         }
         catch (Exception ex)
         {
            Engine.Log(LogLevel.Error, $"Failed to read installation ID due to error: {ex}");

            // Fallback ID. The two engine variables below pass the generated ID, and a flag for
            // it, to the bundle engine.
            InstallationId = InstallationTelemetryController.FormatGuid(Guid.NewGuid());

            Engine.NumericVariables["SetInstallationId"] = 1;
            Engine.StringVariables["InstallationIdValue"] = InstallationId;
         }

         try
         {
            // The container is disposed only after the dispatcher loop ends, so the exported parts
            // live for the whole UI session.
            using (CompositionContainer container = SetupCompositionContainer())
            {
               // MEF builds MainWindow and its view model here, satisfying imports from the values
               // added in SetupCompositionContainer.
               _installerMainWindow = container.GetExportedValue<Window>("MainWindow");

               // Detection begins only after the window and its view model have been created.
               Engine.Detect();

               // In other display modes the window stays hidden, but the dispatcher below still
               // runs until it is shut down.
               if (ShowingUi())
               {
                  _installerMainWindow.Show();
               }

               // Blocks until the dispatcher is shut down, e.g. by MainWindow's Closed handler.
               Dispatcher.Run();
            }
         }
         catch (Exception ex)
         {
            // A result already set during the install flow is kept; the exception's HResult
            // replaces only a zero result.
            if (Result == 0)
            {
               Result = ex.HResult;
            }

            RecordException(ex, TelemetryCommonExitCodes.GenericError);

            Engine.Log(LogLevel.Error, $"BootstrapperUI.Run exception: 0x{ex.HResult:X8} {ex}");
         }

         try
         {
            // Lets the latest telemetry event finish before Engine.Quit. Exceptions from inside
            // the task arrive wrapped in an AggregateException.
            Task.WaitAll(new[] { RecordEventTelemetryTask });
         }
         catch (AggregateException ex)
         {
            Engine.Log(LogLevel.Error,
               $"The following exceptions have been thrown by WaitAll() on RecordEventTelemetryTasks:");
            foreach (Exception exception in ex.InnerExceptions)
            {
               Engine.Log(LogLevel.Error, exception.ToString());
            }
         }
         catch (Exception ex)
         {
            Engine.Log(LogLevel.Error, $"Telemetry failed: {ex.GetType()} {ex.Message}");
            // squelch...not much we can do
         }

         Engine.Quit(Result);
      }

      /// <summary>
      /// Queued asynchronously on the window's thread, so the caller does not wait for the box to
      /// be dismissed.
      /// </summary>
      public void ShowMessageBox(string message)
      {
         _installerMainWindow.Dispatcher.BeginInvoke(
            new Action(() =>
            {
               MessageBox.Show(message);
            }),
            null);
      }

      /// <summary>
      /// Closing the window fires MainWindow's Closed handler. That handler shuts down the
      /// dispatcher, so Run moves on to the telemetry wait and Engine.Quit.
      /// </summary>
      public void CloseUIAndExit()
      {
         _installerMainWindow.Dispatcher.BeginInvoke(new Action(() =>
         {
            _installerMainWindow.Close();
         }));
      }

      public void RunOnUIThread(Action body)
      {
         _installerMainWindow.Dispatcher.BeginInvoke(body, null);
      }

      public static void RecordEvent(TelemetryResource telemetryResource, TelemetryAction action,
         string result, string resultDetail, Version currentlyInstalledDsaVersion, bool showingUi)
      {
         // Turns the flag into "1" or "0", which becomes the prefix of the result detail.
         RecordEvent(telemetryResource, action, result, resultDetail, currentlyInstalledDsaVersion, showingUi ? "1" : "0");
      }

      public static void RecordEvent(TelemetryResource telemetryResource, TelemetryAction action,
         string result, string resultDetail, Version currentlyInstalledDsaVersion, string showingUi)
      {
         if (_installationTelemetryController == null) return;

         // Rebuilt on every call so the current installation ID and installed version go with each
         // event.
         UserAgent userAgent = InstallationTelemetryController.CreateUserAgent(
            TelemetryProgramName.DSAInstaller, InstallerVersion.ToString(), InstallationId,
            TelemetryDetails?.InvokedProgramName, TelemetryDetails?.RequestInitiator,
            currentlyInstalledDsaVersion != null ? currentlyInstalledDsaVersion.ToString() : null);

         _installationTelemetryController.SetUserAgent(userAgent);

         // A null detail stays null; otherwise the display flag is put in front, e.g. "1" and
         // "abc" give "1/abc".
         if (resultDetail != null)
         {
            resultDetail = showingUi + "/" + resultDetail;
         }

         // Uninstall events are sent without the installer version; every other resource sends
         // InstallerVersion.
         if (telemetryResource == TelemetryResource.Uninstall)
         {
            // Fire-and-forget. Because this replaces RecordEventTelemetryTask, an earlier
            // unfinished event is no longer waited on by Run.
            RecordEventTelemetryTask = Task.Run(async () =>
            {
               // installer version unknown here
               await _installationTelemetryController.RecordEvent(telemetryResource, action,
                  TelemetryDetails?.SourceEnvironment, null, result, resultDetail);
            });
         }
         else
         {
            RecordEventTelemetryTask = Task.Run(async () =>
            {
               await _installationTelemetryController.RecordEvent(telemetryResource, action,
                  TelemetryDetails?.SourceEnvironment, InstallerVersion.ToString(), result, resultDetail);
            });
         }
      }

      /// <summary>
      /// Pushes the current InstallationId into the controller; before Run creates the controller
      /// this does nothing.
      /// </summary>
      public static void InitializeInstallationId()
      {
         _installationTelemetryController?.SetInstallationId(InstallationId);
      }

      /// <summary>
      /// Catalogs this assembly and adds this instance, as BootstrapperApplication and as
      /// IUIInteractionService, plus the Engine, so exported parts can import them.
      /// </summary>
      private CompositionContainer SetupCompositionContainer()
      {
         var catalog = new AssemblyCatalog(Assembly.GetExecutingAssembly());
         var container = new CompositionContainer(catalog);
         container.ComposeExportedValue<BootstrapperApplication>(this);
         container.ComposeExportedValue(Engine);
         container.ComposeExportedValue<IUIInteractionService>(this);

         return container;
      }

      private static string GetUnhandledExceptionResultDetail(Exception ex, UnhandledExceptionKind unhandledExceptionKind)
      {
         string exceptionResultDetail = GetExceptionResultDetail(ex);

         // Appends the numeric handler kind, giving "type/codes/kind".
         return $"{exceptionResultDetail}/{((int)unhandledExceptionKind)}";
      }

      /// <summary>
      /// Produces "full type name/error codes", with the codes formatted by
      /// InstallationHelpers.GetErrorCodes.
      /// </summary>
      private static string GetExceptionResultDetail(Exception ex)
      {
         string exceptionName = $"{ex.GetType()}";
         string errorCodes = InstallationHelpers.GetErrorCodes(ex);

         return $"{exceptionName}/{errorCodes}";
      }

      private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
      {
         // A thrown object that is not an Exception is only logged, because no detail can be built
         // from it.
         if (!(args.ExceptionObject is Exception ex))
         {
            Engine.Log(LogLevel.Error, $"ExceptionObject is not an Exception");
            return;
         }

         RecordUnhandledException(ex, TelemetryCommonExitCodes.UncaughtException, UnhandledExceptionKind.CurrentDomain);
      }

      private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
      {
         // Handled is left false, so the dispatcher's default handling continues after the event
         // is recorded.
         RecordUnhandledException(args.Exception, TelemetryCommonExitCodes.UncaughtException, UnhandledExceptionKind.Dispatcher);
      }

      private void RecordException(Exception ex, TelemetryCommonExitCodes commonExitCode)
      {
         string resultDetail = GetExceptionResultDetail(ex);

         RecordExceptionCommon(commonExitCode, resultDetail);
      }

      private void RecordUnhandledException(Exception ex, TelemetryCommonExitCodes commonExitCode,
         UnhandledExceptionKind unhandledExceptionKind)
      {
         string resultDetail = GetUnhandledExceptionResultDetail(ex, unhandledExceptionKind);

         RecordExceptionCommon(commonExitCode, resultDetail);
      }

      private void RecordExceptionCommon(TelemetryCommonExitCodes commonExitCode, string resultDetail)
      {
         try
         {
            // Stage, resource and installed version come from the window's MainWindowVM. Each one
            // falls back when the window or its DataContext is null, e.g. the stage becomes
            // Unknown.
            int installerStage = (int?)((MainWindowVM)_installerMainWindow?.DataContext)?.InstallerStage ??
                                 (int) InstallerStage.Unknown;

            // With RecordEvent's prefix the final detail reads "display/stage/type/codes", with
            // "/kind" added for unhandled exceptions.
            resultDetail = $"{installerStage}/{resultDetail}";

            RecordEvent((((MainWindowVM)_installerMainWindow?.DataContext)?.TelemetryResource) ?? TelemetryResource.Unknown,
               TelemetryAction.Error, ((int) commonExitCode).ToString(), resultDetail,
               ((MainWindowVM) _installerMainWindow?.DataContext)?.CurrentlyInstalledDsaVersion, ShowingUi());
         }
         catch (Exception ex)
         {
            // Swallowed so that a failure while reporting an exception cannot escape from an
            // exception handler.
            Engine.Log(LogLevel.Error, $"Exception in exception handler: {ex}");
         }
      }

      /// <summary>
      /// Only Full and Passive count as showing UI; every other display mode does not.
      /// </summary>
      private bool ShowingUi()
      {
         // basic vs. full output shown
         return Command.Display == Display.Full || Command.Display == Display.Passive;
      }
   }
}

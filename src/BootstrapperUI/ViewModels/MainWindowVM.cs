/*
 * Drives the installer window by reacting to the bootstrapper engine's detect, plan, apply,
 * progress and error events and swapping the view held in InstallationUserControl to match. The
 * detection handlers fill shared state (related versions, the downgrade product code, the ICIP
 * flags and _installState), and OnDetectComplete then shows an install, uninstall or failure view,
 * or, in a silent run, calls Engine.Plan itself. The button commands (Install, Repair, Uninstall
 * and the ICIP accept and decline) also call Engine.Plan, OnPlanComplete calls Engine.Apply on
 * success, and OnApplyComplete shows the outcome or, without UI, shuts the dispatcher down. Cancel
 * only marks a pending request under a lock, and the progress handlers turn it into a confirmation
 * prompt and an engine cancel. Outcomes go to telemetry through the Record helpers, and exceptions
 * caught in handlers are re-raised on the bootstrapper dispatcher by Throw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.SelfUpdate;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Models.Telemetry;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using BootstrapperUI.Views;
using Bootstrapper = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication;
using ErrorEventArgs = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs;

namespace BootstrapperUI.ViewModels
{
    using Resources = global::BootstrapperUI.Resources.Resources;

    /// <summary>
    /// View model for the install window.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MainWindowVM : ViewModelBase
    {
        #region Members

        /// <summary>
        /// View currently shown in the window; handlers replace it through the
        /// InstallationUserControl property so that the change notification reaches the bound view.
        /// </summary>
        private FrameworkElement _installationUserControl;
        /// <summary>
        /// Each command is built once in the constructor with a can-execute that always returns
        /// true, and is handed to the views, whose buttons call the private method it wraps.
        /// </summary>
        private readonly RelayCommand _launchCommand;
        private readonly RelayCommand _closeCommand;
        private readonly RelayCommand _cancelCommand;
        private readonly RelayCommand _installCommand;
        private readonly RelayCommand _acceptCommand;
        private readonly RelayCommand _declineCommand;
        private readonly RelayCommand _uninstallCommand;
        private readonly RelayCommand _restartCommand;
        private readonly RelayCommand _repairCommand;
        /// <summary>
        /// Whether the version divider is shown; result, failure, uninstall and progress views set
        /// it Visible, while the install view and the ICIP consent view set it Hidden.
        /// </summary>
        private Visibility _versionDivider;

        /// <summary>
        /// Filled in by MEF after the importing constructor has returned, so the constructor cannot
        /// use it; every later handler uses it to make view changes through RunOnUIThread and to
        /// close the app.
        /// </summary>
        [Import] IUIInteractionService _interactionService;

        private readonly Bootstrapper _bootstrapper;
        /// <summary>
        /// Every version reported by OnDetectRelatedBundle, in arrival order and without removing
        /// duplicates; OnDetectPackageComplete reduces it to a single CurrentlyInstalledDsaVersion.
        /// </summary>
        private readonly List<Version> _installedDsaVersions = new List<Version>();
        /// <summary>
        /// Stage saved by the progress handlers just before they overwrite InstallerStage, so
        /// HandleCancelRequest can put it back when the user declines to cancel.
        /// </summary>
        private InstallerStage _preCancelInstallerStage;
        /// <summary>
        /// State saved by Cancel just before it switches to CancellationPending;
        /// HandleCancelRequest restores it when the user answers No.
        /// </summary>
        private InstallState _preCancelInstallState = InstallState.Unknown;
        /// <summary>
        /// Main install state, written by detection, the commands, cancel handling, OnError and
        /// OnApplyComplete; OnClosing, OnDetectComplete and OnApplyComplete read it to decide what
        /// to show and what to record.
        /// </summary>
        private InstallState _installState;
        /// <summary>
        /// Set when detection reports the DCAInstaller package as Absent; together with
        /// _icipUpdating it decides in Install whether the consent view is shown first.
        /// </summary>
        private bool _icipPackageAbsent;
        /// <summary>
        /// Set when a related DCAInstaller MSI is detected for a major upgrade or minor update, in
        /// which case Install selects it without asking for consent.
        /// </summary>
        private bool _icipUpdating;
        /// <summary>
        /// Set together with _downgradeProductCode when a related bundle reports a downgrade; only
        /// the silent branch of OnApplyComplete acts on it, by calling UninstallRelatedProduct.
        /// </summary>
        private bool _isDowngrade = false;
        private string _downgradeProductCode;

        #endregion

        #region Properties

        /// <summary>
        /// The setter raises the change with the literal property name, so renaming the property
        /// also needs the string changed.
        /// </summary>
        public FrameworkElement InstallationUserControl
        {
            get => _installationUserControl;
            set
            {
                _installationUserControl = value;
                RaisePropertyChanged("InstallationUserControl");
            }
        }

        /// <summary>
        /// Same pattern as InstallationUserControl: the literal name passed to RaisePropertyChanged
        /// must match the property.
        /// </summary>
        public Visibility VersionDivider
        {
            get => _versionDivider;
            set
            {
                _versionDivider = value;
                RaisePropertyChanged("VersionDivider");
            }
        }

        /// <summary>
        /// Overall product name
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// The product name
        /// </summary>
        public string ProgramName { get; }

        /// <summary>
        /// Title font size
        /// </summary>
        public int TitleFontSize { get; }

        /// <summary>
        /// Bundle version string (for display in UI)
        /// </summary>
        public string Version { get; }

        /// <summary>
        /// Version (if any) of currently installed DSA product
        /// </summary>
        public Version CurrentlyInstalledDsaVersion { get; set; }

        /// <summary>
        /// Coarse-level description of the install stage
        /// </summary>
        public InstallerStage InstallerStage { get; private set; }

        /// <summary>
        /// Telemetry resource / install type
        /// </summary>
        public TelemetryResource TelemetryResource { get; private set; } = TelemetryResource.Unknown;

        #endregion

        #region Constructors

        /// <summary>
        /// This is the constructor that is called by MEF and where dependencies are injected.
        /// </summary>
        /// <param name="bootstrapper">The bootstrapper object</param>
        [ImportingConstructor]
        public MainWindowVM(Bootstrapper bootstrapper)
        {
            // All setup is guarded; any failure goes to Throw, which re-raises it on the
            // bootstrapper dispatcher instead of letting it escape from composition.
            try
            {
                _bootstrapper = bootstrapper;

                // The commands only forward to private methods; Install, Repair and Uninstall end
                // in Engine.Plan, after which the engine's PlanComplete event carries the flow on
                // to OnPlanComplete.
                _installCommand = new RelayCommand(
                    () => Install(),
                    () => true);
                _repairCommand = new RelayCommand(
                    () => Repair(),
                    () => true);
                _uninstallCommand = new RelayCommand(
                    () => Uninstall(),
                    () => true);
                _closeCommand = new RelayCommand(
                    () => Close(),
                    () => true);
                _cancelCommand = new RelayCommand(
                    () => Cancel(),
                    () => true);
                _launchCommand = new RelayCommand(
                    () => Launch(),
                    () => true);
                _acceptCommand = new RelayCommand(
                    () => AcceptIcip(),
                    () => true);
                _declineCommand = new RelayCommand(
                    () => DeclineIcip(),
                    () => true);
                // Restart is static and touches no instance state; it is bound to the button shown
                // by the restart view.
                _restartCommand = new RelayCommand(
                    () => Restart(),
                    () => true);

                //Bind to Bootstrapper events.
                _bootstrapper.DetectRelatedBundle += new EventHandler<DetectRelatedBundleEventArgs>(OnDetectRelatedBundle);
                // The handlers only receive events raised after subscribing; the detect handlers
                // fill the state that OnDetectComplete reads, and none of these subscriptions is
                // removed.
                _bootstrapper.DetectRelatedMsiPackage += new EventHandler<DetectRelatedMsiPackageEventArgs>(OnDetectRelatedMsiPackage);
                _bootstrapper.DetectPackageComplete += new EventHandler<DetectPackageCompleteEventArgs>(OnDetectPackageComplete);
                _bootstrapper.DetectComplete += new EventHandler<DetectCompleteEventArgs>(OnDetectComplete);
                _bootstrapper.PlanComplete += new EventHandler<PlanCompleteEventArgs>(OnPlanComplete);
                _bootstrapper.ApplyComplete += new EventHandler<ApplyCompleteEventArgs>(OnApplyComplete);
                _bootstrapper.ResolveSource += new EventHandler<ResolveSourceEventArgs>(OnResolveSource);
                // Both progress events run the same cancel check, so a pending cancel is acted on
                // at whichever of the two arrives first.
                _bootstrapper.ExecuteProgress += new EventHandler<ExecuteProgressEventArgs>(OnExecuteProgress);
                _bootstrapper.Progress += new EventHandler<ProgressEventArgs>(OnProgress);
                // OnError decides for each error whether the engine retries, cancels or continues
                // to a failure, and records it.
                _bootstrapper.Error += new EventHandler<ErrorEventArgs>(OnError);

                //Grab localized program name
                Title = Resources.TitleBar;
                ProgramName = Resources.ProgramName;

                //Set title font size to a smaller font for bigger languages
                TitleFontSize = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.Equals("es", StringComparison.OrdinalIgnoreCase)
                    ? 22
                    : 24;

                //Build version string to display next to title
                Version = $"{Resources.Version}: {BootstrapperUI.InstallerVersion}";
                // Common.BuildKind is set from the executing assembly right before IsBetaBuild and
                // IsDevBuild are called; beta is checked first, so a build that matches both gets
                // only the " BETA" suffix after "label: version".
                Common.BuildKind = new BuildKindController();
                Common.BuildKind.SetAssembly(Assembly.GetExecutingAssembly());
                if (Common.IsBetaBuild())
                {
                    Version += " BETA";
                }
                else if (Common.IsDevBuild())
                {
                    Version += " ALPHA";
                }

                // The divider starts hidden and stays so until a handler shows a result, failure
                // or progress view.
                VersionDivider = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                // Because the exception is re-raised later on the dispatcher, construction itself
                // returns normally even after a failure, leaving any fields not yet set at their
                // defaults.
                Throw(ex);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Something is in the process of closing the Install View window.
        /// </summary>
        /// <param name="e">The event parameters.</param>
        public void OnClosing(CancelEventArgs e)
        {
            // Called when the window is closing; setting e.Cancel vetoes the close. InstallerStage
            // becomes Closing before the user answers and is not put back if the window stays
            // open.
            try
            {
                InstallerStage = InstallerStage.Closing;
                // Cancelled, Finished and Error are end states, so the app exits at once without a
                // prompt and without a cancel record.
                if (_installState == InstallState.Cancelled ||
                    _installState == InstallState.Finished ||
                    _installState == InstallState.Error)
                {
                    _interactionService.CloseUIAndExit();
                }
                else if (
                    MessageBox.Show(Resources.CancelQuestion, Resources.TitleBar, MessageBoxButton.YesNo,
                        MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // Any other state means work may still be under way; the prompt defaults to
                    // No, and a Yes records a cancel with result 0 at the Closing stage before
                    // exiting.
                    RecordCancel(0, InstallerStage.Closing);
                    _interactionService.CloseUIAndExit();
                }
                else
                {
                    // Answering No keeps the window open and leaves the install state unchanged.
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                Throw(ex);
            }
        }

        /// <summary>
        /// Callback function for the DetectRelatedBundle event.
        /// It's raised for each other bundle that may have some relation with the installing bundle.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            try
            {
                // Every field of the related bundle is written to the engine log before it is
                // used, which helps trace why a run picked install, upgrade or downgrade.
                _bootstrapper.Engine.Log(LogLevel.Standard, $"{nameof(OnDetectRelatedBundle)}:{e.BundleTag}:{e.Version}:{e.ProductCode}:{e.RelationType}:{e.Operation}:{e.PerMachine}");

                // The version is appended to the list, and the property only holds the most recent
                // one until OnDetectPackageComplete recomputes it from the whole list.
                _installedDsaVersions.Add(e.Version);
                CurrentlyInstalledDsaVersion = e.Version; // store detected version so it can be sent with telemetry
                // Only a downgrade relation keeps the product code, which UninstallRelatedProduct
                // later uses as the folder name of the cached bundle.
                if (e.Operation == RelatedOperation.Downgrade)
                {
                    _isDowngrade = true;
                    _downgradeProductCode = e.ProductCode;
                }
            }
            catch (Exception ex)
            {
                Throw(ex);
            }
        }

        /// <summary>
        /// Callback function for the DetectRelatedMsiPackage event.
        /// It's raised for each related MSIPackage installation (i.e.UpgradeCode) that's detected.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            try
            {
                _bootstrapper.Engine.Log(LogLevel.Standard, $"{nameof(OnDetectRelatedMsiPackage)}:{e.PackageId}:{e.Version}:{e.Operation}:{e.PerMachine}");

                // Only the DCAInstaller package is examined; any other operation on it, such as a
                // downgrade, leaves _icipUpdating as it was.
                if (e.PackageId == "DCAInstaller")
                {
                    switch (e.Operation)
                    {
                        case RelatedOperation.MajorUpgrade:
                        case RelatedOperation.MinorUpdate:
                            _icipUpdating = true;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Throw(ex);
            }
        }

        /// <summary>
        /// Callback function for the DetectPackageComplete event
        /// Raised for each package detection, this callback can be used to obtain the package state.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            try
            {
                // reflect auto-detected install action in UI install state
                if (_installedDsaVersions.Count == 0)
                {
                    // No related bundle seen means no previous version, so the Absent case below
                    // chooses Install rather than Upgrade.
                    CurrentlyInstalledDsaVersion = null;
                }
                else if (_installedDsaVersions.Count == 1)
                {
                    CurrentlyInstalledDsaVersion = _installedDsaVersions[0];
                }
                else // count > 1 - unexpected, but go with reasonable behavior
                {
                    // Several related bundles give the lowest version, e.g. a list holding 2.1 and
                    // 1.5 yields 1.5.
                    CurrentlyInstalledDsaVersion = _installedDsaVersions.Min();
                }
                // The state of the DriverSupportAssistantInstaller package picks the telemetry
                // resource, the install state and the install kind used for the rest of the run;
                // other package ids do not touch them.
                if (e.PackageId == "DriverSupportAssistantInstaller")
                {
                    switch (e.State)
                    {
                        // Present means the product is installed, so the run becomes an uninstall
                        // and OnDetectComplete offers close, repair and uninstall.
                        case PackageState.Present:
                            TelemetryResource = TelemetryResource.Uninstall;
                            _installState = InstallState.Uninstalling;
                            BootstrapperUI.InstallKind = TelemetryInstallKind.Uninstall;
                            break;
                        // Absent is an Install when no related version was found, and otherwise an
                        // Upgrade whose older version string is kept in PreviousVersion for
                        // telemetry.
                        case PackageState.Absent:
                            TelemetryResource = TelemetryResource.Install;
                            _installState = InstallState.Installing;
                            var installedDsaVersionString = CurrentlyInstalledDsaVersion?.ToString();
                            if (installedDsaVersionString == null)
                            {
                                BootstrapperUI.InstallKind = TelemetryInstallKind.Install;
                            }
                            else
                            {
                                BootstrapperUI.InstallKind = TelemetryInstallKind.Upgrade;
                                BootstrapperUI.PreviousVersion = installedDsaVersionString;
                            }
                            _bootstrapper.Engine.Log(LogLevel.Standard, $"{nameof(OnDetectPackageComplete)} (PackageState.Absent): Currently Installed Version:{BootstrapperUI.PreviousVersion}, Install Kind: {BootstrapperUI.InstallKind}");

                            break;
                        // Obsolete becomes OlderVersion with no install kind; OnDetectComplete
                        // allows it only when the launch action is Uninstall and otherwise fails
                        // with the newer-version message.
                        case PackageState.Obsolete:
                            TelemetryResource = TelemetryResource.Uninstall;
                            _installState = InstallState.OlderVersion;
                            BootstrapperUI.InstallKind = null;
                            break;
                        // Superseded is always treated as an upgrade, even with no related
                        // version, in which case PreviousVersion is set to null.
                        case PackageState.Superseded:
                            TelemetryResource = TelemetryResource.Install;
                            _installState = InstallState.Installing;
                            BootstrapperUI.InstallKind = TelemetryInstallKind.Upgrade;
                            BootstrapperUI.PreviousVersion = CurrentlyInstalledDsaVersion?.ToString();
                            _bootstrapper.Engine.Log(LogLevel.Standard, $"{nameof(OnDetectPackageComplete)} (PackageState.Superseded): Currently Installed Version:{BootstrapperUI.PreviousVersion}, Install Kind: {BootstrapperUI.InstallKind}");
                            break;
                        // Any other package state falls back to an install with an Unknown
                        // telemetry resource and no install kind.
                        default:
                            TelemetryResource = TelemetryResource.Unknown;
                            _installState = InstallState.Installing;
                            BootstrapperUI.InstallKind = null;
                            break;
                    }
                }
                else if (e.PackageId == "DCAInstaller")
                {
                    // Only the Absent state sets the flag, and no other state clears it, so once
                    // set it stays set for the run.
                    if (e.State == PackageState.Absent)
                    {
                        _icipPackageAbsent = true;

                    }
                }
            }
            catch (Exception ex)
            {
                Throw(ex);
            }
        }

        /// <summary>
        /// Callback function for the DetectComplete event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            try
            {
                // The stage is recorded first so that any error recorded below carries
                // DetectComplete.
                InstallerStage = InstallerStage.DetectComplete;

                // The LTSC and OS bitness checks are wrapped on their own, so a failure in either
                // is only logged and detection handling goes on.
                try {
                    Helpers.SetIsLtsc(_bootstrapper);
                    Helpers.SetOsBitness(_bootstrapper);
                } catch (Exception ex) {
                    _bootstrapper.Engine.Log(LogLevel.Standard, $"Error checking LTSC status {ex}");
                }
                
                if (ShowingUi())
                {
                    // A UI run with no known initiator, whether null or Unknown, is recorded as
                    // started by the user.
                    if (BootstrapperUI.TelemetryDetails.RequestInitiator == null ||
                        BootstrapperUI.TelemetryDetails.RequestInitiator == TelemetryRequestInitiator.Unknown)
                    {
                        BootstrapperUI.TelemetryDetails.RequestInitiator = TelemetryRequestInitiator.User;
                    }

                    if (e.Status < 0) // Generic error condition
                    {
                        // A negative detection status ends the run in Error, shows the generic
                        // failure view and records the error with the DetectComplete stage.
                        _installState = InstallState.Error;
                        BootstrapperUI.Result = e.Status;
                        _interactionService.RunOnUIThread(() =>
                        {
                            InstallationUserControl = new FailureView(Resources.GenericError, _closeCommand, _bootstrapper);
                            VersionDivider = Visibility.Visible;
                        });
                        RecordError(e.Status, InstallerStage.DetectComplete);
                    }
                    else
                    {
                        // The state comes from OnDetectPackageComplete; any state not listed here
                        // leaves the current view in place.
                        switch (_installState)
                        {
                            case InstallState.Repairing:
                            case InstallState.Uninstalling:
                                // Repairing and Uninstalling both show the view offering close,
                                // repair and uninstall; the choice made there calls Repair or
                                // Uninstall, which plan the engine.
                                _interactionService.RunOnUIThread(
                                    () =>
                                    {
                                        InstallationUserControl = new UninstallView(_closeCommand, _repairCommand, _uninstallCommand);
                                        VersionDivider = Visibility.Visible;
                                    });
                                break;
                            case InstallState.OlderVersion:
                                // An older-version state is accepted only when launched for
                                // uninstall, and then the view offers close and uninstall but no
                                // repair.
                                if (_bootstrapper.Command.Action == LaunchAction.Uninstall)
                                {
                                    _interactionService.RunOnUIThread(
                                        () =>
                                        {
                                            InstallationUserControl = new UninstallView(_closeCommand, _uninstallCommand);
                                            VersionDivider = Visibility.Visible;
                                        });
                                }
                                else
                                {
                                    // Otherwise the run fails with the newer-version message; the
                                    // status stored in Result is not negative on this path, and
                                    // the launch action number goes into the telemetry detail.
                                    _installState = InstallState.Error;
                                    BootstrapperUI.Result = e.Status;
                                    _interactionService.RunOnUIThread(() =>
                                    {
                                        InstallationUserControl = new FailureView(Resources.NewerVersionInstalled, _closeCommand, _bootstrapper);
                                        VersionDivider = Visibility.Visible;
                                    });
                                    RecordError(e.Status, InstallerStage.DetectComplete, $"{(int)_bootstrapper.Command.Action}");
                                }
                                break;
                            case InstallState.Installing:
                                _interactionService.RunOnUIThread(
                                    () =>
                                    {
                                        // A plain install shows the install view with the divider
                                        // hidden; its install button calls Install.
                                        InstallationUserControl = new InstallView(_closeCommand, _installCommand);
                                        VersionDivider = Visibility.Hidden;
                                    });
                                break;
                        }
                    }
                }
                else
                {
                    // Without a visible UI no button will start the work, so the planning that the
                    // buttons would do happens here.
                    _bootstrapper.Engine.Log(LogLevel.Standard, "Running in silent mode");
                    // Silent uninstall goes ahead after a successful detection whenever the detected
                    // state is anything but Error, Repairing or Cancelled, and the state is then
                    // forced to Uninstalling so that OnApplyComplete reports an uninstall.
                    if (e.Status >= 0 && LaunchAction.Uninstall == _bootstrapper.Command.Action &&
                        (_installState == InstallState.Uninstalling || _installState == InstallState.OlderVersion || _installState == InstallState.Installing))
                    {
                        // Auto-trigger uninstall plan in silent mode if not present (automatic)
                        _installState = InstallState.Uninstalling;
                        _bootstrapper.Engine.Log(LogLevel.Standard, "Invoking automatic plan for silent uninstall");
                        _bootstrapper.Engine.Plan(LaunchAction.Uninstall);
                        TelemetryResource = TelemetryResource.Uninstall;
                        BootstrapperUI.TelemetryDetails.RequestInitiator = TelemetryRequestInitiator.Msiexec;
                    }
                    else if (e.Status >= 0 && 
                             LaunchAction.Install == _bootstrapper.Command.Action && 
                             _installState == InstallState.Installing)
                    {
                        // Auto-trigger Install plan in silent mode if not present (automatic)
                        _bootstrapper.Engine.Log(LogLevel.Standard, "Invoking automatic plan for silent install");
                        // Plan is called directly because no install button exists in this mode;
                        // OnPlanComplete then calls Apply.
                        _bootstrapper.Engine.Plan(LaunchAction.Install);
                    }
                    else
                    {
                        // Every other combination, including a failed detection or a launch action
                        // that does not match the detected state, records an error with the action
                        // in the detail and shuts the dispatcher down without planning.
                        _installState = InstallState.Error;
                        BootstrapperUI.Result = e.Status;
                        RecordError(e.Status, InstallerStage.DetectComplete, $"badLaunchAction/{_bootstrapper.Command.Action}");
                        BootstrapperUI.BootstrapperDispatcher.InvokeShutdown();
                    }
                }
            }
            catch (Exception ex)
            {
                Throw(ex);
            }
        }

        /// <summary>
        /// Callback function for the PlanComplete event.
        /// It's raised when the plan is complete, in case plan succeeded "apply" should initiate the install.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            try
            {
                // Reached after any Engine.Plan call, whether from a command or from the silent
                // branch of OnDetectComplete.
                InstallerStage = InstallerStage.PlanComplete;

                // A non-negative plan status goes straight on to Apply with no parent window
                // handle, and OnApplyComplete reports the outcome.
                if (e.Status >= 0)
                {
                    _bootstrapper.Engine.Apply(IntPtr.Zero);
                }
                else
                {
                    // A failed plan ends in Error: a UI run shows the generic failure, a silent
                    // run shuts the dispatcher down, and both record the error with the
                    // PlanComplete stage.
                    _installState = InstallState.Error;
                    BootstrapperUI.Result = e.Status;
                    if (ShowingUi())
                    {
                        _interactionService.RunOnUIThread(() =>
                        {
                            InstallationUserControl = new FailureView(Resources.GenericError, _closeCommand, _bootstrapper);
                            VersionDivider = Visibility.Visible;
                        });
                    }
                    else
                    {
                        BootstrapperUI.BootstrapperDispatcher.InvokeShutdown();
                    }
                    RecordError(e.Status, InstallerStage.PlanComplete);
                }
            }
            catch (Exception ex)
            {
                Throw(ex);
            }
        }

        /// <summary>
        /// Callback function for the ApplyComplete event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            try
            {
                InstallerStage = InstallerStage.ApplyComplete;
                // The state is copied before it is overwritten so that the rest of the method
                // reports what was actually being done.
                var currentInstallState = _installState;
                // Error and Cancelled both skip the ordinary failure branch below, because OnError
                // or HandleCancelRequest already recorded that failure and, with UI, showed its
                // view.
                var error = _installState == InstallState.Error;
                var cancelled = _installState == InstallState.Cancelled || error; // prevent errors from being overwritten by command-thread 'cancelled'
                // The state is set to Finished before the UI branch runs, so OnClosing lets the
                // window close without the cancel prompt.
                _installState = InstallState.Finished;

                if (ShowingUi())
                {
                    var rebootReason = RebootReason.None;
                    // A non-negative status is success; the view depends on what was being done
                    // and whether the engine reports a restart, and the status is stored in
                    // Result.
                    if (e.Status >= 0)
                    {
                        BootstrapperUI.Result = e.Status;
                        // After an install, no restart shows the completion view with a launch
                        // button, while any restart value shows the restart view instead.
                        if (currentInstallState == InstallState.Installing)
                        {
                            if (e.Restart == ApplyRestart.None)
                            {
                                _interactionService.RunOnUIThread(() =>
                                {
                                    InstallationUserControl = new InstallCompleteView(_closeCommand, _launchCommand);
                                    VersionDivider = Visibility.Visible;
                                });
                            }
                            else
                            {
                                _bootstrapper.Engine.Log(LogLevel.Standard,
                                    $"OnApplyComplete (UI): Install State: {currentInstallState}, Reboot Reason(s): {e.Restart}");
                                _interactionService.RunOnUIThread(() =>
                                {
                                    InstallationUserControl = new RestartView(_restartCommand, currentInstallState);
                                    VersionDivider = Visibility.Visible;
                                });
                            }
                        }
                        else if(currentInstallState == InstallState.Repairing) //repair complete
                        {
                            // A repair follows the same restart rule, but its completion view
                            // offers only close.
                            if (e.Restart == ApplyRestart.None)
                            {
                                _interactionService.RunOnUIThread(
                                    () =>
                                    {
                                        InstallationUserControl = new RepairCompleteView(_closeCommand);
                                        VersionDivider = Visibility.Visible;
                                    });
                            }
                            else
                            {
                                _bootstrapper.Engine.Log(LogLevel.Standard,
                                    $"OnApplyComplete (UI): Install State: {currentInstallState}, Reboot Reason(s): {e.Restart}");
                                _interactionService.RunOnUIThread(() =>
                                {
                                    InstallationUserControl = new RestartView(_restartCommand, currentInstallState);
                                    VersionDivider = Visibility.Visible;
                                });
                            }
                        }
                        else
                        {
                            // Any other state, such as Uninstalling, shows the uninstall
                            // completion view without looking at the restart value.
                            _interactionService.RunOnUIThread(
                                () =>
                                {
                                    InstallationUserControl = new UninstallCompleteView(_closeCommand);
                                    VersionDivider = Visibility.Visible;
                                });
                        }
                        // The success detail is the reboot reason number, a slash and the install
                        // state number; on this UI path rebootReason is never changed from None.
                        RecordSuccess(e.Status, $"{(ulong)rebootReason}/{(int)currentInstallState}");
                    }
                    else
                    {
                        // These listed failure statuses, for the states given, are recorded as
                        // system errors or blocks and leave the current view as it is, with Result
                        // unchanged.
                        if (e.Status == -2147023295 && (currentInstallState == InstallState.Finished ||
                            currentInstallState == InstallState.Repairing ||
                            currentInstallState == InstallState.CancellationPending
                            || currentInstallState == InstallState.Installing ||
                            currentInstallState == InstallState.Uninstalling))
                        {
                            RecordSystemError(e.Status, InstallerStage.ApplyComplete, $"{(int) currentInstallState}");
                        }
                        else if (e.Status == -2147023278 &&
                                 (currentInstallState == InstallState.Finished ||
                                  currentInstallState == InstallState.Repairing ||
                                  currentInstallState == InstallState.CancellationPending
                                  || currentInstallState == InstallState.Installing ||
                                  currentInstallState == InstallState.Uninstalling))
                        {
                            RecordSystemBlock(e.Status, InstallerStage.ApplyComplete, $"{(int) currentInstallState}");
                        }
                        // This code can occur if you have restarted too quickly during uninstall
                        else if (e.Status == -2147023271 &&
                                 (currentInstallState == InstallState.Installing ||
                                  currentInstallState == InstallState.Uninstalling ||
                                  currentInstallState == InstallState.Repairing))
                        {
                            RecordSystemBlock(e.Status, InstallerStage.ApplyComplete,
                                $"{(int) currentInstallState}");
                        }
                        else if (e.Status == -2147024891 &&
                                 currentInstallState == InstallState.Installing)
                        {
                            RecordSystemError(e.Status, InstallerStage.ApplyComplete,
                                $"{(int) currentInstallState}/{e.Result}");
                        }
                        else if (!cancelled)
                        {
                            // Any other failure records an ordinary error, stores the status and
                            // shows a failure view built from the event, unless an error or cancel
                            // was already handled.
                            RecordError(e.Status, InstallerStage.ApplyComplete, $"{(int) currentInstallState}");
                            BootstrapperUI.Result = e.Status;
                            _interactionService.RunOnUIThread(() =>
                            {
                                InstallationUserControl = new FailureView(e, _closeCommand, _bootstrapper);
                                VersionDivider = Visibility.Visible;
                            });
                        }
                    }
                }
                else
                {
                    // Without UI the restart value is turned into a reboot reason for telemetry:
                    // RestartInitiated when the engine started one, RestartRequired for any other
                    // value but None.
                    if (e.Status >= 0)
                    {
                        BootstrapperUI.Result = e.Status;
                        RebootReason rebootReason = RebootReason.None;
                        if (e.Restart != ApplyRestart.None)
                        {
                            _bootstrapper.Engine.Log(LogLevel.Standard, $"{nameof(OnApplyComplete)} (no UI): Install State: {currentInstallState}, Reboot Reason(s): {e.Restart}");

                            if (e.Restart == ApplyRestart.RestartInitiated)
                            {
                                rebootReason = RebootReason.RestartInitiated;
                            }
                            else
                            {
                                rebootReason = RebootReason.RestartRequired;
                            }
                        }
                            
                        RecordSuccess(e.Status, $"{(ulong)rebootReason}/{(int)currentInstallState}");
                    }
                    else
                    {
                        // The silent failure branches mirror the UI ones, but no view is shown.
                        if (e.Status == -2147023295 &&
                            (currentInstallState == InstallState.Finished ||
                             currentInstallState == InstallState.Repairing ||
                             currentInstallState == InstallState.CancellationPending
                                 || currentInstallState == InstallState.Installing ||
                                 currentInstallState == InstallState.Uninstalling))
                        {
                            RecordSystemError(e.Status, InstallerStage.ApplyComplete, $"{(int)currentInstallState}");
                        }
                        else if (e.Status == -2147023278 &&
                                 (currentInstallState == InstallState.Finished ||
                                  currentInstallState == InstallState.Repairing ||
                                  currentInstallState == InstallState.CancellationPending
                                  || currentInstallState == InstallState.Installing ||
                                  currentInstallState == InstallState.Uninstalling))
                        {
                            // For this status the detail also describes other running installer
                            // processes, looked up with this process's id and
                            // BootstrapperUI.CallingProcessIdFilters.
                            var runningProcesses = SelfUpdateController.GetFilteredRunningIdsaInstallers(Process.GetCurrentProcess().Id, BootstrapperUI.CallingProcessIdFilters);
                            RecordSystemBlock(e.Status, InstallerStage.ApplyComplete,
                                $"{(int)currentInstallState}/{SelfUpdateController.GetResultDetailsFromRunningIdsaInstallerProcesses(runningProcesses)}");
                        }
                        else if (e.Status == -2147023271 &&
                                 (currentInstallState == InstallState.Installing ||
                                  currentInstallState == InstallState.Uninstalling ||
                                  currentInstallState == InstallState.Repairing))
                        {
                            RecordSystemBlock(e.Status, InstallerStage.ApplyComplete,
                                $"{(int)currentInstallState}");
                        }
                        else if (!cancelled)
                        {
                            RecordError(e.Status, InstallerStage.ApplyComplete, $"{(int)currentInstallState}");
                            BootstrapperUI.Result = e.Status;
                        }
                    }
                    // Only a silent run acts on a recorded downgrade, starting the related
                    // bundle's uninstall just before shutdown.
                    if (_isDowngrade)
                    {
                        UninstallRelatedProduct();
                    }    
                    // Every silent completion ends by shutting the dispatcher down, whatever the
                    // status.
                    BootstrapperUI.BootstrapperDispatcher.InvokeShutdown();
                }
            }
            catch (Exception ex)
            {
                Throw(ex);
            }
        }

        /// <summary>
        /// This function will be called for external source.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnResolveSource(object sender, ResolveSourceEventArgs e)
        {
            try
            {
                // The engine's proposed result is left as it is unless the local file is missing
                // and a download source is given, in which case the engine is told to download.
                if (!File.Exists(e.LocalSource) && !string.IsNullOrEmpty(e.DownloadSource))
                {
                    e.Result = Result.Download;
                }
            }
            catch (Exception ex)
            {
                Throw(ex);
            }

        }

        /// <summary>
        /// This function will overall progress of install.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            try
            {
                // The same lock is taken by OnProgress, OnError and Cancel, so saving the stage,
                // the cancel check and any state change happen as one step.
                lock (this)
                {
                    //used when requesting a cancel
                    _preCancelInstallerStage = InstallerStage;
                    // The stage is overwritten before the cancel check; if the user then declines,
                    // HandleCancelRequest restores the value saved just above.
                    InstallerStage = InstallerStage.ExecuteProgress;

                    //set Result property to cancel if required
                    e.Result = HandleCancelRequest(InstallerStage.ExecuteProgress);
                }
            }
            catch (Exception ex)
            {
                Throw(ex);
            }
        }

        /// <summary>
        /// This calls every time a new window opens during the Apply phase.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnProgress(object sender, ProgressEventArgs e)
        {
            try
            {
                // Same lock and sequence as OnExecuteProgress, so either event can act on a
                // pending cancel.
                lock (this)
                {
                    //used when requesting a cancel
                    _preCancelInstallerStage = InstallerStage;
                    // This event also sets the stage to ExecuteProgress; InstallerStage.Progress
                    // is passed on only for the cancel record.
                    InstallerStage = InstallerStage.ExecuteProgress;

                    //set Result property to cancel if required
                    e.Result = HandleCancelRequest(InstallerStage.Progress);
                }
            }
            catch (Exception ex)
            {
                Throw(ex);
            }
        }

        /// <summary>
        /// This calls every time error occurs.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnError(object sender, ErrorEventArgs e)
        {
            try
            {
                lock (this)
                {
                    // The stage is set to Error for every error, including retried authentication
                    // errors.
                    InstallerStage = InstallerStage.Error;

                    //if we've already cancelled don't display any error
                    if (_installState == InstallState.Cancelled)
                    {
                        // After a cancel every later error is turned into a cancel for the engine,
                        // with no new view and nothing recorded.
                        e.Result = Result.Cancel;
                    }
                    else if (e.ErrorCode == InstallationHelpers.USER_CANCELLED_OPERATION_EXIT_CODE)
                    {
                        // An error code equal to USER_CANCELLED_OPERATION_EXIT_CODE counts as a
                        // user cancel: the engine cancels, the state becomes Cancelled, a cancel
                        // with detail "1223" is recorded and the cancelled view is shown.
                        e.Result = Result.Cancel;
                        _installState = InstallState.Cancelled;
                        BootstrapperUI.Result = InstallationHelpers.USER_CANCELLED_OPERATION_EXIT_CODE;
                        RecordCancel(0, InstallerStage.Error, "1223");

                        _interactionService.RunOnUIThread(() =>
                        {
                            InstallationUserControl = new FailureView($"1223 - {Resources.InstallCancelled}", _closeCommand, _bootstrapper);
                            VersionDivider = Visibility.Visible;
                        });
                    }
                    else if (e.ErrorType == ErrorType.HttpServerAuthentication || e.ErrorType == ErrorType.HttpProxyAuthentication)
                    {
                        //authentication errors: let the engine try again.
                        e.Result = Result.TryAgain;
                    }
                    else
                    {
                        // Every remaining error ends the run in Error; the message is normalized
                        // so it can go into the telemetry detail as "type/message".
                        _installState = InstallState.Error;
                        BootstrapperUI.Result = e.ErrorCode;
                        string escaped = NormalizeErrorMessage(e.ErrorMessage);
                        string errorDetail = $"{e.ErrorType}/{escaped}";

                        // Elevate errors with USER_CANCELLED_INSTALL_EXIT_CODE and Windows
                        // Installer disk-full codes are system errors, Windows Installer code 1704
                        // is a system block, and anything else is an ordinary error.
                        if (e.ErrorType == ErrorType.Elevate && e.ErrorCode == InstallationHelpers.USER_CANCELLED_INSTALL_EXIT_CODE)
                        {
                            RecordSystemError(e.ErrorCode, InstallerStage.Error, errorDetail);
                        }
                        else if (e.ErrorType == ErrorType.WindowsInstaller && e.ErrorCode == 1704)
                        {
                            RecordSystemBlock(e.ErrorCode, InstallerStage.Error, errorDetail);
                        }
                        else if (e.ErrorType == ErrorType.WindowsInstaller && InstallationHelpers.IsDiskFullExitCode(e.ErrorCode))
                        {
                            RecordSystemError(e.ErrorCode, InstallerStage.Error, errorDetail);
                        }
                        else
                        {
                            RecordError(e.ErrorCode, InstallerStage.Error, errorDetail);
                        }



                        // Only a UI run shows the failure view; a silent run just records the
                        // error here.
                        if (ShowingUi())
                        {
                            _interactionService.RunOnUIThread(() =>
                            {
                                InstallationUserControl = new FailureView(e, _closeCommand, _bootstrapper);
                                VersionDivider = Visibility.Visible;
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Throw(ex);
            }
        }

        /// <summary>
        /// A Command binded with Install button.
        /// </summary>
        private void Install()
        {
            // The ICIP consent step is only considered on a 64-bit OS; elsewhere the install
            // starts at once with no ICIP variables set.
            if (Environment.Is64BitOperatingSystem)
            {
                // can't initiate ICIP install without also installing IDSA. But if the user runs the IDSA
                // installer as a 'repair' operation, and ICIP is already installed, will automatically do
                // an ICIP repair operation.
                if (_icipPackageAbsent && !_icipUpdating)
                {
                    // ICIP is missing and not being updated, so the engine variable notes that
                    // consent was asked, the consent view is shown and the method returns;
                    // AcceptIcip or DeclineIcip later starts the install.
                    _bootstrapper.Engine.NumericVariables["DCAAskedUserForConsent"] = 1L;
                    _interactionService.RunOnUIThread(() =>
                    {
                        VersionDivider = Visibility.Hidden;
                        InstallationUserControl = new IcipConsentView(_acceptCommand, _declineCommand, _bootstrapper);
                    });
                    return;
                }
                else if (_icipUpdating)
                {
                    // An ICIP update is selected for install without asking, which also makes
                    // StartInstall show a multi-package progress view.
                    _bootstrapper.Engine.NumericVariables["DCASelectedForInstall"] = 1L;
                }
            }

            StartInstall();
        }

        /// <summary>
        /// A command binded with Uninstall button.
        /// </summary>
        private void Uninstall()
        {
            BootstrapperUI.InitializeInstallationId(); // needed for telemetry log upload

            // The state is set before planning so that OnApplyComplete reports an uninstall; the
            // progress view is told there is a single package.
            _installState = InstallState.Uninstalling;
            _bootstrapper.Engine.Plan(LaunchAction.Uninstall);
            _interactionService.RunOnUIThread(() =>
            {
                InstallationUserControl = new ProgressView(_bootstrapper, _cancelCommand, /*hasMultiplePackages*/ false, _installState);
                VersionDivider = Visibility.Visible;
            });
        }

        /// <summary>
        /// A command binded with x64Repair button.
        /// </summary>
        private void Repair()
        {
            BootstrapperUI.InitializeInstallationId(); // needed for telemetry log upload

            // Repair sets the telemetry resource to Repair, which detection never does, so every
            // later record in this run names a repair.
            TelemetryResource = TelemetryResource.Repair;
            _installState = InstallState.Repairing;
            _bootstrapper.Engine.Plan(LaunchAction.Repair);
            _interactionService.RunOnUIThread(() =>
            {
                InstallationUserControl = new ProgressView(_bootstrapper, _cancelCommand, /*hasMultiplePackages*/ false, _installState);
                VersionDivider = Visibility.Visible;
            });
        }

        /// <summary>
        /// A command binded with Close button.
        /// </summary>
        private void Close()
        {
            // Exits through the interaction service without any prompt; the completion views and
            // Launch use it.
            _interactionService.CloseUIAndExit();
        }

        /// <summary>
        /// A command binded with Cancel button.
        /// </summary>
        private void Cancel()
        {
            // Only marks a pending cancel under the lock and saves the current state; the next
            // progress event asks the user to confirm and tells the engine to cancel.
            lock (this)
            {
                _preCancelInstallState = _installState;
                _installState = InstallState.CancellationPending;
            }
        }

        /// <summary>
        /// A command binded with accepting ICIP install.
        /// </summary>
        private void AcceptIcip()
        {
            // Accepting selects ICIP and stores consent as 1, so StartInstall shows a
            // multi-package progress view.
            _bootstrapper.Engine.NumericVariables["DCASelectedForInstall"] = 1L;
            _bootstrapper.Engine.NumericVariables["DCAConsentValue"] = 1L;
            StartInstall();
        }

        private void Launch()
        {
            // The engine formats the ProgramFilesFolder variable, and the fixed helper path is
            // appended to the result.
            var programFilesFolder = _bootstrapper.Engine.FormatString(_bootstrapper.Engine.StringVariables["ProgramFilesFolder"]);
            // Launch using "First time run" logic and command
            var process = new Process
            {
                StartInfo =
                {
                    FileName = Path.Combine(programFilesFolder, @"Intel\Driver and Support Assistant\DSAServiceHelper.exe"),
                    CreateNoWindow = true,
                    Arguments = "installstartup",
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };
            // The helper is started hidden with the installstartup argument and not waited on; the
            // window then closes and the app exits.
            process.Start();
            Close();
        }

        /// <summary>
        /// A command binded with declining ICIP install.
        /// </summary>
        private void DeclineIcip()
        {
            // Declining stores consent as 0 and leaves DCASelectedForInstall as it was before
            // starting the install.
            _bootstrapper.Engine.NumericVariables["DCAConsentValue"] = 0L;
            StartInstall();
        }

        /// <summary>
        /// Forces a reboot through the Windows shutdown command run by cmd: -f closes running
        /// applications, -r restarts and -t 5 waits five seconds.
        /// </summary>
        private static void Restart()
        {
            var process = new Process
            {
                StartInfo =
                {
                    FileName = "cmd",
                    WindowStyle = ProcessWindowStyle.Hidden,
                }
            };
            process.StartInfo.Arguments = @"/C shutdown -f -r -t 5";
            process.Start();
        }

        /// <summary>
        /// Uninstall the downgraded product via it's cached msi
        /// and exit 
        /// </summary>
        private void UninstallRelatedProduct()
        {
            // Obtain the bundle's cached file + command line
            var downgradeProductPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The cached bundle path is the common application data folder, then "Package Cache",
            // then the downgrade product code as a folder, then this file name.
            var downgradeProductFileName = @"Intel-Driver-and-Support-Assistant-Installer.exe";
            
            var uninstallString = @"-uninstall -quiet";
            var cachedFilePath = System.IO.Path.Combine(System.IO.Path.Combine(
                downgradeProductPath, @"Package Cache"), _downgradeProductCode + @"\" + downgradeProductFileName);
            // The command line is logged before the process starts; the process runs hidden with
            // the quiet uninstall switches and is not waited on.
            _bootstrapper.Engine.Log(LogLevel.Standard, @"Uninstalling related bundle: " + cachedFilePath + @" " + uninstallString);
            var process = new Process
            {
                StartInfo =
                {
                    FileName = cachedFilePath,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Arguments = uninstallString
                }
            };
            process.Start();
        }

        /// <summary>
        /// Show prompt to confirm cancellation.
        /// </summary>
        private Result HandleCancelRequest(InstallerStage stage)
        {
            // Once cancelled, every later progress event keeps telling the engine to cancel
            // without asking again.
            if (_installState == InstallState.Cancelled)
            {
                return Result.Cancel;
            }

            if (_installState == InstallState.CancellationPending)
            {
                // A pending cancel prompts with No as the default; Yes cancels, shows the
                // cancelled view and records a cancel with result 0 at the stage the caller
                // passed.
                if (MessageBox.Show(Resources.CancelQuestion, Resources.TitleBar, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    _installState = InstallState.Cancelled;
                    BootstrapperUI.Result = InstallationHelpers.USER_CANCELLED_OPERATION_EXIT_CODE;

                    _interactionService.RunOnUIThread(() =>
                    {
                        InstallationUserControl = new FailureView($"1223 - {Resources.InstallCancelled}", _closeCommand, _bootstrapper);
                        VersionDivider = Visibility.Visible;
                    });

                    RecordCancel(0, stage);
                    return Result.Cancel;
                }
                // When the user says No, the stage that the progress handler saved just before
                // this call and the state that Cancel saved are put back, so the run carries on as
                // if nothing had been requested.
                InstallerStage = _preCancelInstallerStage;
                _installState = _preCancelInstallState;
            }

            // With no pending request, or a declined one, the engine carries on.
            return Result.Ok;
        }

        /// <summary>
        /// Start the install.
        /// </summary>
        private void StartInstall()
        {
            // Installing is set before planning so OnApplyComplete reports an install; the
            // progress view lists several packages only when DCASelectedForInstall equals 1.
            _installState = InstallState.Installing;
            _bootstrapper.Engine.Plan(LaunchAction.Install);
            _interactionService.RunOnUIThread(() =>
            {
                InstallationUserControl = new ProgressView(_bootstrapper, _cancelCommand, _bootstrapper.Engine.NumericVariables["DCASelectedForInstall"] == 1, _installState);
                VersionDivider = Visibility.Visible;
            });
        }

        /// <summary>
        /// Whether the installer runs with a visible user interface.
        /// </summary>
        private bool ShowingUi()
        {
            // Full and Passive count as a visible UI; every other display mode takes the silent
            // paths.
            return Display.Full == _bootstrapper.Command.Display || Display.Passive == _bootstrapper.Command.Display;
        }

        /// <summary>
        /// Records user cancels for telemetry.
        /// </summary>
        /// <param name="result">MSI result code.</param>
        /// <param name="stage">Current stage of the install.</param>
        private void RecordCancel(int result, InstallerStage stage)
        {
            // The result and stage are sent as strings, the stage as its numeric value; the
            // installed version and the UI mode go with every record.
            BootstrapperUI.RecordEvent(TelemetryResource, TelemetryAction.Cancel, $"{result}", $"{(int)stage}",
                CurrentlyInstalledDsaVersion, ShowingUi());
        }

        /// <summary>
        /// Records user cancels for telemetry.
        /// </summary>
        /// <param name="result">MSI result code.</param>
        /// <param name="stage">Current stage of the install.</param>
        /// <param name="resultDetail">Additional context information.</param>
        private void RecordCancel(int result, InstallerStage stage, string resultDetail)
        {
            // The detail is the stage number, a slash and the given text, e.g. a stage whose value
            // is 4 with "1223" gives "4/1223".
            BootstrapperUI.RecordEvent(TelemetryResource, TelemetryAction.Cancel, $"{result}", $"{(int)stage}/{resultDetail}",
                CurrentlyInstalledDsaVersion, ShowingUi());
        }

        /// <summary>
        /// Records successful operation for telemetry.
        /// </summary>
        /// <param name="result">MSI result code.</param>
        /// <param name="resultDetail">Additional context information.</param>
        private void RecordSuccess(int result, string resultDetail)
        {
            // Success records carry no stage; the caller's detail is sent as it is.
            BootstrapperUI.RecordEvent(TelemetryResource, TelemetryAction.Success, $"{result}", resultDetail,
                CurrentlyInstalledDsaVersion, ShowingUi());
        }

        /// <summary>
        /// Records ordinary errors encountered while running the installer.
        /// </summary>
        /// <param name="result">Result obtained from engine.</param>
        /// <param name="stage">Current installer stage while error was encountered.</param>
        private void RecordError(int result, InstallerStage stage)
        {
            // Same shape as the short RecordCancel, but under the Error action.
            BootstrapperUI.RecordEvent(TelemetryResource, TelemetryAction.Error, $"{result}", $"{(int)stage}",
                CurrentlyInstalledDsaVersion, ShowingUi());
        }

        /// <summary>
        /// Records ordinary errors encountered while running the installer.
        /// </summary>
        /// <param name="result">Result obtained from engine.</param>
        /// <param name="stage">Current installer stage while error was encountered.</param>
        /// <param name="resultDetail">Additional context information.</param>
        private void RecordError(int result, InstallerStage stage, string resultDetail)
        {
            // The detail is the stage number, a slash and the given text, under the Error action.
            BootstrapperUI.RecordEvent(TelemetryResource, TelemetryAction.Error, $"{result}", $"{(int)stage}/{resultDetail}",
                CurrentlyInstalledDsaVersion, ShowingUi());
        }

        /// <summary>
        /// Records system-level errors encountered while running the installer.
        /// </summary>
        /// <param name="result">Result obtained from engine.</param>
        /// <param name="stage">Current installer stage while error was encountered.</param>
        /// <param name="resultDetail">Additional context information.</param>
        private void RecordSystemError(int result, InstallerStage stage, string resultDetail)
        {
            // Same detail format as RecordError, under the SystemError action.
            BootstrapperUI.RecordEvent(TelemetryResource, TelemetryAction.SystemError, $"{result}", $"{(int)stage}/{resultDetail}",
                CurrentlyInstalledDsaVersion, ShowingUi());
        }

        /// <summary>
        /// Records blocking behavior when encountering known incompatible conditions.
        /// </summary>
        /// <param name="result">Result obtained from engine.</param>
        /// <param name="stage">Current installer stage while error was encountered.</param>
        /// <param name="resultDetail">Additional context information.</param>
        private void RecordSystemBlock(int result, InstallerStage stage, string resultDetail)
        {
            // Same detail format as RecordError, under the SystemBlock action.
            BootstrapperUI.RecordEvent(TelemetryResource, TelemetryAction.SystemBlock, $"{result}", $"{(int)stage}/{resultDetail}",
                CurrentlyInstalledDsaVersion, ShowingUi());
        }

        /// <summary>
        /// Reduces non-ASCII characters in the installer error message and strips
        /// out telemetry REST API-disallowed characters (spaces not allowed).
        /// </summary>
        /// <param name="errorMessage"></param>
        private static string NormalizeErrorMessage(string errorMessage)
        {
            if (errorMessage == null)
            {
                // A null message becomes the literal "null", so the detail still has a message
                // part.
                return "null";
            }

            // Runs of non-ASCII characters are removed outright, e.g. "café" becomes "caf".
            errorMessage = Regex.Replace(errorMessage, @"[^\u0000-\u007F]+", string.Empty);
            // Runs of spaces and of the listed punctuation are removed, e.g. "Error: disk full"
            // becomes "Errordiskfull".
            errorMessage = Regex.Replace(errorMessage, @"[ &$+,/:;=?@#<>{}[\]|\\^%]+", string.Empty);
            return errorMessage;
        }

        /// <summary>
        /// Display exception asynchronously (MSI may still be running) 
        /// and allow the exception to percolate. MSI will hang until this 
        /// dialog box is dismissed.
        /// 
        /// This mechanism helps ensure any installer errors are correctly
        /// logged for customer support and product maintenance purposes.
        /// </summary>
        /// <param name="ex">Exception thrown to this error handler.</param>
        private static void Throw(Exception ex)
        {
            // The exception is captured and rethrown later on the bootstrapper dispatcher, so the
            // handler returns at once and the original stack trace is kept.
            BootstrapperUI.BootstrapperDispatcher.BeginInvoke(new Action(() => { ExceptionDispatchInfo.Capture(ex).Throw(); }));
        }

        #endregion
    }
}

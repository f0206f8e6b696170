/*
 * Collects installation telemetry. It reads environment and caller details from name=value
 * command-line arguments and keeps a per-machine installation ID as a hyphenated GUID string under
 * the product key in HKLM. It reports events as GET requests whose URL path encodes resource,
 * action, version and result. Registry access goes through a replaceable registry controller,
 * while requests and the user agent go through a TelemetryNetworkController built with the same
 * logging. Most public methods log failures instead of throwing; GetInstallationId throws whenever
 * no valid ID is stored.
 */
namespace Intel.DSA.CommonCore.Controllers.Telemetry
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Text;
    using System.Threading.Tasks;

    using Intel.DSA.CommonCore.Controllers.Computer;
    using Intel.DSA.CommonCore.Controllers.Network;
    using Intel.DSA.CommonCore.Enums;
    using Intel.DSA.CommonCore.Helpers;
    using Intel.DSA.CommonCore.Interfaces;
    using Intel.DSA.CommonCore.Models.Network;
    using Intel.DSA.CommonCore.Models.Telemetry;
    using Intel.DSA.CrossCommonCore.Helpers;

    using Microsoft.Win32;

    public class InstallationTelemetryController
    {
        public InstallationTelemetryController(ILogging logging)
        {
            _logging = logging ?? throw new ArgumentNullException(nameof(logging));
            // Created here, but SetRegistryController can replace it afterwards, so the field is
            // not readonly.
            _registryController = new RegistryController();
            _networkController = new TelemetryNetworkController(logging);
        }

        public InstallationTelemetryDetails GetDetailsFromArgs(string[] args)
        {
            InstallationTelemetryDetails details = new InstallationTelemetryDetails();

            try
            {
                // Each TelemetryCommandLineArg member is tried in turn, and its description is the
                // name looked up as name=value in args. An absent arg is skipped. One that fails
                // to parse is logged and skipped, so its property keeps its default while the
                // other args still apply.
                foreach (TelemetryCommandLineArg telemetryArg in Enum.GetValues(typeof(TelemetryCommandLineArg)))
                {
                    try
                    {
                        string argValue = InstallationHelpers.GetArgValue(telemetryArg.GetDescription(), args);

                        if (argValue == null)
                        {
                            continue;
                        }

                        PopulateDetail(telemetryArg, argValue, details);
                    }
                    catch (Exception ex)
                    {
                        _logging.TraceError($"Error telemetry detail arg {telemetryArg}", ex, GetType());
                    }
                }
            }
            catch (Exception ex)
            {
                _logging.TraceError("Failed to acquire telemetry detail args", ex, GetType());
            }

            return details;
        }

        public string GetInstallationId()
        {
            // The key must exist, the value must exist as a string, and it must be a non-empty
            // hyphenated GUID. Each failure throws, which GetOrGenerateInstallationId and
            // SetInstallationId treat as no stored ID.
            if (!_registryController.DoesKeyExist(RegistryHive.LocalMachine, CommonConstants.IDSA_REGISTRY_KEY))
            {
                throw new Exception($"{CommonConstants.IDSA_REGISTRY_KEY} registry key does not exist");
            }

            if (!_registryController.DoesValueExist(RegistryHive.LocalMachine, CommonConstants.IDSA_REGISTRY_KEY, CommonConstants.INSTALLATION_ID_REGISTRY_NAME, RegistryValueKind.String, out object _))
            {
                throw new Exception($"{CommonConstants.INSTALLATION_ID_REGISTRY_NAME} registry value does not exist");
            }

            string installationId = _registryController.GetStringValue(RegistryHive.LocalMachine, CommonConstants.IDSA_REGISTRY_KEY, CommonConstants.INSTALLATION_ID_REGISTRY_NAME);

            if (string.IsNullOrEmpty(installationId) || !IsValidInstallationId(installationId))
            {
                throw new Exception($"{installationId} is not a valid installation ID");
            }

            // Round-tripping through Guid normalises the text, so a stored value with upper-case
            // hex digits comes back lower-case, as FormatGuid writes it.
            return FormatGuid(new Guid(installationId));
        }

        public string GetOrGenerateInstallationId()
        {
            // Allow the installation ID to be overwritten in the case that IDSA is uninstalled and reinstalled
            try
            {
                return GetInstallationId();
            }
            catch (Exception ex)
            {
                // Any read failure, including a missing key or an invalid value, is logged and
                // falls through to generating a fresh ID.
                _logging.TraceError(ex, GetType());
            }

            var installationId = Guid.NewGuid();

            // A failed write is only logged inside SetInstallationIdInternal. The new ID is
            // therefore returned even when it was not stored, and a later call can generate yet
            // another.
            SetInstallationIdInternal(installationId);

            return FormatGuid(installationId);
        }

        public UserAgent GetUserAgent()
        {
            return _networkController.GetUserAgent();
        }

        [SuppressMessage("ReSharper", "InvertIf")]
        public async Task RecordEvent(TelemetryResource resource, TelemetryAction action, SourceEnvironment? sourceEnvironment, string toVersion = null, string result = null, string resultDetail = null)
        {
            try
            {
                // Building the URL and sending it both sit inside the try, so a malformed URI or a
                // network exception is logged rather than thrown; a false result from
                // SendGetRequest is logged too.
                var url = GetRequest(resource, action, sourceEnvironment, toVersion, result, resultDetail);

                if (!await _networkController.SendGetRequest(url))
                {
                    _logging.TraceError("Failed to record event", GetType());
                }
            }
            catch (Exception e)
            {
                _logging.TraceError("Failed to record event", e, GetType());
            }
        }

        public static UserAgent CreateUserAgent(TelemetryProgramName programName, string programVersion, string installationId,
            TelemetryInvokedProgramName? invokedProgram = null, TelemetryRequestInitiator? requestInitiator = null, string installedDsaVersion = null)
        {
            // Null optional enums leave InvokedProgram and RequestInitiator null instead of
            // calling the description helpers.
            return new UserAgent
            {
                ProgramName = programName.GetDescription(),
                ProgramVersion = programVersion,
                InvokedProgram = invokedProgram?.GetInstallationTelemetryDescription(),
                RequestInitiator = requestInitiator?.GetInstallationTelemetryDescription(),
                InstalledDsaVersion = installedDsaVersion,
                InstallationId =  installationId
            };
        }

        public bool SetUserAgent(UserAgent userAgent)
        {
            bool setUserAgent = false;

            try
            {
                // A false return is logged as a warning saying the agent was set earlier, and an
                // exception is logged as an error; both cases return false.
                setUserAgent = _networkController.SetUserAgent(userAgent);

                if (!setUserAgent)
                {
                    _logging.TraceWarning("Failed to set user agent, already set previously", GetType());
                }
            }
            catch (Exception ex)
            {
                _logging.TraceError("Failed to set user agent", ex, GetType());
            }

            return setUserAgent;
        }

        /// <summary>
        /// Writing is skipped when the stored ID already matches, ignoring case; a missing or
        /// invalid stored ID is overwritten. A failed write inside the helper is only logged, so
        /// this still returns true.
        /// </summary>
        public bool SetInstallationId(string installationId)
        {
            try
            {
                string storedInstallationId;
                try
                {
                    storedInstallationId = GetInstallationId();
                }
                catch
                {
                    storedInstallationId = null;
                }

                // Both sides null compare equal, so a null argument with no readable stored ID
                // returns true without writing. The stored value is already lower-case, and
                // ignoring case lets upper-case input naming the same GUID skip the write.
                if (string.Compare(storedInstallationId, installationId, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }

                SetInstallationIdInternal(installationId);

                return true;
            }
            catch (Exception ex)
            {
                _logging.TraceError("Failed to set installation id", ex, GetType());
            }

            return false;
        }

        public static string FormatGuid(Guid guid)
        {
            // The "D" format gives 32 lower-case hex digits in 8-4-4-4-12 groups separated by
            // hyphens, the only form IsValidInstallationId accepts.
            return guid.ToString("D");
        }

        public static string GetInstalledDsaVersion()
        {
            try
            {
                // On a 64-bit OS, ProgramFilesDir is the 32-bit Program Files folder, so the tray
                // executable is looked up there.
                string trayExePath = Path.Combine(CommonConstants.ProgramFilesDir, CommonConstants.DSA_INSTALL_DIR, CommonConstants.DSA_TRAY_EXE_FILENAME);

                if (File.Exists(trayExePath))
                {
                    FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(trayExePath);
                    return fileVersion.ProductVersion;
                }
            }
            catch
            {

            }

            // Reached when the file is missing or when any step above threw, since the catch
            // discards the exception.
            return null;
        }

        internal void SetRegistryController(IRegistry registryController)
        {
            _registryController = registryController;
        }

        internal static bool IsValidInstallationId(string installationId)
        {
            // Only the exact hyphenated form passes. Braces, parentheses, the 32-digit form
            // without hyphens and null are all rejected.
            if (!Guid.TryParseExact(installationId, "D", out _))
            {
                return false;
            }

            return true;
        }

        internal Uri GetRequest(TelemetryResource resource, TelemetryAction action, SourceEnvironment? sourceEnvironment, string toVersion = null, string result = null, string resultDetail = null)
        {
            StringBuilder sb = new StringBuilder();

            // A missing environment falls back to Production, which is also what GetRequestBase
            // returns for any unlisted value.
            if (!sourceEnvironment.HasValue)
            {
                sourceEnvironment = SourceEnvironment.Production;
            }

            var resourceDescription = resource.GetInstallationTelemetryDescription();
            var actionDescription = action.GetInstallationTelemetryDescription();

            // The path is base/resource/action, then optional /toVersion, /result and
            // /resultDetail, each appended as given. For example, resource "r", action "a",
            // toVersion "1.2", no result and resultDetail "x" give base/r/a/1.2. The detail is
            // dropped because it is only added after a result.
            sb.Append(GetRequestBase(sourceEnvironment.Value) + "/" + resourceDescription + "/" + actionDescription);

            if (!string.IsNullOrEmpty(toVersion))
            {
                sb.Append("/" + toVersion);
            }

            if (!string.IsNullOrEmpty(result))
            {
                sb.Append("/" + result);

                if (!string.IsNullOrEmpty(resultDetail))
                {
                    sb.Append("/" + resultDetail);
                }
            }

            return new Uri(sb.ToString());
        }

        private void SetInstallationIdInternal(Guid installationId) => SetInstallationIdInternal(FormatGuid(installationId));

        private void SetInstallationIdInternal(string installationId)
        {
            try
            {
                // Validation runs before the key is created, so an invalid ID leaves the registry
                // untouched. Every exception here is logged and swallowed, so callers cannot tell
                // that a write failed.
                if (!IsValidInstallationId(installationId))
                {
                    throw new Exception($"The provided installation ID {installationId} is invalid");
                }

                // Creating the key first lets the value be written on a machine where the product
                // key does not exist yet.
                _registryController.CreateKeyIfNotExist(RegistryHive.LocalMachine, CommonConstants.IDSA_REGISTRY_KEY);
                _registryController.SetStringValue(RegistryHive.LocalMachine, CommonConstants.IDSA_REGISTRY_KEY, CommonConstants.INSTALLATION_ID_REGISTRY_NAME, installationId);
            }
            catch (Exception ex)
            {
                _logging.TraceError("Failed to set installation ID in registry", ex, GetType());
            }
        }

        private string GetRequestBase(SourceEnvironment sourceEnvironment)
        {
            switch (sourceEnvironment)
            {
                case SourceEnvironment.Dev:
                    return CommonConstants.DEV_INSTALLATION_TELEMETRY_REQUEST_BASE;
                case SourceEnvironment.Qa:
                    return CommonConstants.QA_INSTALLATION_TELEMETRY_REQUEST_BASE;
                case SourceEnvironment.Staging:
                    return CommonConstants.STAGING_INSTALLATION_TELEMETRY_REQUEST_BASE;
                default:
                    return CommonConstants.PRODUCTION_INSTALLATION_TELEMETRY_REQUEST_BASE;
            }
        }

        private void PopulateDetail(TelemetryCommandLineArg telemetryArg, string argContent, InstallationTelemetryDetails telemetryDetails)
        {
            switch (telemetryArg)
            {
                case TelemetryCommandLineArg.DsaSourceEnvironment:
                    // Enum.Parse ignores case here, so "qa" and "Qa" both give
                    // SourceEnvironment.Qa, and numeric strings are accepted too. Unknown names
                    // throw, and GetDetailsFromArgs catches that for each arg.
                    telemetryDetails.SourceEnvironment = (SourceEnvironment)Enum.Parse(typeof(SourceEnvironment), argContent, true);
                    break;
                case TelemetryCommandLineArg.DsaInvokedProgramName:
                    telemetryDetails.InvokedProgramName = (TelemetryInvokedProgramName)Enum.Parse(typeof(TelemetryInvokedProgramName), argContent, true);
                    break;
                case TelemetryCommandLineArg.DsaRequestInitiator:
                    telemetryDetails.RequestInitiator = (TelemetryRequestInitiator)Enum.Parse(typeof(TelemetryRequestInitiator), argContent, true);
                    break;
                default:
                    // Reached for an enum member with no case here; the per-arg catch in
                    // GetDetailsFromArgs logs it and moves on.
                    throw new Exception($"Unsupported arg {telemetryArg}");
            }
        }

        private readonly ILogging _logging;
        private IRegistry _registryController;

        private readonly TelemetryNetworkController _networkController;
    }
}

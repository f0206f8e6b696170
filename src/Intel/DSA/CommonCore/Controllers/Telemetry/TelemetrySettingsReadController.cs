/*
 * Reads the telemetry source environment from the product's Settings key under HKLM through an
 * injected registry controller; every other ISettingsRead member throws NotSupportedException.
 * GetSourceEnvironment first asks GetDataEnvironmentFlag whether the DataEnvironment value exists,
 * and only then reads SourceEnvironment. It falls back to Production whenever a step fails. Errors
 * in these two methods are logged through the required logging instance and never thrown.
 */
namespace Intel.DSA.CommonCore.Controllers.Telemetry
{
    using System;

    using Intel.DSA.CommonCore.Enums;
    using Intel.DSA.CommonCore.Helpers;
    using Intel.DSA.CommonCore.Interfaces;
    using Intel.DSA.CrossCommonCore.Rules.Enums;

    using Microsoft.Win32;

    public class TelemetrySettingsReadController : ISettingsRead
    {
        public TelemetrySettingsReadController(ILogging logging, IRegistry registryController)
        {
            _logging = logging ?? throw new ArgumentNullException(nameof(logging));
            _registryController = registryController;
        }

        public bool GetDataEnvironmentFlag()
        {
            try
            {
                // Only the presence of a string-typed DataEnvironment value matters, and its
                // content is never read. A value of another registry kind counts as absent, and
                // any exception gives false.
                return _registryController.DoesValueExist(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY, DATA_ENVIRONMENT_SETTING_NAME, RegistryValueKind.String, out _);
            }
            catch (Exception ex)
            {
                _logging.TraceError("Unable to get DataEnvironment setting", ex, GetType());

                return false;
            }
        }

        public SourceEnvironment GetSourceEnvironment()
        {
            // Without the DataEnvironment value, SourceEnvironment is not read at all, so setting
            // SourceEnvironment alone has no effect.
            if (!GetDataEnvironmentFlag())
            {
                return SourceEnvironment.Production;
            }

            try
            {
                var environmentSettingStr = _registryController.GetStringValue(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY, SOURCE_ENVIRONMENT_SETTING_NAME);

                if (environmentSettingStr == null)
                {
                    // This exception and the parse failure below are thrown only to reach the
                    // catch, which logs them and returns Production.
                    throw new ArgumentOutOfRangeException($"No value for {nameof(SourceEnvironment)} in registry");
                }

                // The setting is stored as a decimal string. "2" parses to 2, while "Qa" or an
                // empty string fails and ends in Production.
                if (!int.TryParse(environmentSettingStr, out var environmentSetting))
                {
                    throw new ArgumentOutOfRangeException($"Failed to parse an int from {nameof(SourceEnvironment)}");
                }

                // A parsed number that names no SourceEnvironment member is logged and mapped to
                // Production instead of being cast to an undefined value.
                if (!Enum.IsDefined(typeof(SourceEnvironment), environmentSetting))
                {
                    _logging.TraceError($"{environmentSetting} is not a valid {SOURCE_ENVIRONMENT_SETTING_NAME} setting", GetType());

                    return SourceEnvironment.Production;
                }

                return (SourceEnvironment)environmentSetting;
            }
            catch (Exception ex)
            {
                _logging.TraceError("Unable to get SourceEnvironment setting", ex, GetType());

                return SourceEnvironment.Production;
            }
        }

        public bool GetAutoDownload()
        {
            throw new NotSupportedException();
        }

        public string GetAvailableUpdateIds()
        {
            throw new NotSupportedException();
        }

        public bool GetBetaOptIn()
        {
            throw new NotSupportedException();
        }

        public bool GetDisableAutoSelfUpdate()
        {
            throw new NotSupportedException();
        }

        public string GetDsaDataDirectory()
        {
            throw new NotSupportedException();
        }

        public string GetDsaDirectory()
        {
            throw new NotSupportedException();
        }

        public bool GetDsaDirectoryFallback()
        {
            throw new NotSupportedException();
        }

        public string GetDsaDirectoryNoFallback()
        {
            throw new NotSupportedException();
        }

        public string GetDsaDownloadDirectory()
        {
            throw new NotSupportedException();
        }

        public string GetDsaInstallsLogDirectory()
        {
            throw new NotSupportedException();
        }

        public string GetDsaLocalLogDirectory()
        {
            throw new NotSupportedException();
        }

        public string GetDsaLogDirectory()
        {
            throw new NotSupportedException();
        }

        public string GetDsaServiceLogDirectory()
        {
            throw new NotSupportedException();
        }

        public LanguageSetting GetLanguageSetting()
        {
            throw new NotSupportedException();
        }

        public NotificationFrequencyEnum GetNotificationFrequency()
        {
            throw new NotSupportedException();
        }

        public int GetNumberUpdatesAvailable()
        {
            throw new NotSupportedException();
        }

        public bool GetOverrideIntelDetection()
        {
            throw new NotSupportedException();
        }

        public int GetResultsRefreshCount()
        {
            throw new NotSupportedException();
        }

        public long GetResultsRefreshTicks()
        {
            throw new NotSupportedException();
        }

        public UserLanguage GetSystemDefaultLanguage()
        {
            throw new NotSupportedException();
        }

        public bool IsLanguageSettingValid()
        {
            throw new NotSupportedException();
        }

        public void LogSettings(ILogging logging)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Name of the registry value under IDSA_SETTINGS_KEY that holds the environment as an
        /// integer string.
        /// </summary>
        public const string SOURCE_ENVIRONMENT_SETTING_NAME = "SourceEnvironment";

        /// <summary>
        /// Name of the registry value whose existence as a string enables reading
        /// SourceEnvironment.
        /// </summary>
        public const string DATA_ENVIRONMENT_SETTING_NAME = "DataEnvironment";

        private readonly IRegistry _registryController;
        private readonly ILogging _logging;
    }
}

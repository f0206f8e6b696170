/*
 * Shared registry keys, paths, process and file names, codes and OS checks used by the installer
 * and telemetry code. The static readonly members are computed once from the running environment
 * when the class is first used.
 */
namespace Intel.DSA.CommonCore.Helpers
{
    using System;

    public static class CommonConstants
    {
        public const string IDSA_REGISTRY_KEY = @"Software\Intel\Driver and Support Assistant";

        public const string INSTALLATION_ID_REGISTRY_NAME = "InstallationId";

        /// <summary>
        /// Installation telemetry base URLs. GetRequestBase picks one per SourceEnvironment, and
        /// GetRequest appends path segments to it.
        /// </summary>
        public const string PRODUCTION_INSTALLATION_TELEMETRY_REQUEST_BASE = "https://telemetry.example/v2";
        public const string QA_INSTALLATION_TELEMETRY_REQUEST_BASE = "https://telemetry-qa.example/v2";
        public const string STAGING_INSTALLATION_TELEMETRY_REQUEST_BASE = "https://telemetry-preprod.example/v2";
        public const string DEV_INSTALLATION_TELEMETRY_REQUEST_BASE = "https://telemetry-dev.example/v2";

        public const string SYSTEM_REPORT_HTML_FILENAME = "Detailed-System-Report.html";

        public const int USER_REFUSED_ELEVATION_CODE = 1223;
        public const int USER_CANCELLED_CODE = 1223;

        public const string IDSA_INSTALLER_PROCESS_NAME = "Intel-Driver-and-Support-Assistant-Installer";

        public const string IDSA_DOWNLOADED_INSTALLER_PROCESS_NAME = "IDSAInstaller";

        public const string IDSA_DOWNLOADED_INSTALLER_FILENAME_PATTERN = "IDSAInstaller*.exe";
        public const string IDSA_UPDATESERVICE_INSTALLER_FILENAME_PATTERN = "IDSAUpdate*.exe";

        public const string CALLING_PROCESS_ID_ARGNAME = "callingProcessId";

        /// <summary>
        /// On a 64-bit OS this is the 32-bit Program Files folder. GetInstalledDsaVersion combines
        /// it with DSA_INSTALL_DIR and DSA_TRAY_EXE_FILENAME.
        /// </summary>
        public static readonly string ProgramFilesDir =
            Environment.Is64BitOperatingSystem
                ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)
                : Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

        public const string DSA_INSTALL_DIR = @"Intel\Driver and Support Assistant";
        public const string DSA_TRAY_EXE_FILENAME = "DSATray.exe";
        public const string DSA_SERVICE_HELPER_EXE_FILENAME = "DSAServiceHelper.exe";
        public const string DSA_ARC_DETECT_EXE_FILENAME = "DSAArcDetect64.exe";

        public const string DSA_SERVICE_NAME = "DSAService";
        public const string DSA_UPDATE_SERVICE_NAME = "DSAUpdateService";

        public const string DSA_TRAY_PROCESS_NAME = "DSATray";

        /// <summary>
        /// Resolves to the product key followed by \Settings, the key
        /// TelemetrySettingsReadController reads.
        /// </summary>
        public static readonly string IDSA_SETTINGS_KEY = IDSA_REGISTRY_KEY + @"\Settings";

        public static readonly bool IsWin10 = Environment.OSVersion.Version.Major == 10;
        /// <summary>
        /// Compares the full version, so 6.1 gives true and 6.2 gives false, while IsWin10 above
        /// checks the major number alone.
        /// </summary>
        public static readonly bool IsWin7OrOlder = Environment.OSVersion.Version < new Version(6, 2);
    }
}

/*
 * Classifies installer process exit codes, parses name=value command-line arguments, maps
 * environments to telemetry hostnames and formats exception error codes for telemetry. The
 * exit-code checks search the static arrays below, so adding a code to an array changes the
 * matching check's result. SetDefaultDllDirectoriesToSystem32Search wraps a kernel32 call that
 * limits later DLL loads to the System32 search, and it reports failure by returning an exception
 * rather than throwing.
 */
namespace Intel.DSA.CommonCore.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Net;
    using System.Runtime.InteropServices;

    using Intel.DSA.CommonCore.Enums;
    using Intel.DSA.CrossCommonCore.Helpers;

    public static class InstallationHelpers
    {
        public const int ERROR_EXIT_CODE = -1;
        public const int TIMEOUT_EXIT_CODE = -2;

        public const int ERROR_SUCCESS_REBOOT_INITIATED = 1641;

        public const int ERROR_SUCCESS_REBOOT_REQUIRED = 3010;

        public const int DEFERRED_REBOOT_EXIT_CODE = -2147021886; // 0x80070BC2

        public const int ALREADY_INSTALLED_EXIT_CODE = 1638;

        public const int UNSUPPORTED_PLATFORM_EXIT_CODE = 1633;

        public const int TEMP_ISSUE_EXIT_CODE = 1632;

        public const int LANGUAGE_UNSUPPORTED_EXIT_CODE = 1623;

        //MSI already in progress
        public const int INSTALLER_ALREADY_RUNNING_EXIT_CODE = 1618;

        public const int USER_CANCELLED_INSTALL_EXIT_CODE = 1602;

        public const int USER_DECLINED_INSTALL_EXIT_CODE = 1259;

        public const int USER_CANCELLED_OPERATION_EXIT_CODE = 1223;

        public const int USER_CANCELLED_INSTALL_REQUEST_EXIT_CODE = 15608;

        public const int INSTALL_SHIELD_USER_CANCELLED_EXIT_CODE = -2147213312;

        public const int UAC_DECLINED_INSTALL_EXIT_CODE = -2147483648; // 0x80000000

        public const int SUCCESS_EXIT_CODE = 0;

        /// <summary>
        /// Any code in this list counts as a successful install, including a pending reboot;
        /// "already installed" is only in SuccessExitCodesWithAlreadyInstalled.
        /// </summary>
        public static readonly int[] SuccessExitCodes = new int[]
        {
            SUCCESS_EXIT_CODE,
            ERROR_SUCCESS_REBOOT_INITIATED,
            ERROR_SUCCESS_REBOOT_REQUIRED,
            DEFERRED_REBOOT_EXIT_CODE
        };

        /// <summary>
        /// Same as SuccessExitCodes plus ALREADY_INSTALLED_EXIT_CODE, for callers that accept an
        /// existing install as success.
        /// </summary>
        public static readonly int[] SuccessExitCodesWithAlreadyInstalled = new int[]
        {
            SUCCESS_EXIT_CODE,
            ERROR_SUCCESS_REBOOT_INITIATED,
            ERROR_SUCCESS_REBOOT_REQUIRED,
            DEFERRED_REBOOT_EXIT_CODE,
            ALREADY_INSTALLED_EXIT_CODE
        };

        /// <summary>
        /// Exit codes read as the user cancelling or declining, including a declined elevation
        /// prompt; IsInstallerCanceledExitCode checks membership.
        /// </summary>
        public static readonly int[] UserCanceledExitCodes = new int[]
        {
            USER_CANCELLED_INSTALL_EXIT_CODE,
            USER_DECLINED_INSTALL_EXIT_CODE,
            USER_CANCELLED_OPERATION_EXIT_CODE,
            USER_CANCELLED_INSTALL_REQUEST_EXIT_CODE,
            INSTALL_SHIELD_USER_CANCELLED_EXIT_CODE,
            UAC_DECLINED_INSTALL_EXIT_CODE
        };

        private const int LOAD_LIBRARY_SEARCH_SYSTEM32 = 0x00000800;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetDefaultDllDirectories(int directoryFlags);

        public static bool IsInstallerSuccessExitCode(int exitCode)
        {
            // A linear search by value, where -1 from Array.IndexOf means the code is absent.
            return Array.IndexOf(SuccessExitCodes, exitCode) != -1;
        }

        public static bool IsInstallerSuccessWithAlreadyInstalledExitCode(int exitCode)
        {
            return Array.IndexOf(SuccessExitCodesWithAlreadyInstalled, exitCode) != -1;
        }

        public static bool IsInstallerCanceledExitCode(int exitCode)
        {
            return Array.IndexOf(UserCanceledExitCodes, exitCode) != -1;
        }

        /// <summary>
        /// Only the four listed codes count as disk full; any other code, including zero, returns
        /// false.
        /// </summary>
        public static bool IsDiskFullExitCode(int exitCode)
        {
            switch (exitCode)
            {
                case 1601:
                case 1605:
                case 1307:
                case unchecked((int)0x80070070):
                    return true;
                default:
                    return false;
            }
        }

        public static Win32Exception SetDefaultDllDirectoriesToSystem32Search()
        {
            Win32Exception win32Exception = null;

            // SetLastError is enabled on the import, so a Win32Exception created right after a
            // failed call carries that call's error code.
            if (!SetDefaultDllDirectories(LOAD_LIBRARY_SEARCH_SYSTEM32))
            {
                win32Exception = new Win32Exception();
            }

            // Null means success; on failure the exception is handed back for the caller to log or
            // throw.
            return win32Exception;
        }

        public static string GetCloudHostname(SourceEnvironment env)
        {
            // Starts as the production hostname, so Production and any unlisted value keep it;
            // each hostname matches the host in the corresponding CommonConstants base URL.
            string cloudHostname = "telemetry.example";

            switch (env)
            {
                case SourceEnvironment.Dev:
                    cloudHostname = "telemetry-dev.example";
                    break;

                case SourceEnvironment.Qa:
                    cloudHostname = "telemetry-qa.example";
                    break;

                case SourceEnvironment.Staging:
                    cloudHostname = "telemetry-preprod.example";
                    break;
            }

            return cloudHostname;
        }

        /// <summary>
        /// Only the first argument starting with argName= is used, matched without regard to case.
        /// The value is everything after that prefix, so "Mode=Fast" for argName "mode" gives
        /// "Fast" and "mode=" gives an empty string. No match returns null.
        /// </summary>
        public static string GetArgValue(string argName, string[] args)
        {
            // expect the arg to be in argName=value format
            string argWithValue = args.FirstOrDefault(x => x.StartsWith(argName + "=", StringComparison.OrdinalIgnoreCase));

            // if argument not found
            if (string.IsNullOrEmpty(argWithValue))
            {
                return null;
            }

            // IndexOf('=') + 1
            return argWithValue.Substring(argName.Length + 1);
        }

        public static List<string> GetArgValues(string argName, string[] args)
        {
            // Every match is kept in argument order, so mode=a followed by mode=b yields ["a",
            // "b"]. Each value is cut after the prefix, as in GetArgValue.
            var argsWithValue = args.Where(x => x.StartsWith(argName + "=", StringComparison.OrdinalIgnoreCase)).ToList();

            // if argument not found
            if (argsWithValue.Count == 0)
            {
                return new List<string>();
            }

            var values = new List<string>();

            foreach (var argWithValue in argsWithValue)
            {
                // IndexOf('=') + 1
                values.Add(argWithValue.Substring(argName.Length + 1));
            }

            return values;
        }

        public static string GetErrorCodes(Exception ex)
        {
            // Starts with the exception's HResult in decimal. A Win32Exception adds "/" and its
            // native error code, a WebException adds "/" and its Status name, and other types add
            // nothing. For example, a Win32Exception with native code 5 gives its HResult followed
            // by "/5".
            string errorCodes = ex.HResult.ToString();

            Win32Exception win32Ex = ex as Win32Exception;
            WebException webEx = ex as WebException;

            if (win32Ex != null)
            {
                errorCodes += string.Format("/{0}", win32Ex.NativeErrorCode);
            }
            else if (webEx != null)
            {
                errorCodes += string.Format("/{0}", webEx.Status);
            }

            return errorCodes;
        }
    }
}

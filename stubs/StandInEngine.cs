/*
 * Stand-in for the Burn engine, the Windows program that hosts the bootstrapper application and
 * runs the bundle. It is not the engine: it implements BootstrapperCore's IBootstrapperEngine with
 * only what the installer UI reaches, so that the real Engine wrapper can sit on top of it where
 * the engine cannot run. It keeps log lines in order and string and numeric variables, expands
 * [Name] in FormatString from those variables, and records Detect, Plan, Apply and Quit in order.
 * Members the installer UI does not reach throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace EngineStandIn
{
    public class StandInEngine : IBootstrapperEngine
    {
        private const int E_NOTFOUND = unchecked((int)0x80070490);
        private const int E_MOREDATA = unchecked((int)0x800700EA);

        public List<KeyValuePair<LogLevel, string>> LogLines { get; } = new List<KeyValuePair<LogLevel, string>>();

        public Dictionary<string, string> StringVariables { get; } = new Dictionary<string, string>();

        public Dictionary<string, long> NumericVariables { get; } = new Dictionary<string, long>();

        /// <summary>
        /// Detect, Plan, Apply and Quit calls in order, e.g. "Plan Install" or "Quit 1223".
        /// </summary>
        public List<string> Calls { get; } = new List<string>();

        public void Log(LogLevel level, string wzMessage) => LogLines.Add(new KeyValuePair<LogLevel, string>(level, wzMessage));

        public void Detect(IntPtr hwndParent) => Calls.Add("Detect");

        public void Plan(LaunchAction action) => Calls.Add("Plan " + action);

        public void Apply(IntPtr hwndParent) => Calls.Add("Apply");

        public void Quit(int dwExitCode) => Calls.Add("Quit " + dwExitCode);

        public void SetVariableString(string wzVariable, IntPtr wzValue) => StringVariables[wzVariable] = Marshal.PtrToStringUni(wzValue);

        public void SetVariableNumeric(string wzVariable, long llValue) => NumericVariables[wzVariable] = llValue;

        public int GetVariableNumeric(string wzVariable, out long pllValue)
        {
            return NumericVariables.TryGetValue(wzVariable, out pllValue) ? 0 : E_NOTFOUND;
        }

        /// <summary>
        /// Writes the value and its terminating zero into the caller's buffer of pcchValue
        /// characters; a buffer too small gets E_MOREDATA and the length it needs.
        /// </summary>
        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            if (!StringVariables.TryGetValue(wzVariable, out string value))
            {
                return E_NOTFOUND;
            }

            if (wzValue == IntPtr.Zero || pcchValue <= value.Length)
            {
                pcchValue = value.Length + 1;
                return E_MOREDATA;
            }

            char[] chars = (value + "\0").ToCharArray();
            Marshal.Copy(chars, 0, wzValue, chars.Length);
            pcchValue = value.Length;
            return 0;
        }

        /// <summary>
        /// Replaces each [Name] that names a string or numeric variable with its value; unknown
        /// names become empty, as the engine does.
        /// </summary>
        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            string formatted = Regex.Replace(wzIn, @"\[([^\[\]]+)\]", match =>
                StringVariables.TryGetValue(match.Groups[1].Value, out string text) ? text
                : NumericVariables.TryGetValue(match.Groups[1].Value, out long number) ? number.ToString()
                : string.Empty);

            if (pcchOut <= formatted.Length)
            {
                pcchOut = formatted.Length;
                return E_MOREDATA;
            }

            wzOut.Clear().Append(formatted);
            pcchOut = formatted.Length;
            return 0;
        }

        public void GetPackageCount(out int pcPackages) => throw new NotSupportedException();
        public int GetVariableVersion(string wzVariable, out long pqwValue) => throw new NotSupportedException();
        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) => throw new NotSupportedException();
        public void EvaluateCondition(string wzCondition, out bool pf) => throw new NotSupportedException();
        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) => throw new NotSupportedException();
        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) => throw new NotSupportedException();
        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) => throw new NotSupportedException();
        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) => throw new NotSupportedException();
        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) => throw new NotSupportedException();
        public void SetVariableVersion(string wzVariable, long qwValue) => throw new NotSupportedException();
        public void CloseSplashScreen() => throw new NotSupportedException();
        public int Elevate(IntPtr hwndParent) => throw new NotSupportedException();
        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) => throw new NotSupportedException();
    }
}

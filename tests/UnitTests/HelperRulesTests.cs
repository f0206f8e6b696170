/*
 * Pins down shared helper behaviour: sorting installer exit codes into groups, reading name=value
 * arguments, composing result-detail strings, culture-invariant dates, build kind from the
 * assembly version, joining and trimming strings, and classifying network failures and response
 * headers. The expected values are the contract that a change to these helpers has to keep.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CrossCommonCore.Helpers;
using Intel.DSA.CrossCommonCore.Models;
using Xunit;

namespace UnitTests
{
    public class HelperRulesTests
    {
        /// <summary>
        /// Each row gives all four expected answers; 3010 counts both as success and as
        /// success-with-already-installed, 1638 only as the latter, and 1603 and the negative code
        /// match no group.
        /// </summary>
        [Theory]
        [InlineData(3010, true, true, false, false)]
        [InlineData(1638, false, true, false, false)]
        [InlineData(1602, false, false, true, false)]
        [InlineData(1601, false, false, false, true)]
        [InlineData(1603, false, false, false, false)]
        [InlineData(-2147024882, false, false, false, false)]
        public void ExitCodesAreSorted(int exitCode, bool success, bool successWithAlreadyInstalled, bool cancelled, bool diskFull)
        {
            Assert.Equal(success, InstallationHelpers.IsInstallerSuccessExitCode(exitCode));
            Assert.Equal(successWithAlreadyInstalled, InstallationHelpers.IsInstallerSuccessWithAlreadyInstalledExitCode(exitCode));
            Assert.Equal(cancelled, InstallationHelpers.IsInstallerCanceledExitCode(exitCode));
            Assert.Equal(diskFull, InstallationHelpers.IsDiskFullExitCode(exitCode));
        }

        [Fact]
        public void ArgumentsAreReadByName()
        {
            // The arguments hold a flag with no =, one name in two casings, a longer name that
            // starts with it and an empty value, so matching is by whole name and ignores case.
            var args = new[] { "-quiet", "CALLINGPROCESSID=12", "callingProcessId=34", "callingProcessIdX=5", "Empty=" };

            // GetArgValue returns the first match, an empty string when nothing follows =, and
            // null for an absent name; GetArgValues returns each match in order, or none.
            Assert.Equal("12", InstallationHelpers.GetArgValue("callingProcessId", args));
            Assert.Equal(new[] { "12", "34" }, InstallationHelpers.GetArgValues("callingProcessId", args));
            Assert.Equal("", InstallationHelpers.GetArgValue("Empty", args));
            Assert.Null(InstallationHelpers.GetArgValue("Missing", args));
            Assert.Empty(InstallationHelpers.GetArgValues("Missing", args));
        }

        [Fact]
        public void ResultDetailCarriesExceptionAndCodes()
        {
            // ResultDetail is composed as ExitCode/text; once Exception is set, the text is
            // replaced by the exception type name and a numeric code, and ExceptionMessage goes
            // between those two.
            var result = new InstallerBootstrapperResult { ExitCode = 1, ResultDetail = "text" };
            Assert.Equal("1/text", result.ResultDetail);

            result.Exception = new DirectoryNotFoundException();
            Assert.Equal("1/DirectoryNotFoundException/-2147024893", result.ResultDetail);

            result.ExceptionMessage = "msg";
            Assert.Equal("1/DirectoryNotFoundException/msg/-2147024893", result.ResultDetail);

            // The exception's HResult comes first, then the native error code for Win32Exception
            // or the status name for WebException.
            Assert.Equal("-2147467259/5", InstallationHelpers.GetErrorCodes(new Win32Exception(5)));
            Assert.Equal("-2146233079/Timeout", InstallationHelpers.GetErrorCodes(new WebException("t", WebExceptionStatus.Timeout)));
        }

        [Fact]
        public void DatesAreCultureInvariant()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German formatting would put the day first, so these asserts show a fixed
            // month/day/year form without leading zeros and that ISO dates are rejected.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("2/9/2024", Common.GetInvariantDateString(new DateTime(2024, 2, 9, 13, 0, 0)));
                Assert.Equal(new DateTime(2024, 2, 9), Common.GetInvariantDate("2/9/2024"));
                Assert.Throws<FormatException>(() => Common.GetInvariantDate("2024-02-09"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData("24.2.19.3", true)]
        [InlineData("24.2.19.5", false)]
        public void BuildKindFollowsTheAssemblyVersion(string version, bool beta)
        {
            // A dynamic assembly that carries only a version lets the version alone decide: a last
            // part of 3 is beta, 5 is production, and neither is dev.
            var name = new AssemblyName("Versioned") { Version = new Version(version) };
            var buildKind = new BuildKindController();
            buildKind.SetAssembly(AssemblyBuilder.DefineDynamicAssembly(name, AssemblyBuilderAccess.Run));
            // Common.BuildKind is static, so the earlier controller is restored in finally to keep
            // other tests unaffected.
            var previous = Common.BuildKind;
            Common.BuildKind = buildKind;
            try
            {
                Assert.Equal(beta, Common.IsBetaBuild());
                Assert.False(Common.IsDevBuild());
                Assert.Equal(!beta, Common.IsProdBuild());
            }
            finally
            {
                Common.BuildKind = previous;
            }
        }

        [Fact]
        public void StringsAreJoinedAndTrimmed()
        {
            Assert.Equal("1, 2, 3", new[] { 1, 2, 3 }.FlattenList());
            Assert.Equal("4", new uint[] { 4 }.FlattenList());
            Assert.Equal("", new int[0].FlattenList());
            Assert.Equal("24.2.19", new[] { 24, 2, 19 }.ToVersionString());
            Assert.Equal("abc", "abcdef".Truncate(3));
            Assert.Null(((string)null).Truncate(3));
            Assert.Equal("abc", "a\r\nb\nc".RemoveNewLines());
        }

        [Fact]
        public void NetworkFailuresAreClassified()
        {
            var stamped = new HttpRequestException("x");
            // One exception can be stamped again: 502 counts as a possible proxy error, 404 does
            // not, and an exception without a status counts as one.
            NetworkHelpers.AddStatusCode(stamped, 502);
            Assert.True(NetworkHelpers.IsPossibleProxyError(stamped));
            NetworkHelpers.AddStatusCode(stamped, 404);
            Assert.False(NetworkHelpers.IsPossibleProxyError(stamped));
            Assert.True(NetworkHelpers.IsPossibleProxyError(new HttpRequestException("x")));

            // Only a wrapped name resolution failure counts as no internet; a protocol error or an
            // unwrapped connect failure does not.
            Assert.True(NetworkHelpers.IsNoInternetException(new HttpRequestException("x", new WebException("x", WebExceptionStatus.NameResolutionFailure))));
            Assert.False(NetworkHelpers.IsNoInternetException(new HttpRequestException("x", new WebException("x", WebExceptionStatus.ProtocolError))));
            Assert.False(NetworkHelpers.IsNoInternetException(new WebException("x", WebExceptionStatus.ConnectFailure)));

            var headers = new HttpResponseMessage().Headers;
            headers.Add("X-DSA-Version", "1.0");
            Assert.Equal("1.0", NetworkHelpers.GetCustomResponseHeader(headers, "X-DSA-Version"));
            Assert.Throws<MissingHeaderException>(() => NetworkHelpers.GetCustomResponseHeader(headers, "X-Missing"));
            Assert.Null(NetworkHelpers.GetCustomResponseHeaderNoExceptions(headers, "X-Missing"));
        }
    }
}

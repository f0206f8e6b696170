/*
 * Tests that TelemetryController over InstallerTelemetry writes install, uninstall and upgrade
 * results as XML entries in the Application event log, and that blank results and same-version
 * upgrades write nothing. The static constructor points Mono's local event log at a temp folder
 * before first use, and Written keeps only the entries added during one action.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Models.Telemetry;
using Xunit;

namespace UnitTests
{
    public class EventLogTelemetryTests
    {
        static EventLogTelemetryTests()
        {
            // Mono keeps a local event log in this folder; it is read before the first use.
            string folder = Path.Combine(Path.GetTempPath(), "unit-tests-eventlog");
            // Removing the folder first means entries from an earlier run do not remain in the
            // log.
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
        }

        private static EventLogEntry[] Written(Action record)
        {
            using (var log = new EventLog("Application"))
            {
                // A log that does not exist yet counts as zero entries, so Skip(before) returns
                // only what the action adds.
                int before = EventLog.Exists(log.Log) ? log.Entries.Count : 0;
                record();
                // Only entries whose source is DSAInstaller are kept, so other writers to the same
                // log do not affect the counts.
                return !EventLog.Exists(log.Log) ? new EventLogEntry[0] : log.Entries.Cast<EventLogEntry>().Skip(before).Where(e => e.Source == "DSAInstaller").ToArray();
            }
        }

        [Fact]
        public void InstallUninstallAndUpgradeAreWrittenAsEventXml()
        {
            var telemetry = new TelemetryController(new InstallerTelemetry(), "2.0.0.1");
            var source = (TelemetryInstallerType)3;

            var entries = Written(() =>
            {
                telemetry.RecordAppInstall("0", source);
                telemetry.RecordAppUninstall("1602", source);
                telemetry.RecordAppUpgrade("3010", "1.9%1", source);
            });

            // Instance ids 1, 2 and 3 are the AppInstall, AppUninstall and AppUpgrade event ids,
            // in call order.
            Assert.Equal(new long[] { 1, 2, 3 }, entries.Select(e => e.InstanceId));
            Assert.StartsWith("<DSAAppInstallEvent ", entries[0].Message);
            Assert.EndsWith("</DSAAppInstallEvent>", entries[0].Message);
            Assert.Contains("<DSAVersion>2.0.0.1</DSAVersion><Result>0</Result><Source>3</Source>", entries[0].Message);
            Assert.Contains("<Result>1602</Result>", entries[1].Message);
            // The previous version was passed as 1.9%1 and is expected back with the % written as
            // $.
            Assert.EndsWith("<PreviousDSAVersion>1.9$1</PreviousDSAVersion></DSAAppUpgradeEvent>", entries[2].Message);
        }

        [Fact]
        public void EmptyResultsAndSameVersionUpgradesWriteNothing()
        {
            var telemetry = new TelemetryController(new InstallerTelemetry(), "2.0.0.1");

            Assert.Empty(Written(() =>
            {
                // A blank or null result, an empty previous version and a previous version equal
                // to the controller's own version each lead to no entry.
                telemetry.RecordAppInstall(" ", default(TelemetryInstallerType));
                telemetry.RecordAppUninstall(null, default(TelemetryInstallerType));
                telemetry.RecordAppUpgrade("0", "", default(TelemetryInstallerType));
                telemetry.RecordAppUpgrade("0", "2.0.0.1", default(TelemetryInstallerType));
            }));
        }
    }
}

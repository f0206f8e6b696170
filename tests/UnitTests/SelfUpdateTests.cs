/*
 * Tests the self-update helpers that place installer files under random names in the temp folder,
 * find them again, and list running installer processes. The first test writes two empty files and
 * checks that each listing finds only its own kind. The second launches a renamed copy of
 * /bin/sleep and checks how running installers are listed, filtered by id and summarised. Created
 * files and processes are removed in finally blocks, so a failed assertion leaves nothing behind.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Intel.DSA.CommonCore.Controllers.SelfUpdate;
using Xunit;

namespace UnitTests
{
    public class SelfUpdateTests
    {
        [Fact]
        public void SavedInstallersAreFoundInTemp()
        {
            string installer = SelfUpdateController.GetSavedInstallerRandomFilepath();
            string update = SelfUpdateController.GetUpdateServiceInstallerRandomFilepath();
            try
            {
                File.WriteAllText(installer, "");
                File.WriteAllText(update, "");

                // GetTempPath ends with a separator and GetDirectoryName does not, so one is
                // appended before comparing.
                Assert.Equal(Path.GetTempPath(), Path.GetDirectoryName(installer) + Path.DirectorySeparatorChar);
                // Each call yields a new random path.
                Assert.NotEqual(installer, SelfUpdateController.GetSavedInstallerRandomFilepath());
                Assert.Contains(installer, SelfUpdateController.GetDownloadedInstallerFiles().Select(f => f.FullName));
                Assert.DoesNotContain(update, SelfUpdateController.GetDownloadedInstallerFiles().Select(f => f.FullName));
                Assert.Contains(update, SelfUpdateController.GetUpdateServiceInstallerFiles().Select(f => f.FullName));
            }
            finally
            {
                File.Delete(installer);
                File.Delete(update);
            }
        }

        [Fact]
        public void RunningInstallersAreListedAndFiltered()
        {
            // The copy is named IDSAInstallerUT, a name the test expects the controller to report
            // as a running installer.
            string copy = Path.Combine(Path.GetTempPath(), "IDSAInstallerUT");
            File.Copy("/bin/sleep", copy, true);
            // The argument 30 keeps the process alive for 30 seconds, longer than the assertions
            // take.
            using (Process installer = Process.Start(copy, "30"))
            {
                try
                {
                    int self = Process.GetCurrentProcess().Id;

                    Assert.Contains(installer.Id, SelfUpdateController.GetRunningIdsaInstallers().Select(p => p.Id));
                    Assert.Contains(installer.Id, SelfUpdateController.GetFilteredRunningIdsaInstallers(self).Select(p => p.Id));
                    Assert.Contains(installer.Id, SelfUpdateController.GetFilteredRunningIdsaInstallers(self, new List<int>()).Select(p => p.Id));
                    // The filter drops the given own id and every id in the list; passing the
                    // installer's id as own id excludes it too.
                    Assert.DoesNotContain(installer.Id, SelfUpdateController.GetFilteredRunningIdsaInstallers(self, new List<int> { installer.Id }).Select(p => p.Id));
                    Assert.DoesNotContain(installer.Id, SelfUpdateController.GetFilteredRunningIdsaInstallers(installer.Id).Select(p => p.Id));
                    Assert.StartsWith("dsa", SelfUpdateController.GetResultDetailsFromRunningIdsaInstallerProcesses(new List<Process> { installer }));
                }
                finally
                {
                    installer.Kill();
                    File.Delete(copy);
                }
            }
        }

        [Fact]
        public void ResultDetailsNameOtherOrTheFailure()
        {
            Assert.Equal("other", SelfUpdateController.GetResultDetailsFromRunningIdsaInstallerProcesses(new List<Process>()));
            // A null list is reported as "ex/" followed by the exception type name rather than
            // thrown.
            Assert.Equal("ex/System.NullReferenceException", SelfUpdateController.GetResultDetailsFromRunningIdsaInstallerProcesses(null));
        }
    }
}

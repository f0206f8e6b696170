/*
 * Builds random temp-folder paths for installer and update executables and lists matching files
 * already in the temp folder. It finds running installer processes by name, optionally excluding
 * the current process, given ids, and the current process's parent and children, which are found
 * through WMI queries. It also summarizes the file versions of running installers into a short
 * string. The process lookups swallow errors and return an empty list or null instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text;
using System.Linq;

namespace Intel.DSA.CommonCore.Controllers.SelfUpdate
{
    public class SelfUpdateController
    {
        /// <summary>
        /// Replaces the asterisk with the base part of a random file name in the temp folder; for
        /// example, abcd1234.xyz gives IDSAInstallerabcd1234.exe. The result matches the pattern
        /// GetDownloadedInstallerFiles searches, and a process started from it has a name beginning
        /// with IDSAInstaller.
        /// </summary>
        public static string GetSavedInstallerRandomFilepath() 
        {
            var randomFilenamePart = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
            var filename = "IDSAInstaller*.exe".Replace("*", randomFilenamePart);
            return Path.Combine(Path.GetTempPath(), filename);
        }

        /// <summary>
        /// Same scheme with the IDSAUpdate prefix, so GetUpdateServiceInstallerFiles finds the
        /// result.
        /// </summary>
        public static string GetUpdateServiceInstallerRandomFilepath()
        {
            var randomFilenamePart = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
            var filename = "IDSAUpdate*.exe".Replace("*", randomFilenamePart);
            return Path.Combine(Path.GetTempPath(), filename);
        }

        /// <summary>
        /// Lists temp files matching IDSAInstaller*.exe; unlike the process lookups, errors from
        /// the directory search are not caught here.
        /// </summary>
        public static FileInfo[] GetDownloadedInstallerFiles()
        {
            var downloads = new DirectoryInfo(GetDownloadedInstallerDir());
            return downloads.GetFiles(GetDownloadedInstallerFilenamePattern());
        }

        public static FileInfo[] GetUpdateServiceInstallerFiles()
        {
            var downloads = new DirectoryInfo(GetDownloadedInstallerDir());
            return downloads.GetFiles(GetUpdateServiceInstallerFilenamePattern());
        }

        /// <summary>
        /// Matches the full installer process name or the IDSAInstaller prefix, ignoring case. Any
        /// error while enumerating yields an empty list, so a failure looks the same as no
        /// installer running.
        /// </summary>
        public static List<Process> GetRunningIdsaInstallers()
        {
            var runningIdsaInstallerProcesses = new List<Process>();
            try
            {
                runningIdsaInstallerProcesses = Process.GetProcesses()
                    .Where((p) => p.ProcessName.Equals("Intel-Driver-and-Support-Assistant-Installer", StringComparison.OrdinalIgnoreCase)
                        || p.ProcessName.StartsWith("IDSAInstaller", StringComparison.OrdinalIgnoreCase))
                    .ToList();
            }
            catch { /* suppress all errors */ }

            return runningIdsaInstallerProcesses;
        }

        /// <summary>
        /// Drops the process whose id equals currentProcessIdFilter.
        /// </summary>
        public static List<Process> GetFilteredRunningIdsaInstallers(int currentProcessIdFilter)
        {
            var runningIdsaInstallerProcesses = new List<Process>();
            try
            {
                runningIdsaInstallerProcesses = GetRunningIdsaInstallers().Where((p) => currentProcessIdFilter != p.Id).ToList();
            }
            catch { /* suppress all errors */ }

            return runningIdsaInstallerProcesses;
        }

        /// <summary>
        /// Also drops the ids in callingProcessIdFilters and any process that is the parent or a
        /// direct child of currentProcessIdFilter. The relation check runs WMI queries for each
        /// remaining candidate. A null id list throws inside the filter, and the catch turns that
        /// into an empty list.
        /// </summary>
        public static List<Process> GetFilteredRunningIdsaInstallers(int currentProcessIdFilter, List<int> callingProcessIdFilters)
        {
            var runningIdsaInstallerProcesses = new List<Process>();
            try
            {
                runningIdsaInstallerProcesses = GetRunningIdsaInstallers().Where(
                    (p) => p.Id != currentProcessIdFilter
                        && !callingProcessIdFilters.Contains(p.Id)
                        && !IsRelatedProcess(currentProcessIdFilter, p.Id) /* ignore parent and child processes */
                    ).ToList();
            }
            catch { /* suppress all errors */ }

            return runningIdsaInstallerProcesses;
        }

        /// <summary>
        /// An empty list gives other. Otherwise the result is dsa followed by /version for each
        /// process whose main module version could be read; for example, versions 1.0 and 2.0 give
        /// dsa/1.0/2.0. A process whose module cannot be read is skipped, and a failure outside the
        /// loop, such as a null list, returns ex/ plus the exception type name.
        /// </summary>
        public static string GetResultDetailsFromRunningIdsaInstallerProcesses(List<Process> runningIdsaInstallerProcesses)
        {
            const string RESULT_DETAILS_IDSA_NAME = "dsa";
            const String RESULT_DETAILS_OTHER = "other";

            try
            {
                if (runningIdsaInstallerProcesses.Count > 0)
                {
                    var sb = new StringBuilder(RESULT_DETAILS_IDSA_NAME);
                    foreach (var p in runningIdsaInstallerProcesses)
                    {
                        try
                        {
                            var procFileVersion = p.MainModule?.FileVersionInfo?.FileVersion;
                            if (procFileVersion != null)
                            {
                                sb.Append($"/{procFileVersion}");
                            }
                        }
                        catch { /* ignore */ }
                    }

                    return sb.ToString();
                }

                return RESULT_DETAILS_OTHER;
            }
            catch (Exception ex)
            {
                return $"ex/{ex.GetType()}";
            }
        }

        private static string GetDownloadedInstallerDir()
        {
            return Path.GetTempPath();
        }

        private static string GetDownloadedInstallerFilenamePattern()
        {
            return "IDSAInstaller*.exe";
        }

        private static string GetUpdateServiceInstallerFilenamePattern()
        {
            return "IDSAUpdate*.exe";
        }

        /// <summary>
        /// Checks both directions: whether potentialRelatedId is the parent of currentProcessId, or
        /// one of its direct children.
        /// </summary>
        private static bool IsRelatedProcess(int currentProcessId, int potentialRelatedId)
        {
            try
            {
                return IsProcessParent(currentProcessId, potentialRelatedId) || IsProcessChild(currentProcessId, potentialRelatedId);
            }
            catch 
            {
                // Suppress exception - WMI queries might throw on edge cases like no parent/process protection/etc.
                return false;
            }
        }

        private static bool IsProcessParent(int currentProcessId, int potentialParentId)
        {
            int? parentCandidateId = GetParentProcessId(currentProcessId);
            if (!parentCandidateId.HasValue)
            {
                return false;
            }

            return parentCandidateId.Value == potentialParentId;
        }

        /// <summary>
        /// Reads ParentProcessId through WMI as a uint, casts it to int and resolves it with
        /// GetProcessById. That call throws when no such process is running, and the caught
        /// exception returns null, so a parent that has already exited counts as no parent. An
        /// unknown processId also returns null.
        /// </summary>
        public static int? GetParentProcessId(int processId)
        {
            try
            {
                using (var search = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE ProcessId=" + processId))
                {
                    var win32ProcessCollection = search.Get().OfType<ManagementObject>();
                    var parent = win32ProcessCollection
                        .Select((p) => Process.GetProcessById((int)(uint)p["ParentProcessId"]))
                        .FirstOrDefault();

                    return parent?.Id;
                }
            }
            catch { }

            return null;
        }

        private static bool IsProcessChild(int currentProcessId, int potentialChildId)
        {
            var childCandidates = GetChildProcesses(currentProcessId);
            if (childCandidates.Count == 0)
            {
                return false;
            }
            return childCandidates.Any((x) => x.Id == potentialChildId);
        }

        /// <summary>
        /// Returns direct children only, found through WMI by ParentProcessID. If a child exits
        /// before GetProcessById resolves it, the exception ends the loop, and the children
        /// gathered up to that point are returned.
        /// </summary>
        public static List<Process> GetChildProcesses(int processId)
        {
            var children = new List<Process>();
            try
            {
                using (var searcher = new ManagementObjectSearcher($"Select * From Win32_Process Where ParentProcessID={processId}"))
                using (var results = searcher.Get())
                {
                    foreach (var o in results)
                    {
                        children.Add(Process.GetProcessById(Convert.ToInt32(o["ProcessID"])));
                    }
                }
            }
            catch { }

            return children;
        }
    }
}

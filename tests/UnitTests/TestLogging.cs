using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Intel.DSA.CommonCore.Interfaces;
using Xunit;

// Registry, event log and static state are shared by the tests, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UnitTests
{
    /// <summary>
    /// Keeps the lines the shared code logs, as "level: message".
    /// </summary>
    public class TestLogging : ILogging
    {
        public List<string> Lines { get; } = new List<string>();

        public bool IsActive => true;

        public void TraceError(string message, Type type, [CallerMemberName] string callingMemberName = "") => Lines.Add("error: " + message);
        public void TraceError(Exception ex, Type type, [CallerMemberName] string callingMemberName = "") => Lines.Add("error: " + ex.Message);
        public void TraceError(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "") => Lines.Add("error: " + message);
        public void TraceInformation(string message, Type type, [CallerMemberName] string callingMemberName = "") => Lines.Add("info: " + message);
        public void TraceInformation(string message, string data, Type type, [CallerMemberName] string callingMemberName = "") => Lines.Add("info: " + message + " " + data);
        public void TraceWarning(string message, Type type, [CallerMemberName] string callingMemberName = "") => Lines.Add("warning: " + message);
        public void TraceWarning(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "") => Lines.Add("warning: " + message);
    }
}

/*
 * Defines the logging contract for the shared code: an IsActive flag plus error, information and
 * warning trace overloads. Each overload takes the Type that reports and the calling member's
 * name, which the compiler fills in through CallerMemberName when the caller leaves it out.
 */
using System;
using System.Runtime.CompilerServices;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// Log sink that the shared code writes its trace lines to.
    /// </summary>
    public interface ILogging
    {
        bool IsActive { get; }

        void TraceError(string message, Type type, [CallerMemberName] string callingMemberName = "");
        void TraceError(Exception ex, Type type, [CallerMemberName] string callingMemberName = "");
        void TraceError(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "");
        void TraceInformation(string message, Type type, [CallerMemberName] string callingMemberName = "");
        void TraceInformation(string message, string data, Type type, [CallerMemberName] string callingMemberName = "");
        void TraceWarning(string message, Type type, [CallerMemberName] string callingMemberName = "");
        void TraceWarning(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "");
    }
}

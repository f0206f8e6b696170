/*
 * Writes telemetry text to the Windows Event Log under the "DSAInstaller" source as an information
 * entry. The event ID is the enum value cast to int. It writes only when Common.IsProdBuild() is
 * true and the data is not null.
 */
namespace Intel.DSA.CommonCore.Controllers.Telemetry
{
    using System.Diagnostics;

    using Intel.DSA.CommonCore.Helpers;
    using Intel.DSA.CommonCore.Interfaces;
    using Intel.DSA.CommonCore.Models.Telemetry;

    public class InstallerTelemetry : ITelemetryWriter
    {
        public void WriteEvent(string eventData, TelemetryEventIds telemetryEventId)
        {
            if (!Common.IsProdBuild())
            {
                return;
            }
            if (eventData == null)
            {
                return;
            }

            try
            {
                // Every exception from creating the log or writing the entry is discarded, so
                // WriteEvent never reports a failure.
                using (EventLog eventLog = new EventLog { Source = "DSAInstaller" })
                {
                    eventLog.WriteEntry(eventData, EventLogEntryType.Information, (int)telemetryEventId);
                }
            }
            catch
            {
            }
        }
    }
}

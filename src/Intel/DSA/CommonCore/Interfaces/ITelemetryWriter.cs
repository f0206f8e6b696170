using Intel.DSA.CommonCore.Models.Telemetry;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// Writes a serialized telemetry event under its event id.
    /// </summary>
    public interface ITelemetryWriter
    {
        void WriteEvent(string eventData, TelemetryEventIds telemetryEventId);
    }
}

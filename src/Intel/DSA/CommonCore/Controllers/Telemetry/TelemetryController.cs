/*
 * Turns install, uninstall and upgrade results into telemetry events, serializes each to XML and
 * passes the text with the event's id to the injected writer. Serialization rewrites each percent
 * sign followed by digits and returns null for failing or oversized output. The version given to
 * the constructor is stamped on every event and is also used to skip upgrades from that same
 * version.
 */
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Telemetry;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace Intel.DSA.CommonCore.Controllers.Telemetry
{
    public class TelemetryController : ITelemetry
    {
        private readonly ITelemetryWriter _telemetryWriter;
        private string _dsaVersion;
        public TelemetryController(ITelemetryWriter telemetryWriter, string dsaVersion)
            => (_telemetryWriter, _dsaVersion) = (telemetryWriter, dsaVersion);

        /// <summary>
        /// Matches a percent sign followed by digits and captures the digits as num; for example,
        /// %1 or %23.
        /// </summary>
        private static readonly Regex _illegalEventDataPattern = new Regex(@"%(?<num>\d+)", RegexOptions.Multiline | RegexOptions.Compiled);

        /// <summary>
        /// Serializes by the event's runtime type without an XML declaration, then replaces each
        /// match: in the replacement, $$ is a literal dollar sign and ${num} is the captured
        /// digits, so %12 becomes $12. Returns null when serialization throws or the result is
        /// longer than 31839 characters.
        /// </summary>
        public static string ConvertTelemetryObjectToEventSafeXml(TelemetryEventBase telemetryObject)
        {
            try
            {
                var serializer = new XmlSerializer(telemetryObject.GetType());
                var settings = new XmlWriterSettings { OmitXmlDeclaration = true};
                StringWriter textWriter = null;
                try
                {
                    textWriter = new StringWriter();
                    using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, settings))
                    {
                        serializer.Serialize(xmlWriter, telemetryObject);
                        var serialized = textWriter.ToString();
                        serialized = _illegalEventDataPattern.Replace(serialized, "$$${num}");
                        if (serialized.Length <= 31839)
                        {
                            return serialized;
                        }
                    }
                }
                finally
                {
                    textWriter.Dispose();
                }
            }
            catch
            {/* suppress all errors */
            }
            return null;
        }

        public void RecordAppInstall(string installResult, TelemetryInstallerType source)
        {
            // A blank or whitespace result records nothing.
            if (string.IsNullOrWhiteSpace(installResult))
            {
                return;
            }

            var appInstallEvent = new TelemetryEventAppInstall(installResult, source, _dsaVersion);
            // The data passed on is null when conversion failed or the XML was too long; the event
            // id is still sent.
            string data = ConvertTelemetryObjectToEventSafeXml(appInstallEvent);
            _telemetryWriter.WriteEvent(data, appInstallEvent.EventId);
        }

        public void RecordAppUninstall(string uninstallResult, TelemetryInstallerType source)
        {
            if (string.IsNullOrWhiteSpace(uninstallResult))
            {
                return;
            }

            var appUninstallEvent = new TelemetryEventAppUninstall(uninstallResult, source, _dsaVersion);
            string data = ConvertTelemetryObjectToEventSafeXml(appUninstallEvent);
            _telemetryWriter.WriteEvent(data, appUninstallEvent.EventId);
        }

        public void RecordAppUpgrade(string upgradeResult, string previousVersion, TelemetryInstallerType source)
        {
            // Both the result and the previous version must be non-blank.
            if (string.IsNullOrWhiteSpace(upgradeResult) || string.IsNullOrWhiteSpace(previousVersion))
            {
                return;
            }

            // Plain string equality: 1.2.0 against a current version of 1.2.0 records nothing,
            // while 1.2 and 1.2.0 count as different.
            if (previousVersion == _dsaVersion)
            {
                return;
            }

            var appUpgradeEvent = new TelemetryEventAppUpgrade(previousVersion, upgradeResult, source, _dsaVersion);
            string data = ConvertTelemetryObjectToEventSafeXml(appUpgradeEvent);
            _telemetryWriter.WriteEvent(data, appUpgradeEvent.EventId);
        }
    }
}

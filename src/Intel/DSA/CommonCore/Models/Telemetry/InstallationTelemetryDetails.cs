/*
 * Records where an installation was launched from and by whom, as nullable enum values plus a list
 * of calling process ids. CommandLineArgs turns the fields that are set back into a command-line
 * string. The four stored properties are data members for DataContract serialization.
 * CommandLineArgs is computed on each read and is not a data member.
 */
using Intel.DSA.CommonCore.Enums;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Intel.DSA.CommonCore.Models.Telemetry {
    /// <summary>
    /// Represents a installation telemetry details, which helps us to identify from where the installation is initiated.
    /// </summary>
    [DataContract]
    public class InstallationTelemetryDetails {
        /// <summary>
        /// Gets or sets source environment
        /// </summary>
        [DataMember]
        public SourceEnvironment? SourceEnvironment { get; set; }

        /// <summary>
        /// Gets or sets the name of the program which is invoking the installation
        /// </summary>
        [DataMember]
        public TelemetryInvokedProgramName? InvokedProgramName { get; set; }
        /// <summary>
        /// Gets or sets the initiator for the installation request
        /// </summary>
        [DataMember]
        public TelemetryRequestInitiator? RequestInitiator { get; set; }
        /// <summary>
        /// process id's collection
        /// </summary>
        [DataMember]
        public List<int> CallingProcessIdFilters { get; set; }

        /// <summary>
        /// Indicates the command line argument values concatenation
        /// </summary>
        public string CommandLineArgs {
            // Each set enum becomes 'name=value ', using the TelemetryCommandLineArg member name
            // and the enum value's name, and unset fields are skipped. Each process id adds '
            // callingProcessId=<id>'. For example, with only RequestInitiator set and ids 12 and
            // 34, the builder holds '<arg>=<value>  callingProcessId=12 callingProcessId=34', and
            // Trim removes only the outer spaces.
            get {
                StringBuilder commandLineArgs = new StringBuilder();
                if (SourceEnvironment.HasValue) {
                    commandLineArgs.Append($"{TelemetryCommandLineArg.DsaSourceEnvironment}={SourceEnvironment} ");
                }

                if (InvokedProgramName.HasValue) {
                    commandLineArgs.Append($"{TelemetryCommandLineArg.DsaInvokedProgramName}={InvokedProgramName.Value} ");
                }

                if (RequestInitiator.HasValue) {
                    commandLineArgs.Append($"{TelemetryCommandLineArg.DsaRequestInitiator}={RequestInitiator.Value} ");
                }

                // Relies on the list being non-null; both constructors create it empty.
                foreach (var callingProcessId in CallingProcessIdFilters) {
                    commandLineArgs.Append($" callingProcessId={callingProcessId}");
                }

                return commandLineArgs.ToString().Trim();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallationTelemetryDetails"/> class.
        /// </summary>
        public InstallationTelemetryDetails() {
            CallingProcessIdFilters = new List<int>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallationTelemetryDetails"/> class.
        /// </summary>
        /// <param name="sourceEnvironment">Source environment from where the installation is initiated</param>
        /// <param name="invokedProgramName">The program which has initiated the installation</param>
        /// <param name="requestInitiator">The initiator for the installation request</param>
        public InstallationTelemetryDetails(SourceEnvironment? sourceEnvironment, TelemetryInvokedProgramName? invokedProgramName = null, TelemetryRequestInitiator? requestInitiator = null) {
            // The list is created before the other fields, so a new instance always has an empty
            // id list. Optional parameters default to null, which leaves those arguments out of
            // CommandLineArgs.
            CallingProcessIdFilters = new List<int>();
            SourceEnvironment = sourceEnvironment;
            InvokedProgramName = invokedProgramName;
            RequestInitiator = requestInitiator;
        }
    }
}

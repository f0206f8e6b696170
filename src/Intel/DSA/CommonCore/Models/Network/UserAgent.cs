/*
 * Holds install context for HTTP calls and formats four of its values into a parenthesized
 * User-Agent comment. ProgramName and ProgramVersion are stored here but are not used by Comment.
 */
using Intel.DSA.CrossCommonCore.Helpers;
using System.Text;

namespace Intel.DSA.CommonCore.Models.Network {
    /// <summary>
    /// This class has properties which hold information about the installers telemetry details. This is then used
    /// in HTTP calls.
    /// </summary>
    public class UserAgent {
        /// <summary>
        /// Gets or Sets the name of the program which needs to be part of the UserAgent
        /// </summary>
        public string ProgramName { get; set; }

        /// <summary>
        /// Gets or Sets the version of the program which needs to be part of the UserAgent
        /// </summary>
        public string ProgramVersion { get; set; }

        /// <summary>
        /// Gets or Sets the name of the program which has invoked the installation
        /// </summary>
        public string InvokedProgram { get; set; }

        /// <summary>
        /// Gets or Sets the initiator of the installation request
        /// </summary>
        public string RequestInitiator { get; set; }

        /// <summary>
        /// Gets or Sets the current version of DSA which is installed in the client machine
        /// </summary>
        public string InstalledDsaVersion { get; set; }

        /// <summary>
        /// Gets or Sets the current installation id which identifies uniquely each installation
        /// </summary>
        public string InstallationId { get; set; }

        /// <summary>
        /// Gets the comment which will be appended to the UserAgent
        /// based on the above parameters which are set on the environment on which installation runs
        /// </summary>
        public string Comment {
            get {
                // Builds four slash-separated positional slots:
                // InvokedProgram/RequestInitiator/InstalledDsaVersion/InstallationId. Empty slots
                // are left blank, so later values keep their positions.
                StringBuilder comment = new StringBuilder();
                if (!string.IsNullOrEmpty(InvokedProgram)) {
                    comment.Append(InvokedProgram);
                }
                comment.Append('/');
                if (!string.IsNullOrEmpty(RequestInitiator)) {
                    comment.Append(RequestInitiator);
                }

                comment.Append('/');
                if (!string.IsNullOrEmpty(InstalledDsaVersion)) {
                    comment.Append(InstalledDsaVersion);
                }

                comment.Append('/');
                if (!string.IsNullOrEmpty(InstallationId)) {
                    comment.Append(InstallationId);
                }

                if (comment.Length == 0)
                    return string.Empty;

                // TrimEnd removes only trailing slashes. With InvokedProgram 'A' and
                // RequestInitiator 'B' and the last two empty, the text is 'A/B//' and the result
                // '(A/B)'. With only InstallationId 'X' set, the result is '(///X)', because
                // leading and inner empty slots are kept.
                return "(" + comment.ToString().TrimEnd('/') + ")";
            }
        }
    }
}

/*
 * Turns enum values into display or telemetry text. GetDescription prefers a [Description]
 * attribute on the enum member and falls back to the member's name. The telemetry variant
 * lowercases whatever GetDescription returns.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Intel.DSA.CrossCommonCore.Helpers {
    /// <summary>
    /// Provides extensions for commonly used items within the ipf
    /// </summary>
    public static class Extensions {
        /// <summary>
        /// Gets the description for an enum
        /// </summary>
        /// <param name="GenericEnum">Enum to get description of</param>
        /// <returns>Enum description</returns>
        public static string GetDescription(this Enum GenericEnum) {
            // Looks up the member by the value's ToString() name. A value that matches no single
            // named member, such as a combined flags value or an undefined number, finds no member
            // and falls back to ToString().
            var memberInfo = GenericEnum.GetType().GetMember(GenericEnum.ToString());
            if (memberInfo != null && memberInfo.Length > 0) {
                var attributes = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes != null && attributes.Length > 0) {
                    return ((DescriptionAttribute)attributes.ElementAt(0)).Description;
                }
            }
            return GenericEnum.ToString();
        }

        /// <summary>
        /// Gets enum description in lowercase format just as we accept it from different installation environments.
        /// </summary>
        /// <param name="GenericEnum">Enum to get description of</param>
        /// <returns>Lowercase description</returns>
        public static string GetInstallationTelemetryDescription(this Enum GenericEnum) {
            return GenericEnum.GetDescription().ToLowerInvariant();
        }
    }
}

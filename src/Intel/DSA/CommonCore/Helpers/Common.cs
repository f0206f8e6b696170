/*
 * Shared static helpers: a sentinel handle value, the registry value name used by the OS
 * telemetry, culture-invariant date conversion and build-kind checks. GetInvariantDateString and
 * GetInvariantDate both use XML_DATE_FORMAT with invariant rules, so a string written by one
 * parses back with the other. XmlConvert.ToDateTime throws FormatException for text in any other
 * shape. The build checks ask BuildKind at call time, so assigning a different IBuildKind changes
 * their answers from then on.
 */
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Interfaces;
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml;

namespace Intel.DSA.CommonCore.Helpers {
    /// <summary>
    /// Provides common base methods and properties that can be used throughout the ipf.
    /// </summary>
    public static class Common {
        /// <summary>
        /// Nullable keyword complains when using IntPtr.  Passing just -1 fails when trying to use IsInvalid.  Doing a
        /// comparing to -1 also fails. So let's just use their value.
        /// Located in winbase.h, '#define INVALID_HANDLE_VALUE ((HANDLE)(LONG_PTR)-1)'
        /// </summary>
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>
        /// Gets or sets the provider of the current build kind
        /// </summary>
        public static IBuildKind BuildKind { get; set; }

        /// <summary>
        /// This is the Identify Desktop Assistant OS ID.  Note, this is not an Intel idSID
        /// (OSPD ID), but rather a unique local identifier
        /// </summary>
        public const string IDSA_OS_ID_REGISTRY_NAME = "DsaId";

        /// <summary>
        /// Date format used for culture invariant date strings
        /// </summary>
        public const string XML_DATE_FORMAT = "M/d/yyyy";

        /// <summary>
        /// The static constructor runs before any member of Common is first used, so BuildKind
        /// always starts as a BuildKindController until something replaces it.
        /// </summary>
        static Common() {
            BuildKind = new BuildKindController();
        }

        /// <summary>
        /// Gets the invariant date as a C# string from the DateTime class
        /// </summary>
        /// <param name="date">Date to convert to a string (culture invariant)</param>
        /// <returns>String of culture invariant date</returns>
        public static string GetInvariantDateString(DateTime date) {
            // Converts date to culture invariant date
            return date.ToString(XML_DATE_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the culture invariant date as a C# DateTime from the input string 
        /// </summary>
        /// <param name="dateString">Date string to convert to DateTime (culture invariant)</param>
        /// <returns>DateTime from culture invariant string</returns>
        public static DateTime GetInvariantDate(string dateString) {
            // Converts to culture invariant date
            return XmlConvert.ToDateTime(dateString, XML_DATE_FORMAT);
        }

        /// <summary>
        /// Checks if this is a beta build
        /// </summary>
        /// <returns>True if Is Beta</returns>
        public static bool IsBetaBuild() {
            // Delegates to the current BuildKind; the Dev and Prod checks below do the same, so
            // all three follow a replaced provider.
            return BuildKind.IsBetaBuild();
        }

        /// <summary>
        /// Checks if this is a Dev build
        /// </summary>
        /// <returns>True if Is Dev</returns>
        public static bool IsDevBuild() {
            return BuildKind.IsDevBuild();
        }

        /// <summary>
        /// Checks if this is a prod build
        /// </summary>
        /// <returns>True if Is Prod</returns>
        public static bool IsProdBuild() {
            return BuildKind.IsProdBuild();
        }
    }
}

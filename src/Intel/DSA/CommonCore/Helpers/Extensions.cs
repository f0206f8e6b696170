/*
 * String helpers that join number collections, truncate text and strip line breaks. Truncate and
 * RemoveNewLines return null for null input.
 */
namespace Intel.DSA.CommonCore.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public static class Extensions
    {
        public static string FlattenList(this IReadOnlyCollection<int> value)
        {
            if (value?.Count == 0)
            {
                return string.Empty;
            }

            // Each element is appended with ", " and the final separator is removed, so {1, 2, 3}
            // builds "1, 2, 3, " and returns "1, 2, 3".
            return value.Aggregate(new StringBuilder(), (sb, element) => sb.AppendFormat("{0}, ", element), sb => sb.Remove(sb.Length - 2, 2).ToString());
        }

        public static string FlattenList(this IReadOnlyCollection<uint> value)
        {
            if (value?.Count == 0)
            {
                return string.Empty;
            }

            return value.Aggregate(new StringBuilder(), (sb, element) => sb.AppendFormat("{0}, ", element), sb => sb.Remove(sb.Length - 2, 2).ToString());
        }

        public static string ToVersionString(this int[] value)
        {
            if (value?.Length == 0)
            {
                return string.Empty;
            }

            // Uses the same pattern with "." and a one-character trim, so {24, 2, 19} gives
            // "24.2.19".
            return value.Aggregate(new StringBuilder(), (sb, element) => sb.AppendFormat("{0}.", element), sb => sb.Remove(sb.Length - 1, 1).ToString());
        }

        public static string Truncate(this string value, int length)
        {
            if (value == null)
            {
                return null;
            }

            // A length at or above the string's length returns the string unchanged.
            return (value.Length <= length) ? value : value.Substring(0, length);
        }

        public static string RemoveNewLines(this string value)
        {
            // Environment.NewLine pairs are removed first, then any lone carriage returns and line
            // feeds left over.
            return value?.Replace(Environment.NewLine, string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
        }
    }
}

using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Exceptions;
using System;
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// Adds deleting and value-comparison operations on top of the base registry helpers.
    /// </summary>
    public class RegistryController : BaseRegistryController, IRegistry
    {
        /// <summary>
        /// Deletes the value from the sub key under a Hive.
        /// </summary>
        /// <param name="hive">The Hive to test against.</param>
        /// <param name="subkey">The sub key.</param>
        /// <param name="valueName">The value name.</param>
        public void DeleteValue(RegistryHive hive, string subkey, string valueName)
        {
            using (RegistryKey key = OpenBaseKey(hive).OpenSubKey(subkey, true))
            {
                if (key == null)
                {
                    return;
                }

                // Passing false means a missing value is ignored rather than throwing.
                key.DeleteValue(valueName, false);
            }
        }

        public void DeleteKey(RegistryHive hive, string subkey)
        {
            // DeleteSubKey throws when the key still has subkeys.
            OpenBaseKey(hive).DeleteSubKey(subkey);
            
        }


        /// <summary>
        /// Tests if the name value exists and is of the given value and kind.
        /// </summary>
        /// <param name="hive">The Hive to test against.</param>
        /// <param name="subkey">The sub key.</param>
        /// <param name="valueName">The value name to check for.</param>
        /// <param name="valueKind">Kind of the value.</param>
        /// <param name="value">The value.</param>
        /// <returns><c>True</c> if it matches, else <c>False</c>.</returns>
        public bool DoesValueMatch(RegistryHive hive, string subkey, string valueName, RegistryValueKind valueKind, object value)
        {
            // Also returns false when the stored kind differs from valueKind, so the casts below
            // match what was read.
            if (!DoesValueExist(hive, subkey, valueName, valueKind, out object actualValue))
            {
                return false;
            }

            switch (valueKind)
            {
                case RegistryValueKind.String:
                case RegistryValueKind.ExpandString:
                    return value as string == actualValue as string;
                case RegistryValueKind.DWord:
                    // The caller's value must be a boxed int (or long for QWord), or the cast
                    // throws InvalidCastException.
                    return (int)value == (int)actualValue;
                case RegistryValueKind.QWord:
                    return (long)value == (long)actualValue;
                case RegistryValueKind.MultiString:
                    // Comparison is ordinal and element by element, so the same strings in a
                    // different order do not match.
                    string[] expectedStrings = (string[])value;
                    string[] actualStrings = (string[])actualValue;
                    if (expectedStrings.Length != actualStrings.Length)
                    {
                        return false;
                    }

                    for (int i = 0; i < expectedStrings.Length; i++)
                    {
                        if (expectedStrings[i] != actualStrings[i])
                        {
                            return false;
                        }
                    }

                    return true;
                case RegistryValueKind.Binary:
                case RegistryValueKind.None:
                    byte[] expectedBytes = (byte[])value;
                    byte[] actualBytes = (byte[])actualValue;
                    if (expectedBytes.Length != actualBytes.Length)
                    {
                        return false;
                    }

                    for (int i = 0; i < expectedBytes.Length; i++)
                    {
                        if (expectedBytes[i] != actualBytes[i])
                        {
                            return false;
                        }
                    }

                    return true;
                default:
                    // Kinds with no comparison here, such as Unknown, throw.
                    throw new UnsupportedRegistryValueKindException(valueKind.ToString());
            }
        }
    }
}

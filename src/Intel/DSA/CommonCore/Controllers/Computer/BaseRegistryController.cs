using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Exceptions;
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// Registry helpers that open keys through a per-hive cache matching the OS bitness.
    /// </summary>
    public class BaseRegistryController : IBaseRegistry
    {
        public const string DOT_NET_FRAMEWORK_VERSIONS_SUBKEY = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\";
        public const string INTERNET_BROWSERS_SUBKEY = @"SOFTWARE\Clients\StartMenuInternet\";
        public const string INTERNET_EXPLORE_VERSION_SUBKEY = @"SOFTWARE\Microsoft\Internet Explorer";

        /// <summary>
        /// Cached base keys are shared across all instances and never disposed. The plain
        /// Dictionary has no locking.
        /// </summary>
        private static readonly Dictionary<RegistryHive, RegistryKey> _baseKeys = new Dictionary<RegistryHive, RegistryKey>();

        public void SetValue(RegistryHive hive, string key, string name, RegistryValueKind valueKind, object value)
        {
            // The subkey must already exist; a missing key throws OpenSubKeyFailedException rather
            // than being created.
            using(RegistryKey registryKey = OpenBaseKey(hive).OpenSubKey(key, true))
            {
                if (registryKey == null)
                {
                    throw new OpenSubKeyFailedException($"{hive}\\{key}");
                }

                registryKey.SetValue(name, value, valueKind);
            }
        }

        public void SetStringValue(RegistryHive hive, string subkey, string valueName, string valueData)
        {
            SetValue(hive, subkey, valueName, RegistryValueKind.String, valueData);
        }

        public void SetIntvalue(RegistryHive hive, string subkey, string valueName, int valueData)
        {
            SetValue(hive, subkey, valueName, RegistryValueKind.DWord, valueData);
        }

        /// <exception cref="InvalidCastException">Value is not kind REG_SZ.</exception>
        /// <inheritdoc/>
        public string GetStringValue(RegistryHive hive, string subkey, string valueName)
        {
            using (RegistryKey registryKey = OpenBaseKey(hive).OpenSubKey(subkey))
            {
                // A missing subkey or missing value both return null before the value kind is
                // checked.
                object value = registryKey?.GetValue(valueName);
                if (value == null)
                {
                    return null;
                }

                // Only REG_SZ is accepted; REG_EXPAND_SZ and other kinds throw
                // InvalidCastException.
                RegistryValueKind valueKind = registryKey.GetValueKind(valueName);
                if (valueKind != RegistryValueKind.String)
                {
                    throw new InvalidCastException($"{registryKey}\\{valueName} is {valueKind} not REG_SZ");
                }

                return value as string;
            }
        }

        /// <exception cref="InvalidCastException">Value is not kind REG_SZ.</exception>
        /// <inheritdoc/>
        public string GetStringValue(RegistryKey key, string valueName)
        {
            object value = key.GetValue(valueName);
            if (value == null)
            {
                return null;
            }

            RegistryValueKind valueKind = key.GetValueKind(valueName);
            if (valueKind != RegistryValueKind.String)
            {
                throw new InvalidCastException($"{key}\\{valueName} is {valueKind} not REG_SZ");
            }

            return value as string;
        }

        /// <exception cref="InvalidCastException">Value is not kind REG_MULTI_SZ.</exception>
        /// <inheritdoc/>
        public string[] GetMultiStringValue(RegistryKey key, string valueName)
        {
            object value = key.GetValue(valueName);
            if (value == null)
            {
                return null;
            }

            RegistryValueKind valueKind = key.GetValueKind(valueName);
            if (valueKind != RegistryValueKind.MultiString)
            {
                throw new InvalidCastException($"ValueKind is {valueKind} not REG_MULTI_SZ for: {key}\\{valueName}");
            }

            return value as string[];
        }

        /// <summary>
        /// Opens a sub key under the specified Hive forcing 64bit view
        /// </summary>
        /// <param name="hive">The Hive to open the sub key for.</param>
        /// <param name="subkey">The sub key to open.</param>
        /// <returns>RegistryKey instance if the sub key exits and correct access rights are set else <c>Null</c>.</returns>
        public RegistryKey GetRegistryKeyNo32BitOn64Bit(RegistryHive hive, string subkey)
        {
            // On a 64-bit OS this opens the 64-bit view with no fallback to the 32-bit one.
            return OpenBaseKey(hive).OpenSubKey(subkey);
        }

        /// <summary>
        /// Opens a sub key under the specified Hive with specified view.
        /// </summary>
        /// <param name="hive">The Hive to open the sub key for.</param>
        /// <param name="key">The sub key to open.</param>
        /// <returns>RegistryKey instance if the sub key exits and correct access rights are set else <c>Null</c>.</returns>
        public RegistryKey GetRegistryKey(RegistryHive hive, string key, bool force32Bit = false, bool writeAccess = false)
        {
            // The 64-bit view is tried before the 32-bit one unless force32Bit is set. Base keys
            // opened here are not cached or disposed.
            foreach (RegistryKey baseKey in OpenBaseKeyList(hive, force32Bit))
            {
                RegistryKey result = baseKey.OpenSubKey(key, writeAccess);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Opens a key under the specified Hive with specified view.
        /// </summary>
        /// <param name="hive">The Hive to open the RegistryKey for.</param>
        /// <returns>RegistryKey instance.</returns>
        /// <remarks>This method is cached, calls to it for the same <paramref name="hive"/> will return the same <see cref="RegistryKey"/>.</remarks>
        public RegistryKey OpenBaseKey(RegistryHive hive)
        {
            if (_baseKeys.ContainsKey(hive))
            {
                return _baseKeys[hive];
            }

            RegistryKey baseKey;
            // On a 64-bit OS the 64-bit view is used even from a 32-bit process, which avoids
            // WOW64 redirection.
            if (Environment.Is64BitOperatingSystem)
            {
                baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
            }
            else
            {
                baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
            }

            _baseKeys.Add(hive, baseKey);
            return baseKey;
        }

        /// <summary>
        /// Tests if the name value exists under the name sub key of a Hive.
        /// </summary>
        /// <param name="hive">The Hive to test against.</param>
        /// <param name="subkey">The sub key.</param>
        /// <param name="valueName">The value name to check for.</param>
        /// <param name="valueKind">Kind of the value.</param>
        /// <param name="value">The value.</param>
        /// <returns><c>True</c> if it exists and of the correct kind and obtained value, else <c>False</c>.</returns>
        public bool DoesValueExist(RegistryHive hive, string subkey, string valueName, RegistryValueKind valueKind, out object value)
        {
            value = null;

            try
            {
                using (RegistryKey key = OpenBaseKey(hive).OpenSubKey(subkey))
                {
                    value = key?.GetValue(valueName);
                    if (value == null)
                    {
                        return false;
                    }

                    // A value that exists but is of another kind returns false, while value is
                    // still set to what was read.
                    return key.GetValueKind(valueName) == valueKind;
                }
            }
            catch { /* suppress all errors */ }

            return false;
        }

        /// <summary>
        /// Tests if the key exists under the Hive.
        /// </summary>
        /// <param name="hive">The Hive to test against.</param>
        /// <param name="key">The key.</param>
        /// <returns><c>True</c> if it exists, else <c>False</c>.</returns>
        public bool DoesKeyExist(RegistryHive hive, string key)
        {
            bool result = false;

            try
            {
                using (RegistryKey registryKey = OpenBaseKey(hive).OpenSubKey(key))
                {
                    result = registryKey != null;
                }
            }
            catch { /* suppress all errors */ }

            return result;
        }

        /// <exception cref="InvalidCastException">Value is not kind REG_DWORD.</exception>
        /// <inheritdoc/>
        public int? GetIntValue(RegistryKey key, string valueName)
        {
            object value = key.GetValue(valueName);
            if (value == null)
            {
                return null;
            }

            RegistryValueKind valueKind = key.GetValueKind(valueName);
            if (valueKind != RegistryValueKind.DWord)
            {
                throw new InvalidCastException($"{key}\\{valueName} is {valueKind} not REG_DWORD");
            }

            // A DWORD is read back as a boxed int, so this cast keeps its value.
            return value as int?;
        }

        /// <exception cref="InvalidCastException">Value is not kind REG_DWORD.</exception>
        /// <inheritdoc/>
        public int? GetIntValue(RegistryHive hive, string subkey, string valueName)
        {
            using (RegistryKey registryKey = OpenBaseKey(hive).OpenSubKey(subkey))
            {
                if (registryKey == null)
                {
                    return null;
                }

                return GetIntValue(registryKey, valueName);
            }
        }

        public void CreateKeyIfNotExist(RegistryHive hive, string registrySubKey)
        {
            // Opens its own base key instead of the cached one, so the using block can dispose it
            // without affecting the cache.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
            {
                using (RegistryKey subKey = baseKey.OpenSubKey(registrySubKey))
                {
                    if (subKey == null)
                    {
                        baseKey.CreateSubKey(registrySubKey).Dispose();
                    }
                }
            }

        }

        private static List<RegistryKey> OpenBaseKeyList(RegistryHive hive, bool force32Bit = false)
        {
            List<RegistryKey> result = new List<RegistryKey>();
            if (Environment.Is64BitOperatingSystem && !force32Bit)
            {
                RegistryKey view64Bit = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
                result.Add(view64Bit);
            }

            RegistryKey view32bit = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
            result.Add(view32bit);

            return result;
        }
    }
}

/*
 * Extends registry reading with checks for whether a key or a value of a given kind exists, with
 * the value returned through an out parameter, and with key creation and string writes.
 */
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// Checks, creates and writes registry keys and values.
    /// </summary>
    public interface IRegistry : IBaseRegistry
    {
        bool DoesKeyExist(RegistryHive hive, string key);
        bool DoesValueExist(RegistryHive hive, string subkey, string valueName, RegistryValueKind valueKind, out object value);
        void CreateKeyIfNotExist(RegistryHive hive, string registrySubKey);
        void SetStringValue(RegistryHive hive, string subkey, string valueName, string valueData);
    }
}

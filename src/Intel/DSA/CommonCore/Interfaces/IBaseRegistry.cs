using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// Reads registry values.
    /// </summary>
    public interface IBaseRegistry
    {
        string GetStringValue(RegistryHive hive, string subkey, string valueName);
    }
}

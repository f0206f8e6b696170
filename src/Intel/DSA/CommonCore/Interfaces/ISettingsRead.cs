using Intel.DSA.CommonCore.Enums;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// Reads the product settings.
    /// </summary>
    public interface ISettingsRead
    {
        SourceEnvironment GetSourceEnvironment();
    }
}

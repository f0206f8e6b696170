using System.Reflection;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// Tells whether the running build is a beta, dev or production build.
    /// </summary>
    public interface IBuildKind
    {
        void SetAssembly(Assembly assembly);
        bool IsBetaBuild();
        bool IsDevBuild();
        bool IsProdBuild();
    }
}

/*
 * Classifies the running build as beta, dev or production from the four-part version of an
 * assembly, which is the entry assembly unless SetAssembly replaces it. Every public check reads
 * the version again at call time. A build is production exactly when neither the dev check nor the
 * beta check matches.
 */
namespace Intel.DSA.CommonCore.Controllers
{
    using System.Reflection;

    using Intel.DSA.CommonCore.Interfaces;

    public class BuildKindController : IBuildKind
    {
        public void SetAssembly(Assembly assembly)
        {
            _assembly = assembly;
        }

        public bool IsBetaBuild()
        {
            // A null assembly or name gives a null version, which matches no listed beta string,
            // so the result is false.
            return IsBetaBuild(_assembly?.GetName()?.Version);
        }

        public bool IsDevBuild()
        {
            return IsDevBuild(_assembly?.GetName()?.Version);
        }

        public bool IsProdBuild()
        {
            return !IsDevBuild() && !IsBetaBuild();
        }

        public BuildKindController()
        {
            SetAssembly(Assembly.GetEntryAssembly());
        }

        private static bool IsBetaBuild(System.Version version)
        {
            // Version.ToString() prints only the components that were set, so a three-part 24.2.19
            // gives "24.2.19" and matches none of the four-part strings below.
            var versionStr = version?.ToString();

            if (versionStr == "24.2.19.1")
            {
                return true;
            }

            if (versionStr == "24.2.19.2")
            {
                return true;
            }

            if (versionStr == "24.2.19.3")
            {
                return true;
            }

            if (versionStr == "24.2.19.4")
            {
                return true;
            }            

            return false;
        }

        private static bool IsDevBuild(System.Version version)
        {
            return false;
        }

        private Assembly _assembly;
    }
}

using System.Reflection;
using EngineStandIn;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace UnitTests
{
    /// <summary>
    /// Does the engine host's part: wraps the stand-in in BootstrapperCore's Engine and hands it to
    /// an application, as the host does before Run. Engine callbacks are raised through the
    /// application's IBootstrapperApplication side, as the engine raises them.
    /// </summary>
    public class EngineHost : BootstrapperApplication
    {
        public EngineHost()
        {
            var engine = typeof(Engine).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(IBootstrapperEngine) }, null)
                .Invoke(new object[] { StandIn });
            typeof(BootstrapperApplication).GetProperty(nameof(Engine)).SetValue(this, engine);
        }

        public StandInEngine StandIn { get; } = new StandInEngine();

        public IBootstrapperApplication Callbacks => this;

        protected override void Run()
        {
        }
    }
}

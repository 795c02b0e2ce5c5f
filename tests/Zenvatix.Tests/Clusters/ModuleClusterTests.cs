using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Zenvatix.Matter.Control;
using Zenvatix.Matter.Control.Clusters.ColourControl;
using Zenvatix.Matter.Control.Clusters.DoorLock;
using Zenvatix.Matter.Control.Clusters.RvcOperationalState;
using Zenvatix.Matter.Control.Clusters.RvcRunMode;
using Zenvatix.Matter.Control.Clusters.ServiceArea;
using Zenvatix.Tests.Control;
using static Zenvatix.Tests.Control.ControlFixture;

namespace Zenvatix.Tests.Clusters
{
    /// <summary>
    /// The cluster objects behind the SIMPL+ modules on the stand-in's endpoints, registered by ControlFixture before Init.
    /// </summary>
    public sealed class ModuleClusters
    {
        public readonly ColourControlCluster Colour = Init(new ColourControlCluster(), 3);
        public readonly DoorLockCluster Lock = Init(new DoorLockCluster(), 4);
        public readonly RvcOperationalStateCluster State = Init(new RvcOperationalStateCluster(), 5);
        public readonly RvcRunModeCluster RunMode = Init(new RvcRunModeCluster(), 5);
        public readonly ServiceAreaCluster Areas = Init(new ServiceAreaCluster(), 5);
    }

    [Collection("Control")]
    public class ModuleClusterTests
    {
        private readonly ControlFixture _f;
        private readonly ModuleClusters _c;
        private readonly ConcurrentDictionary<string, ConcurrentQueue<ushort>> _seen = new ConcurrentDictionary<string, ConcurrentQueue<ushort>>();

        public ModuleClusterTests(ControlFixture fixture)
        {
            _f = fixture;
            _c = fixture.Modules;
        }

        private IntDisplayDelegate Record(string name) => v => _seen.GetOrAdd(name, _ => new ConcurrentQueue<ushort>()).Enqueue(v);

        private Task<bool> Seen(string name, ushort value) => ControlFixture.Until(() => _seen.TryGetValue(name, out var q) && q.LastOrDefault() == value);

        [Fact]
        public async Task SelectedAreasReachTheVacuumAsSelectedAndTheCurrentAreaComesBack()
        {
            string result = null;
            _c.Areas.CommandResultCallback = s => result = s;
            _c.Areas.CurrentAreaCallback = Record("area");
            _c.Areas.AddArea(2);
            _c.Areas.SelectAreasAsync();
            Assert.True(await _f.OnDevice(5, "serviceArea", "selectedAreas", "[2]"));
            Assert.True(await ControlFixture.Until(() => result == "Service areas selected: Success"));
            _f.Device.Set(5, "serviceArea", "currentArea", 3);
            Assert.True(await Seen("area", 3));
        }
    }
}

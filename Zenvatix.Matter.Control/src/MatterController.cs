using Zenvatix.Matter.Control;
using Zenvatix.Matter.Core.Utilities;

namespace Zenvatix.Matter.Control
{
	public class MatterController
	{
		private readonly MatterHub _hub = new MatterHub();

		public async void Init()
		{
			Zenvatix.Matter.Core.Fabric.FabricManager.SetDevicesFilePath(midaLio.FabricFiles.PathOf(""));

			Zenvatix.Matter.Core.Fabric.FabricManager.GetCoreCertificates();

			await _hub.ResumeAndSubscribeAllDevicesAsync();

			_hub.StartReaper();
		}
	}
}

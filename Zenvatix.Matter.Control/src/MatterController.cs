using Zenvatix.Matter.Control;
using Zenvatix.Matter.Core.Utilities;

namespace Zenvatix.Matter.Control
{
	public class MatterController
	{
		private readonly MatterHub _hub = new MatterHub();

		public async void Init()
		{
			// Nothing awaits this method, so a failure is logged here rather than thrown where it would end the process.
			try
			{
				Zenvatix.Matter.Core.Fabric.FabricManager.SetDevicesFilePath(midaLio.FabricFiles.PathOf(""));

				Zenvatix.Matter.Core.Fabric.FabricManager.GetCoreCertificates();

				await _hub.ResumeAndSubscribeAllDevicesAsync();

				_hub.StartReaper();
			}
			catch (System.Exception ex)
			{
				Zenvatix.Matter.Shared.Logger.Error(nameof(MatterController), nameof(Init), "Start-up failed: " + ex.Message);
			}
		}
	}
}

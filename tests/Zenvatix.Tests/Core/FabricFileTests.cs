/*
 * Exports a fabric holding one renamed device, points FabricManager at an empty folder, imports
 * the backup there, and checks that the certificates, the IPK and the device name all come back. A
 * second import is then refused while the first still awaits a restart. Because FabricManager's
 * folder and import flag are static, the finally block clears the private flag by reflection,
 * restores the folder and deletes both folders.
 */
using System.IO;
using System.Reflection;
using Xunit;
using Zenvatix.Matter.Core.Commissioning;
using Zenvatix.Matter.Core.Commissioning.OperationalCredentials;
using Zenvatix.Matter.Core.Fabric;
using Zenvatix.Tests.Control;

namespace Zenvatix.Tests.Core
{
    /// <summary>
    /// FabricManager's folders and import flag are process-wide: these run alone and put them back.
    /// </summary>
    public class FabricFileTests
    {
        [Fact]
        public void AnExportImportedIntoAnEmptyFolderGivesBackTheSameFabric()
        {
            // dir is the folder to restore; from is a fresh fabric folder, and to is a sibling
            // path that starts empty.
            string dir = FabricManager.DataDirectory, from = ControlFixture.NewFabric(), to = from + "-import";
            try
            {
                FabricManager.SaveCommissionedDevice(new CommissionedDevice { NodeId = 41, FriendlyName = "a" });
                Assert.Equal(DeviceFileResult.Updated, FabricManager.RenameCommissionedDevice(41, "Hall"));
                FabricBackup backup = FabricManager.ExportFabric();
                byte[] ipk = CoreNodeCertificate.IPK;
                // The key must differ from the zeroed array set below, or the reload check could
                // pass without reading anything.
                Assert.NotEqual(new byte[16], ipk);

                FabricManager.SetDataDirectory(to);
                Assert.Equal(FabricImportResult.Imported, FabricManager.ImportFabric(backup, out _));
                FabricBackup imported = FabricManager.ExportFabric();
                Assert.Equal(backup.RootCertificate, imported.RootCertificate);
                Assert.Equal(backup.CoreNodeCertificate, imported.CoreNodeCertificate);
                CoreNodeCertificate.IPK = new byte[16]; // as after a restart
                // After the IPK is zeroed, loading the certificates from the imported folder has
                // to bring back the exported key.
                FabricManager.GetCoreCertificates();
                Assert.Equal(ipk, CoreNodeCertificate.IPK);
                Assert.Equal("Hall", Assert.Single(FabricManager.LoadCommissionedDevices(), d => d.NodeId == 41).FriendlyName);
                // A completed import sets the awaiting-restart flag, so the same backup is now
                // refused.
                Assert.Equal(FabricImportResult.AlreadyPending, FabricManager.ImportFabric(backup, out _));
            }
            finally
            {
                // Cleared by a restart in the module; here the next tests need writes again.
                typeof(FabricManager).GetField("_importAwaitingRestart", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
                FabricManager.SetDataDirectory(dir);
                Directory.Delete(from, true);
                Directory.Delete(to, true);
            }
        }
    }
}

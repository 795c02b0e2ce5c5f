namespace Zenvatix.Matter.Core.Fabric
{
    /// <summary>
    /// A fabric as exported: the root certificate, the controller's node certificate (each with its private key)
    /// and the commissioned devices, each as the text of its file.
    /// </summary>
    public class FabricBackup
    {
        public string RootCertificate { get; }
        public string CoreNodeCertificate { get; }
        public string CommissionedDevices { get; }

        public FabricBackup(string rootCertificate, string coreNodeCertificate, string commissionedDevices)
        {
            RootCertificate = rootCertificate;
            CoreNodeCertificate = coreNodeCertificate;
            CommissionedDevices = commissionedDevices;
        }
    }
}

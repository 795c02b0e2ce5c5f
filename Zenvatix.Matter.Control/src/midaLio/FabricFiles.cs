using System.IO;
using Zenvatix.Matter.Core.Fabric;

namespace midaLio
{
    internal static class FabricFiles
    {
        /// <summary>
        /// Path of a file in the fabric's data folder; a blank name gives the devices file.
        /// </summary>
        internal static string PathOf(string name)
        {
            return string.IsNullOrEmpty(name) ? FabricManager.DevicesFilePath : Path.Combine(FabricManager.DataDirectory, name);
        }
    }
}

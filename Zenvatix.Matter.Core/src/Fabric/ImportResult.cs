namespace Zenvatix.Matter.Core.Fabric
{
    /// <summary>Outcome of exchanging device files between locations.</summary>
    public enum DeviceFileResult
    {
        /// <summary>The file was imported or exported successfully.</summary>
        Updated,
        /// <summary>No device file exists at the destination.</summary>
        NotFound,
        /// <summary>The file could not be read, written, or decompressed.</summary>
        Failed
    }

    /// <summary>Outcome of importing a pending commissioning file.</summary>
    public enum FabricImportResult
    {
        /// <summary>The file was validated and committed (plus the promised device file, if any).</summary>
        Imported,
        /// <summary>The file did not describe this fabric.</summary>
        Invalid,
        /// <summary>A pending commissioning is already in progress.</summary>
        AlreadyPending,
        /// <summary>The file was malformed or could not be read.</summary>
        Failed
    }
}

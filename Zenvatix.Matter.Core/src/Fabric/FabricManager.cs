/*
 * Keeps a fabric's certificates and its list of commissioned devices in one data folder, and puts
 * every access to the devices file behind a single lock. GetCoreCertificates loads the
 * certificates, or creates them once. Each device method reads the whole file through
 * TryReadDevicesLocked, changes the list in memory and writes it all back through
 * WriteDevicesLocked, which stages a .tmp file and swaps it in. The file may be a bare JSON array
 * of devices or a ConfigFile object with a Devices array, and the object form is written back with
 * its other settings intact. ExportFabric and ImportFabric move all three files as raw text, and
 * an import sets a flag that makes every later device write fail until the process starts again.
 */
using Zenvatix.Matter.Core.Commissioning;
using Zenvatix.Matter.Core.Commissioning.OperationalCredentials;
using Zenvatix.Matter.Shared;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;

namespace Zenvatix.Matter.Core.Fabric
{
    /// <summary>
    /// All state is static, so every caller in the process shares one data folder, one devices file
    /// path and one import flag.
    /// </summary>
    public static class FabricManager
    {
        /// <summary>
        /// Module tag passed as the first argument of every Logger call here.
        /// </summary>
        private const string MOD = "Matter/FabricManager";

        /// <summary>
        /// The three file names are combined with the current data directory every time a path is
        /// asked for, so a later SetDataDirectory moves all of them at once; only the devices file
        /// can be pointed elsewhere, by SetDevicesFilePath.
        /// </summary>
        private const string DEVICES_FILE_NAME = "CommissionedDevices.json";
        private const string ROOT_CERT_FILE_NAME = "RootCertificate.txt";
        private const string CORE_CERT_FILE_NAME = "CoreNodeCertificate.txt";

        /// <summary>
        /// Held around every read and write of the devices file, around changes to the path fields
        /// and around the import flag; methods whose names end in Locked do not take it themselves
        /// and must only be called while it is held.
        /// </summary>
        private static readonly object _devicesFileLock = new object();

        // The JSON is indented and explicit about everything, so the file is something engineers can read and edit by hand,
        // and every write goes through a temporary file that is moved into place, so a crash in the middle of a write can
        // no longer leave behind a truncated file. The file contains secrets and must be protected.
        private static readonly JsonSerializerSettings _devicesFileSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Include,
            DateParseHandling = DateParseHandling.None
        };

        // The folder all the files for the fabric live in, unless SetDataDirectory points somewhere else.
        public static string DefaultDataDirectory
        {
            get
            {
                // Recomputed on each get from the current user's local application data folder
                // plus two fixed subfolders; nothing is created on disk here.
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Zenvatix", "Zenvatix Commissioning Tool");
            }
        }

        /// <summary>
        /// Taken from DefaultDataDirectory when the type is initialised and replaced only by
        /// SetDataDirectory, which stores it as a full path.
        /// </summary>
        private static string _dataDir = DefaultDataDirectory;

        // A full path for the commissioned devices file. When left null the file sits next to the certificates and private
        // keys in the data folder (<DataDirectory>\CommissionedDevices.json).
        private static string _devicesFilePathOverride;

        /// <summary>
        /// Set true by ImportFabric after a full or partial swap of the fabric files and never
        /// cleared in this class, so it lasts for the life of the process; WriteDevicesLocked
        /// checks it before touching the disk.
        /// </summary>
        private static bool _importAwaitingRestart;

        public static string DataDirectory
        {
            get { return _dataDir; }
        }

        public static string DevicesFilePath
        {
            get
            {
                // A null, empty or whitespace override falls back to the data folder, so data
                // directory D with no override gives D plus CommissionedDevices.json; the path is
                // rebuilt on every access.
                return string.IsNullOrWhiteSpace(_devicesFilePathOverride)
                    ? Path.Combine(_dataDir, DEVICES_FILE_NAME)
                    : _devicesFilePathOverride;
            }
        }

        public static void SetDevicesFilePath(string devicesFilePath)
        {
            lock (_devicesFileLock)
            {
                // Whitespace counts as no path and clears the override; unlike SetDataDirectory, a
                // given path is stored as written, without being made absolute.
                if (string.IsNullOrWhiteSpace(devicesFilePath))
                {
                    _devicesFilePathOverride = null;
                    Logger.Debug(MOD, "SetDevicesFilePath", "Commissioned devices file back to the default under {0}", _dataDir);
                    return;
                }

                _devicesFilePathOverride = devicesFilePath;
                Logger.Info(MOD, "SetDevicesFilePath", "Commissioned devices file is {0}", _devicesFilePathOverride);
            }
        }

        private static string RootCertPath { get { return Path.Combine(_dataDir, ROOT_CERT_FILE_NAME); } }
        private static string CoreCertPath { get { return Path.Combine(_dataDir, CORE_CERT_FILE_NAME); } }

        public static void SetDataDirectory(string dataDirectory)
        {
            // A blank argument is ignored; it is not treated as a reset to the default folder.
            if (string.IsNullOrWhiteSpace(dataDirectory))
            {
                Logger.Debug(MOD, "SetDataDirectory", "No data directory supplied, keeping {0}", _dataDir);
                return;
            }

            lock (_devicesFileLock)
            {
                try
                {
                    // GetFullPath resolves a relative path against the current directory and
                    // throws on malformed input, in which case the old folder stays; files already
                    // in the old folder are not moved.
                    _dataDir = Path.GetFullPath(dataDirectory);
                    Logger.Info(MOD, "SetDataDirectory", "Fabric data directory is {0}", _dataDir);
                }
                catch (Exception ex)
                {
                    Logger.Error(MOD, "SetDataDirectory", "'{0}' is not a usable path, keeping {1}: {2}", dataDirectory, _dataDir, ex.Message);
                }
            }
        }

        /// <summary>
        /// Each of the two files is decided on its own: if it exists it is loaded, and if not it is
        /// created and written at once with its private key (the node's with the IPK), so the next
        /// start loads the same identity. The root is handled before the node certificate, and the
        /// devices lock is not taken.
        /// </summary>
        public static void GetCoreCertificates()
        {
            string rootPath = RootCertPath;
            string corePath = CoreCertPath;

            if (File.Exists(rootPath))
            {
                Logger.Debug(MOD, "GetCoreCertificates", "Loading RootCertificate from file...");
                RootCertificate.LoadRootCertificate(rootPath);
            }
            else
            {
                Logger.Debug(MOD, "GetCoreCertificates", "Creating and saving new RootCertificate...");
                RootCertificate.CreateCertificate();
                SaveCertificateToFile(RootCertificate.RootCert, RootCertificate.RootCertKeyPair, rootPath);
            }

            if (File.Exists(corePath))
            {
                Logger.Debug(MOD, "GetCoreCertificates", "Loading CoreNodeCertificate from file...");
                CoreNodeCertificate.LoadCoreCertificate(corePath);
            }
            else
            {
                Logger.Debug(MOD, "GetCoreCertificates", "Creating and saving new CoreNodeCertificate...");
                CoreNodeCertificate.CreateCertificate();
                SaveCertificateToFile(CoreNodeCertificate.CoreNodeCert, CoreNodeCertificate.CoreNodeKeys, corePath, CoreNodeCertificate.IPK);
            }
        }

        public static List<CommissionedDevice> LoadCommissionedDevices()
        {
            lock (_devicesFileLock)
            {
                // A missing or blank file counts as a successful read of an empty list, so only a
                // read or parse failure lands here; the empty list returned then is never written
                // anywhere.
                if (!TryReadDevicesLocked(out List<CommissionedDevice> devices, out _))
                {
                    // A file that could not be read is reported as such (and left untouched on disk) rather than disguised
                    // as a fresh, empty fabric - a later save must not be able to overwrite it.
                    Logger.Error(MOD, "LoadCommissionedDevices", "Could not read {0}. No commissioned devices are available and the file will not be modified.", DevicesFilePath);
                    return new List<CommissionedDevice>();
                }

                // Node ids already in use must not be handed out again.
                RaiseNodeIdWatermarkLocked(devices);

                Logger.Info(MOD, "LoadCommissionedDevices", "Loaded {0} commissioned device(s) from {1}", devices.Count, DevicesFilePath);
                foreach (CommissionedDevice device in devices)
                {
                    Logger.Debug(MOD, "LoadCommissionedDevices", "Node {0}: {1} at {2}", device.NodeId, device.FriendlyName, device.IpAddress);
                }

                return devices;
            }
        }

        /// <summary>
        /// The whole config file - the commissioned devices and the rest of the module's settings. Null when there is
        /// no file yet or it cannot be read; the caller decides what an absence means.
        /// </summary>
        public static ConfigFile LoadConfigFile()
        {
            lock (_devicesFileLock)
            {
                // The wrapper is set only when the file holds a JSON object, so a missing file, a
                // blank file or a bare array all read successfully yet return null here, the same
                // value a read failure gives.
                if (!TryReadDevicesLocked(out _, out ConfigFile configFile))
                {
                    Logger.Warning(MOD, "LoadConfigFile", "Could not read {0}.", DevicesFilePath);
                    return null;
                }

                return configFile;
            }
        }

        public static void LoadAndDisplayCommissionedDevices()
        {
            // Only loads: the node id update happens in LoadCommissionedDevices, the listing goes
            // to the log, and the returned list is dropped.
            LoadCommissionedDevices();
        }

        public static bool SaveCommissionedDevice(CommissionedDevice device)
        {
            // A null device is refused before the lock is taken, and nothing is written.
            if (device == null)
            {
                return false;
            }

            lock (_devicesFileLock)
            {
                // The file is read again first, so the new list starts from what is on disk now
                // and not from an earlier load.
                if (!TryReadDevicesLocked(out List<CommissionedDevice> devices, out ConfigFile configFile))
                {
                    Logger.Error(MOD, "SaveCommissionedDevice", "Refusing to write {0}: the existing file could not be read, and overwriting it would lose the devices already in it.", DevicesFilePath);
                    return false;
                }

                // A node is keyed by its node id. Saving one that is already there replaces it in place rather than adding a
                // second entry.
                int existing = devices.FindIndex(d => d.NodeId == device.NodeId);
                // With nodes 5, 12 and 9 on disk, saving node 12 overwrites index 1 and keeps the
                // order, while saving node 20 appends it as the fourth entry.
                if (existing >= 0)
                {
                    devices[existing] = device;
                }
                else
                {
                    devices.Add(device);
                }

                // A write refused because an import is waiting for a restart also ends here, and
                // the watermark is not raised.
                if (!WriteDevicesLocked(devices, configFile))
                {
                    return false;
                }

                // The watermark is raised only after the file has been written, so a failed save
                // leaves NocBuilder as it was.
                RaiseNodeIdWatermarkLocked(devices);

                Logger.Info(MOD, "SaveCommissionedDevice", "Saved node {0} ({1}) to {2}", device.NodeId, device.FriendlyName, DevicesFilePath);
                return true;
            }
        }

        /// <summary>
        /// Changes the name a node shows under, and writes the whole fabric back so the rename survives a restart.
        /// </summary>
        public static DeviceFileResult RenameCommissionedDevice(ulong nodeId, string friendlyName)
        {
            lock (_devicesFileLock)
            {
                if (!TryReadDevicesLocked(out List<CommissionedDevice> devices, out ConfigFile configFile))
                {
                    Logger.Error(MOD, "RenameCommissionedDevice", "Refusing to write {0}: the existing file could not be read.", DevicesFilePath);
                    return DeviceFileResult.Failed;
                }

                // Find returns the first match, and it is a reference into the list, so setting
                // its name below changes what WriteDevicesLocked serializes.
                CommissionedDevice device = devices.Find(d => d.NodeId == nodeId);
                if (device == null)
                {
                    return DeviceFileResult.NotFound;
                }

                // The name is not checked: null or empty is stored as given, and a null is written
                // out as a JSON null because nulls are included.
                device.FriendlyName = friendlyName;
                if (!WriteDevicesLocked(devices, configFile))
                {
                    return DeviceFileResult.Failed;
                }

                Logger.Info(MOD, "RenameCommissionedDevice", "Node {0} is now called {1}", nodeId, friendlyName);
                return DeviceFileResult.Updated;
            }
        }

        /// <summary>
        /// Removes a node from the fabric, and writes the whole fabric back so the removal survives a restart.
        /// </summary>
        public static DeviceFileResult RemoveCommissionedDevice(ulong nodeId)
        {
            lock (_devicesFileLock)
            {
                if (!TryReadDevicesLocked(out List<CommissionedDevice> devices, out ConfigFile configFile))
                {
                    Logger.Error(MOD, "RemoveCommissionedDevice", "Refusing to write {0}: the existing file could not be read.", DevicesFilePath);
                    return DeviceFileResult.Failed;
                }

                // RemoveAll drops every entry with this id, so a file edited by hand to hold the
                // same node twice loses both.
                int removed = devices.RemoveAll(d => d.NodeId == nodeId);
                // NotFound leaves the file untouched; no write happens.
                if (removed == 0)
                {
                    return DeviceFileResult.NotFound;
                }

                if (!WriteDevicesLocked(devices, configFile))
                {
                    return DeviceFileResult.Failed;
                }

                Logger.Info(MOD, "RemoveCommissionedDevice", "Removed node {0} from {1}.", nodeId, DevicesFilePath);
                return DeviceFileResult.Updated;
            }
        }

        /// <summary>
        /// Finds the device whose stored shared secret matches byte for byte and replaces its
        /// resumption id. No match, a null secret or an unreadable file all end without a write,
        /// and the caller is not told which one happened.
        /// </summary>
        public static void UpdateResumptionIdBySharedSecret(byte[] sharedSecret, byte[] newResumptionId)
        {
            lock (_devicesFileLock)
            {
                if (!TryReadDevicesLocked(out List<CommissionedDevice> devices, out ConfigFile configFile))
                {
                    Logger.Warning(MOD, "UpdateResumptionIdBySharedSecret", "Could not read {0}.", DevicesFilePath);
                    return;
                }

                // SequenceEqual compares contents, so a separate array holding the same bytes
                // matches; only the first matching device is updated.
                var device = devices.Find(d => d.SharedSecret != null && sharedSecret != null && d.SharedSecret.SequenceEqual(sharedSecret));
                if (device == null)
                {
                    return;
                }

                device.ResumptionId = newResumptionId;
                WriteDevicesLocked(devices, configFile);
            }
        }

        /// <summary>
        /// Reads the file again on every call instead of using a cached list; an unreadable file
        /// and no match both give null.
        /// </summary>
        public static CommissionedDevice GetDeviceByIp(IPAddress ip)
        {
            lock (_devicesFileLock)
            {
                if (!TryReadDevicesLocked(out List<CommissionedDevice> devices, out _))
                {
                    return null;
                }

                // Compare the actual IP values rather than their textual form.
                return devices.FirstOrDefault(d => d.IpAddress != null && d.IpAddress.Equals(ip));
            }
        }

        /// <summary>
        /// Reads the commissioned devices file. A missing file is an empty fabric - this module's first start legitimately
        /// looks for one - but a file that is there and cannot be read is not: it reports <c>false</c>, so the caller can
        /// tell the difference and does not write back over a perfectly recoverable file.
        ///
        /// The file may also be the module-level config, which additionally holds the module's settings: that is the
        /// same JSON object with a <c>Devices</c> array in it, and the whole object is handed back through
        /// <paramref name="wrapper"/> so the caller can write the settings back unchanged.
        /// </summary>
        private static bool TryReadDevicesLocked(out List<CommissionedDevice> devices, out ConfigFile wrapper)
        {
            // Both outs are set before any exit, so callers get a non-null list even when the read
            // fails.
            devices = new List<CommissionedDevice>();
            wrapper = null;

            string filePath = DevicesFilePath;
            // A file that does not exist counts as an empty fabric and reads as success.
            if (!File.Exists(filePath))
            {
                Logger.Debug(MOD, "TryReadDevicesLocked", "No commissioned devices file at {0} yet.", filePath);
                return true;
            }

            try
            {
                // Exceptions from reading the file and from JSON parsing inside TryParseDevices
                // both end in the catch below and report false.
                string json = File.ReadAllText(filePath);
                return TryParseDevices(json, out devices, out wrapper);
            }
            catch (Exception ex)
            {
                Logger.Error(MOD, "TryReadDevicesLocked", "Failed to read {0}: {1}", filePath, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Shared by the file reader and TryValidateBackup, so an imported devices text is accepted
        /// under exactly the same rules as the file on disk. Deserialization errors are not caught
        /// here; the callers catch them.
        /// </summary>
        private static bool TryParseDevices(string json, out List<CommissionedDevice> devices, out ConfigFile wrapper)
        {
            devices = new List<CommissionedDevice>();
            wrapper = null;

            if (string.IsNullOrWhiteSpace(json))
            {
                // An empty file is an empty fabric, but there is nothing to hand back through wrapper if it is the config file.
                return true;
            }

            // The first non-whitespace character picks the form: '{' means a ConfigFile object
            // whose Devices array is read, and anything else is read as a bare JSON array. For
            // example, {"Devices":[]} gives an empty list plus a wrapper, while [] gives an empty
            // list and no wrapper.
            if (json.TrimStart().StartsWith("{", StringComparison.Ordinal))
            {
                ConfigFile file = JsonConvert.DeserializeObject<ConfigFile>(json, _devicesFileSettings);
                if (file == null)
                {
                    return false;
                }

                wrapper = file;
                // An object with no Devices array still reads as an empty fabric, and the wrapper
                // is kept so that a later write adds the array to it.
                devices = file.Devices ?? new List<CommissionedDevice>();
                return true;
            }

            List<CommissionedDevice> legacyList = JsonConvert.DeserializeObject<List<CommissionedDevice>>(json, _devicesFileSettings);
            // Text such as the JSON literal null deserializes to null and counts as unreadable,
            // not as empty.
            if (legacyList == null)
            {
                return false;
            }

            devices = legacyList;
            return true;
        }

        /// <summary>
        /// Writes the fabric back, going through a temporary file that is moved into place, so a crash while writing cannot
        /// leave behind a truncated devices file - and with it every commissioned device - as happens with a straight write.
        /// </summary>
        private static bool WriteDevicesLocked(List<CommissionedDevice> devices, ConfigFile wrapper)
        {
            string filePath = DevicesFilePath;
            // ImportFabric stages the devices file under this same .tmp name; both run under the
            // lock, so they never use it at the same time.
            string tempPath = filePath + ".tmp";

            // Checked before any disk access, so while an import is waiting for a restart no temp
            // file is created either.
            if (_importAwaitingRestart)
            {
                Logger.Warning(MOD, "WriteDevicesLocked",
                    "A fabric import is waiting for a restart, so {0} is not being changed.", filePath);
                return false;
            }

            try
            {
                string directory = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    // CreateDirectory does nothing when the folder already exists; it covers a
                    // first save into a new data folder, or an override path whose folder is
                    // missing.
                    Directory.CreateDirectory(directory);
                }

                // Keep the module-level config intact when the devices list came from it.
                object toWrite = devices;
                // The wrapper's Devices is replaced with the edited list, so the object passed in
                // is changed as well as the file.
                if (wrapper != null)
                {
                    wrapper.Devices = devices;
                    toWrite = wrapper;
                }

                // The whole list is serialized into the temp file first; if this throws, the real
                // file has not been touched.
                File.WriteAllText(tempPath, JsonConvert.SerializeObject(toWrite, _devicesFileSettings));

                // File.Replace needs an existing destination, so the first save of a new file is a
                // plain Move instead. The null backup name keeps no .bak for ordinary saves,
                // unlike ReplaceKeepingBackup during an import.
                if (File.Exists(filePath))
                {
                    try
                    {
                        // Replace swaps the new file in over the old one.
                        File.Replace(tempPath, filePath, null);
                    }
                    catch (IOException)
                    {
                        // ReplaceFile is NTFS-only; elsewhere fall back to copying the file into place.
                        File.Copy(tempPath, filePath, true);
                        // The temp file is deleted only after the copy succeeds; if the copy
                        // throws, the catch below removes it.
                        File.Delete(tempPath);
                    }
                }
                else
                {
                    File.Move(tempPath, filePath);
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(MOD, "WriteDevicesLocked", "Failed to write {0}: {1}", filePath, ex.Message);
                try
                {
                    // A temp file left by a failed write is removed so the next write starts
                    // clean; failing to remove it is only logged, and the method still returns
                    // false.
                    if (File.Exists(tempPath))
                    {
                        File.Delete(tempPath);
                    }
                }
                catch (Exception cleanupEx)
                {
                    Logger.Debug(MOD, "WriteDevicesLocked", "Could not remove {0}: {1}", tempPath, cleanupEx.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Node ids already commissioned must never be handed out again. If the loaded devices reach higher than what
        /// NocBuilder already handed out, raise its watermark to match.
        /// </summary>
        private static void RaiseNodeIdWatermarkLocked(List<CommissionedDevice> devices)
        {
            // Nodes 3, 7 and 5 give 7: if NocBuilder.LatestNodeId is 4, then 7 is passed to
            // UpdateNodeId, and if it is 9, nothing changes.
            ulong highestNodeId = 0;
            foreach (CommissionedDevice device in devices)
            {
                if (device.NodeId > highestNodeId)
                {
                    highestNodeId = device.NodeId;
                }
            }

            if (highestNodeId > NocBuilder.LatestNodeId)
            {
                NocBuilder.UpdateNodeId(highestNodeId);
            }
        }

        /// <summary>
        /// True when a fabric import has been done and the module has not been restarted since. The devices file is not
        /// written until then.
        /// </summary>
        public static bool ImportAwaitingRestart
        {
            // Read under the lock so that it agrees with what WriteDevicesLocked and ImportFabric
            // see.
            get { lock (_devicesFileLock) { return _importAwaitingRestart; } }
        }

        /// <summary>
        /// Reads the certificates and the commissioned devices into a backup. Null when there is no fabric yet or it
        /// cannot be read.
        /// </summary>
        public static FabricBackup ExportFabric()
        {
            lock (_devicesFileLock)
            {
                try
                {
                    if (!File.Exists(RootCertPath) || !File.Exists(CoreCertPath))
                    {
                        // The fabric is only worth exporting once the certificates exist.
                        Logger.Error(MOD, "ExportFabric", "There is no fabric to export in {0} yet.", _dataDir);
                        return null;
                    }

                    // A missing devices file exports as the text [], which TryParseDevices reads
                    // back as an empty fabric on import. The file is copied as raw text, so a
                    // ConfigFile object travels in the backup with its other settings.
                    string devices = File.Exists(DevicesFilePath) ? File.ReadAllText(DevicesFilePath) : "[]";

                    // The three files are read one after another under the lock, so no device
                    // write from this class can change the devices file between them; each
                    // certificate text includes its private key.
                    return new FabricBackup(File.ReadAllText(RootCertPath), File.ReadAllText(CoreCertPath), devices);
                }
                catch (Exception ex)
                {
                    Logger.Error(MOD, "ExportFabric", "Could not read the fabric from {0}: {1}", _dataDir, ex.Message);
                    return null;
                }
            }
        }

        public static FabricImportResult ImportFabric(FabricBackup backup, out string error)
        {
            error = null;

            // Validation runs before the lock is taken, since it touches only the backup itself;
            // an invalid backup never reaches the disk and never sets the flag.
            if (!TryValidateBackup(backup, out error))
            {
                return FabricImportResult.Invalid;
            }

            lock (_devicesFileLock)
            {
                // A second import while one is still waiting for a restart would throw away the .bak of the first one, which
                // is the only way back.
                if (_importAwaitingRestart)
                {
                    error = "An import is already waiting for the module to restart.";
                    return FabricImportResult.AlreadyPending;
                }

                // Stage all three first, so a full disk or a read-only folder leaves the fabric exactly as it was.
                string[] targets = { RootCertPath, CoreCertPath, DevicesFilePath };
                // Each content lines up by index with its target: root, node, then devices. The
                // devices text is written exactly as received, without being serialized again.
                string[] contents = { backup.RootCertificate, backup.CoreNodeCertificate, backup.CommissionedDevices };

                try
                {
                    for (int i = 0; i < targets.Length; i++)
                    {
                        // Each target gets a .tmp file beside it; nothing live is overwritten in
                        // this loop.
                        Directory.CreateDirectory(Path.GetDirectoryName(targets[i]));
                        File.WriteAllText(targets[i] + ".tmp", contents[i]);
                    }
                }
                catch (Exception ex)
                {
                    // On a staging failure every .tmp is removed, including those written before
                    // the failure, and the flag stays false, so normal saves carry on.
                    DeleteQuietly(targets.Select(path => path + ".tmp"));
                    error = "The backup could not be written, so nothing has changed.";
                    Logger.Error(MOD, "ImportFabric", "Could not stage the import in {0}: {1}", _dataDir, ex.Message);
                    return FabricImportResult.Failed;
                }

                // The previous files stay recoverable as .bak.
                try
                {
                    foreach (string target in targets)
                    {
                        // The order is root, node, devices; a failure after the first swap leaves
                        // the new root beside the old node certificate and devices, which is why
                        // the catch sets the flag as well.
                        ReplaceKeepingBackup(target + ".tmp", target, target + ".bak");
                    }
                }
                catch (Exception ex)
                {
                    // Part of the fabric is already over the old one. What is there is a recoverable backup, and the
                    // module is kept off the fabric until it is restarted.
                    _importAwaitingRestart = true;
                    error = "The import was only partly written. Restore the .bak files in " + _dataDir + " before restarting.";
                    Logger.Error(MOD, "ImportFabric", "Replacing the fabric in {0} failed part way: {1}", _dataDir, ex.Message);
                    return FabricImportResult.Failed;
                }

                // From here every write to disk would be throwing away one of these fabrics for the other one, so nothing
                // further is written until the module has been restarted and is running the imported fabric.
                _importAwaitingRestart = true;
            }

            // The certificates already loaded into RootCertificate and CoreNodeCertificate are not
            // reloaded here; the new files are read the next time GetCoreCertificates runs.
            Logger.Warning(MOD, "ImportFabric",
                "Imported a fabric into {0}. The previous files are kept as .bak. Restart the module to use it.", _dataDir);

            return FabricImportResult.Imported;
        }

        /// <summary>
        /// Checks that what is being imported is a whole fabric and that its pieces belong together, so a paste that lost
        /// a line, or a backup of somebody else's fabric, never makes it onto disk.
        /// </summary>
        private static bool TryValidateBackup(FabricBackup backup, out string error)
        {
            error = null;

            if (backup == null)
            {
                error = "No backup was supplied.";
                return false;
            }

            // Each certificate text must hold a certificate followed by a private key, the layout
            // that SaveCertificateToFile writes.
            if (!TryReadCertificateWithKey(backup.RootCertificate, out Org.BouncyCastle.X509.X509Certificate rootCert))
            {
                error = "The root certificate is missing, or is not a PEM certificate followed by its private key.";
                return false;
            }

            if (!TryReadCertificateWithKey(backup.CoreNodeCertificate, out Org.BouncyCastle.X509.X509Certificate nodeCert))
            {
                error = "The node certificate is missing, or is not a PEM certificate followed by its private key.";
                return false;
            }

            try
            {
                // Verify throws when the node certificate's signature does not check against the
                // root's public key, so a node certificate issued under another root is rejected
                // here.
                nodeCert.Verify(rootCert.GetPublicKey());
            }
            catch (Exception)
            {
                error = "The node certificate was not issued by the root certificate in the same backup.";
                return false;
            }

            try
            {
                // The devices text goes through the same parser as the file on disk, so whatever
                // is accepted here will also load after the restart.
                if (!TryParseDevices(backup.CommissionedDevices, out List<CommissionedDevice> devices, out _))
                {
                    error = "The commissioned devices could not be read.";
                    return false;
                }

                // A node id of zero is refused, and so is a null entry, which a JSON array can
                // hold as a literal null.
                if (devices.Any(device => device == null || device.NodeId == 0))
                {
                    error = "Every commissioned device needs a node id.";
                    return false;
                }
            }
            catch (Exception ex)
            {
                error = "The commissioned devices could not be read: " + ex.Message;
                return false;
            }

            return true;
        }

        private static bool TryReadCertificateWithKey(string pem, out Org.BouncyCastle.X509.X509Certificate certificate)
        {
            certificate = null;
            if (string.IsNullOrWhiteSpace(pem))
            {
                return false;
            }

            try
            {
                using (var stringReader = new StringReader(pem))
                {
                    var reader = new Org.BouncyCastle.OpenSsl.PemReader(stringReader);

                    // The first PEM object must be a certificate; anything else makes the as-cast
                    // null, and the check below fails.
                    certificate = reader.ReadObject() as Org.BouncyCastle.X509.X509Certificate;

                    // The item after the certificate is its private key (see SaveCertificateToFile), read back either as a
                    // key pair or as the key alone.
                    object key = reader.ReadObject();

                    // ReadObject gives null once the text runs out, so a certificate with no key
                    // after it fails; any objects after the key are not read.
                    return certificate != null
                        && (key is Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair || key is AsymmetricKeyParameter);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void ReplaceKeepingBackup(string tempPath, string path, string backupPath)
        {
            // With no old file there is nothing to keep, so the temp file is moved in and no .bak
            // is made.
            if (!File.Exists(path))
            {
                File.Move(tempPath, path);
                return;
            }

            try
            {
                // Replace puts the staged file in place and moves the old one to backupPath,
                // overwriting any earlier .bak.
                File.Replace(tempPath, path, backupPath);
            }
            catch (IOException)
            {
                // File.Replace is NTFS only; elsewhere keep the old file by hand.
                File.Copy(path, backupPath, true);
                // The old file is copied to the .bak before it is overwritten, so the previous
                // version is kept on this route too.
                File.Copy(tempPath, path, true);
                File.Delete(tempPath);
            }
        }

        private static void DeleteQuietly(IEnumerable<string> paths)
        {
            // Each path is tried on its own; a failure is logged at debug level, and the remaining
            // paths are still attempted.
            foreach (string path in paths)
            {
                try
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug(MOD, "DeleteQuietly", "Could not remove {0}: {1}", path, ex.Message);
                }
            }
        }

        /// <summary>
        /// Writes a default ConfigFile to the given path using Newtonsoft's default settings, not
        /// the devices-file settings, replacing any file already there; errors are logged and not
        /// returned.
        /// </summary>
        public static void CreateNewConfigFile(string filePath)
        {
            try
            {
                var config = new ConfigFile();
                string json = JsonConvert.SerializeObject(config);
                File.WriteAllText(filePath, json);
            }
            catch (Exception ex)
            {
                Logger.Error(MOD, "CreateNewConfigFile", "Error creating new config file at {0}: {1}", filePath, ex.Message);
            }
        }

        /// <summary>
        /// Writes straight to the given path, indented but otherwise with Newtonsoft's defaults;
        /// failures are logged and not thrown, so the caller cannot tell whether the file was
        /// written.
        /// </summary>
        public static void SaveConfigFile(ConfigFile config, string filePath)
        {
            try
            {
                string json = JsonConvert.SerializeObject(config, Formatting.Indented);
                File.WriteAllText(filePath, json);
                Logger.Debug(MOD, "SaveConfigFile", "Wrote the processor config file to {0}", filePath);
            }
            catch (Exception ex)
            {
                Logger.Error(MOD, "SaveConfigFile", "Error saving config file to {0}: {1}", filePath, ex.Message);
            }
        }

        /// <summary>
        /// Writes the certificate and then its private key as two PEM blocks in one file, the order
        /// that TryReadCertificateWithKey expects, then the IPK if one is given; the StreamWriter
        /// replaces any existing file at that path.
        /// </summary>
        static void SaveCertificateToFile(Org.BouncyCastle.X509.X509Certificate cert, AsymmetricCipherKeyPair keyPair, string filePath, byte[] ipk = null)
        {
            // The certificates and their private keys live in the data folder, which is created on the way to the file.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));

            using (var writer = new StreamWriter(filePath))
            {
                // PEM certificate
                var pemWriter = new PemWriter(writer);
                pemWriter.WriteObject(cert);

                // PEM private key
                pemWriter.WriteObject(keyPair.Private);
                if (ipk != null)
                    pemWriter.WriteObject(new Org.BouncyCastle.Utilities.IO.Pem.PemObject("MATTER IPK", ipk));
                writer.Flush();
            }
        }
    }
}

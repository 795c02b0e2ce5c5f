/*
 * Runs the Matter device stand-in (stubs/matter-device/device.mjs, one matter.js node) for a test and
 * talks to it over its line-based control channel on stdin/stdout. Tests run inside the network
 * namespace (.ci/netns-run), so its mDNS never leaves loopback.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

// The stand-ins share loopback, the controller its process-wide state: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Zenvatix.Tests
{
    /// <summary>
    /// A running device stand-in; Dispose stops it and deletes its storage.
    /// </summary>
    public sealed class DeviceStandIn : IDisposable
    {
        public const uint Passcode = 20202021;
        public const ushort Discriminator = 3840;
        public const int Port = 5540;

        private readonly Process _process;
        private readonly string _storage;
        private readonly StringBuilder _log = new StringBuilder();
        private readonly object _lock = new object();

        public DeviceStandIn(int port = Port)
        {
            ListenPort = port;
            _storage = Path.Combine(Path.GetTempPath(), "matter-device-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_storage);
            var info = new ProcessStartInfo("node", new[] { Path.Combine(RepoRoot(), "stubs", "matter-device", "device.mjs"), "--port", port.ToString(), "--storage", _storage })
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            _process = Process.Start(info);
            _process.ErrorDataReceived += (s, e) => { lock (_log) { _log.AppendLine(e.Data); } };
            _process.BeginErrorReadLine();
            try
            {
                string line = ReadLine(60);
                if (line != "READY " + port)
                {
                    _process.WaitForExit(5000);
                    throw new InvalidOperationException("Device stand-in did not start: " + line + Environment.NewLine + _log);
                }
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>UDP port the stand-in listens on.</summary>
        public int ListenPort { get; }

        /// <summary>Sends one control line and returns the one answer line (OK, VALUE json or ERR message).</summary>
        public string Send(string command)
        {
            lock (_lock)
            {
                _process.StandardInput.WriteLine(command);
                _process.StandardInput.Flush();
                return ReadLine(30);
            }
        }

        /// <summary>Sets an attribute as the device itself would.</summary>
        public void Set(int endpoint, string behavior, string attribute, object value)
        {
            Expect(Send($"set {endpoint} {behavior} {attribute} {JsonSerializer.Serialize(value)}"), "OK");
        }

        /// <summary>Reads an attribute; returns its JSON text.</summary>
        public string Get(int endpoint, string behavior, string attribute)
        {
            return Expect(Send($"get {endpoint} {behavior} {attribute}"), "VALUE ");
        }

        public void Dispose()
        {
            try
            {
                if (!_process.HasExited)
                {
                    _process.StandardInput.WriteLine("quit");
                    _process.StandardInput.Flush();
                    if (!_process.WaitForExit(5000))
                    {
                        _process.Kill(true);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is InvalidOperationException) { }
            _process.Dispose();
            try { Directory.Delete(_storage, true); } catch (IOException) { }
        }

        private string ReadLine(int seconds)
        {
            Task<string> read = _process.StandardOutput.ReadLineAsync();
            if (!read.Wait(TimeSpan.FromSeconds(seconds)))
            {
                throw new TimeoutException("No answer from the device stand-in" + Environment.NewLine + _log);
            }
            return read.Result;
        }

        private static string Expect(string answer, string prefix)
        {
            if (answer == null || !answer.StartsWith(prefix, StringComparison.Ordinal))
            {
                throw new InvalidOperationException("Device stand-in answered: " + answer);
            }
            return answer.Substring(prefix.Length);
        }

        private static string RepoRoot()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                {
                    return dir.FullName;
                }
            }
            throw new DirectoryNotFoundException("No stubs/ folder above " + AppContext.BaseDirectory);
        }
    }
}

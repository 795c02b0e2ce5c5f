/*
 * Stands in for the licence server's client (midaLio.Licence), which cannot be had. It always
 * refuses: never authenticated, never in trial, no trial enabled, status LicenceInvalid (not
 * Unlicensed, which LicenceManager.CanOperate lets through), no events, no offline key decoded.
 * Compiled into 009, whose internal LicenceResult and LicenceEventArgs it uses.
 */
using System;

namespace midaLio
{
    internal sealed class Licence
    {
        private static readonly Licence instance = new Licence();
        private static string oemCode = string.Empty;
        private static string modelName = string.Empty;

        public event EventHandler<LicenceEventArgs> LicenceChanged { add { } remove { } }

        public event EventHandler AuthenticationStatusChanged { add { } remove { } }

        public static bool RunningUnderConsole { get; set; }

        public static Licence GetInstance() => instance;

        public static void SetOemCode(string v) => oemCode = v ?? string.Empty;

        public static void SetFirmwareVersion(string v) { }

        public static void SetModelName(string v) => modelName = v ?? string.Empty;

        public static void SetRunningUnderSimpl(bool v) { }

        public static string GetOemCode() => oemCode;

        public static string GetModelName() => modelName;

        public static string GetComponentName() => "Licence";

        public static bool IsTrialEnabled() => false;

        /// <summary>Gives no key: the empty text never equals a computed one.</summary>
        public static string DecodeOfflineAuthentication(string key) => string.Empty;

        public bool IsAuthenticated() => false;

        public LicenceResult GetStatus() => LicenceResult.LicenceInvalid;

        public bool IsTrial() => false;

        public bool IsTrialAuthenticationExpired() => true;

        public bool IsOffline() => true;

        public int GetTrialDays() => 0;

        public string GetMacAddress() => string.Empty;

        public void SetLicenceKey(string key) { }

        public void SetOfflineKey(string key) { }

        public void ElevateAuthenticationExpiry() { }

        public void AddCachedDevice() { }

        public void Stop() { }
    }
}

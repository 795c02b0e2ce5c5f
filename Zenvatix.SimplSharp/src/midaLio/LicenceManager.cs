/*
 * Decides whether the product may run by combining its own authentication flag with the licence
 * status and trial settings of Licence.GetInstance(), and reports changes through a single
 * StateChangedHandler. The constructor configures Licence with the identity values, subscribes to
 * its licence and authentication events and seeds the flag; Dispose unsubscribes and stops the
 * instance. The flag changes through SetActive, driven by authentication events or by
 * ApplyOfflineKey, which compares a key against a string derived from an MD5 hash of the OEM code,
 * MAC address and model name.
 */
using System;
using System.Text;
using Crestron.SimplSharp.Cryptography;

namespace midaLio
{
    internal sealed class LicenceManager : IDisposable
    {
        #region Events
        private EventHandler<LicenceEventArgs> stateChangedHandler;
        /// <summary>
        /// Single subscriber slot, not an event: assigning replaces any previous handler, and null
        /// makes RaiseStateChanged do nothing.
        /// </summary>
        public EventHandler<LicenceEventArgs> StateChangedHandler
        {
            get => this.stateChangedHandler;
            set => this.stateChangedHandler = value;
        }
        #endregion

        private bool isActive;

        private int daysRemaining;

        /// <summary>
        /// Passes all five settings values straight through to the full constructor, unset strings
        /// as null and unset flags as false.
        /// </summary>
        public LicenceManager(ServiceSettings settings) : this(settings.GetPrimaryValue(), settings.GetSecondaryValue(), settings.GetTertiaryValue(),
            settings.GetFlagOne(), settings.GetFlagTwo())
        { }

        /// <summary>
        /// Handlers are attached before the initial SetActive, and because StateChangedHandler
        /// cannot be assigned until construction finishes, that first state change reaches no
        /// caller.
        /// </summary>
        public LicenceManager(string oemCode, string firmwareVersion, string modelName, bool runningSimpl, bool runningConsole)
        {
            Licence.SetOemCode(oemCode);
            Licence.SetFirmwareVersion(firmwareVersion);
            Licence.SetModelName(modelName);
            Licence.SetRunningUnderSimpl(runningSimpl);
            Licence.RunningUnderConsole = runningConsole;

            // We need to listen for when the platform licence changes
            Licence licence = Licence.GetInstance();
            licence.LicenceChanged += Licence_LicenceChanged;

            // We need to listen for when the authentication status changes
            Licence authentication = Licence.GetInstance();
            authentication.AuthenticationStatusChanged += Licence_AuthenticationStatusChanged;

            // Grab the initial authentication state
            SetActive(Licence.GetInstance().IsAuthenticated());
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool IsActive()
        {
            return isActive;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="active"></param>
        private void SetActive(bool active)
        {
            // Only a real transition raises; repeated calls with the same value, such as two
            // authentication events both reporting true, do nothing.
            if (this.isActive != active)
            {
                this.isActive = active;

                RaiseStateChanged();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool CanOperate()
        {
            // valid needs isActive and a status other than revoked or expired; hasLicence then
            // also accepts an Unlicensed status or a trial.
            bool valid = IsActive() && Licence.GetInstance().GetStatus() != LicenceResult.LicenceRevoked && Licence.GetInstance().GetStatus() != LicenceResult.LicenceExpired;
            bool hasLicence = (Licence.GetInstance().GetStatus() == LicenceResult.Unlicensed || this.IsInTrial()) || valid;

            // With trials enabled, the daysRemaining field must not exceed GetTrialDays() and the
            // trial must not be both authentication-expired and offline. Example: active, status
            // not revoked, but trial authentication expired while offline gives false.
            if (Licence.IsTrialEnabled())
            {
                bool expired = Licence.GetInstance().IsTrialAuthenticationExpired() && Licence.GetInstance().IsOffline();
                return hasLicence && this.DaysRemaining() <= Licence.GetInstance().GetTrialDays() && !expired;
            }

            return hasLicence;
        }

        /// <summary>
        /// 
        /// </summary>
        public void RaiseStateChanged()
        {
            // Each raise builds a new LicenceEventArgs from the state at that moment, so
            // CanOperate and the licence status are re-read rather than cached.
            if (StateChangedHandler != null)
            {
                EventHandler<LicenceEventArgs> handler = StateChangedHandler;
                LicenceEventArgs args = new LicenceEventArgs();
                args.SetIsValid(CanOperate());
                args.SetIsExpired(Licence.GetInstance().IsTrial());
                args.SetLevel(LicenceDaysLeft());
                args.SetResult(GetLicenceState());
                handler(this, args);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Licence_LicenceChanged(object sender, LicenceEventArgs e)
        {
            // Licence changes always raise, even when isActive is unchanged, because status and
            // trial values feed the event args.
            RaiseStateChanged();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool IsInTrial()
        {
            return Licence.GetInstance().IsTrial();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public LicenceResult GetLicenceState()
        {
            return Licence.GetInstance().GetStatus();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public int LicenceDaysLeft()
        {
            return Licence.GetInstance().GetTrialDays();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="offlineKey"></param>
        public void ApplyOfflineKey(string offlineKey)
        {
            if (string.IsNullOrEmpty(offlineKey))
                return;

            Licence.GetInstance().SetLicenceKey(null);
            // We need to check to see if we're licenced or not
            // No licence means no offline key
            if (Licence.GetInstance().GetStatus() == LicenceResult.Unlicensed)
            {
                // An Unlicensed status returns silently, leaving isActive as it was; a revoked
                // status below also returns, but logs an error first.
                return;
            }

            // If licence is revoked there is no point
            if (Licence.GetInstance().GetStatus() == LicenceResult.LicenceRevoked)
            {
                DebugLog.LogError(Licence.GetComponentName(), "ApplyOfflineKey", "Offline key verification failed - Licence is revoked");
                return;
            }

            // Otherwise convert the authentication string.
            offlineKey = Licence.DecodeOfflineAuthentication(offlineKey);

            Crestron.SimplSharp.Cryptography.MD5 md5 = Crestron.SimplSharp.Cryptography.MD5.Create();

            // Collate the access parameters
            string couple = string.Format("{0}{1}{2}", Licence.GetOemCode().ToLower().Trim(),
                Licence.GetInstance().GetMacAddress().ToLower(), Licence.GetModelName().ToLower().Trim());
            // The three values are lowercased (OEM code and model name also trimmed) and joined
            // without separators; ASCII encoding turns any non-ASCII character into '?'.
            byte[] couplebytes = Encoding.ASCII.GetBytes(couple);

            // Compute the hash
            byte[] result = md5.ComputeHash(couplebytes);

            // Build the expected key
            char[] numeric = new char[] { 'A', 'C', 'E', 'G', 'J', 'L', 'N', 'P', 'R', 'T', 'V', 'X', 'B', 'D', 'F', 'H' };
            string computed = string.Empty;

            int index;
            // Each of the 16 MD5 bytes yields two characters, high nibble first, each nibble 0 to
            // 15 indexing the 16-letter table. Example: byte 0x3A gives numeric[3] 'G' then
            // numeric[10] 'V'.
            for (index = 0; index < 32; index++)
                computed += numeric[(index % 2 == 0 ? result[index / 2] >> 4 : result[index / 2] & 15)].ToString();

            // Ordinal, case-sensitive comparison against the decoded key, so a key differing only
            // in letter case fails.
            if (computed == offlineKey)
            {
                DebugLog.LogNotice(Licence.GetComponentName(), "ApplyOfflineKey", "Offline key applied successfully!");

                if (Licence.GetInstance().IsTrial())
                {
                    DebugLog.LogNotice(Licence.GetComponentName(), "TrialState", "Elevating from trial state to valid offline key.");
                    Licence.GetInstance().ElevateAuthenticationExpiry();
                }

                // isActive is set before the key is stored, so handlers raised by SetActive run
                // before SetOfflineKey.
                SetActive(true);
                Licence.GetInstance().SetOfflineKey(offlineKey);
            }
            else
            {
                DebugLog.LogNotice(Licence.GetComponentName(), "ApplyOfflineKey", "Invalid offline key entered [{0}] for MAC Address : {1}", offlineKey, Licence.GetInstance().GetMacAddress());
                // A mismatch records the device via AddCachedDevice and forces isActive false,
                // which raises StateChangedHandler if it was true.
                Licence.GetInstance().AddCachedDevice();
                SetActive(false);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public int DaysRemaining()
        {
            return daysRemaining;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Licence_AuthenticationStatusChanged(object sender, EventArgs e)
        {
            SetActive(Licence.GetInstance().IsAuthenticated());
        }

        /// <summary>
        /// 
        /// </summary>
        public void Dispose()
        {
            // We need to stop listening for when the platform licence changes
            Licence licence = Licence.GetInstance();
            licence.LicenceChanged -= Licence_LicenceChanged;

            // We need to stop listening for when the authentication status changes
            Licence authentication = Licence.GetInstance();
            authentication.AuthenticationStatusChanged -= Licence_AuthenticationStatusChanged;

            // Removes both subscriptions made in the constructor, then stops the Licence instance;
            // StateChangedHandler itself stays as assigned.
            Licence.GetInstance().Stop();
        }
    }
}

/*
 * Controls a door lock: it turns lock attribute reports into display callbacks and sends lock,
 * unlock and PIN commands as TLV structures. The last reported lock state is cached so
 * ToggleDoorAsync can choose between locking and unlocking. Every command goes through one private
 * sender that returns the status. SetPinCodeAsync awaits that status to chain SetUser and
 * SetCredential, while the other public methods discard the task. The Fields helper wraps children
 * in a context-1 structure and drops null entries, which is how an empty PIN is left out.
 */
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Control.Clusters.DoorLock
{
    public enum DoorLockAttribute : ushort
    {
        LockState = 0x0000,
        LockType = 0x0001,
        ActuatorEnabled = 0x0002,
        DoorState = 0x0003,
        OpenPeriod = 0x0006,
        AutoRelockTime = 0x0023,
        OperatingMode = 0x0025,
        SupportedOperatingModes = 0x0026,
    }

    public enum DoorLockCommand : byte
    {
        LockDoor = 0x00,
        UnlockDoor = 0x01,
        UnlockWithTimeout = 0x03,
        SetUser = 0x1A,
        ClearUser = 0x1D,
        SetCredential = 0x22,
    }

    /// <summary>
    /// Door Lock cluster (0x0101). PIN codes are kept as users with a PIN credential; every command is timed.
    /// </summary>
    public class DoorLockCluster : AMatterCluster, IClusterDataProcessor
    {
        /// <summary>
        /// This credential type value is written at tag 0 of the nested credential structure sent
        /// with SetCredential.
        /// </summary>
        private const byte PinCredential = 1;
        /// <summary>
        /// Only LockState reports write this field. Until one arrives it holds the default
        /// NotFullyLocked, so ToggleDoorAsync locks.
        /// </summary>
        private LockState _lockState;

        public IntDisplayDelegate ActuatorEnabledCallback { get; set; }
        public IntDisplayDelegate AutoRelockTimeCallback { get; set; }
        public IntDisplayDelegate DoorStateCallback { get; set; }
        public IntDisplayDelegate LockStateCallback { get; set; }
        public IntDisplayDelegate LockTypeCallback { get; set; }
        public IntDisplayDelegate OpenPeriodCallback { get; set; }
        public IntDisplayDelegate OperatingModeCallback { get; set; }
        public IntDisplayDelegate SupportsNoRemoteLockUnlockCallback { get; set; }
        public IntDisplayDelegate SupportsNormalOperatingModeCallback { get; set; }
        public IntDisplayDelegate SupportsPassageCallback { get; set; }
        public IntDisplayDelegate SupportsPrivacyOperatingModeCallback { get; set; }
        public IntDisplayDelegate SupportsVacationOperatingModeCallback { get; set; }

        public DoorLockCluster()
        {
            Cluster = Cluster.DoorLock;
        }

        public void ProcessData(ushort attribute, ATlvElement data)
        {
            if (data == null)
            {
                return;
            }

            switch ((DoorLockAttribute)attribute)
            {
                case DoorLockAttribute.LockState:
                    // The state is cached before the callback runs, so a callback that calls
                    // ToggleDoorAsync already sees the new state.
                    _lockState = (LockState)TlvConverter.ConvertToUshort(data);
                    BasicStatusReceiver(LockStateCallback, (ushort)_lockState);
                    break;
                case DoorLockAttribute.LockType:
                    BasicStatusReceiver(LockTypeCallback, TlvConverter.ConvertToUshort(data));
                    break;
                case DoorLockAttribute.ActuatorEnabled:
                    BasicStatusReceiver(ActuatorEnabledCallback, TlvConverter.ConvertToBool(data));
                    break;
                case DoorLockAttribute.DoorState:
                    BasicStatusReceiver(DoorStateCallback, TlvConverter.ConvertToUshort(data));
                    break;
                case DoorLockAttribute.OpenPeriod:
                    BasicStatusReceiver(OpenPeriodCallback, TlvConverter.ConvertToUshort(data));
                    break;
                case DoorLockAttribute.AutoRelockTime:
                    // AutoRelockTime is read as a uint and narrowed to int before it reaches the
                    // callback.
                    BasicStatusReceiver(AutoRelockTimeCallback, (int)TlvConverter.ConvertToUint(data));
                    break;
                case DoorLockAttribute.OperatingMode:
                    BasicStatusReceiver(OperatingModeCallback, TlvConverter.ConvertToUshort(data));
                    break;
                case DoorLockAttribute.SupportedOperatingModes:
                    // A mode is supported when its bit is 0.
                    ushort modes = TlvConverter.ConvertToUshort(data);
                    // Example: 0x1E (binary 11110) leaves only bit 0 clear, so only the normal
                    // mode is reported as supported.
                    BasicStatusReceiver(SupportsNormalOperatingModeCallback, (modes & 0x01) == 0);
                    BasicStatusReceiver(SupportsVacationOperatingModeCallback, (modes & 0x02) == 0);
                    BasicStatusReceiver(SupportsPrivacyOperatingModeCallback, (modes & 0x04) == 0);
                    BasicStatusReceiver(SupportsNoRemoteLockUnlockCallback, (modes & 0x08) == 0);
                    BasicStatusReceiver(SupportsPassageCallback, (modes & 0x10) == 0);
                    break;
            }
        }

        /// <summary>
        /// With a null or empty pin, Pin returns null and Fields drops it, so the command goes out
        /// with an empty structure.
        /// </summary>
        public void LockDoorAsync(string pin) => _ = SendAsync(DoorLockCommand.LockDoor, Fields(Pin(pin, 0)));

        public void UnlockDoorAsync(string pin) => _ = SendAsync(DoorLockCommand.UnlockDoor, Fields(Pin(pin, 0)));

        /// <summary>
        /// The lock has no Toggle: unlocks a locked door, else locks it.
        /// </summary>
        public void ToggleDoorAsync(string pin)
        {
            // Uses the cached state rather than a fresh read. Unlocked, Unlatched and
            // NotFullyLocked all lead to LockDoorAsync.
            if (_lockState == LockState.Locked)
            {
                UnlockDoorAsync(pin);
            }
            else
            {
                LockDoorAsync(pin);
            }
        }

        /// <summary>
        /// The timeout takes tag 0, and the optional PIN takes tag 1.
        /// </summary>
        public void UnlockWithTimeOutAsync(ushort timeout, string pin) =>
            _ = SendAsync(DoorLockCommand.UnlockWithTimeout, Fields(new TlvUnsignedInteger(timeout, Tag(0)), Pin(pin, 1)));

        /// <summary>
        /// The lock has no SetPINCode: adds user userId (SetUser), then the PIN as its PIN credential userId (SetCredential).
        /// </summary>
        public async void SetPinCodeAsync(ushort userId, ushort userStatus, ushort userType, string pin)
        {
            // SetUser fields by tag: 0 is fixed at 0, 1 is userId, 2 and 3 are null, 4 is
            // userStatus, 5 is userType and 6 is null.
            var user = Fields(new TlvUnsignedInteger(0, Tag(0)), new TlvUnsignedInteger(userId, Tag(1)), new TlvNull(Tag(2)), new TlvNull(Tag(3)),
                new TlvUnsignedInteger(userStatus, Tag(4)), new TlvUnsignedInteger(userType, Tag(5)), new TlvNull(Tag(6)));
            // Stops when SetUser does not return Success, so no credential is sent for a user that
            // was not created.
            if (await SendAsync(DoorLockCommand.SetUser, user) != StatusCode.Success)
            {
                return;
            }

            // Fields tags this nested structure with context tag 1, which places it at tag 1 of
            // SetCredential. It holds the credential type and uses userId as the credential index.
            var credential = Fields(new TlvUnsignedInteger(PinCredential, Tag(0)), new TlvUnsignedInteger(userId, Tag(1)));
            // Here a null pin becomes an empty octet string rather than being left out. ASCII
            // encoding turns characters outside ASCII into '?'. The returned status is not
            // checked.
            await SendAsync(DoorLockCommand.SetCredential, Fields(new TlvUnsignedInteger(0, Tag(0)), credential,
                new TlvOctetString(Encoding.ASCII.GetBytes(pin ?? ""), Tag(2)), new TlvUnsignedInteger(userId, Tag(3)), new TlvNull(Tag(4)), new TlvNull(Tag(5))));
        }

        /// <summary>
        /// The lock has no ClearPINCode: clears user slot and so its PIN (ClearUser).
        /// </summary>
        public void ClearPinCodeAsync(ushort slot) => _ = SendAsync(DoorLockCommand.ClearUser, Fields(new TlvUnsignedInteger(slot, Tag(0))));

        /// <summary>
        /// Forwards the fixed slot value 0xFFFE to ClearUser as the user index.
        /// </summary>
        public void ClearAllPinCodesAsync() => ClearPinCodeAsync(0xFFFE);

        private static TlvTag Tag(ulong id) => new TlvTag(TagControl.ContextSpecific, id);

        /// <summary>
        /// Null marks an omitted field, which Fields then filters out.
        /// </summary>
        private static ATlvElement Pin(string pin, ulong tag) => string.IsNullOrEmpty(pin) ? null : new TlvOctetString(Encoding.ASCII.GetBytes(pin), Tag(tag));

        private static TlvStructure Fields(params ATlvElement[] fields)
        {
            var tlv = new TlvStructure(Tag(1));
            // Dropping nulls lets callers pass optional fields inline without branching.
            tlv.Children.AddRange(fields.Where(f => f != null));
            return tlv;
        }

        private async Task<StatusCode> SendAsync(DoorLockCommand command, TlvStructure fields)
        {
            // Passes true, the timed flag the class summary describes, and returns the status so
            // SetPinCodeAsync can act on it.
            return CheckStatusResponse(command.ToString(), await SingleParameterCommandRequest((byte)command, fields, command.ToString(), true));
        }
    }
}

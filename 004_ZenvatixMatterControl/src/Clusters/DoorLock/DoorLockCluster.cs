using System.Text;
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
        SetCredential = 0x22,
        ClearCredential = 0x26,
    }

    /// <summary>
    /// Door Lock cluster (0x0101). PIN codes are kept as PIN credentials (SetCredential/ClearCredential); every command is timed.
    /// </summary>
    public class DoorLockCluster : AMatterCluster, IClusterDataProcessor
    {
        private const byte PinCredential = 1;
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
                    BasicStatusReceiver(AutoRelockTimeCallback, (int)TlvConverter.ConvertToUint(data));
                    break;
                case DoorLockAttribute.OperatingMode:
                    BasicStatusReceiver(OperatingModeCallback, TlvConverter.ConvertToUshort(data));
                    break;
                case DoorLockAttribute.SupportedOperatingModes:
                    // A mode is supported when its bit is 0.
                    ushort modes = TlvConverter.ConvertToUshort(data);
                    BasicStatusReceiver(SupportsNormalOperatingModeCallback, (modes & 0x01) == 0);
                    BasicStatusReceiver(SupportsVacationOperatingModeCallback, (modes & 0x02) == 0);
                    BasicStatusReceiver(SupportsPrivacyOperatingModeCallback, (modes & 0x04) == 0);
                    BasicStatusReceiver(SupportsNoRemoteLockUnlockCallback, (modes & 0x08) == 0);
                    BasicStatusReceiver(SupportsPassageCallback, (modes & 0x10) == 0);
                    break;
            }
        }

        public void LockDoorAsync(string pin) => SendAsync(DoorLockCommand.LockDoor, Fields(pin, 0));

        public void UnlockDoorAsync(string pin) => SendAsync(DoorLockCommand.UnlockDoor, Fields(pin, 0));

        /// <summary>
        /// The lock has no Toggle: unlocks a locked door, else locks it.
        /// </summary>
        public void ToggleDoorAsync(string pin)
        {
            if (_lockState == LockState.Locked)
            {
                UnlockDoorAsync(pin);
            }
            else
            {
                LockDoorAsync(pin);
            }
        }

        public void UnlockWithTimeOutAsync(ushort timeout, string pin)
        {
            var tlv = Fields(pin, 1);
            tlv.Children.Insert(0, new TlvUnsignedInteger(timeout, new TlvTag(TagControl.ContextSpecific, 0)));
            SendAsync(DoorLockCommand.UnlockWithTimeout, tlv);
        }

        /// <summary>
        /// Adds the PIN as PIN credential userId, for a new user of that status and type.
        /// </summary>
        public void SetPinCodeAsync(ushort userId, ushort userStatus, ushort userType, string pin)
        {
            var tlv = Fields(null, 0);
            tlv.Children.Add(new TlvUnsignedInteger(0, new TlvTag(TagControl.ContextSpecific, 0)));
            tlv.Children.Add(Credential(userId, 1));
            tlv.Children.Add(new TlvOctetString(Encoding.ASCII.GetBytes(pin ?? ""), new TlvTag(TagControl.ContextSpecific, 2)));
            tlv.Children.Add(new TlvNull(new TlvTag(TagControl.ContextSpecific, 3)));
            tlv.Children.Add(new TlvUnsignedInteger(userStatus, new TlvTag(TagControl.ContextSpecific, 4)));
            tlv.Children.Add(new TlvUnsignedInteger(userType, new TlvTag(TagControl.ContextSpecific, 5)));
            SendAsync(DoorLockCommand.SetCredential, tlv);
        }

        public void ClearPinCodeAsync(ushort slot)
        {
            var tlv = Fields(null, 0);
            tlv.Children.Add(Credential(slot, 0));
            SendAsync(DoorLockCommand.ClearCredential, tlv);
        }

        public void ClearAllPinCodesAsync() => ClearPinCodeAsync(0xFFFE);

        private static TlvStructure Fields(string pin, ulong pinTag)
        {
            var tlv = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1));
            if (!string.IsNullOrEmpty(pin))
            {
                tlv.Children.Add(new TlvOctetString(Encoding.ASCII.GetBytes(pin), new TlvTag(TagControl.ContextSpecific, pinTag)));
            }
            return tlv;
        }

        private static TlvStructure Credential(ushort index, ulong tag)
        {
            var credential = new TlvStructure(new TlvTag(TagControl.ContextSpecific, tag));
            credential.Children.Add(new TlvUnsignedInteger(PinCredential, new TlvTag(TagControl.ContextSpecific, 0)));
            credential.Children.Add(new TlvUnsignedInteger(index, new TlvTag(TagControl.ContextSpecific, 1)));
            return credential;
        }

        private async void SendAsync(DoorLockCommand command, TlvStructure fields)
        {
            CheckStatusResponse(command.ToString(), await SingleParameterCommandRequest((byte)command, fields, command.ToString(), true));
        }
    }
}

using Zenvatix.Matter.Core.Connection.Messages.InteractionModel.InvokeMessage;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Clusters.OperationalState;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Control.Clusters.OperationalState
{
    public enum OperationalStateAttribute : byte
    {
        PhaseList = 0x00,
        CurrentPhase = 0x01,
        CountdownTime = 0x02,
        OperationalStateList = 0x03,
        OperationalState = 0x04,
        OperationalError = 0x05,
    }

    public enum OperationalStateCommand : byte
    {
        Pause = 0x00,
        Stop = 0x01,
        Start = 0x02,
        Resume = 0x03,
    }
}

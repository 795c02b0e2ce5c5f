/*
 * Shared base for clusters that follow the operational state model. Each of the four public
 * commands is sent with no fields through one async sender. The response frame then goes to the
 * subclass's GoHomeResponse together with the command name. The protected properties hold state
 * that subclasses fill from reports, and ProcessPhaseListTlv turns a phase-list report into the
 * string array.
 */
using System.Linq;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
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

    public enum CurrentOperationalState : byte
    {
        Stopped = 0x00,
        Running = 0x01,
        Paused = 0x02,
        Error = 0x03,
    }

    /// <summary>
    /// Base of the operational state clusters: the phase list, state, countdown and the Pause/Stop/Start/Resume commands.
    /// </summary>
    public abstract class AOperationalStateCluster : AMatterCluster
    {
        public IntDisplayDelegate OperationalStateCallback { get; set; }
        public StringDisplayDelegate CurrentPhaseCallback { get; set; }
        public IntDisplayDelegate CountdownTimeCallback { get; set; }
        public IntDisplayDelegate OperationalErrorCallback { get; set; }

        /// <summary>
        /// These start empty so a subclass can read them before the first report without a null
        /// check.
        /// </summary>
        protected string CurrentOperationalPhase { get; set; } = "";
        protected string[] OperationalPhaseList { get; set; } = new string[0];
        protected uint CountdownTime { get; set; }
        protected CurrentOperationalState CurrentOperationalState { get; set; }

        public void PauseAsync() => SendAsync(OperationalStateCommand.Pause);

        public void StopAsync() => SendAsync(OperationalStateCommand.Stop);

        public void StartAsync() => SendAsync(OperationalStateCommand.Start);

        public void ResumeAsync() => SendAsync(OperationalStateCommand.Resume);

        /// <summary>
        /// Because this is async void, the public command methods return before the response
        /// arrives and callers cannot await it.
        /// </summary>
        private async void SendAsync(OperationalStateCommand command)
        {
            GoHomeResponse(await SingleParameterCommandRequest((byte)command, null, command.ToString(), false), command.ToString());
        }

        /// <summary>
        /// Reports the operational command response of a command.
        /// </summary>
        internal abstract void GoHomeResponse(MessageFrame messageFrame, string messageId);

        protected void ProcessPhaseListTlv(ATlvElement data)
        {
            // A value that is not a container, including null, yields an empty array. Otherwise
            // each child becomes one string in order, so a three-entry list gives three phases.
            OperationalPhaseList = (data as ATlvContainer)?.Children.Select(TlvConverter.ConvertToString).ToArray() ?? new string[0];
        }
    }
}

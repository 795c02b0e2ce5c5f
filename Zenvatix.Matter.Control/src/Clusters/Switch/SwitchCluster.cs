/*
 * Caches a switch's three numeric attributes and relays seven switch event kinds to delegates the
 * caller supplies. Attribute reports enter through ProcessData, which converts the TLV value to a
 * ushort, stores it in a private field and then passes the matching callback and the new value to
 * the inherited BasicStatusReceiver. Events enter through ProcessEvent, which casts the numeric id
 * to SwitchEvent and invokes the matching delegate when one is assigned. Any callback can be set
 * or replaced at any time through its property, and the next report or event uses whatever is
 * assigned then.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Control.Clusters.Switch
{
    public class SwitchCluster : AMatterCluster, IClusterAttribute, IClusterEvent
    {
        /// <summary>
        /// Hold the values last decoded by ProcessData; each stays 0 until its attribute first
        /// arrives and is overwritten by every later report.
        /// </summary>
        private ushort mNumPositions;
        private ushort mCurrentPosition;
        private ushort mMultiPressMax;

        private IntDisplayDelegate mNumPositionCBack;
        public IntDisplayDelegate NumPositionCallback { get { return mNumPositionCBack; } set { mNumPositionCBack = value; } }

        private IntDisplayDelegate mCurrentPositionCBack;
        public IntDisplayDelegate CurrentPositionCallback { get { return mCurrentPositionCBack; } set { mCurrentPositionCBack = value; } }

        private IntDisplayDelegate mMultiPressMaxCBack;
        public IntDisplayDelegate MultiPressMaxCallback { get { return mMultiPressMaxCBack; } set { mMultiPressMaxCBack = value; } }

        private EventDisplayDelegate mSwitchLatchedEvtCBack;
        public EventDisplayDelegate SwitchLatchedEventCallback { get { return mSwitchLatchedEvtCBack; } set { mSwitchLatchedEvtCBack = value; } }

        private EventDisplayDelegate mInitialPressEvtCBack;
        public EventDisplayDelegate InitialPressEventCallback { get { return mInitialPressEvtCBack; } set { mInitialPressEvtCBack = value; } }

        private EventDisplayDelegate mLongPressEvtCBack;
        public EventDisplayDelegate LongPressEventCallback { get { return mLongPressEvtCBack; } set { mLongPressEvtCBack = value; } }

        private EventDisplayDelegate mShortPressEvtCBack;
        /// <summary>
        /// Exposed as ShortReleaseEventCallback and fired by the SwitchEvent.ShortPress case in
        /// ProcessEvent, so a rename on either side has to keep that case in step.
        /// </summary>
        public EventDisplayDelegate ShortReleaseEventCallback { get { return mShortPressEvtCBack; } set { mShortPressEvtCBack = value; } }

        private EventDisplayDelegate mLongReleaseEvtCBack;
        public EventDisplayDelegate LongReleaseEventCallback { get { return mLongReleaseEvtCBack; } set { mLongReleaseEvtCBack = value; } }

        private EventDisplayDelegate mMultiPressOngoingEvtCBack;
        public EventDisplayDelegate MultiPressOngoingEventCallback { get { return mMultiPressOngoingEvtCBack; } set { mMultiPressOngoingEvtCBack = value; } }

        private EventDisplayDelegate mMultiPressCompleteEvtCBack;
        public EventDisplayDelegate MultiPressCompleteCallback { get { return mMultiPressCompleteEvtCBack; } set { mMultiPressCompleteEvtCBack = value; } }

        public SwitchCluster()
        {
            // Tags the instance with the Switch cluster identity that the base class holds.
            Cluster = Cluster.Switch;
        }


        //-------------------------------------------------------------------------------------
        #region Attributes
        public void ProcessData(ushort attribute, ATlvElement data)
        {
            // The raw attribute number is cast to SwitchAttribute; ids that match no case here,
            // including values not defined in the enum, are ignored without error and leave every
            // field unchanged.
            switch ((SwitchAttribute)attribute)
            {
                case SwitchAttribute.NumberOfPositions:
                    // Conversion runs before the assignment, so if TlvConverter throws, the
                    // previous value is kept and no callback is reached.
                    mNumPositions = TlvConverter.ConvertToUshort(data);
                    BasicStatusReceiver(NumPositionCallback, mNumPositions);
                    break;

                case SwitchAttribute.CurrentPosition:
                    mCurrentPosition = TlvConverter.ConvertToUshort(data);
                    BasicStatusReceiver(CurrentPositionCallback, mCurrentPosition);
                    break;

                case SwitchAttribute.MultiPressMax:
                    mMultiPressMax = TlvConverter.ConvertToUshort(data);
                    BasicStatusReceiver(MultiPressMaxCallback, mMultiPressMax);
                    break;
            }
        }

        #endregion


        //-------------------------------------------------------------------------------------
        #region Events
        public void ProcessEvent(uint eventId, ATlvContainer data)
        {
            // Event ids that match no case below, whether or not they are SwitchEvent members,
            // pass through the switch with nothing invoked.
            SwitchEvent eventType = (SwitchEvent)eventId;

            switch (eventType)
            {
                case SwitchEvent.SwitchLatched:
                    {
                        // The null-conditional call skips the event when no delegate is assigned;
                        // delegates run synchronously on the calling thread, so an exception from
                        // a handler propagates out of ProcessEvent.
                        SwitchLatchedEventCallback?.Invoke();
                    }
                    break;

                case SwitchEvent.InitialPress:
                    {
                        InitialPressEventCallback?.Invoke();
                    }
                    break;

                case SwitchEvent.LongPress:
                    {
                        LongPressEventCallback?.Invoke();
                    }
                    break;

                case SwitchEvent.ShortPress:
                    {
                        ShortReleaseEventCallback?.Invoke();
                    }
                    break;

                case SwitchEvent.LongRelease:
                    {
                        LongReleaseEventCallback?.Invoke();
                    }
                    break;

                case SwitchEvent.MultiPressOngoing:
                    {
                        MultiPressOngoingEventCallback?.Invoke();
                    }
                    break;

                case SwitchEvent.MultiPressComplete:
                    {
                        // Invokes through MultiPressCompleteCallback, the only event property here
                        // whose name has no Event suffix.
                        MultiPressCompleteCallback?.Invoke();
                    }
                    break;
            }
        }
        #endregion
    }
}

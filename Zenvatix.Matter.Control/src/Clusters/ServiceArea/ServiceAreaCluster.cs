/*
 * Keeps a robot's service-area state and sends area selection and skip commands. ProcessData
 * handles three attribute reports: current area and estimated end time go straight to callbacks.
 * The supported-area list is parsed into a dictionary, which is then replayed in id order to
 * SupportedAreaCallback. Callers build a selection with AddArea, RemoveArea and ClearAreas, and
 * SelectAreasAsync then sends every selected id in one command; the selection is kept after
 * sending. SkipAreaAsync sends a single id. Each reply is decoded into one text result through
 * TriggerCommandResult, with a failure message when the frame is missing or cannot be read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.MessageFrames;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Control.Clusters.ServiceArea
{
    // 0x0150 ServiceAreaCluster
    public class ServiceAreaCluster : AMatterCluster, IClusterAttribute
    {
        private uint mCurrentArea = 0;
        private ulong mEstimatedEndTime = 0;
        /// <summary>
        /// Maps area id to label. Only ProcessSupportedAreas adds to it, and TryAdd keeps the first
        /// label seen for an id even if a later report changes it.
        /// </summary>
        private ConcurrentDictionary<uint, string> mSupportedAreaDict = new ConcurrentDictionary<uint, string>();
        /// <summary>
        /// Keys are the chosen area ids. The byte value is always 0, so only the key set matters.
        /// </summary>
        private ConcurrentDictionary<ushort, byte> mSelectedAreas = new ConcurrentDictionary<ushort, byte>();

        private IntDisplayDelegate mCurrentAreaCback;
        public IntDisplayDelegate CurrentAreaCallback { get { return mCurrentAreaCback; } set { mCurrentAreaCback = value; } }

        private IntDisplayDelegate mEstimatedEndTimeCback;
        public IntDisplayDelegate EstimatedEndTimeCallback { get { return mEstimatedEndTimeCback; } set { mEstimatedEndTimeCback = value; } }

        private AreaDisplayDelegate mSupportedAreaCback;
        public AreaDisplayDelegate SupportedAreaCallback { get { return mSupportedAreaCback; } set { mSupportedAreaCback = value; } }


        public ServiceAreaCluster()
        {
            Cluster = Cluster.ServiceArea;
        }


        public void ProcessData(ushort attribute, ATlvElement data)
        {
            ServiceAreaAttribute serviceAreaAttribute = (ServiceAreaAttribute)attribute;

            if (data == null)
            {
                // wildcard reads will sometimes get no return data, catch here
                return;
            }

            switch (serviceAreaAttribute)
            {
                case ServiceAreaAttribute.SupportedAreas:
                    ProcessSupportedAreas(data);
                    break;
                
                case ServiceAreaAttribute.CurrentArea:
                    mCurrentArea = TlvConverter.ConvertToUint(data);
                    // Narrowed to ushort for the callback, so an area id of 70000 is reported as
                    // 4464 while mCurrentArea keeps 70000.
                    BasicStatusReceiver(CurrentAreaCallback, (ushort)mCurrentArea);
                    break;

                case ServiceAreaAttribute.EstimatedEndTime:
                {
                    // Read with the same ConvertToUint call as the area id, and the callback
                    // receives only its low 16 bits.
                    mEstimatedEndTime = TlvConverter.ConvertToUint(data);
                    BasicStatusReceiver(EstimatedEndTimeCallback, (ushort)mEstimatedEndTime);
                    break;
                }
            }
        }

        #region SupportedAreas

        private void ProcessSupportedAreas(ATlvElement data)
        {
            try
            {
                // The list must arrive as a container. Anything else logs a warning and leaves the
                // dictionary unchanged.
                ATlvContainer AreaArray = data as ATlvContainer;
                if(AreaArray == null)
                {
                    Logger.Warning("ServiceArea", "Cluster", "Supported areas data error", new object[] { });
                    return;
                }

                foreach (var item in AreaArray.Children)
                {
                    //0x80 Structure, AreaID
                    //  0  Unsigned integer, AreaID
                    //  1  Unsigned integer, MapID
                    //  2  Structure
                    //  |-0 Array  label and semantic tags structure 

                    ATlvContainer childStruct = item as ATlvContainer;
                    // Each entry is treated as a container holding elements 0 and 2. If one is
                    // missing, the call throws and the catch below logs it. The remaining entries
                    // and the SupportedAreasChanged replay are then skipped, while entries already
                    // added stay.
                    uint id = TlvConverter.ConvertToUint(childStruct.GetTlvElement(0));
                    uint areaType = TlvConverter.ConvertToUint(childStruct.GetTlvElement(1));
                    ATlvContainer len2 = childStruct.GetTlvElement(2) as ATlvContainer;
                    // The label is the first element of the first element of field 2.
                    ATlvContainer len3 = len2.GetTlvElement(0) as ATlvContainer;
                    // An area known by a landmark alone has no location, so no name.
                    string areaLabel = len3 == null ? string.Empty : TlvConverter.ConvertToString(len3.GetTlvElement(0));

                    mSupportedAreaDict.TryAdd(id, areaLabel);
                }
                // Runs once per fully parsed report and replays the whole dictionary, including
                // areas kept from earlier reports.
                SupportedAreasChanged();
            }
            catch (Exception ex)
            {
                Logger.Error("ServiceArea", "Cluster", $"Supported areas data conversion error: {ex}", new object[] { });
            }
        }

        private void SupportedAreasChanged()
        {
            int index = 0;
            // Ordering by key keeps the index stable. Ids 7, 3 and 12 are sent as (label of 3, 0,
            // 3), (label of 7, 1, 7) and (label of 12, 2, 12).
            foreach (var item in mSupportedAreaDict.OrderBy(a => a.Key))
            {
                SupportedAreaCallback?.Invoke(item.Value, (ushort)index, (ushort)item.Key);
                index++;
            }
        }

        /// <summary>
        /// A duplicate id is ignored, and ids are not checked against mSupportedAreaDict here.
        /// </summary>
        public void AddArea(ushort area)
        {
            // illegal selections will be dealt with later
            mSelectedAreas.TryAdd(area, 0);
        }

        public void RemoveArea(ushort area)
        {
            // Removing an id that is not selected does nothing.
            mSelectedAreas.TryRemove(area, out _);
        }

        public void ClearAreas()
        {
            mSelectedAreas.Clear();
        }

        #endregion


        #region SelectAreas
        // SelectAreasAsync  COMMAND 0x00

        async public void SelectAreasAsync()
        {
            // don't send an empty call
            if (mSelectedAreas.Count == 0)
            {
                Logger.Warning("ServiceArea", "SelectAreasAsync", "No areas selected", new object[] { });
                return;
            }

            try
            {
                // Fields:
                //   -) newAreas list[AreaID] - 0x00
                TlvArray areas = new TlvArray(new TlvTag(TagControl.ContextSpecific, 0));
                // Ids go out in the dictionary's enumeration order, which is not sorted. Each is
                // an anonymous unsigned integer inside the array tagged context 0.
                foreach (ushort id in mSelectedAreas.Keys)
                {
                    areas.Add(new TlvUnsignedInteger(id, new TlvTag(TagControl.Anonymous, 0)));
                }

                TlvStructure tlvStructure = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1))
                {
                    Children = { areas }
                };

                var frame = await SingleParameterCommandRequest((byte)ServiceAreaCommand.SelectAreas, tlvStructure, "SelectAreas", false);

                // The selection is not cleared after sending, so a second call resends the same
                // ids.
                ProcessCommandResponse(frame);
            }
            catch (Exception ex)
            {
                // Errors while building or sending are only logged, and no result text is
                // triggered.
                Logger.Warning("ServiceArea", "SelectAreasAsync", $"Failed selecting service areas: {ex.Message}", new object[] { });
            }
        }


        private void ProcessCommandResponse(MessageFrame frame)
        {
            // Stays Failure unless the decoded status is above 3.
            StatusCode defaultStatus = StatusCode.Failure;
            if (frame == null)
            {
                TriggerCommandResult(string.Format("Failed showing service areas: {0}", defaultStatus));
                return;
            }

            try 
            {
                bool encrypted = true;
                // Decodes the reply with the device's R2iKey and node id, and any decoding error
                // lands in the catch below.
                InvokeRequestResponse response = new InvokeRequestResponse(frame, GetMatterDevice().EncryptionKeys.R2iKey, encrypted, true, GetMatterDevice().GetDevice().NodeId);
                ushort status = TlvConverter.ConvertToUshort(response.GetResponseValue());

                // Values 0 to 3 are SelectAreasStatus codes. 0 gives the success text, and 2, for
                // example, gives "Failed showing service areas: InvalidInMode".
                if (status <= 3)
                {
                    TriggerCommandResult(string.Format(status == 0 ? "Service areas selected: {0}" : "Failed showing service areas: {0}", (SelectAreasStatus)(byte)status));
                    return;
                }
                else
                {
                    // Larger values are read as general status codes and reported by the last line
                    // of the method.
                    defaultStatus = (StatusCode)status;
                }
            }
            catch (Exception ex)
            {
                // After an exception defaultStatus is still Failure, so the last line reports
                // Failure.
                Logger.Warning("ServiceArea", "SelectAreasAsync", $"Response serialization exception: {ex.Message}", new object[] { });
            }
            
            // show response if serialising failed for some reason
            TriggerCommandResult(string.Format("Failed showing service areas: {0}", defaultStatus));
        }

        #endregion


        #region SkipArea
        // SkipAreaAsync  COMMAND 0x02

        async public void SkipAreaAsync(ushort area)
        {
            try
            {
                // Fields:
                //   -) skippedArea AreaID - 0x00
                var skippedArea = new TlvUnsignedInteger(area, new TlvTag(TagControl.ContextSpecific, 0));
                TlvStructure tlvStructure = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1))
                {
                    Children = { skippedArea }
                };

                // Command id 0x02 is sent with the single area id, and the reply is handled just
                // as for SelectAreas.
                var frame = await SingleParameterCommandRequest((byte)ServiceAreaCommand.SkipArea, tlvStructure, "SkipArea", false);

                ProcessSkipAreaCommandResponse(frame);
            }
            catch (Exception ex)
            {
                Logger.Warning("ServiceArea", "SkipAreaAsync", $"Failed skipping service area: {ex.Message}", new object[] { });
            }
        }


        private void ProcessSkipAreaCommandResponse(MessageFrame frame)
        {
            StatusCode defaultStatus = StatusCode.Failure;
            if (frame == null)
            {
                TriggerCommandResult(string.Format("Failed skipping service area: {0}", defaultStatus));
                return;
            }

            try
            {
                bool encrypted = true;
                InvokeRequestResponse response = new InvokeRequestResponse(frame, GetMatterDevice().EncryptionKeys.R2iKey, encrypted, true, GetMatterDevice().GetDevice().NodeId);
                // Uses the same decoding and 0 to 3 split as ProcessCommandResponse, but with
                // SkipAreaStatus names, so 3 gives "Failed skipping service area:
                // InvalidSkippedArea".
                ushort opStatus = TlvConverter.ConvertToUshort(response.GetResponseValue());
                
                if (opStatus <= 3)
                {
                    TriggerCommandResult(string.Format(opStatus == 0 ? "Service area skipped: {0}" : "Failed skipping service area: {0}", (SkipAreaStatus)opStatus));
                    return;
                }
                else
                {
                    defaultStatus = (StatusCode)opStatus;
                }
            }
            catch (Exception ex)
            {
                Logger.Warning("ServiceArea", "SkipAreaAsync", $"Response serialization exception: {ex.Message}", new object[] { });
            }


            // Reached after a status above 3 or after a decoding exception.
            TriggerCommandResult(string.Format("Failed skipping service area: {0}", defaultStatus));
        }
        #endregion
    }

    /// <summary>
    /// Only these three attribute ids have cases in ProcessData.
    /// </summary>
    public enum ServiceAreaAttribute : ushort
    {
        SupportedAreas = 0x0000,
        CurrentArea = 0x0003,
        EstimatedEndTime = 0x0004,
    }

    /// <summary>
    /// Each value is sent as the command id byte.
    /// </summary>
    public enum ServiceAreaCommand : byte
    {
        SelectAreas = 0x00,
        SkipArea = 0x02,
    }

    /// <summary>
    /// The 0 to 3 range matches the status &lt;= 3 check in ProcessCommandResponse.
    /// </summary>
    public enum SelectAreasStatus : byte
    {
        Success = 0x00,
        UnsupportedArea = 0x01,
        InvalidInMode = 0x02,
        InvalidSet = 0x03,
    }

    public enum SkipAreaStatus : byte
    {
        Success = 0x00,
        InvalidAreaList = 0x01,
        InvalidInMode = 0x02,
        InvalidSkippedArea = 0x03,
    }
}

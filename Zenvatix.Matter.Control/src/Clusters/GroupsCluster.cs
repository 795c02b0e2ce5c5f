/*
 * Sends Groups cluster commands built from a group number and, for the two add commands, a name.
 * Each public method is an async void wrapper that awaits a private Task method. That method
 * builds a TLV structure with the id (for GetGroupMembership, a list of it) at context tag 0 and any
 * name at tag 1, sends it through SingleParameterCommandRequest and checks the reply with
 * CheckStatusResponse. Only the two remove commands act on that check, writing a
 * trace line on success. Attribute reports are accepted through ProcessData but discarded.
 */
using Zenvatix.Matter.Core.Connection;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Zenvatix.Matter.Control.Logging;

namespace Zenvatix.Matter.Control.Clusters
{

    public class GroupsCluster : AMatterCluster, ICluster
    {

        #region ctor
        public GroupsCluster()
        {
            Cluster = Cluster.Groups;
        }
        #endregion ctor
        #region Process Data
        /// <summary>
        /// The body is empty, so every Groups attribute report is discarded and no state is kept.
        /// </summary>
        public void ProcessData(ushort attribute, ATlvElement data)
        {
        }
        #endregion Process Data

        #region Commands in
        /// <summary>
        /// Callers cannot await this wrapper or observe its exceptions.
        /// </summary>
        public async void AddGroup(ushort groupId, string groupName)
        {
            await AddGroupAsync(groupId, groupName);
        }

        private async Task AddGroupAsync(ushort groupId, string groupName)
        {

            TlvStructure fields = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1));
            fields.Children.Add(new TlvUnsignedInteger(groupId, new TlvTag(TagControl.ContextSpecific, 0)));
            fields.Children.Add(new TlvUtf8String(groupName, new TlvTag(TagControl.ContextSpecific, 1)));

            var response = await SingleParameterCommandRequest((byte)GroupsCommand.AddGroup, fields, "AddGroup", false);
            
            // The success flag is not used here, so no trace line follows an add.
            CheckStatusResponse("AddGroup", response);
        }

        public async void ViewGroup(ushort groupId)
        {
            await ViewGroupAsync(groupId);
        }

        private async Task ViewGroupAsync(ushort groupId)
        {
            TlvStructure fields = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1));
            fields.Children.Add(new TlvUnsignedInteger(groupId, new TlvTag(TagControl.ContextSpecific, 0)));

            // Only the status is checked afterwards; no group name or other field is read from the
            // reply.
            var response = await SingleParameterCommandRequest((byte)GroupsCommand.ViewGroup, fields, "ViewGroup", false);
            
            CheckStatusResponse("ViewGroup", response);
        }

        public async void GetGroupMembership(ushort groupId)
        {
            await GetGroupMembershipAsync(groupId);
        }

        private async Task GetGroupMembershipAsync(ushort groupId)
        {
            TlvStructure fields = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1));
            TlvArray groupList = new TlvArray(new TlvTag(TagControl.ContextSpecific, 0));
            groupList.Add(new TlvUnsignedInteger(groupId, new TlvTag(TagControl.Anonymous, 0)));
            fields.Children.Add(groupList);
            
            // The request body is the group list at tag 0, here holding the one id asked about.
            var response = await SingleParameterCommandRequest((byte)GroupsCommand.GetGroupMembership, fields, "GetGroupMembership", false);
            
            CheckStatusResponse("GetGroupMembership", response);
        }


        public async void RemoveGroup(ushort groupId)
        {
            await RemoveGroupAsync(groupId);
        }

        private async Task RemoveGroupAsync(ushort groupId)
        {

            TlvStructure fields = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1));
            fields.Children.Add(new TlvUnsignedInteger(groupId, new TlvTag(TagControl.ContextSpecific, 0)));

            var response = await SingleParameterCommandRequest((byte)GroupsCommand.RemoveGroup, fields, "RemoveGroup", false);
            
            // The trace line is written only when the check returns true, and it shows the id
            // that was sent.
            if (CheckStatusResponse("RemoveGroup", response) == StatusCode.Success)
            {
                Tracer.EarlyTrace("  Removed Group = " + groupId);
            }
        }

        public async void RemoveAllGroups()
        {
            await RemoveAllGroupsAsync();
        }

        private async Task RemoveAllGroupsAsync()
        {
            // The structure stays empty because the command carries no fields.
            TlvStructure fields = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1));

            // This is the only call in the class that passes true as the last argument; every
            // other command passes false.
            var response = await SingleParameterCommandRequest((byte)GroupsCommand.RemoveAllGroups, fields, "RemoveAllGroups", true);

            if (CheckStatusResponse("RemoveAllGroups", response) == StatusCode.Success)
            {
                Tracer.EarlyTrace("  Removed All Groups");
            }
        }

        /// <summary>
        /// Builds the same two fields as AddGroup; only the command that is sent differs.
        /// </summary>
        public async void AddGroupIfIdentifying(ushort groupId, string groupName)
        {
            await AddGroupIfIdentifyingAsync(groupId, groupName);
        }

        private async Task AddGroupIfIdentifyingAsync(ushort groupId, string groupName)
        {

            TlvStructure fields = new TlvStructure(new TlvTag(TagControl.ContextSpecific, 1));
            fields.Children.Add(new TlvUnsignedInteger(groupId, new TlvTag(TagControl.ContextSpecific, 0)));
            fields.Children.Add(new TlvUtf8String(groupName, new TlvTag(TagControl.ContextSpecific, 1)));

            var response = await SingleParameterCommandRequest((byte)GroupsCommand.AddGroupIfIdentifying, fields, "AddGroupIfIdentifying", false);
            
            CheckStatusResponse("AddGroupIfIdentifying", response);
        }
        #endregion Commands in
    }
}

/*
 * Sends Groups cluster commands built from a group number and, for the two add commands, a name.
 * Each public method is an async void wrapper that casts the ushort id to byte and awaits a
 * private Task method. That method builds a TLV structure with the id at context tag 0 and any
 * name at tag 1, sends it through SendInteractionMessage and checks the reply with
 * IsResponseCommandWithStatusAndLog. Only the two remove commands act on that check, writing a
 * trace line on success. Attribute reports are accepted through ProcessData but discarded.
 */
using Zenvatix.Matter.Core.Communication;
using Zenvatix.Matter.Core.Communication.Holders.Payload;
using Zenvatix.Matter.Core.Connection;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Utilities.Clusters;
using Zenvatix.Matter.Core.Utilities.MessageFrames.Headers.ProtocolHeader;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
using Zenvatix.Matter.Core.Utilities.Securing;
using Zenvatix.Matter.Shared.ExtensionMethods;

using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Zenvatix.Matter.Control.Logging;
using Zenvatix.Matter.Commands.Interaction.Invoke;

namespace Zenvatix.Matter.Control.Clusters
{

    public class GroupsCluster : AMatterCluster, ICluster
    {

        #region ctor
        public GroupsCluster()
        {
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
        /// Callers cannot await this wrapper or observe its exceptions; the cast to byte happens
        /// before the private method runs.
        /// </summary>
        public async void AddGroup(ushort groupId, string groupName)
        {
            await AddGroupAsync((byte)groupId, groupName);
        }

        private async Task AddGroupAsync(byte groupId, string groupName)
        {

            // Unlike the fan Step command, this structure is tagged with StructureStart rather
            // than with a context-specific tag.
            TlvStructure fields = new TlvStructure(new TlvTag(TagControl.StructureStart, 1));
            fields.Children.Add(new TlvUnsignedInteger(groupId, new TlvTag(TagControl.ContextSpecificTag, 0)));
            fields.Children.Add(new TlvString(groupName, new TlvTag(TagControl.ContextSpecificTag, 1)));

            var response = await SendInteractionMessage(0, fields, Commands.Groups.AddGroup, false);
            
            // The success flag is not used here, so no trace line follows an add.
            IsResponseCommandWithStatusAndLog(Commands.Groups.AddGroup, response);
        }

        public async void ViewGroup(ushort groupId)
        {
            await ViewGroupAsync((byte)groupId);
        }

        private async Task ViewGroupAsync(byte groupId)
        {
            TlvStructure fields = new TlvStructure(new TlvTag(TagControl.StructureStart, 1));
            fields.Children.Add(new TlvUnsignedInteger(groupId, new TlvTag(TagControl.ContextSpecificTag, 0)));

            // Only the status is checked afterwards; no group name or other field is read from the
            // reply.
            var response = await SendInteractionMessage(0, fields, Commands.Groups.ViewGroup, false);
            
            IsResponseCommandWithStatusAndLog(Commands.Groups.ViewGroup, response);
        }

        public async void GetGroupMembership(ushort groupId)
        {
            await GetGroupMembershipAsync((byte)groupId);
        }

        private async Task GetGroupMembershipAsync(byte groupId)
        {
            TlvStructure fields = new TlvStructure(new TlvTag(TagControl.StructureStart, 1));
            fields.Children.Add(new TlvUnsignedInteger(groupId, new TlvTag(TagControl.ContextSpecificTag, 0)));
            
            // The request body is the single id at tag 0, the same shape as ViewGroup and
            // RemoveGroup.
            var response = await SendInteractionMessage(0, fields, Commands.Groups.GetGroupMembership, false);
            
            IsResponseCommandWithStatusAndLog(Commands.Groups.GetGroupMembership, response);
        }


        public async void RemoveGroup(ushort groupId)
        {
            await RemoveGroupAsync((byte)groupId);
        }

        private async Task RemoveGroupAsync(byte groupId)
        {

            TlvStructure fields = new TlvStructure(new TlvTag(TagControl.StructureStart, 1));
            fields.Children.Add(new TlvUnsignedInteger(groupId, new TlvTag(TagControl.ContextSpecificTag, 0)));

            var response = await SendInteractionMessage(0, fields, Commands.Groups.RemoveGroup, false);
            
            // The trace line is written only when the check returns true, and it shows the id
            // after the byte cast.
            if (IsResponseCommandWithStatusAndLog(Commands.Groups.RemoveGroup, response))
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
            TlvStructure fields = new TlvStructure(new TlvTag(TagControl.StructureStart, 1));

            // This is the only call in the class that passes true as the last argument; every
            // other command passes false.
            var response = await SendInteractionMessage(0, fields, Commands.Groups.RemoveAllGroups, true);

            if (IsResponseCommandWithStatusAndLog(Commands.Groups.RemoveAllGroups, response))
            {
                Tracer.EarlyTrace("  Removed All Groups");
            }
        }

        /// <summary>
        /// Builds the same two fields as AddGroup; only the command that is sent differs.
        /// </summary>
        public async void AddGroupIfIdentifying(ushort groupId, string groupName)
        {
            await AddGroupIfIdentifyingAsync((byte)groupId, groupName);
        }

        private async Task AddGroupIfIdentifyingAsync(byte groupId, string groupName)
        {

            TlvStructure fields = new TlvStructure(new TlvTag(TagControl.StructureStart, 1));
            fields.Children.Add(new TlvUnsignedInteger(groupId, new TlvTag(TagControl.ContextSpecificTag, 0)));
            fields.Children.Add(new TlvString(groupName, new TlvTag(TagControl.ContextSpecificTag, 1)));

            var response = await SendInteractionMessage(0, fields, Commands.Groups.AddGroupIfIdentifying, false);
            
            IsResponseCommandWithStatusAndLog(Commands.Groups.AddGroupIfIdentifying, response);
        }
        #endregion Commands in
    }
}

/*
 * One AttributeReportIB of a ReportData, or one AttributeStatusIB: the path (endpoint, cluster,
 * attribute) and either the data value or the status. A list too long for one message arrives as
 * the list followed by appends (ListIndex null); Merge folds those into one report per path.
 */
using System.Collections.Generic;
using System.Linq;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;

namespace Zenvatix.Matter.Core.Utilities.MessageFrames
{
    public class AttributeReport
    {
        public ushort EndpointId { get; private set; }
        public uint ClusterId { get; private set; }
        public uint AttributeId { get; private set; }
        public bool IsStatus { get; private set; }
        /// <summary>
        /// The attribute data; null for a status.
        /// </summary>
        public ATlvElement Value { get; private set; }
        public byte Status { get; private set; }
        public byte? ClusterStatus { get; private set; }
        private bool _isListAppend;

        /// <summary>
        /// Reads the AttributeReports array (tag 1) of a ReportData payload.
        /// </summary>
        public static List<AttributeReport> ReadAll(ATlvContainer payloadRoot)
        {
            List<AttributeReport> reports = [];
            if (payloadRoot.GetTlvElement(1) is not ATlvContainer attributeReports)
            {
                return reports;
            }
            foreach (ATlvContainer report in attributeReports.Children.OfType<ATlvContainer>())
            {
                if (report.GetTlvElement(1) is ATlvContainer data)
                {
                    AttributeReport attribute = FromPath(data.GetTlvElement(1) as ATlvContainer);
                    attribute.Value = data.GetTlvElement(2);
                    reports.Add(attribute);
                }
                else if (report.GetTlvElement(0) is ATlvContainer status)
                {
                    reports.Add(FromStatus(status));
                }
            }
            return reports;
        }

        /// <summary>
        /// Reads an array of AttributeStatusIB; null gives an empty list.
        /// </summary>
        public static List<AttributeReport> ReadStatuses(ATlvContainer attributeStatuses)
        {
            return attributeStatuses?.Children.OfType<ATlvContainer>().Select(FromStatus).ToList() ?? [];
        }

        /// <summary>
        /// One report per path, in first-seen order: an append adds its item to the list before it,
        /// any other report replaces the earlier one.
        /// </summary>
        public static List<AttributeReport> Merge(IEnumerable<AttributeReport> reports)
        {
            List<AttributeReport> merged = [];
            foreach (AttributeReport report in reports)
            {
                int index = merged.FindIndex(r => r.EndpointId == report.EndpointId && r.ClusterId == report.ClusterId &&
                    r.AttributeId == report.AttributeId && r.IsStatus == report.IsStatus);
                if (report._isListAppend && index >= 0 && merged[index].Value is ATlvContainer list)
                {
                    report.Value.Tag = new TlvTag();
                    list.Add(report.Value);
                }
                else if (index >= 0)
                {
                    merged[index] = report;
                }
                else
                {
                    merged.Add(report);
                }
            }
            return merged;
        }

        private static AttributeReport FromStatus(ATlvContainer status)
        {
            AttributeReport report = FromPath(status.GetTlvElement(0) as ATlvContainer);
            ATlvContainer statusIb = status.GetTlvElement(1) as ATlvContainer;
            report.IsStatus = true;
            report.Status = (byte)Id(statusIb, 0);
            report.ClusterStatus = statusIb?.GetTlvElement(1) is TlvUnsignedInteger clusterStatus ? (byte)clusterStatus.Value : null;
            return report;
        }

        /// <summary>
        /// AttributePathIB: Endpoint 2, Cluster 3, Attribute 4, ListIndex 5.
        /// </summary>
        private static AttributeReport FromPath(ATlvContainer path)
        {
            return new AttributeReport
            {
                EndpointId = (ushort)Id(path, 2),
                ClusterId = (uint)Id(path, 3),
                AttributeId = (uint)Id(path, 4),
                _isListAppend = path?.GetTlvElement(5) is TlvNull
            };
        }

        private static ulong Id(ATlvContainer container, ulong tag)
        {
            return (container?.GetTlvElement(tag) as TlvUnsignedInteger)?.Value ?? 0;
        }
    }
}

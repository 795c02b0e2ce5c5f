/*
 * Represents a status report in two directions: one constructor builds it from a general code plus
 * small protocol id and code values, and the other parses received bytes. Both constructors log
 * every field at debug level. ToBytes concatenates the stored general code, protocol id, protocol
 * code and any protocol data in that order, so its output is exactly the byte arrays the chosen
 * constructor stored.
 */
using System;
using System.Linq;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Core.Utilities.MessageFrames
{
    public class StatusReport
    {
        const string MOD = "Matter/StatusReport";
        private readonly byte[] _generalCode;
        private readonly byte[] _protocolId;
        private readonly byte[] _protocolCode;
        private readonly byte[] _protocolData;

        public GeneralCode GeneralCodeEnum { get; private set; }

        public ushort ProtocolId
        {
            // Reads only the first two stored bytes, in machine byte order.
            get { return BitConverter.ToUInt16(_protocolId, 0); }
        }

        public ushort ProtocolCode
        {
            get { return BitConverter.ToUInt16(_protocolCode, 0); }
        }
        
        public StatusReport(GeneralCode code, byte protocolId = 0, byte protocolCode = 1)
        {
            // Each field is stored as BitConverter bytes in machine byte order: two for the
            // general code, four for the protocol id, two for the code, and no protocol data.
            _generalCode = BitConverter.GetBytes((short)code);
            GeneralCodeEnum = code;
            _protocolId = BitConverter.GetBytes((int)protocolId);
            _protocolCode = BitConverter.GetBytes((short)protocolCode);
            _protocolData = new byte[] { };
            PrintStatusReport();
        }

        public StatusReport(byte[] message)
        {
            // Parsing needs at least 8 bytes: general code at 0-1, protocol id at 2-5 and protocol
            // code at 6-7; a shorter message makes Slice throw.
            var span = message.AsSpan();
            _generalCode = span.Slice(0, 2).ToArray();
            GeneralCodeEnum = (GeneralCode)BitConverter.ToInt16(_generalCode, 0);
            _protocolId = span.Slice(2, 4).ToArray();
            _protocolCode = span.Slice(6, 2).ToArray();
            // Anything past byte 8 is kept as protocol data; otherwise the array is empty and
            // ToBytes appends nothing.
            _protocolData = message.Length > 8 ? span.Slice(8, message.Length - 8).ToArray() : new byte[] { };
            PrintStatusReport();
        }

        public byte[] ToBytes()
        {
            byte[] bytes = _generalCode.Concat(_protocolId).Concat(_protocolCode).ToArray();
            if(_protocolData.Length > 0)
            {
                bytes = bytes.Concat(_protocolData).ToArray();
            }
            return bytes;
        }

        private void PrintStatusReport()
        {
            Logger.Debug(MOD, nameof(PrintStatusReport), $"GeneralCodeEnum - {GeneralCodeEnum}");
            Logger.Debug(MOD, nameof(PrintStatusReport), "ProtocolId " + BitConverter.ToString(_protocolId));
            Logger.Debug(MOD, nameof(PrintStatusReport), "ProtocolCode " + BitConverter.ToString(_protocolCode));
            Logger.Debug(MOD, nameof(PrintStatusReport), "ProtocolData " + BitConverter.ToString(_protocolData));
        }
    }
}

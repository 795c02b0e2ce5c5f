/*
 * One-byte opcodes grouped by range. 0x01 to 0x0A cover reads, writes, subscriptions and invokes,
 * 0x10 is a standalone acknowledgement, and 0x20 to 0x24 and 0x30 to 0x33 cover the two session
 * handshakes.
 */
namespace Zenvatix.Matter.Core.Connection.Protocol;

public enum OpCodes : byte
{
    StatusResponseMessage = 0x01,
    ReadRequestMessage = 0x02,
    SubscribeRequestMessage = 0x03,
    SubscribeResponseMessage = 0x04,
    ReportDataMessage = 0x05,
    WriteRequestMessage = 0x06,
    WriteResponseMessage = 0x07,
    InvokeRequestMessage = 0x08,
    InvokeRequestResponse = 0x09,
    TimedRequest = 0x0A,

    AckNoData = 0x10,

    StatusResponse = 0x40,
    PbkdfParamRequest = 0x20,
    PbkdfParamResponse = 0x21,
    PasePake1 = 0x22,
    PasePake2 = 0x23,
    PasePake3 = 0x24,
    CaseSigma1 = 0x30,
    CaseSigma2 = 0x31,
    CaseSigma3 = 0x32,
    CaseSigma2Resume = 0x33,
    IcdCheckIn = 0x50
}

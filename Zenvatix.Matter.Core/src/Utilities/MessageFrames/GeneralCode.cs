/*
 * General status codes 0 to 17 with the same numbering as GeneralStatusCode. This enum is
 * int-backed, so a status byte casts in without narrowing.
 */
namespace Zenvatix.Matter.Core.Utilities.MessageFrames;

public enum GeneralCode
{
    Success = 0,
    Failure = 1,
    BadPrecondition = 2,
    OutOfRange = 3,
    BadRequest = 4,
    Unsupported = 5,
    Unexpected = 6,
    ResourceExhausted = 7,
    Busy = 8,
    Timeout = 9,
    Continue = 10,
    Aborted = 11,
    InvalidArgument = 12,
    NotFound = 13,
    AlreadyExists = 14,
    PermissionDenied = 15,
    DataLoss = 16,
    MessageTooLate = 17
}

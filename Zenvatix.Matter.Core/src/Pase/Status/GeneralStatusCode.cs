/*
 * General status codes 0 to 17 stored in one byte. The numbering matches GeneralCode member for
 * member, so converting between the two is a cast by value.
 */
namespace Zenvatix.Matter.Core.Pase.Status;

public enum GeneralStatusCode : byte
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
    
    MessageTooLarge = 17
}

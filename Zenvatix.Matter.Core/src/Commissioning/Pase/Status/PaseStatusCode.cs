/*
 * One-byte outcome codes for passcode session setup. Zero is the only success value; every other
 * member names a failure.
 */
namespace Zenvatix.Matter.Core.Commissioning.Pase.Status;

public enum PaseStatusCode : byte
{
    SessionEstablishmentSuccess = 0,
    NoSharedTrustRoots = 1,
    InvalidParameter = 2,
    CloseSession = 3,
    Busy = 4,
    InvalidPasscode = 5,
    InvalidPbkdfParameters = 6,
    Spake2ValidationFailed = 7,
    ConfirmationFailed = 8,
    SessionAlreadyExists = 9,
    InvalidSessionId = 10,
    CryptoFailed = 11
}

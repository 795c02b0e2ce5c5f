/*
 * Fixed sizes for building and checking passcode-handshake messages: lengths of the exchanged
 * values, the bounds on salt length, minimum message lengths, and byte widths of primitive fields.
 */
namespace Zenvatix.Matter.Core.Pase.Messages;

public static class PaseMessageConstants
{
    public const int PA_LENGTH = 65;                    
    public const int PB_LENGTH = 65;                   
    public const int CA_LENGTH = 32;                  
    public const int CB_LENGTH = 32;                   
    /// <summary>
    /// Lower bound of the allowed salt length, paired with MAX_SALT_LENGTH as the upper bound.
    /// </summary>
    public const int MIN_SALT_LENGTH = 16;             
    public const int MAX_SALT_LENGTH = 32;              
    
    public const int PBKDF_PARAM_REQ_MIN_LENGTH = 37;   
    public const int PBKDF_PARAM_RESP_MIN_LENGTH = 67;
    public const int PBKDF_PARAM_SET_MIN_LENGTH = 5;  
    
    public const int INITIATOR_RANDOM_LENGTH = 32;    
    public const int RESPONDER_RANDOM_LENGTH = 32;   
    /// <summary>
    /// Byte widths of byte, ushort and uint, equal to sizeof for those types.
    /// </summary>
    public const int BYTE_SIZE = 1;                  
    public const int USHORT_SIZE = 2;                
    public const int UINT_SIZE = 4;                   
}

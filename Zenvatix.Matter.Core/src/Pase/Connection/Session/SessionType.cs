/*
 * Kinds of secure session, with the default values 0, 1 and 2.
 */
namespace Zenvatix.Matter.Core.Pase.Connection.Session;

/// <summary>
/// Indicates the type of a session
/// </summary>
public enum SessionType
{
    Pase,
    
    Case,
    
    Group
}

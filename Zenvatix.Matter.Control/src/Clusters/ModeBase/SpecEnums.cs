/*
 * Attribute ids shared by mode clusters, and a callback that receives a mode's name and index.
 */
namespace Zenvatix.Matter.Control.Clusters.ModeBase
{
    public enum ModeBaseAttribute : byte
    {
        SupportedModes = 0x00,
        CurrentMode = 0x01,
        StartUpMode = 0x02,
        OnMode = 0x03,
    }

    public delegate void ModeDisplayDelegate(string modeName, ushort index);
}

/*
 * Base for objects stored as JSON, each carrying the key it is stored under.
 */
using Newtonsoft.Json;

namespace Zenvatix.SimplSharp
{
    [JsonObject(MemberSerialization.OptOut)]
    public abstract class AStorableObject
    {
        public AStorableObject(string key)
        {
            StoreKey = key;
        }
        public string StoreKey { get; set; }
    }
}

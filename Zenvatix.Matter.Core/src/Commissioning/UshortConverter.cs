/*
 * Lets Newtonsoft.Json write a ushort as a string and parse it back from the token's text.
 */
using Newtonsoft.Json;
using System;

namespace Zenvatix.Matter.Core.Commissioning
{
    /// <summary>
    /// Stores a ushort as a string in json
    /// </summary>
    public class UshortConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value?.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A null token throws here, and text outside 0 to 65535 makes ushort.Parse throw an
            // overflow error.
            return ushort.Parse(reader.Value.ToString());
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ushort);
        }
    }
}

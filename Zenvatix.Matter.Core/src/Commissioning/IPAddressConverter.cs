/*
 * Lets Newtonsoft.Json store an IPAddress as its text form and parse it back when reading.
 */
using Newtonsoft.Json;
using System;
using System.Net;

namespace Zenvatix.Matter.Core.Commissioning
{
    /// <summary>
    /// Stores an IPAddress as a string in json
    /// </summary>
    public class IPAddressConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value?.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A null token reads back as null, while text that is not a valid address makes
            // IPAddress.Parse throw.
            return reader.Value != null ? IPAddress.Parse(reader.Value.ToString()) : null;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IPAddress);
        }
    }
}

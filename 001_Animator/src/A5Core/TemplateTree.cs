/*
 * Json.NET converter that writes string values verbatim as raw JSON instead of quoted strings; it
 * never reads.
 */
using System;
using Newtonsoft.Json;

namespace A5Core
{
    internal class TemplateTree : JsonConverter
    {
        public TemplateTree()
        {
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override bool CanRead => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The string goes out unescaped, so "[1,2]" becomes an array; the text must already be
            // valid JSON.
            writer.WriteRawValue((string)value);
        }
    }
}

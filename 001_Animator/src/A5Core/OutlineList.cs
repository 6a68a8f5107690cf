/*
 * Writes string values into JSON output verbatim, unquoted and unescaped, so each string must
 * already hold valid JSON.
 */
using System;
using Newtonsoft.Json;

namespace A5Core
{
    internal class OutlineList : JsonConverter
    {
        public OutlineList()
        {
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override bool CanRead
        {
            get
            {
                // With false, Json.NET skips this converter on reading, so deserialization does
                // not reach ReadJson.
                return false;
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteRawValue((string)value);
		}
	}
}

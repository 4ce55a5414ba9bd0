// Stand-in for JsonFx: JsonWriter.Serialize on Newtonsoft.Json, written as JsonFx did (compact, enum names, round-trip floats).
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JsonFx.Json
{
    public class JsonWriter
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Formatting = Formatting.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Converters = { new StringEnumConverter(), new NumberConverter() },
        };

        private JsonWriter() { }

        public static string Serialize(object data) => JsonConvert.SerializeObject(data, Settings);

        private sealed class NumberConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
                => objectType == typeof(float) || objectType == typeof(double) || objectType == typeof(decimal);

            public override bool CanRead => false;

            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
                => throw new NotSupportedException();

            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
            {
                switch (value)
                {
                    case float f when float.IsNaN(f) || float.IsInfinity(f):
                    case double d when double.IsNaN(d) || double.IsInfinity(d):
                        writer.WriteNull();
                        break;
                    case float f:
                        writer.WriteRawValue(f.ToString("r", CultureInfo.InvariantCulture));
                        break;
                    case double d:
                        writer.WriteRawValue(d.ToString("r", CultureInfo.InvariantCulture));
                        break;
                    default:
                        writer.WriteRawValue(((decimal)value).ToString("g", CultureInfo.InvariantCulture));
                        break;
                }
            }
        }
    }
}

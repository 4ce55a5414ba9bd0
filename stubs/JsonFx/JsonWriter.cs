// Stand-in for JsonFx: JsonWriter.Serialize on Newtonsoft.Json, written as JsonFx did (compact, enum names, round-trip floats).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
    public class JsonWriter
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Formatting = Formatting.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Converters = { new StringEnumConverter(), new NumberConverter() },
            ContractResolver = new EngineTypesAsFields(),
        };

        private JsonWriter() { }

        public static string Serialize(object data) => JsonConvert.SerializeObject(data, Settings);

        // Engine types (Vector3 and the like) are written by their public fields only; their computed properties
        // (normalized, ...) would nest without end.
        private sealed class EngineTypesAsFields : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                if (type.Assembly.GetName().Name != "UnityEngine") return base.CreateProperties(type, memberSerialization);
                return base.CreateProperties(type, MemberSerialization.Fields)
                    .Where(p => type.GetField(p.UnderlyingName, BindingFlags.Instance | BindingFlags.Public) != null).ToList();
            }
        }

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

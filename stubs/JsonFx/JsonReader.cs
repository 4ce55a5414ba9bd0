// Stand-in for JsonFx: JsonReader.Deserialize on Newtonsoft.Json, read back as JsonFx did (Dictionary<string, object>, typed arrays, int).
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using Newtonsoft.Json;

namespace JsonFx.Json
{
    public class JsonReader
    {
        private JsonReader() { }

        public static object Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value)) return null;
            using (var reader = new JsonTextReader(new StringReader(value)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                if (!reader.Read()) return null;
                return ReadValue(reader);
            }
        }

        private static object ReadValue(JsonTextReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    var dict = new Dictionary<string, object>();
                    while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                    {
                        string key = (string)reader.Value;
                        reader.Read();
                        dict[key] = ReadValue(reader);
                    }
                    return dict;
                case JsonToken.StartArray:
                    return ReadArray(reader);
                case JsonToken.Integer:
                    return Whole(reader.Value);
                case JsonToken.Float:
                    return Convert.ToDouble(reader.Value);
                case JsonToken.String:
                case JsonToken.Boolean:
                    return reader.Value;
                case JsonToken.Comment:
                    reader.Read();
                    return ReadValue(reader);
                default:
                    return null;
            }
        }

        private static object Whole(object v)
        {
            if (v is BigInteger big) return (decimal)big;
            long l = Convert.ToInt64(v);
            if (l >= int.MinValue && l <= int.MaxValue) return (int)l;
            return l;
        }

        private static object ReadArray(JsonTextReader reader)
        {
            var items = new List<object>();
            Type itemType = null;
            bool typeSet = false;
            while (reader.Read() && reader.TokenType != JsonToken.EndArray)
            {
                object item = ReadValue(reader);
                items.Add(item);
                if (item == null)
                {
                    if (itemType != null && itemType.IsValueType) itemType = null;
                    typeSet = true;
                }
                else if (itemType != null && !itemType.IsInstanceOfType(item))
                {
                    if (item.GetType().IsAssignableFrom(itemType)) itemType = item.GetType();
                    else
                    {
                        itemType = null;
                        typeSet = true;
                    }
                }
                else if (!typeSet)
                {
                    itemType = item.GetType();
                    typeSet = true;
                }
            }
            if (itemType == null || itemType == typeof(object)) return items.ToArray();
            Array typed = Array.CreateInstance(itemType, items.Count);
            for (int i = 0; i < items.Count; i++) typed.SetValue(items[i], i);
            return typed;
        }
    }
}

/*
 * Serializes a UnityEngine Vector2 as JSON. The value is turned into a JToken, and when that token
 * is an object, a leading "Keys" array naming whichever of x and y it holds is inserted before
 * writing. Because CanRead is false, reading stays with Json.NET's default handling.
 */
using System;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using UnityEngine;

namespace JsonDotNet.Extras.CustomConverters
{
    public class Vector2Converter : JsonConverter
    {
        public Vector2Converter() { }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JToken t = JToken.FromObject(value);
            if (t.Type != JTokenType.Object)
            {
                t.WriteTo(writer);
            }
            else
            {
                JObject o = (JObject)t;
                var keys = o.Properties()
                  .Where(p => p.Name == "x" || p.Name == "y")
                  .Select(p => p.Name).ToList();
                // AddFirst places "Keys" ahead of every other property, and the names keep the
                // object's own property order.
                o.AddFirst(new JProperty("Keys", new JArray(keys)));
                o.WriteTo(writer);
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotImplementedException("Unnecessary because CanRead is false. The type will skip the converter.");
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanConvert(Type objectType)
        {
            // Matches only the exact Vector2 type, not a nullable Vector2.
            return objectType == typeof(Vector2);
        }
    }
}

/*
 * Wraps Newtonsoft.Json with one settings object per instance, used by every serialize and
 * deserialize call. Each call runs under a single static lock shared by all instances. The
 * settings write no type names or reference ids, omit null and default values, and write enums as
 * names through StringEnumConverter.
 */
using System;
using BaseModel;
using Newtonsoft.Json;

namespace WestModel
{
    public class MessageSerializer : IMessageSerializer
    {
        private JsonSerializerSettings settings;

        public MessageSerializer()
        {
            // DefaultValueHandling.Ignore drops members equal to their type default, such as 0,
            // false or null. A tile at Level 0 therefore writes no "l" key and reads back as 0.
            settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.None,
                TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple,
                PreserveReferencesHandling = PreserveReferencesHandling.None,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Ignore,
            };
            settings.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());
        }

        /// <summary>
        /// Static, so every instance serializes through the same lock.
        /// </summary>
        static Object lockObject = new Object();

        public string SerializeObject(object value)
        {
            lock (lockObject)
            {
                return JsonConvert.SerializeObject(value, Newtonsoft.Json.Formatting.None, settings);
            }
        }

        public string SerializeObjectIndented(object value)
        {
            lock (lockObject)
            {
                return JsonConvert.SerializeObject(value, Newtonsoft.Json.Formatting.Indented, settings);
            }
        }

        public object DeserializeObject(Type type, string value)
        {
            lock (lockObject)
            {
                return JsonConvert.DeserializeObject(value, type, settings);
            }
        }

        public T DeserializeObject<T>(string value)
        {
            lock (lockObject)
            {
                return JsonConvert.DeserializeObject<T>(value, settings);
            }
        }

        public T Deserialize<T>(string value)
        {
            lock (lockObject)
            {
                // Re-enters the lock through DeserializeObject<T>, which works because a C# lock
                // can be taken again by the thread already holding it.
                return DeserializeObject<T>(value);
            }
        }
    }
}

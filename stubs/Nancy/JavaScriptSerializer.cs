// Stand-in for Nancy.Json.JavaScriptSerializer: camelCase keys on write, any case on read, "" or null reads as default.
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Nancy.Json
{
    public class JavaScriptSerializer
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FirstLetterLowerResolver(),
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
            DateParseHandling = DateParseHandling.None,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        public string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, settings);
        }

        public T Deserialize<T>(string input)
        {
            return string.IsNullOrWhiteSpace(input) ? default(T) : JsonConvert.DeserializeObject<T>(input, settings);
        }

        class FirstLetterLowerResolver : DefaultContractResolver
        {
            protected override string ResolvePropertyName(string name)
            {
                return name.Length == 0 ? name : char.ToLowerInvariant(name[0]) + name.Substring(1);
            }
        }
    }
}

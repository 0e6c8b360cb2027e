// Stand-in for System.Json.JsonValue: a JSON value over Newtonsoft's JToken; JSON null and missing keys come back as null.
using System.Collections;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace System.Json
{
    public class JsonValue : IEnumerable
    {
        readonly JToken token;

        JsonValue(JToken token)
        {
            this.token = token;
        }

        static JsonValue Wrap(JToken token)
        {
            return token == null || token.Type == JTokenType.Null ? null : new JsonValue(token);
        }

        public static JsonValue Parse(string jsonString)
        {
            using (var reader = new JsonTextReader(new StringReader(jsonString)) { DateParseHandling = DateParseHandling.None })
            {
                return Wrap(JToken.ReadFrom(reader));
            }
        }

        /// <summary>
        /// Missing keys give null here, where System.Json's indexer throws KeyNotFoundException.
        /// </summary>
        public JsonValue this[string key] => Wrap(((JObject)token)[key]);

        public int Count => ((JContainer)token).Count;

        // Arrays yield their elements, objects their values, in order.
        public IEnumerator GetEnumerator()
        {
            return (token is JObject o ? o.PropertyValues() : token.Children()).Select(Wrap).GetEnumerator();
        }

        public override string ToString()
        {
            return token.ToString(Formatting.None);
        }

        public static implicit operator string(JsonValue value)
        {
            return value == null ? null : value.token.Type == JTokenType.String ? (string)value.token : value.ToString();
        }

        public static implicit operator int(JsonValue value) => (int)value.token;
        public static implicit operator long(JsonValue value) => (long)value.token;
        public static implicit operator float(JsonValue value) => (float)value.token;
        public static implicit operator bool(JsonValue value) => (bool)value.token;
    }
}

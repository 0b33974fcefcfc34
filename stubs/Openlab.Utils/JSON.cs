// Stand-in for the maker's Openlab.Utils library, which can't be had here: JSON decoding into
// Hashtable and ArrayList, handed on to Newtonsoft.Json.
using System.Collections;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Openlab.Utils
{
    public static class JSON
    {
        /// <summary>
        /// Objects as Hashtable, arrays as ArrayList, scalars as their values; null when the text
        /// is not JSON.
        /// </summary>
        public static object JsonDecode(string text)
        {
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(text ?? string.Empty)) { DateParseHandling = DateParseHandling.None })
                {
                    return ToObject(JToken.ReadFrom(reader));
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object ToObject(JToken token)
        {
            JObject obj = token as JObject;
            if (obj != null)
            {
                Hashtable table = new Hashtable();
                foreach (JProperty property in obj.Properties())
                {
                    table[property.Name] = ToObject(property.Value);
                }
                return table;
            }
            JArray array = token as JArray;
            if (array != null)
            {
                return new ArrayList(array.Select(ToObject).ToList());
            }
            return ((JValue)token).Value;
        }
    }
}

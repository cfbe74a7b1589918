/*
 * Turns a JSON text into a URL query string. Convert parses it into a token tree and hands an
 * empty dictionary to Flatten, which walks the tree recursively and stores one entry per leaf
 * under a path key. Convert then percent-escapes each key and value and joins the pairs with "&".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lorvodor.Ecr.FiscalizationHR20.Helpers
{
    public static class JsonToQueryStringConverter
    {
        public static string Convert(string json)
        {
            // dates stay the ISO strings they were written as, not DateTimes printed in the current culture
            JToken token = JsonConvert.DeserializeObject<JToken>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            Dictionary<string, string> dict = new Dictionary<string, string>();

            Flatten(token, dict, null);

            // Pairs come out in the dictionary's enumeration order, and keys are escaped as well
            // as values. For example, {"a":{"b":[1,true]}} yields the keys a.b[0] and a.b[1] with
            // the values 1 and true.
            return string.Join("&",
                dict.Select(kvp =>
                    Uri.EscapeDataString(kvp.Key) + "=" + Uri.EscapeDataString(kvp.Value))
                );
        }

        private static void Flatten(JToken token, Dictionary<string, string> dict, string prefix)
        {
            if (token.Type == JTokenType.Object)
            {
                foreach (var property in token.Children<JProperty>())
                {
                    // Properties of the root object get no prefix, and nested properties are
                    // joined with dots. An empty object or array adds no entry.
                    string newKey = prefix == null ? property.Name : prefix + "." + property.Name;
                    Flatten(property.Value, dict, newKey);
                }
            }
            else if (token.Type == JTokenType.Array)
            {
                int index = 0;
                foreach (var item in token)
                {
                    // A top-level array has a null prefix, which Format renders as empty, so its
                    // keys are "[0]", "[1]" and so on.
                    string newKey = string.Format("{0}[{1}]", prefix, index);
                    Flatten(item, dict, newKey);
                    index++;
                }
            }
            else
            {
                // Booleans are lowercased because their ToString gives "True"/"False". Other
                // values use the invariant culture, so 1.5 stays "1.5" in every locale, and a JSON
                // null becomes an empty string.
                dict[prefix] = token.Type == JTokenType.Boolean ? token.ToString().ToLowerInvariant() : ((JValue)token).ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}

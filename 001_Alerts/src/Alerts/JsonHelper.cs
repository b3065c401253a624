/*
 * Serializes and parses JSON with one shared camel-case setting, so the payloads written and the
 * replies read use the same naming rules.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Alerts
{
    internal static class JsonHelper
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings()
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        internal static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, Settings);
        }

        internal static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }
    }
}

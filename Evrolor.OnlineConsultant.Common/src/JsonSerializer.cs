/*
 * Serializes any object to indented JSON with type names embedded, so the output records each
 * object's runtime type.
 */
using Newtonsoft.Json;

namespace Evrolor.OnlineConsultant.Common
{
    public static class JsonSerializer
    {
        static public string Serialize(object obj)
        {
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.All
            };

            return Newtonsoft.Json.JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.Indented, jsonSerializerSettings);
        }
    }
}

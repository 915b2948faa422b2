using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UtilityUC
{
    public static class Utility
    {
        /// <summary>
        /// URL-safe Base64 without padding. Bytes FB FF encode as "+/8=" and are returned as "-_8".
        /// </summary>
        public static string ToUrlSafeBase64(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Parsing runs synchronously and the Task only wraps the result, so malformed JSON
        /// surfaces as an exception when the task is awaited.
        /// </summary>
        public static async Task<JObject> JsonParser(string json)
        {
            return await Task.FromResult(JObject.Parse(json));
        }

        public static async Task<object> JsonParser(string json, Type type)
        {
            return await Task.FromResult(JsonParserSync(json, type));
        }

        public static object JsonParserSync(string json, Type type)
        {
            return JsonConvert.DeserializeObject(json, type);
        }
    }
}

/*
 * Stores and reads typed values in an ASP.NET Core session as JSON strings through
 * Newtonsoft.Json.
 */
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace ProtectorNet {
    public static class SessionExtensions {
        public static void Set<T>(this ISession session, string key, T value) {
            session.SetString(key, JsonConvert.SerializeObject(value));
        }

        public static T Get<T>(this ISession session, string key) {
            var value = session.GetString(key);
            // A missing key yields default(T) rather than throwing.
            return value == null ? default : JsonConvert.DeserializeObject<T>(value);
        }
    }
}

/*
 * Wraps Json.NET: a null object serializes to null, and a null or empty string deserializes to
 * default(T), which is null for classes or 0 for int.
 */
using Newtonsoft.Json;

namespace Common.Core.Helpers
{
    public static class SerializationHelper
    {
        public static string Serialize(object @object)
        {
            if (@object == null)
                return null;

            return JsonConvert.SerializeObject(@object);
        }

        public static T Deserialize<T>(string serializedObject)
        {
            if (string.IsNullOrEmpty(serializedObject))
                return default(T);
            return JsonConvert.DeserializeObject<T>(serializedObject);
        }
    }
}

/*
 * Wraps System.Text.Json with one shared options object. Every call reads property names
 * case-insensitively, writes them in camelCase without indentation, and writes null in place of
 * any reference that would form a cycle.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CaltaZa.DataProcess
{
    internal class JsonHelper
    {
        /// <summary>
        /// A single static instance, because the serializer caches type metadata per options
        /// object; reusing it avoids rebuilding that cache on each call.
        /// </summary>
        private static readonly JsonSerializerOptions _globalOptions =
                    new()
                    {
                        PropertyNameCaseInsensitive = true,
                        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                        WriteIndented = false,
                        ReferenceHandler = ReferenceHandler.IgnoreCycles
                    };

        /// <summary>
        /// 将 JSON 字符串反序列化为指定类型
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, _globalOptions);
        }

        public static TValue Deserialize<TValue>(string json, Type returnType)
        {
            // The untyped result is cast to TValue, so returnType must be assignable to TValue, or
            // the cast throws InvalidCastException.
            return (TValue)JsonSerializer.Deserialize(json, returnType, _globalOptions);
        }

        /// <summary>
        /// 将对象序列化为 JSON 字符串
        /// </summary>
        public static string Serialize(object value)
        {
            return JsonSerializer.Serialize(value, _globalOptions);
        }

        /// <summary>
        /// 反序列化 Stream 中的 JSON 数据
        /// </summary>
        public static async Task<T> DeserializeFromStreamAsync<T>(Stream stream)
        {
            return await JsonSerializer.DeserializeAsync<T>(stream, _globalOptions);
        }
    }
}

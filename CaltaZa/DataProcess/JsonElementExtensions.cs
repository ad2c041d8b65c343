/*
 * Adds null-tolerant reading helpers to JsonElement. Get steps into an object property and yields
 * an Undefined element instead of throwing when the property is missing. ToStringOrDefault and
 * IsNullOrUndefined treat that Undefined result like JSON null. As a result, a chain such as
 * root.Get("a").Get("b").ToStringOrDefault() ends in the default value when any step is missing.
 */
using System.Text.Json;

namespace CaltaZa.DataProcess
{
    public static class JsonElementExtensions
    {
        /// <summary>
        /// 安全获取属性，找不到或不是对象时返回 default(JsonElement)
        /// </summary>
        public static JsonElement Get(
            this JsonElement element,
            string propertyName)
        {
            if (element.ValueKind == JsonValueKind.Object &&
                element.TryGetProperty(propertyName,
                    out var value))
            {
                return value;
            }

            // default(JsonElement) has ValueKind Undefined, so a further Get on it fails the
            // Object check and returns default again rather than throwing.
            return default;
        }

        /// <summary>
        /// 将 JsonElement 转成字符串，支持所有基本类型和对象（转为 JSON 字符串）
        /// 如果元素为 Null 或 Undefined，返回 defaultValue
        /// </summary>
        public static string ToStringOrDefault(
            this JsonElement element,
            string defaultValue = "")
        {
            if (element.ValueKind == JsonValueKind.Null ||
                element.ValueKind == JsonValueKind.Undefined)
                return defaultValue;

            // true and false are mapped explicitly because JsonElement.ToString() would give
            // "True" and "False". Numbers keep their raw JSON text, so 1.50 stays "1.50".
            return element.ValueKind switch
            {
                JsonValueKind.String => element.GetString() ?? defaultValue,
                JsonValueKind.True => "true",
                JsonValueKind.False => "false",
                _ => element.ToString() // Number、Object、Array 等转为 JSON 字符串
            };
        }

        /// <summary>
        /// 判断元素是否为 Null 或 Undefined
        /// </summary>
        public static bool IsNullOrUndefined(
            this JsonElement element)
            => element.ValueKind == JsonValueKind.Null ||
               element.ValueKind == JsonValueKind.Undefined;
    }
}

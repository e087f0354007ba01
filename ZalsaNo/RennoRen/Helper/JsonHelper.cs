using System.Text.Json;
using System.Text.Json.Nodes;
using RennoRen.JSNativeInterop.Defines;

namespace RennoRen.Helper
{
    /// <summary>
    /// Builds the indented response envelope sent to the web page, and reads typed values from JSON
    /// request parameters.
    /// </summary>
    static class JsonHelper
    {
        private static readonly JsonSerializerOptions jsonSerializerOptions = new()
        {
            WriteIndented = true,
        };

        /// <summary>
        /// Uses an empty data object, code 0 and an empty message. Status is the envelope's own
        /// field, separate from Response.Code.
        /// </summary>
        public static string GenerateJsResponseJsonText(long id, int status = 0)
        {
            return GenerateJsResponseJsonText(id, new JsonObject(), 0, string.Empty, status);
        }

        public static string GenerateJsResponseJsonText(long id, JsonObject data, int status = 0)
        {
            return GenerateJsResponseJsonText(id, data, 0, string.Empty, status);
        }

        public static string GenerateJsResponseJsonText(long id, JsonObject data, int code, string message, int status = 0)
        {
            var jsresponse = new JsResponse();
            jsresponse.Id = id;
            jsresponse.Status = status;
            jsresponse.Response = new JsResponseContext
            {
                Code = code,
                Data = data,
                Message = message
            };

            return JsonSerializer.Serialize(jsresponse, jsonSerializerOptions);
        }

        /// <summary>
        /// 没有值时，返回默认值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="params_"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T GetValueByKey<T>(this JsonObject params_, string key) where T : struct
        {
            // Returns default(T) for a null object, a missing or null key, an object or array
            // node, or a value that cannot convert to T. For example, a JSON string "5" read as
            // int gives 0.
            if (params_ == null)
            {
                return default;
            }

            params_.TryGetPropertyValue(key, out var pair);
            if (pair != null)
            {
                if (pair is JsonValue jsonValue && jsonValue.TryGetValue(out T value))
                {
                    return value;
                }
            }
            return default;
        }
        /// <summary>
        /// 没有值时，返回空字符串
        /// </summary>
        /// <param name="params_"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetStringByKey(this JsonObject params_, string key)
        {
            if (params_ == null)
            {
                return string.Empty;
            }
            params_.TryGetPropertyValue(key, out var pair);
            // Only JSON strings count here, so a number such as 5 yields "" rather than "5".
            if (pair != null &&
                pair is JsonValue jsonValue &&
                pair.GetValueKind() == JsonValueKind.String &&
                jsonValue.TryGetValue(out string value) &&
                value != null)
            {
                return value;
            }

            return string.Empty;
        }
    }
}

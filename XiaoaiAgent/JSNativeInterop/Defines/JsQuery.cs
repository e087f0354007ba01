/*
 * Top-level envelope: mode selects a QueryMode and data carries the JsMessage payload.
 */
using System.Text.Json.Serialization;

namespace XiaoaiAgent.JSNativeInterop.Defines
{
    //它描述JS中传过来的json字符串
    public struct JsQuery
    {
        [JsonPropertyName("mode")]
        public QueryMode Mode { get; set; }

        [JsonPropertyName("data")]
        public JsMessage Data { get; set; }
    }
}

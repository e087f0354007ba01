using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace XiaoaiAgent.JSNativeInterop.Defines
{
    //笔记引擎的回包：{"id": 请求ID, "response": {"code", "msg", "data"}}
    public class JsNoteResponse
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }
        [JsonPropertyName("response")]
        public JsonObject? Response { get; set; }
    }
}

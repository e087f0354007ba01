/*
 * Keeps the JSON "entry" object as an untyped JsonObject, leaving its keys unparsed.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace XiaoaiAgent.JSNativeInterop.Defines
{
    public struct JsDataEntryInfo
    {
        [JsonPropertyName("entry")]
        public JsonObject dataEntry { get; set; }
	}
}

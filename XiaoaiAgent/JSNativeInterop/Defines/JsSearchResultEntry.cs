/*
 * Describes one search hit: the untyped note, its matched ranges and its matched attachment refs.
 */
using System.Text.Json.Serialization;

namespace XiaoaiAgent.JSNativeInterop.Defines
{
    /// <summary>
    /// One matched range given by start and stop offsets. Serialization writes stop before start,
    /// following declaration order.
    /// </summary>
    public struct JsOneSearchPosition
    {
        [JsonPropertyName("stop")]
        public long  stop { get; set; }

        [JsonPropertyName("start")]
        public long  start { get; set; }
	}

    public struct JsSearchResultEntry
    {
        [JsonPropertyName("note")]
        public object note { get; set; }

        [JsonPropertyName("positions")]
        public JsOneSearchPosition[] positions { get; set; }

        [JsonPropertyName("matchedAttachmentRefs")]
        public object matchedAttachmentRefs { get; set; }
    }
}

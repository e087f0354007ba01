/*
 * Pairs a note's version number with its updateTime, both 64-bit integers defaulting to 0.
 */
using System.Text.Json.Serialization;

namespace XiaoaiAgent.JSNativeInterop.Defines
{
    public struct JsOneNoteVersion
    {
        [JsonPropertyName("updateTime")]
        public long updateTime { get; set; }

        [JsonPropertyName("version")]
        public long version { get; set; }
          
	}
}

/*
 * Holds the digest, mimeType and fileId strings of a note setting, keyed by identical JSON names.
 */
using System.Text.Json.Serialization;

namespace XiaoaiAgent.JSNativeInterop.Defines
{
    public struct JsNoteInfoSettingData
    {
        [JsonPropertyName("digest")]
        public string digest { get; set; }

        [JsonPropertyName("mimeType")]
        public string mimeType { get; set; }

        [JsonPropertyName("fileId")]
        public string fileId { get; set; }
	}
}

/*
 * Mirrors one entry of a note folder listing. It shares the note fields of JsOneNoteInfoEntry but
 * lacks setting and extraInfo, so those keys are ignored if the JSON sends them.
 */
using System.Text.Json.Serialization;

namespace XiaoaiAgent.JSNativeInterop.Defines
{
    public struct JsOneNoteFolderInfoEntry
    {
        [JsonPropertyName("snippet")]
        public string snippet { get; set; }

        /// <summary>
        /// modifyDate, alertDate and createDate are plain 64-bit integers with no unit conversion.
        /// </summary>
        [JsonPropertyName("modifyDate")]
        public long  modifyDate { get; set; }

        [JsonPropertyName("colorId")]
        public int  colorId { get; set; }

        [JsonPropertyName("subject")]
        public string subject { get; set; }

        [JsonPropertyName("alertDate")]
        public long  alertDate { get; set; }

        [JsonPropertyName("id")]
        public string id { get; set; }

        [JsonPropertyName("tag")]
        public string tag { get; set; }

        [JsonPropertyName("type")]
        public string type { get; set; }

        [JsonPropertyName("folderId")]
        public string folderId { get; set; }

        [JsonPropertyName("createDate")]
        public long  createDate { get; set; }

        /// <summary>
        /// status stays a raw string; no enum mapping is applied.
        /// </summary>
        [JsonPropertyName("status")]
        public string status { get; set; } 
    }
}

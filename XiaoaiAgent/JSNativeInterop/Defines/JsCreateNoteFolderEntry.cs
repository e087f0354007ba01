/*
 * Carries one note folder record between JSON and C#. Each property is named exactly like its JSON
 * key, so the attribute keeps the wire key even if a property is renamed.
 */
using System.Text.Json.Serialization;

namespace XiaoaiAgent.JSNativeInterop.Defines
{
    public struct JsCreateNoteFolderEntry
    {
        /// <summary>
        /// Being a struct field, any long or int whose key is missing from the JSON stays 0.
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

        [JsonPropertyName("createDate")]
        public long  createDate { get; set; }
	}
}

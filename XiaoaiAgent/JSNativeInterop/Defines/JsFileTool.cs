/*
 * Describes one file as a JSON record: path, size, two integer type codes, optional content and
 * extra data, a string timestamp and a match code.
 */
using System.Text.Json.Serialization;

namespace XiaoaiAgent.JSNativeInterop.Defines
{
    public struct JSFileInfo
    {
        [JsonPropertyName("file_path")]
        public string FilePath { get; set; }

        /// <summary>
        /// Unsigned 64-bit, so System.Text.Json rejects a negative file_size with a JsonException
        /// instead of wrapping it.
        /// </summary>
        [JsonPropertyName("file_size")]
        public ulong FileSize { get; set; }

        [JsonPropertyName("file_type")]
        public int FileType { get; set; }

        [JsonPropertyName("drive_type")]
        public int DriveType { get; set; }

        [JsonPropertyName("content")]
        public string? Content { get; set; }

        [JsonPropertyName("extra_data")]
        public string? ExtraData { get; set; }

        [JsonPropertyName("time_stamp")]
        public string TimeStamp { get; set; }

        [JsonPropertyName("match_with")]
        public int MatchWith { get; set; }
	}
}

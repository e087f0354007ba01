using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Nodes;
using System.Web;
using RennoRen;

namespace RennoRen.JSNativeInterop.Defines
{
    public struct JsQuery
    {
        [JsonPropertyName("mode")]
        public QueryMode Mode { get; set; }

        [JsonPropertyName("data")]
        public JsMessage Data { get; set; }
    }
    public struct JsConditionContext
    {
        [JsonPropertyName("condition")]
        public JsonObject Condition { get; set; }
    }

    public struct JSMediaMatchPoint
    {
        [JsonPropertyName("start_point")]
        public UInt64 StartPoint { get; set; }

        [JsonPropertyName("end_point")]
        public UInt64 EndPoint { get; set; }

        [JsonPropertyName("file_content_hightlight")]
        public string FileContentHighlight { get; set; }
    }
    public struct JSZipMatchPoint
    {
        [JsonPropertyName("index")]
        public UInt64 ZipInnerFileIndex { get; set; }

        [JsonPropertyName("name")]
        public string ZipInnerFileName { get; set; }

        [JsonPropertyName("size")]
        public UInt64 ZipInnerFileSize { get; set; }

        [JsonPropertyName("mtime")]
        public string ZipInnerFileMTime { get; set; }
    }

    public struct JSFileInfo
    {
        [JsonPropertyName("file_id")]
        public string FileID { get; set; }
        [JsonPropertyName("file_uid")]
        public string FileUID { get; set; }

        [JsonPropertyName("file_path")]
        public string FilePath { get; set; }

        [JsonPropertyName("file_name_with_highlight")]
        public string FileNameWithHighlight { get; set; }

        [JsonPropertyName("file_content_with_highlight")]
        public string FileContentWithHighlight { get; set; }

        [JsonPropertyName("file_size")]
        public UInt64 FileSize { get; set; }

        [JsonPropertyName("file_type")]
        public int FileType { get; set; }

        [JsonPropertyName("drive_type")]
        public int DriveType { get; set; }

        [JsonPropertyName("content")]
        public string Content { get; set; }
        
        [JsonPropertyName("extra_data")]
        public string ExtraData { get; set; }
        
        [JsonPropertyName("time_stamp")]
        public string TimeStamp { get; set; }

        [JsonPropertyName("match_with")]
        public int MatchWith { get; set; }

        [JsonPropertyName("best_match_point")]
        public int BestMatchPoint { get; set; }

        [JsonPropertyName("match_points")]
        public object MatchPoints { get; set; }

    }

    public struct JSDeviceInfo
    {
        [JsonPropertyName("device_id")]
        public string DeviceId { get; set; }

        [JsonPropertyName("device_name")]
        public string DeviceName { get; set; }

        [JsonPropertyName("drive_letter")]
        public string DeviceLetter { get; set; }

        [JsonPropertyName("device_type")]
        public int DeviceType { get; set; }

        [JsonPropertyName("connect_status")]
        public int ConnectStatus { get; set; }
    }
    public struct JsCookieResponse
    {
        [JsonPropertyName("cuser_id")]
        public string CUserId { get; set; }
        [JsonPropertyName("service_token")]
        public string ServiceToken { get; set; }
    }
    public struct JsTypeFiles
    {
        [JsonPropertyName("file_type")]
        public int FileType { get; set; }

        [JsonPropertyName("files")]
        public object TypeFiles { get; set; }
    }
}

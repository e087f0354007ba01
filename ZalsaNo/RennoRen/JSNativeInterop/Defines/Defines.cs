/*
 * Data-transfer types that System.Text.Json maps to and from the snake_case JSON exchanged with
 * the web page. Each property's JsonPropertyName attribute sets its wire key, so a C# property can
 * be renamed freely, but editing an attribute string changes the protocol. A JsMessage wraps an id
 * and a JsRequest. The handlers match the request's method string against JsMethodDefine constants
 * and read its params object key by key. The remaining structs describe files, devices, match
 * points and replies, and several fields typed object or JsonObject can hold any JSON.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace RennoRen.JSNativeInterop.Defines
{
    /// <summary>
    /// Method is compared with == against JsMethodDefine values, so it must match one exactly,
    /// including case; Params stays null when the JSON has no params key, and every reader checks
    /// for that.
    /// </summary>
    public class JsRequest
    {
        [JsonPropertyName("method")]
        public string Method { get; set; }

        [JsonPropertyName("params")]
        public JsonObject? Params { get; set; }
    }

    /// <summary>
    /// Being a struct, a JsMessage is copied when passed to a handler; the handlers reuse Id as the
    /// query id or as the stored registration id, so it must survive the round trip unchanged.
    /// </summary>
    public struct JsMessage
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }
        /// <summary>
        /// Nullable so that a missing key deserializes to null rather than false, letting absence
        /// be told apart from an explicit false.
        /// </summary>
        [JsonPropertyName("persistent")]
        public bool? Persistent { get; set; }
        [JsonPropertyName("request")]
        public JsRequest? Request { get; set; }

    }

    /// <summary>
    /// Pairs a QueryMode with a full JsMessage; Data is a struct, so it is never null, and a
    /// missing data key yields a default message with Id 0 and Request null.
    /// </summary>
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
        public JsonObject? Condition { get; set; }
    }

    /// <summary>
    /// Response is typed object, so System.Text.Json writes it using its runtime type and reads it
    /// back as a JsonElement.
    /// </summary>
    public struct JsResponse
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }
        [JsonPropertyName("status")]
        public int Status { get; set; }
        [JsonPropertyName("response")]
        public object Response { get; set; }
    }

    /// <summary>
    /// Code is a long and Data an untyped JsonObject, so callers must look up keys inside Data
    /// themselves.
    /// </summary>
    public struct JsResponseContext
    {
        [JsonPropertyName("code")]
        public long Code { get; set; }
        [JsonPropertyName("data")]
        public JsonObject? Data { get; set; }
        [JsonPropertyName("message")]
        public string Message { get; set; }
    }
    /// <summary>
    /// The wire key for FileContentHighlight is the attribute string exactly as written, which
    /// differs from the property name; the peer must use the same key.
    /// </summary>
    public struct JSMediaMatchPoint
    {
        // 匹配开始点，匹配的字符在内容中序号，从0开始
        [JsonPropertyName("start_point")]
        public ulong StartPoint { get; set; }
        // 匹配结束点，匹配的字符在内容中序号，从0开始
        [JsonPropertyName("end_point")]
        public ulong EndPoint { get; set; }
        //命中的关键字,用于媒体中匹配音视频中的文本
        [JsonPropertyName("file_content_hightlight")]
        public string FileContentHighlight { get; set; }
    }

    /// <summary>
    /// Both fields are strings, so the position description and the extracted image are passed
    /// through without being parsed here.
    /// </summary>
    public struct JSDocImgMatchPoint
    {
        //文档中提取出来的图片在内容中位置描述
        [JsonPropertyName("position")]
        public string Position { get; set; }
        //文档中提取出来的图片
        [JsonPropertyName("ori_img")]
        public string OriImg { get; set; }
    }

    public struct JSDocTxtMatchPoint
    {
        //文档中高亮点在内容中位置描述
        [JsonPropertyName("position")]
        public string Position { get; set; }
        //命中的关键字,用于文档中匹配内容的文本
        [JsonPropertyName("file_content_hightlight")]
        public string FileContentHighlight { get; set; }
    }

    /// <summary>
    /// Index and size are ulong, so a negative number in the JSON makes deserialization throw
    /// instead of storing a value.
    /// </summary>
    public struct JSZipMatchPoint
    {
        //命中点文件在压缩包中的序号
        [JsonPropertyName("index")]
        public ulong ZipInnerFileIndex { get; set; }
        //命中点文件在压缩包中的名称
        [JsonPropertyName("name")]
        public string ZipInnerFileName { get; set; }
        //命中点文件在压缩包中的逻辑大小
        [JsonPropertyName("size")]
        public ulong ZipInnerFileSize { get; set; }
        //命中点文件在压缩包中的修改时间
        [JsonPropertyName("mtime")]
        public string ZipInnerFileMTime { get; set; }
    }

    //文件信息
    public struct JSFileInfo
    {
        // 文件ID(编码后)
        [JsonPropertyName("file_id")]
        public string FileID { get; set; }
        //文件在文件系统中唯一id
        [JsonPropertyName("file_uid")]
        public string FileUID { get; set; }
        //文件路径(文件完整路径)
        [JsonPropertyName("file_path")]
        public string FilePath { get; set; }
        //文件名(带高亮字段)
        [JsonPropertyName("file_name_with_highlight")]
        public string FileNameWithHighlight { get; set; }
        //文件内容(带高亮字段)，目前暂不提供。
        [JsonPropertyName("file_content_with_highlight")]
        public string FileContentWithHighlight { get; set; }
        //文件大小
        [JsonPropertyName("file_size")]
        public ulong FileSize { get; set; }
        //文件类型
        [JsonPropertyName("file_type")]
        public int FileType { get; set; }
        //磁盘类型
        [JsonPropertyName("drive_type")]
        public int DriveType { get; set; }
        //文件内容
        [JsonPropertyName("content")]
        public string Content { get; set; }
        //携带的附加参数，字符串类型，用于透传目的
        [JsonPropertyName("extra_data")]
        public string ExtraData { get; set; }
        //查询结果查询时间戳
        [JsonPropertyName("time_stamp")]
        public string TimeStamp { get; set; }
        //匹配的条件编号
        [JsonPropertyName("match_with")]
        public int MatchWith { get; set; }
        //最佳匹配点在匹配点数组中的序号，用于快速定位
        [JsonPropertyName("best_match_point")]
        public int BestMatchPoint { get; set; }
        //匹配点对象数组，用于定位匹配点
        [JsonPropertyName("match_points")]
        public object MatchPoints { get; set; }
    };

    /// <summary>
    /// DeviceLetter maps to the drive_letter key, so the property name and the wire key differ.
    /// </summary>
    public struct JSDeviceInfo
    {
        [JsonPropertyName("device_id")]
        public string DeviceId { get; set; }
        [JsonPropertyName("device_name")]
        public string DeviceName { get; set; }
        //设备盘符
        [JsonPropertyName("drive_letter")]
        public string DeviceLetter { get; set; }
        //设备类型 1：本地，2：共享，3：手机
        [JsonPropertyName("device_type")]
        public int DeviceType { get; set; }
        //设备连接状态
        [JsonPropertyName("connect_status")]
        public int ConnectStatus { get; set; }
    };

    /// <summary>
    /// Two strings read by key from a JSON object; absent keys leave them null.
    /// </summary>
    public struct JsCookieResponse
    {
        [JsonPropertyName("cuser_id")]
        public string CUserId { get; set; }
        [JsonPropertyName("service_token")]
        public string ServiceToken { get; set; }
    }

    /// <summary>
    /// TypeFiles is an untyped object, so its contents are read as a JsonElement, with no element
    /// type enforced.
    /// </summary>
    public struct JsTypeFiles
    {
        [JsonPropertyName("file_type")]
        public int FileType { get; set; }
        [JsonPropertyName("files")]
        public object TypeFiles { get; set; }
    }

    //--search_file 传入的搜索命令
    public class JsSearchCmd
    {
        /// <summary>
        /// Apart from Size, every field is a string, including the times and the comparison
        /// operator, so callers must parse them themselves.
        /// </summary>
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("query")]
        public string Query { get; set; }
        [JsonPropertyName("path")]
        public string Path { get; set; }
        [JsonPropertyName("file_type")]
        public string FileType { get; set; }
        [JsonPropertyName("start_time")]
        public string StartTime { get; set; }
        [JsonPropertyName("end_time")]
        public string EndTime { get; set; }
        [JsonPropertyName("size_compare")]
        public string SizeCompare { get; set; }
        /// <summary>
        /// A long, while its comparison operator arrives separately as the SizeCompare string.
        /// </summary>
        [JsonPropertyName("size")]
        public long Size { get; set; }
    }
}

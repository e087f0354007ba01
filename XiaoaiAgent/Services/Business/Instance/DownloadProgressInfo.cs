/*
 * Plain data holders for downloads, with no behaviour beyond Clear. DownloadDataGroup describes
 * one file to fetch: its URL, target path and optional version, checksum and install arguments.
 * SegmentInfo tracks one byte range of a download and how far it has got. DownloadProgressInfo is
 * a value-type snapshot of progress for reporting.
 */
using System.Xml.Serialization;

namespace XiaoaiAgent.Services.Business.Instance
{
    public class DownloadDataGroup
    {
        /// <summary>
        /// 下载url
        /// </summary>
        public string fileUrl = "";
        /// <summary>
        /// 保存的文件完整路径
        /// </summary>
        public string savePath = "";
        /// <summary>
        /// 版本号，可不填，如果需要保存旧版本的文件，则需要填
        /// </summary>
        public string version = "";
        /// <summary>
        /// md5，可不填，用于确认所下载的文件是否完好
        /// </summary>
        public string fileMd5 = "";
        /// <summary>
        /// 若提供，将使用 Process.Start() 开始更新
        /// </summary>
        public string installParams = ""; 
        /// <summary>
        /// 文件总大小，单位：bytes
        /// </summary>
        public ulong totalBytes = 0;

        /// <summary>
        /// Resets every field to an empty string or zero, so one instance can be reused for another
        /// download without stale URL, path or size.
        /// </summary>
        public void Clear()
        {
            fileUrl = "";
            savePath = "";
            totalBytes = 0;
            version = "";
            fileMd5 = "";
            installParams = "";
        }
    };

    public class SegmentInfo
    {
        public string? AppId { get; set; }
        public string? AppVersion { get; set; }
        public long Start { get; set; }
        public long End { get; set; }
        public long Current { get; set; }
        /// <summary>
        /// Set independently of Current, so a segment counts as done only when this flag is set.
        /// </summary>
        public bool IsFinished { get; set; }
    }

    public struct DownloadProgressInfo
    {
        public long TotalBytes { get; set; }
        public long BytesDownloaded { get; set; }
        /// <summary>
        /// Held as a long, so it carries whole percentages only.
        /// </summary>
        public long ProgressPercentage { get; set; }
        public double SpeedMBps { get; set; }
    }

}

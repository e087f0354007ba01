using System.Text.Json.Nodes;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using XiaoaiAgent.Helper;
using RennoRen;
using RennoRen.Helper;
using RennoRen.Services.UI.Interface;

namespace XiaoaiAgent.Services.UI.Instance
{
    internal class DragDropFileHandler
    {
        /// <summary>
        /// Static fields, so the armed state and message id are shared by all instances, while the
        /// file list belongs to each instance.
        /// </summary>
        static bool is_dragging_;
        static long drag_msgid_;
        private List<string> dragging_file_list_ = new List<string>();

        public DragDropFileHandler()
        {
        }

        public void SetIsDragging(bool is_dragging, long msg_id, List<string> dragging_file_list)
        {
            is_dragging_ = is_dragging;
            drag_msgid_ = msg_id;
            // Stores the caller's list reference, not a copy.
            dragging_file_list_ = dragging_file_list;
        }

        public void SendFilePathsToWebView(string uri)
        {
            if (is_dragging_ && uri.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                var localPath = new Uri(uri).LocalPath;
                // Drops a leading '/' on Windows, so a path such as "/C:/docs/a.txt" becomes
                // "C:/docs/a.txt".
                if (OperatingSystem.IsWindows() && localPath.StartsWith("/"))
                {
                    localPath = localPath[1..];
                }
                if (File.Exists(localPath) || Directory.Exists(localPath))
                {
                    var folderPath = Path.GetDirectoryName(localPath);

                    List<string> filePaths = new List<string>();
                    foreach (var item in dragging_file_list_)
                    {
                        filePaths.Add(folderPath + "\\" + item);
                    }

                    // 收集所有文件名
                    List<SelectFileInfo> selectFileInfos = new List<SelectFileInfo>();
                    foreach (var path in filePaths)
                    {
                        // File.Exists is false for directories, so dragged folders and missing
                        // names are left out of itemList.
                        if (File.Exists(path)) // 确认路径存在
                        {
                            SelectFileInfo selectFileInfo = new();
                            selectFileInfo.fileallpath_ = path;
                            selectFileInfo.filename_ = Path.GetFileNameWithoutExtension(path);
                            // Strips the dot, so ".pdf" becomes "pdf"; a file without an extension
                            // gets an empty format.
                            selectFileInfo.fileextension_ = Path.GetExtension(path).Replace(".", "");
                            selectFileInfo.filepath_ = Path.GetDirectoryName(path) ?? string.Empty;
                            selectFileInfos.Add(selectFileInfo);
                        }
                    }
                    var itemList = new System.Text.Json.Nodes.JsonArray();
                    foreach (var selectFileInfo in selectFileInfos)
                    {
                        itemList.Add(new JsonObject
                        {
                            ["name"] = selectFileInfo.filename_,
                            ["format"] = selectFileInfo.fileextension_,
                            ["path"] = selectFileInfo.fileallpath_,
                            ["size"] = RennoRen.Helper.MainHelper.GetFileSize(selectFileInfo.fileallpath_),
                        });
                    };

                    var dragFileInfoJsonObject = new JsonObject
                    {
                        ["code"] = 0,
                        ["message"] = "success",
                        ["itemList"] = itemList,
                    };
                    // Addressed to the id stored by SetIsDragging, with code 0 even when itemList
                    // ends up empty.
                    var web_msg = RennoRen.Helper.JsonHelper.GenerateJsResponseJsonText(drag_msgid_, dragFileInfoJsonObject);
                    LogHelper.Trace(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name} : " + $"{web_msg}");

                    RennoRen.Helper.IocHelper.Services?.GetService<IRagWebViewService>()?
                        .PostWebMessageAsJson(web_msg);

                    // Clear empties the same list object the caller passed to SetIsDragging.
                    dragging_file_list_.Clear();
                    is_dragging_ = false;
                }
            }
            else
            {
                is_dragging_ = false;
                dragging_file_list_.Clear();
                LogHelper.Trace(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name} : select file not exist");
            }
        }

        /// <summary>
        /// Per-file values collected before being turned into JsonObject entries; filepath_ is
        /// filled but not placed in the JSON.
        /// </summary>
        private struct SelectFileInfo
        {
            public string filepath_;
            public string filename_;
            public string fileextension_;
            public string fileallpath_;
        }
    }
}

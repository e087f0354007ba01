/*
 * Carries out file actions requested by the web page and replies with a JSON status. The entry
 * method validates the request and its `file_path`, then moves the work to a thread-pool task.
 * That task checks that the path exists and dispatches on the method name, mostly to
 * `IFileOperatorService` and also to the document-control router and a native drag wrapper. The
 * `SynchronizationContext` captured on the calling thread carries results back. Clipboard calls
 * run through it with `Send`, while replies and the document, zip and drag work are queued with
 * `Post`. With no captured context, the null-conditional calls skip those steps, including the
 * reply.
 */
using Microsoft.Extensions.DependencyInjection;
using NativeApiWrapper;
using System;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using RennoRen;
using RennoRen.DocCtrl;
using RennoRen.Helper;
using RennoRen.JSNativeInterop.Defines;
using RennoRen.Services.Business.Interface;
using RennoRen.Services.UI.Interface;


namespace RennoRen.JSNativeInterop.Handlers;

internal class FileOperationMsgHandler : WebMsgHandler
{
    /// <summary>
    /// A null request or an empty `file_path` returns early and sends no reply to the page.
    /// </summary>
    public void OnMessageReceived(JsMessage msg)
    {
        LogHelper.Info(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name);

        if (msg.Request == null)
        {
            LogHelper.Warn(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + " request is null");
            return;
        }
        string path = GetFilePath(msg.Request);
        if (string.IsNullOrEmpty(path))
        {
            LogHelper.Warn(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + " path is null");
            return;
        }

        // The context is captured before `Task.Run` because `SynchronizationContext.Current` is
        // read on the calling thread. Inside the pool task it would be a different value.
        SynchronizationContext? syncContext = SynchronizationContext.Current;

        Task.Run(() =>
        {
            // This check runs on the worker, so the calling thread does not wait on the file
            // system. A path that is neither a file nor a directory gets `kNotExists` and no
            // method is dispatched.
            if (!System.IO.File.Exists(path) && !System.IO.Directory.Exists(path))
            {
                syncContext?.Post(_ => SendStatusToWeb(msg.Id, FileOperationResult.kNotExists), null);
                return;
            }

            // A method name that matches no case leaves `res` at 0, and the status with value 0 is
            // reported.
            var res = 0;
            switch (msg.Request.Method)
            {
                case "open_file":
                    res = OnOpenFile(path);
                    break;
                case "open_file_with":
                    res = OnOpenFileWith(path);
                    break;
                case "run_exe_as_administrator":
                    res = OnRunExeAsAdministrator(path);
                    break;
                case "open_file_folder":
                    res = OnOpenFileFolder(path);
                    break;
                case "copy_to_clipboard":
                    // `Send` blocks the worker until the clipboard call finishes on the captured
                    // thread. This makes sure `res` is set before the final reply reads it.
                    syncContext?.Send(_ => res = OnCopyToClipboard(path), null);
                    break;
                case "open_file_property":
                    res = OnOpenFileProperty(path);
                    break;
                case "save_as":
                    res = OnSaveAs(path);
                    break;
                case "get_audio_video_duration":
                    // This case posts its own reply carrying a duration, so it returns to skip the
                    // generic status reply.
                    OnGetAudioVideoDurationAsync(msg.Id, path, syncContext);
                    return;
                case "copy_file_path_to_clipboard":
                    syncContext?.Send(_ => res = OnCopyFilePathToClipboard(path), null);
                    break;
                case "check_file_exist":
                    res = System.IO.Path.Exists(path) ? (int)FileOperationResult.kSuccess : (int)FileOperationResult.kNotExists;
                    break;
                case "start_local_drag":
                    // These cases queue their work on the captured thread and return. Their
                    // handlers either send their own reply or, for the drag and zip-highlight
                    // cases, send none.
                    syncContext?.Post(_ => RequestLocalDrag(path), null);
                    return;
                case "open_doc_highlight_text":
                    syncContext?.Post(_ => OnOpenDocByText(msg), null);
                    return;
                case "open_doc_jump_image":
                    syncContext?.Post(_ => OnOpenDocByImage(msg), null);
                    return;
                case "open_zip_highlight":
                    syncContext?.Post(_ => OnOpenZipHighlight(msg.Request), null);
                    return;
                case "open_zip_file":
                    res = OnOpenZipFile(path);
                    break;
            }

            // `res` is assigned before this is queued, so the reply carries the value that the
            // switch produced.
            syncContext?.Post(_ => SendStatusToWeb(msg.Id, (FileOperationResult)res), null);
        });
    }

    /// <summary>
    /// Yields the `file_path` node text. It is null when `Params`, the key or its value is missing,
    /// and the caller treats that null as an empty path.
    /// </summary>
    private static string GetFilePath(Defines.JsRequest request)
    {
        return request?.Params is not null && request.Params.TryGetPropertyValue("file_path", out var filePath)
            ? filePath?.ToString()
            : null;
    }

    /// <summary>
    /// Logs the path and replies `kNotExists` on the current thread, without moving to any context.
    /// </summary>
    private void OnFileNotExists(JsMessage msg)
    {
        var path = GetFilePath(msg.Request);
        LogHelper.Warn(GetType().Name,
            $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name},path:{path} is not exists");
        SendStatusToWeb(msg.Id, FileOperationResult.kNotExists);
    }

    /// <summary>
    /// The service's outcome is not inspected, so `kSuccess` comes back whenever this method is
    /// reached. The same holds when the service is unavailable, and the same pattern applies to the
    /// other open, copy, property and save helpers.
    /// </summary>
    private int OnOpenFile(string filePath)
    {
        LogHelper.Info(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + ", filePath:" + filePath);
        IocHelper.Services?.GetService<IFileOperatorService>()?.Open(filePath);
        return (int)FileOperationResult.kSuccess;
    }

    private int OnOpenZipFile(string filePath)
    {
        LogHelper.Info(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + ", filePath:" + filePath);
        IocHelper.Services?.GetService<IFileOperatorService>()?.OpenExtractFile(filePath);
        return (int)FileOperationResult.kSuccess;
    }

    private int OnOpenFileWith(string filePath)
    {
        LogHelper.Info(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + ", filePath:" + filePath);
        IocHelper.Services?.GetService<IFileOperatorService>()?.OpenWith(filePath);
        return (int)FileOperationResult.kSuccess;
    }

    /// <summary>
    /// This is the only helper that passes along the service's own int result. When the container
    /// or the service is null, `??` turns that into `kRunExeFail`.
    /// </summary>
    private int OnRunExeAsAdministrator(string filePath)
    {
        LogHelper.Info(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + ", filePath:" + filePath);
        return IocHelper.Services?.GetService<IFileOperatorService>()?.RunExeAsAdministrator(filePath) ??
               (int)FileOperationResult.kRunExeFail;
    }

    private int OnOpenFileFolder(string filePath)
    {
        LogHelper.Info(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + ", filePath:" + filePath);
        IocHelper.Services?.GetService<IFileOperatorService>()?.OpenFolder(filePath);
        return (int)FileOperationResult.kSuccess;
    }

    private int OnCopyToClipboard(string filePath)
    {
        LogHelper.Info(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + ", filePath:" + filePath);
        IocHelper.Services?.GetService<IFileOperatorService>()?.CopyToClipBoard(filePath);
        return (int)FileOperationResult.kSuccess;
    }

    private int OnCopyFilePathToClipboard(string filePath)
    {
        LogHelper.Info(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + ", filePath:" + filePath);
        IocHelper.Services?.GetService<IFileOperatorService>()?.CopyFilePathToClipboard(filePath);
        return (int)FileOperationResult.kSuccess;
    }

    private int OnOpenFileProperty(string filePath)
    {
        LogHelper.Info(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + ", filePath:" + filePath);
        IocHelper.Services?.GetService<IFileOperatorService>()?.Property(filePath);
        return (int)FileOperationResult.kSuccess;
    }

    private int OnSaveAs(string filePath)
    {
        LogHelper.Info(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + ", filePath:" + filePath);
        IocHelper.Services?.GetService<IFileOperatorService>()?.SaveAs(filePath);
        return (int)FileOperationResult.kSuccess;
    }

    /// <summary>
    /// Runs on the worker thread. It sends its own reply through the captured context, either an
    /// error status or a status with a duration.
    /// </summary>
    private void OnGetAudioVideoDurationAsync(long id, string filePath, SynchronizationContext syncContext)
    {
        LogHelper.Info(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + ", filePath:" + filePath);

        // The extension is the text after the last `.`, lowercased. For example, `C:\v\clip.MP4`
        // gives `mp4`. With no dot, `LastIndexOf` returns -1, so the whole path is used.
        string extension = filePath.Substring(filePath.LastIndexOf('.') + 1).ToLower();

        bool bIsVideo = AudioVideoSuffix.videoSuffix.Contains(extension);
        bool bIsAudio = AudioVideoSuffix.audioSuffix.Contains(extension);


        // An extension found in neither suffix collection gets `kErrorFileType`, and the service
        // is never called.
        if (!bIsVideo && !bIsAudio)
        {
            LogHelper.Info(GetType().Name,
                            "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + ", not audio file type and not video file type ");
            syncContext?.Post(_ => SendStatusToWeb(id, FileOperationResult.kErrorFileType), null);
            return;
        }

        // This stays null when the container or the service is unavailable, and `duration` is then
        // written as JSON null.
        ulong? lDuration = IocHelper.Services?.GetService<IFileOperatorService>()?.GetAudioVideoDuration(filePath);

        LogHelper.Info(GetType().Name,
            $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name}, lDuration:{lDuration}"
            );

        syncContext?.Post(_ =>
        {
            // Status is 0 here whatever duration was obtained, including null.
            JsonObject data = new JsonObject
            {
                ["status"] = 0,
                ["duration"] = lDuration
            };
            IocHelper.Services?.GetService<IWebViewService>()?.PostWebMessageAsJson(JsonHelper.GenerateJsResponseJsonText(id, data));

        }, null);
    }

    /// <summary>
    /// Runs on the captured thread. The path is read again from the params rather than taken from
    /// the validated `path`. The status stays `kFileOperateFail` when `start_position` is not an
    /// integer, the path is empty or no handler is returned. For example, `"12"` searches from 12,
    /// while `"abc"` skips the search.
    /// </summary>
    private void OnOpenDocByText(JsMessage msg)
    {
        DocOperateStatus status = DocOperateStatus.kFileOperateFail;

        string strFilePath = JsonHelper.GetStringByKey(msg.Request.Params, "file_path");
        string strKeyWord = JsonHelper.GetStringByKey(msg.Request.Params, "key_word");
        string strStartPosition = JsonHelper.GetStringByKey(msg.Request.Params, "start_position");

        LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name}, strFilePath:{strFilePath},strKeyWord:{strKeyWord},strStartPosition:{strStartPosition}");

        if (int.TryParse(strStartPosition, out int iStartPosition) && !string.IsNullOrEmpty(strFilePath))
        {
            // The checks go in order: the file must exist, then the router must recognise its
            // document type, and only then is a handler requested.
            if (!System.IO.File.Exists(strFilePath))
            {
                status = DocOperateStatus.kFileNotExist;
            }
            else if (DocCtrlRouter.GetDocType(strFilePath) == DocType.kInvalid)
            {
                status = DocOperateStatus.kFileNotOfficeType;
            }
            else
            {
                IDocOperation? docHandler = DocCtrlRouter.GetInstance().GetDocHandler(strFilePath);

                if (docHandler != null)
                {
                    status = docHandler.SearchKeyWordInDocWithoutSearchDialog(strFilePath, strKeyWord, iStartPosition);

                }
            }

        }

        string strResult = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject { ["status"] = (int)status });
        IocHelper.Services?.GetService<IWebViewService>()?.PostWebMessageAsJson(strResult);
    }

    /// <summary>
    /// Like the text search, this runs on the captured thread and starts from `kFileOperateFail`.
    /// The `image_position` is passed to the handler as the raw string, without parsing.
    /// </summary>
    private void OnOpenDocByImage(JsMessage msg)
    {
        DocOperateStatus status = DocOperateStatus.kFileOperateFail;
        string strFilePath = JsonHelper.GetStringByKey(msg.Request.Params, "file_path");
        string strImagePosition = JsonHelper.GetStringByKey(msg.Request.Params, "image_position");

        LogHelper.Info(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name}, strFilePath:{strFilePath},strImagePosition:{strImagePosition}");

        if (!string.IsNullOrEmpty(strFilePath))
        {
            if (!System.IO.File.Exists(strFilePath))
            {
                status = DocOperateStatus.kFileNotExist;
            }
            else if (DocCtrlRouter.GetDocType(strFilePath) == DocType.kInvalid)
            {
                status = DocOperateStatus.kFileNotOfficeType;
            }
            else
            {
                IDocOperation? docHandler = DocCtrlRouter.GetInstance().GetDocHandler(strFilePath);

                if (docHandler != null)
                {
                    status = docHandler.OpenAndJumpToImagePosition(strFilePath, strImagePosition);
                }
            }
        }

        string strResult = JsonHelper.GenerateJsResponseJsonText(msg.Id, new JsonObject { ["status"] = (int)status });
        IocHelper.Services?.GetService<IWebViewService>()?.PostWebMessageAsJson(strResult);
    }


    /// <summary>
    /// Runs on the captured thread. Each of `file_path`, `inner_index` and `inner_name` must be
    /// present and non-null. A missing one logs an error and returns without replying to the page.
    /// </summary>
    private void OnOpenZipHighlight(Defines.JsRequest request)
    {
        LogHelper.Info(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name);

        if (request?.Params is not null)
        {
            if (!request.Params.TryGetPropertyValue("file_path", out var filePathNode) || filePathNode == null)
            {
                LogHelper.Error(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + ",file_path is invalid");
                return;
            }

            if (!request.Params.TryGetPropertyValue("inner_index", out var innerIndexNode) || innerIndexNode == null)
            {
                LogHelper.Error(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + ",inner_index is invalid");
                return;
            }

            if (!request.Params.TryGetPropertyValue("inner_name", out var innerNameNode) || innerNameNode == null)
            {
                LogHelper.Error(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + ",inner_name is invalid");
                return;
            }

            string path = filePathNode.ToString();
            // The node text must parse as an Int32. For example, `"3"` becomes 3.
            int index = Convert.ToInt32(innerIndexNode.ToString());
            string name = innerNameNode.ToString();


            // A missing archive file or a negative index is logged and stops the request, again
            // with no reply.
            if (!System.IO.File.Exists(path) || name == null || index < 0)
            {
                LogHelper.Error(GetType().Name, $"-->{System.Reflection.MethodBase.GetCurrentMethod()?.Name},path:{path},index:{index},name:{name}");
                return;
            }

            IocHelper.Services?.GetService<IFileOperatorService>()?.ExtraTargetZipFile(path,index,name);
        }
    }

    /// <summary>
    /// Runs on the captured thread. It hands the path to the native wrapper singleton's
    /// `HandleDropFile`, and no status is sent back.
    /// </summary>
    private void RequestLocalDrag(string path)
    {
        LogHelper.Info(GetType().Name, "-->" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + ", filePath:" + path);
        MiSmartShareClrWrapper.CommonSpace.DistSearchCLrWrapper.GetInstance().HandleDropFile(path);
    }

    /// <summary>
    /// Wraps `{"status": n}` with the request id so the page can match the reply to its request.
    /// Inside the worker task this is always queued through the captured context.
    /// </summary>
    private void SendStatusToWeb(long id, FileOperationResult res)
    {
        JsonObject data = new JsonObject { ["status"] = (int)res };
        IocHelper.Services?.GetService<IWebViewService>()?.PostWebMessageAsJson(JsonHelper
            .GenerateJsResponseJsonText(id, data));
    }
}

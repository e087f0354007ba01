using System.IO;

namespace XiaoaiAgent.JSNativeInterop.Handlers
{
    partial class SettingsMsgHandler
    {
        //普通模式：自定义索引目录由用户在目录选择框中选定，其余同 MiClaw 模式
        private void OnSetAiIndexPathOption(JsMessage msg)
        {
            int iAiIndexPathOption = JsonHelper.GetValueByKey<int>(msg.Request.Params, "ai_index_path_option");
            if ((AiIndexPathOption)iAiIndexPathOption == AiIndexPathOption.AiIndexPathOption_Custom)
            {
                // The folder dialog runs on the UI thread through Dispatcher.Invoke, which blocks
                // this handler until the dialog closes. Cancel yields an empty path, which is
                // reported as kNoChoose.
                string strFolderPath = App.Current.Dispatcher.Invoke(() =>
                {
                    var dialog = new Microsoft.Win32.OpenFolderDialog();
                    return dialog.ShowDialog() == true ? dialog.FolderName : "";
                });
                msg.Request.Params["custom_ai_index_path"] = strFolderPath;
            }
            OnSetAiIndexPathOptionMiclaw(msg);
        }

        private static bool IsPathOnFixedDrive(string strFolderPath)
        {
            string strRoot = Path.GetPathRoot(strFolderPath);
            // A path with no root counts as not fixed.
            return !string.IsNullOrEmpty(strRoot) && new DriveInfo(strRoot).DriveType == DriveType.Fixed;
        }
    }
}

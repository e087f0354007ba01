/*
 * Handles one page request that saves a base64-encoded image into a cache folder under the user's
 * local application data directory. The decoding and the file write run on a thread-pool task.
 */
using XiaoaiAgent.JSNativeInterop.Defines;
using System.Text.Json.Nodes;
using XiaoaiAgent.Helper;
using RennoRen;
using System;
using System.IO;
using System.Threading.Tasks;
namespace XiaoaiAgent.JSNativeInterop.Handlers
{
    internal class FileMsgHandler
    {
        public FileMsgHandler(WebMsgRouter router)
        {
            router.AddMethod("request_save_img", OnRequestSaveImg);
        }

        private void OnRequestSaveImg(JsMessage msg)
        {
            // The cache folder is created before Params is checked, so even a request without
            // parameters leaves the folder in place.
            var imageTempDirPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\MI\XiaoaiAgent\" + @"Cache\" + @"Img";
            if (!Directory.Exists(imageTempDirPath))
            {
                Directory.CreateDirectory(imageTempDirPath);
            }

            var param = msg.Request.Params;
            if (param == null) return;

            var dataString = JsonHelper.GetStringByKey(param, "img_encode");
            var name = JsonHelper.GetStringByKey(param, "id");
            // Path.GetFileName keeps only the last segment of id, so directory parts in id do not
            // change the target folder. File.WriteAllBytes overwrites any existing file of that
            // name.
            var filePath = imageTempDirPath + @"\" + Path.GetFileName(name);
            // The task is not awaited, so the handler returns before the write finishes, and no
            // reply is sent.
            SaveFileAsync(dataString, filePath);
        }


        public async Task SaveFileAsync(string data, string filePath)
        {
            try
            {
                // Invalid base64 or a write failure is raised inside the awaited task and then
                // logged with the path instead of propagating.
                await Task.Run(() =>
                {
                    var bytes = Convert.FromBase64String(data);
                    File.WriteAllBytes(filePath, bytes);
                });
            }
            catch (Exception ex)
            {
                LogHelper.Error(LogConsts.AppTag, $"SaveFileAsync(), filePath:{filePath}, exception: {ex.Message}");
            }
        }
    }
}

/*
 * Lets the web page start screen capture and register for capture results. Both handlers pass the
 * request's message ID to the ScreenCaptureService singleton; the service later uses that ID to
 * address its output. Neither handler sends a reply itself.
 */
using RennoRen;
using XiaoaiAgent.Services.UI.Instance;

namespace XiaoaiAgent.JSNativeInterop.Handlers
{
    internal class ScreenCaptureMsgHandler
    {
        public ScreenCaptureMsgHandler(WebMsgRouter router)
        {
            // Both names map to separate handlers; the router dispatches by the string given here.
            router.AddMethod("request_screen_capture", OnRequestScreenCapture);

            router.AddMethod("register_screen_capture", OnRegisterScreenCapture);
        }

        /// <summary>
        /// 处理截屏请求,主程序根据query_id启动截屏程序
        /// </summary>
        /// <param name="msg"></param>
        void OnRequestScreenCapture(JsMessage msg)
        {

            LogHelper.Info(GetType().Name, $"OnRequestScreenCapture,query id:{msg.Id},LaunchScreenCapture",nameof(OnRequestScreenCapture));
            //启动截屏
            ScreenCaptureService.GetInstance().LaunchScreenCapture(msg.Id, false);
        }

        /// <summary>
        /// 客户端第一次使用截屏功能，启动截屏客户端，客户端发送该消息，主程序记录query_id用于接收截屏数据
        /// </summary>
        /// <param name="msg"></param>
        void OnRegisterScreenCapture(JsMessage msg)
        {
            LogHelper.Info(GetType().Name, $"OnRegisterScreenCapture,query id:{msg.Id},RegisterScreenCaptureCallback",nameof(OnRegisterScreenCapture));
            ScreenCaptureService.GetInstance().OnRegisterScreenCapture(msg.Id);
        }
    }
}

/*
 * Callers register a callback per usage kind (Ask 0, AddToNote 1, AddToRes 2), and the callback
 * receives a path string when a capture finishes.
 */
namespace XiaoaiAgent.Services.UI.Interface
{
    internal enum ScreenCaptureUsage
    {
        Ask = 0,
        AddToNote,
        AddToRes
    }
    internal delegate void ScreenCaptureFinishedDelegate(string path);
    internal interface IScreenCaptureService
    {
        void RegisterScreenCaptureFinished(ScreenCaptureUsage usage, ScreenCaptureFinishedDelegate callback);
    }
}

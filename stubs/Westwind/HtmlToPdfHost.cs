// Stand-in for Westwind.WebView.HtmlToPdf (the maker's patched build; the package is not served
// here), on the WebView2 API: a windowless WebView2 (parent HWND_MESSAGE) with its own user-data
// folder under %TEMP% (named with kXiaomiNoteUdfPrefix, so the caller can clean it up) loads the
// HTML file and prints it with CoreWebView2.PrintToPdfAsync. WebView2 needs the calling thread to
// be a UI thread (one that pumps messages); where it is not, or WebView2 is missing, the result is
// IsSuccess = false with the reason.
using Microsoft.Web.WebView2.Core;

namespace Westwind.WebView.HtmlToPdf
{
    public class PdfPrintResult
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; } = "";
    }

    public class HtmlToPdfHost : IDisposable
    {
        public const string kXiaomiNoteUdfPrefix = "XiaomiNotePdfUdf_";
        private static readonly IntPtr HWND_MESSAGE = new(-3);
        private CoreWebView2Controller controller_;

        public string WebViewEnvironmentPath { get; } = Path.Combine(Path.GetTempPath(), kXiaomiNoteUdfPrefix + Guid.NewGuid().ToString("N"));

        public async Task<PdfPrintResult> PrintToPdfAsync(string htmlFile, string outputFile)
        {
            if (SynchronizationContext.Current == null)
            {
                return new PdfPrintResult { Message = "printing to PDF needs WebView2 on a UI thread, and this thread is none" };
            }
            try
            {
                var environment = await CoreWebView2Environment.CreateAsync(null, WebViewEnvironmentPath);
                controller_ = await environment.CreateCoreWebView2ControllerAsync(HWND_MESSAGE);
                var webView = controller_.CoreWebView2;

                var loaded = new TaskCompletionSource<CoreWebView2NavigationCompletedEventArgs>();
                webView.NavigationCompleted += (sender, args) => loaded.TrySetResult(args);
                webView.Navigate(new Uri(Path.GetFullPath(htmlFile)).AbsoluteUri);
                var navigation = await loaded.Task;
                if (!navigation.IsSuccess)
                {
                    return new PdfPrintResult { Message = $"loading {htmlFile} failed: {navigation.WebErrorStatus}" };
                }

                bool printed = await webView.PrintToPdfAsync(outputFile, null);
                return new PdfPrintResult { IsSuccess = printed, Message = printed ? "" : $"WebView2 could not print {outputFile}" };
            }
            catch (Exception e)
            {
                return new PdfPrintResult { Message = $"WebView2 is not available: {e.Message}" };
            }
            finally
            {
                Dispose();
            }
        }

        public void Dispose()
        {
            controller_?.Close();
            controller_ = null;
        }
    }
}

// Stand-in for CefSharp's WPF browser control (CefSharp.Wpf.HwndHost.ChromiumWebBrowser), not CefSharp's code:
// a WPF element that keeps its address and the objects bound to it.
// There is no browser process here, so the browser never becomes initialized and no script runs.
using System.Threading.Tasks;
using System.Windows;

namespace CefSharp.Wpf.HwndHost
{
    public class ChromiumWebBrowser : FrameworkElement, IWebBrowser
    {
        public ChromiumWebBrowser(string initialAddress)
        {
            Address = initialAddress;
        }

        public string Address { get; private set; }
        public bool IsBrowserInitialized => false;
        public IJavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();
        public IContextMenuHandler MenuHandler { get; set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }

        public void LoadUrl(string url) => Address = url;

        public Task<JavascriptResponse> EvaluateScriptAsync(string script)
        {
            return Task.FromResult(new JavascriptResponse { Success = false, Message = "The stand-in has no JavaScript engine." });
        }
    }
}

// Stand-in for WebView2, which runs on Windows only; it renders nothing.
#nullable disable
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2WebResourceContext { All }
    public class CoreWebView2Environment
    {
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder, string userDataFolder) => Task.FromResult(new CoreWebView2Environment());
        public CoreWebView2WebResourceResponse CreateWebResourceResponse(System.IO.Stream Content, int StatusCode, string ReasonPhrase, string Headers) => new() { StatusCode = StatusCode };
    }
    public class CoreWebView2WebResourceResponse { public int StatusCode { get; set; } }
    /// <summary>
    /// Method is always GET here, whereas WebView2 reports the request's real method.
    /// </summary>
    public class CoreWebView2WebResourceRequest { public string Uri { get; set; } public string Method => "GET"; }
    public class CoreWebView2Deferral { internal TaskCompletionSource<bool> Done = new(); public void Complete() => Done.TrySetResult(true); }
    public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
    {
        internal CoreWebView2Deferral Deferral;
        public CoreWebView2WebResourceRequest Request { get; } = new();
        public CoreWebView2WebResourceResponse Response { get; set; }
        public CoreWebView2Deferral GetDeferral() => Deferral = new();
    }
    public class CoreWebView2NavigationCompletedEventArgs : EventArgs { public bool IsSuccess { get; set; } }
    public class CoreWebView2ProcessFailedEventArgs : EventArgs { }
    public class CoreWebView2
    {
        internal Action<CoreWebView2NavigationCompletedEventArgs> Completed;
        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs> WebResourceRequested;
        public event EventHandler<CoreWebView2ProcessFailedEventArgs> ProcessFailed;
        /// <summary>
        /// The filter is ignored; every Navigate raises WebResourceRequested, whereas WebView2
        /// raises it only for matching filters.
        /// </summary>
        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext ResourceContext) { }
        public Task<string> ExecuteScriptAsync(string javaScript) => Task.FromResult("null");
        public void Navigate(string uri) => Request(new Uri(uri).AbsoluteUri);
        private async void Request(string uri)
        {
            var e = new CoreWebView2WebResourceRequestedEventArgs { Request = { Uri = uri } };
            WebResourceRequested?.Invoke(this, e);
            if (e.Deferral != null) await e.Deferral.Done.Task;
            // A request left without a response counts as failed here, whereas WebView2 would
            // fetch it itself.
            Completed(new() { IsSuccess = e.Response?.StatusCode / 100 == 2 });
        }
    }
}
namespace Microsoft.Web.WebView2.WinForms
{
    using Microsoft.Web.WebView2.Core;
    public class WebView2 : Control
    {
        public CoreWebView2 CoreWebView2 { get; private set; }
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public async Task EnsureCoreWebView2Async(CoreWebView2Environment environment) => CoreWebView2 ??= new() { Completed = e => NavigationCompleted?.Invoke(this, e) };
    }
}

/*
 * Intercepts every GET request a WebView2 makes, downloads the resource itself and writes the
 * bytes to a per-output folder under local application data. It then answers the request from that
 * file. If the download throws, the file left by an earlier download of the same URL is served
 * instead. InitializeAsync must run before anything is intercepted, and Dispose only unsubscribes
 * the handler.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;

namespace PelreVia;

/// <summary>
/// Keeps the last good copy of each URL and serves it when the source fails.
/// </summary>
internal sealed class OfflineWebCache : IDisposable
{
    private readonly CoreWebView2 coreWebView;
    private readonly CoreWebView2Environment environment;
    private readonly string cacheFolder;

    public OfflineWebCache(int outputNumber, CoreWebView2 coreWebView, CoreWebView2Environment environment)
    {
        this.coreWebView = coreWebView;
        this.environment = environment;
        // Each output number gets its own folder: output 7 uses PelreVia\OfflineCache\Output-7, so
        // copies are never shared between outputs.
        cacheFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PelreVia", "OfflineCache", $"Output-{outputNumber}");
    }

    public Task InitializeAsync()
    {
        Directory.CreateDirectory(cacheFolder);
        coreWebView.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
        coreWebView.WebResourceRequested += CoreWebView_WebResourceRequested;
        return Task.CompletedTask;
    }

    private async void CoreWebView_WebResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs e)
    {
        // Non-GET requests return before any deferral and are left to WebView2.
        if (e.Request.Method != "GET") return;
        // The deferral holds the request open across the await; the finally completes it on every
        // path.
        CoreWebView2Deferral deferral = e.GetDeferral();
        // Names the file after the SHA-256 of the URI's UTF-8 bytes, written as hyphen-separated
        // hex pairs, so the same URI always maps to the same file.
        string file = Path.Combine(cacheFolder, BitConverter.ToString(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(e.Request.Uri))));
        try
        {
            try
            {
                File.WriteAllBytes(file, await new WebClient().DownloadDataTaskAsync(e.Request.Uri));
            }
            catch
            {
                // The source failed: serve the last good copy.
            }
            // Always answers 200 OK with empty headers, whatever the source returned; with neither
            // a download nor an earlier copy, no response is set.
            if (File.Exists(file)) e.Response = environment.CreateWebResourceResponse(new MemoryStream(File.ReadAllBytes(file)), 200, "OK", "");
        }
        catch
        {
        }
        finally
        {
            deferral.Complete();
        }
    }

    public void Dispose()
    {
        coreWebView.WebResourceRequested -= CoreWebView_WebResourceRequested;
    }
}

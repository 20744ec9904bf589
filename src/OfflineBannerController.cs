using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace PelreVia;

/// <summary>
/// Lays an "Offline" banner across the top of the page while the machine has no network.
/// </summary>
internal sealed class OfflineBannerController : IDisposable
{
    private readonly Form form;
    private readonly CoreWebView2 coreWebView;

    public OfflineBannerController(Form form, CoreWebView2 coreWebView)
    {
        this.form = form;
        this.coreWebView = coreWebView;
    }

    public Task InitializeAsync()
    {
        NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
        return Task.CompletedTask;
    }

    public void ApplyCurrentState()
    {
        _ = coreWebView.ExecuteScriptAsync("document.getElementById('pelrevia-offline')?.remove();" + (NetworkInterface.GetIsNetworkAvailable() ? "" :
            "document.body.insertAdjacentHTML('beforeend',\"<div id=pelrevia-offline style='position:fixed;top:0;width:100%;z-index:99999;background:red'>Offline</div>\");"));
    }

    private void NetworkChange_NetworkAvailabilityChanged(object? sender, NetworkAvailabilityEventArgs e)
    {
        // The event comes on a worker thread; WebView2 wants its form's thread.
        form.BeginInvoke(new Action(ApplyCurrentState));
    }

    public void Dispose()
    {
        NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
    }
}

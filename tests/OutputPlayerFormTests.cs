/*
 * Runs one player form through loading, reloading, failing and recovering against temp files the
 * test writes and deletes. It then checks moving, and that only CloseFromManager disposes the
 * form. Loaded runs an action and pumps messages until NavigationCompleted reports, giving null if
 * nothing completes in time.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace PelreVia;

/// <summary>
/// Players on file:// pages, written and deleted to stand for a source that is up or gone.
/// </summary>
public sealed class OutputPlayerFormTests
{
    private readonly string path = Path.GetTempPath() + Guid.NewGuid();
    private OutputPlayerForm form;
    private bool? loaded;

    // 12 s outlasts the 10 s retry.
    private bool? Loaded(Action action)
    {
        ((WebView2)form.Controls[0]).NavigationCompleted += (_, e) => loaded = e.IsSuccess;
        loaded = null;
        action();
        for (DateTime end = DateTime.Now.AddSeconds(12); loaded == null && DateTime.Now < end;) Application.DoEvents();
        return loaded;
    }

    [Fact]
    public void PlayerLoadsUpdatesRecoversServesCopiesMovesAndClosesOnlyForTheManager()
    {
        string url = "file://" + path;
        File.WriteAllText(path + "a", "");
        var bounds = new Rectangle(5, 6, 300, 200);
        form = new OutputPlayerForm(7, Rectangle.Empty, url + "old");
        form.UpdatePlayerUrl(url + "a");
        Assert.True(Loaded(form.Show));
        // A blank URL followed by the URL already shown must complete no navigation.
        Assert.Null(Loaded(() => { form.UpdatePlayerUrl(" "); form.UpdatePlayerUrl(url + "a"); }));
        // File "A" does not exist yet and no copy was kept, so the load fails.
        Assert.False(Loaded(() => form.UpdatePlayerUrl(url + "A")));
        // Only creating the file, with no new URL, must make the retry succeed.
        Assert.True(Loaded(() => File.WriteAllText(path + "A", "")));
        form.MoveToBounds(bounds);
        Assert.Equal(bounds, form.Bounds);
        form.Close();
        Assert.False(form.IsDisposed);
        form.CloseFromManager();
        Assert.True(form.IsDisposed);
        // With "a" deleted, the new form under the same output number 7 must load from the copy
        // kept earlier.
        File.Delete(path + "a");
        form = new OutputPlayerForm(7, bounds, url + "a");
        Assert.True(Loaded(form.Show));
    }
}

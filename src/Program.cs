using System;
using System.Windows.Forms;

namespace PelreVia;

/// <summary>
/// Starts one player on each screen, all on the URL given as the first argument.
/// </summary>
internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        int outputNumber = 0;
        foreach (Screen screen in Screen.AllScreens)
            new OutputPlayerForm(++outputNumber, screen.Bounds, args[0]).Show();
        Application.Run();
    }
}

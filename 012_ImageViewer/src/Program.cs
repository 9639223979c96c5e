/*
 * Runs a BitmapDataViewer window with the command-line arguments on an STA thread.
 */
namespace ImageViewer;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args) => Application.Run(new BitmapDataViewer(args));
}

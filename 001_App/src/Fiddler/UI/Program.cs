using System;
using System.Windows.Forms;

namespace Fiddler
{
    internal static class Program
    {
        /// <summary>
        /// Starts the engine (the recording proxy on CONFIG.ListenPort) and opens the main window; "-viewer" opens a
        /// view-only window without the proxy (File > New Viewer).
        /// </summary>
        [STAThread]
        private static void Main(string[] arrArgs)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            FiddlerApplication.IsViewerMode = Array.Exists(arrArgs, s => s.Equals("-viewer", StringComparison.OrdinalIgnoreCase));
            frmViewer oViewer = new frmViewer();
            FiddlerApplication.Startup();
            Application.Run(oViewer);
            FiddlerApplication.Shutdown();
        }
    }
}

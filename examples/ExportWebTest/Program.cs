/*
 * Reads the sessions of a .saz archive and passes them to the VSTS2005 exporter with the output
 * path in the "Filename" option, printing each progress message. The exit code is 1 for bad usage,
 * 0 when the exporter saved the file and 2 when it did not.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Fiddler;
using Fiddler.WebTesting;

// Does what a host does with an exporter: load the sessions of a .saz, export them as a web test
static class Program
{
    /// <summary>
    /// This makes the main thread STA, which any WinForms dialog the exporter shows requires.
    /// </summary>
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.WriteLine("usage: ExportWebTest.exe capture.saz [out.webtest]");
            return 1;
        }
        Session[] arrSessions = Utilities.ReadSessionArchive(args[0]);
        // Without a second argument, "capture.saz" gives "capture.webtest". GetFullPath resolves
        // the path against the current directory.
        string sFilename = Path.GetFullPath(args.Length > 1 ? args[1] : Path.ChangeExtension(args[0], ".webtest"));
        Console.WriteLine("Loaded " + arrSessions.Length + " sessions from " + args[0]);

        Dictionary<string, object> dictOptions = new Dictionary<string, object> { { "Filename", sFilename } };
        // The using disposes the exporter before Main returns.
        using (ISessionExporter oExporter = new VSTS2005())
        {
            bool bSaved = oExporter.ExportSessions("Visual Studio WebTest", arrSessions, dictOptions,
                (sender, e) => Console.WriteLine("progress: " + e.ProgressText));
            Console.WriteLine(bSaved ? "Wrote " + sFilename : "Nothing written (cancelled or failed)");
            return bSaved ? 0 : 2;
        }
    }
}

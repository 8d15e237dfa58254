/*
 * Starts the editor and keeps it to one running instance. It attaches crash and
 * assembly-resolution handlers, turns on DPI awareness, and reads an optional script file and
 * error line from the arguments. A second instance brings the first one's window to the front and
 * quits. The first instance starts analytics, runs the main form, and stops analytics when the
 * form's message loop ends. Unhandled exceptions are shown to the user, tracked, and then end
 * analytics.
 */
using FSE.Analytics;
using Fiddler;
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;
namespace FSE
{
	internal static class Program
	{
		[DllImport("user32.dll")]
		public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);
		[DllImport("user32.dll")]
		public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
		[DllImport("user32.dll")]
		public static extern bool IsIconic(IntPtr hWnd);
		public const int SW_RESTORE = 9;
		public const int SW_SHOW = 5;
		public const int SW_HIDE = 0;
		[DllImport("user32.dll", SetLastError = true)]
		private static extern bool SetProcessDPIAware();
		[STAThread]
		private static void Main(string[] sArgs)
		{
			// The handlers are attached before RunMain is called, so they are in place before
			// RunMain's body and the types it uses are loaded.
			AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
			AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
			RunMain(sArgs);
		}
		private static void RunMain(string[] args)
		{
			bool isDpiAwarenessOn = false;

			// Major > 5 means Windows Vista or later. The switch is searched for anywhere in the
			// raw command line, ignoring case, so "-DPIUNAWARE" also leaves awareness off.
			if ((Environment.OSVersion.Version.Major > 5)
			    && (Environment.CommandLine.IndexOf("-dpiUnaware", StringComparison.OrdinalIgnoreCase) < 0))
			{
				SetProcessDPIAware();
				isDpiAwarenessOn = true;
			}

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			if (args.Length > 0)
			{
				// The first argument is the script to open. A numeric second argument is the error
				// line; a non-numeric one such as "abc" leaves iErrorLine as it was.
				CONFIG.OpenScriptFilename = args[0];
				if (args.Length > 1)
				{
					try
					{
						CONFIG.iErrorLine = int.Parse(args[1]);
					}
					catch
					{

					}
				}
			}

			// The Global prefix makes the name visible across sessions on the machine; failing to
			// get it within 250 ms means another instance holds it.
			using (Mutex aMutex = new Mutex(false, "Global\\FSE2"))
			{
				if (aMutex.WaitOne(250, false) == false)
				{
					IntPtr hWin;
					// The running window is found by its exact title; a minimized one is restored
					// before it is shown and brought forward.
					if ((hWin = FindWindow(null, "Fiddler ScriptEditor")) != (IntPtr.Zero))
					{
						if (IsIconic(hWin)) ShowWindowAsync(hWin, SW_RESTORE);
						ShowWindowAsync(hWin, SW_SHOW);
						SetForegroundWindow(hWin);
					}
					else
					{
						MessageBox.Show("Fiddler ScriptEditor is already running on this machine.", "FSE Startup Aborted");
					}
					return;
				}

				// Start application Analytics
				AnalyticsFactory.Instance.Analytics.Start();
				AnalyticsFactory.Instance.Analytics.TrackFeature("DpiAwareness", isDpiAwarenessOn ? "On" : "Off");
				AnalyticsFactory.Instance.Analytics.TrackFeature("StartupMode", args.Length > 0 ? "WithArguments" : "WithoutArguments");

				// Blocks until the main form closes, so Stop runs only after the user exits.
				Application.Run(new frmMain());

				// Stop application Analytics
				AnalyticsFactory.Instance.Analytics.Stop();
			}
		}

		/// <summary>
		/// Shows the error to the user first, then tracks it and stops analytics.
		/// </summary>
		private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs ue)
		{
			Exception exception = (Exception)ue.ExceptionObject;
			ReportException(exception, "Oops.");

			// Track Unhandled Exception before closing
			AnalyticsFactory.Instance.Analytics.TrackException(exception);

			// Stop application Analytics
			AnalyticsFactory.Instance.Analytics.Stop();
		}

		internal static void ReportException(Exception eX, string sTitle)
		{
			// Concatenating a null InnerException adds nothing, so the text still holds the
			// message, stack trace and version.
			MessageBox.Show(@"Fiddler ScriptEditor has encountered an unexpected problem.  If you believe this is a bug in FSE, please copy
this message by hitting CTRL+C, and submit a bug report using the Help | Send Feedback menu.

" + eX.Message + "\n" + eX.StackTrace + "\n\n" + eX.InnerException + "\n\nFSE v" + Application.ProductVersion, sTitle);
		}

		private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
		{
			AssemblyName an = new AssemblyName(args.Name);
			// Only the Fiddler assembly is loaded from the configured path; returning null for any
			// other name lets the normal load failure go ahead.
			if (an.Name == "Fiddler")
				return Assembly.LoadFile(CONFIG.GetPath("fiddler"));
			else
				return null;
		}
	}
}

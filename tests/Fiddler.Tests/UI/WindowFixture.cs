using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Fiddler;
using Xunit;

// The window and the engine's static state (FiddlerApplication) are shared: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fiddler.Tests.UI
{
    /// <summary>
    /// The main window as Main builds it (engine started, proxy on a free loopback port), shown (under Xvfb)
    /// on its own STA thread with a message loop. Prefs go to FIDDLER_USERDATA (a test-only folder unless set);
    /// CONFIG.QuietMode is on, so DoNotifyUser/ReportException show no MessageBox.
    /// One window per test run: window tests join [Collection("Window")] and take it in their constructor.
    /// </summary>
    public sealed class WindowFixture : IDisposable
    {
        private const BindingFlags ALL = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        private readonly Thread oThread;

        public frmViewer Viewer { get; private set; }

        /// <summary>Port of the recording proxy (a free loopback port; CONFIG.ListenPort says the same).</summary>
        public int ProxyPort { get; private set; }

        public WindowFixture()
        {
            TestStores.Use();   // certificate stores (and the user folder) in a test-only folder before anything opens them
            CONFIG.QuietMode = true;
            FiddlerApplication.Prefs.SetBoolPref("fiddler.proxy.WarnAboutAppContainers", false);
            // the welcome tab's content service: a closed port on this machine
            TcpListener oClosed = new TcpListener(IPAddress.Loopback, 0);
            oClosed.Start();
            FiddlerApplication.Prefs.SetStringPref("fiddler.welcomescreen.contenturl", "http://127.0.0.1:" + ((IPEndPoint)oClosed.LocalEndpoint).Port + "/content/");
            oClosed.Stop();
            ManualResetEvent oShown = new ManualResetEvent(false);
            Exception eStart = null;
            oThread = new Thread(delegate ()
            {
                try
                {
                    Viewer = new frmViewer();
                    CONFIG.ListenPort = 0;
                    FiddlerApplication.Startup();
                    CONFIG.ListenPort = ProxyPort = FiddlerApplication.oProxy.ListenPort;
                    Viewer.Shown += delegate { oShown.Set(); };
                    Application.Run(Viewer);
                }
                catch (Exception eX)
                {
                    eStart = eX;
                    oShown.Set();
                }
            });
            oThread.SetApartmentState(ApartmentState.STA);
            oThread.IsBackground = true;
            oThread.Start();
            if (!oShown.WaitOne(60000) || (null != eStart))
            {
                throw new InvalidOperationException("The main window did not open.", eStart);
            }
        }

        /// <summary>The proxy runs from the start (as under Main); returns its port.</summary>
        public int StartProxy()
        {
            return ProxyPort;
        }

        /// <summary>Runs an action on the window's thread and waits; its exception is rethrown here.</summary>
        public void Run(Action<frmViewer> oAction)
        {
            Run<object>(delegate (frmViewer v) { oAction(v); return null; });
        }

        public T Run<T>(Func<frmViewer, T> oFunc)
        {
            Exception eRun = null;
            T oResult = default(T);
            Viewer.Invoke(new MethodInvoker(delegate
            {
                try { oResult = oFunc(Viewer); } catch (Exception eX) { eRun = eX; }
            }));
            if (null != eRun)
            {
                throw (eRun is TargetInvocationException && null != eRun.InnerException) ? eRun.InnerException : eRun;
            }
            return oResult;
        }

        /// <summary>Starts an action on the window's thread without waiting (e.g. one that opens a modal dialog).</summary>
        public void BeginRun(Action<frmViewer> oAction)
        {
            Viewer.BeginInvoke(new MethodInvoker(delegate { oAction(Viewer); }));
        }

        /// <summary>Calls a method of frmViewer (any access level) by name on the window's thread.</summary>
        public object Call(string sMethod, params object[] arrArgs)
        {
            return Run(v => FindMethod(sMethod, arrArgs.Length).Invoke(v, arrArgs));
        }

        /// <summary>Calls an event handler of frmViewer by name as its control would: (sender, EventArgs.Empty).</summary>
        public void Click(string sHandler, object oSender = null)
        {
            Run(v => FindMethod(sHandler, 2).Invoke(v, new object[] { oSender ?? v, EventArgs.Empty }));
        }

        /// <summary>Reads a field of frmViewer (e.g. a control) by name.</summary>
        public T Field<T>(string sField)
        {
            return (T)typeof(frmViewer).GetField(sField, ALL).GetValue(Viewer);
        }

        /// <summary>Waits (letting the window work) until the test holds on the window's thread; false on timeout.</summary>
        public bool WaitFor(Func<frmViewer, bool> oTest, int iTimeoutMS = 10000)
        {
            DateTime dtEnd = DateTime.Now.AddMilliseconds(iTimeoutMS);
            while (!Run(oTest))
            {
                if (DateTime.Now > dtEnd) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>Waits for an open form (a dialog, a message box) that matches; null on timeout.</summary>
        public Form WaitForForm(Func<Form, bool> oMatch, int iTimeoutMS = 10000)
        {
            Form oFound = null;
            WaitFor(delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f != Viewer && oMatch(f)) { oFound = f; return true; }
                }
                return false;
            }, iTimeoutMS);
            return oFound;
        }

        /// <summary>Removes every session from the list and from the record.</summary>
        public void ClearSessions()
        {
            Run(delegate (frmViewer v)
            {
                Field<SessionListView>("lvSessions").Items.Clear();
                FiddlerApplication.RemoveSessions(FiddlerApplication.GetAllSessions());
            });
        }

        private static MethodInfo FindMethod(string sName, int cArgs)
        {
            foreach (MethodInfo m in typeof(frmViewer).GetMethods(ALL))
            {
                if (m.Name == sName && m.GetParameters().Length == cArgs) return m;
            }
            throw new MissingMethodException("frmViewer", sName);
        }

        public void Dispose()
        {
            try
            {
                FiddlerApplication.Shutdown();
                Viewer.BeginInvoke(new MethodInvoker(Application.ExitThread));
                oThread.Join(5000);
            }
            catch (Exception) { }
        }
    }

    [CollectionDefinition("Window")]
    public class WindowCollection : ICollectionFixture<WindowFixture>
    {
    }
}

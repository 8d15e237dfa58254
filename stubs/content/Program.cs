// Stand-in for the welcome tab's content service, on loopback: GET /content/NAME?clientId=... answers with
// the JSON file NAME.json of a folder (data/ beside this file by default). No other behaviour.
// Usage: ContentService.exe PORT [FOLDER]; point the pref fiddler.welcomescreen.contenturl at
// http://127.0.0.1:PORT/content/
using System;
using System.IO;
using System.Net;
using System.Text;

namespace ContentService
{
    public static class Program
    {
        public static HttpListener Start(int iPort, string sFolder)
        {
            var oListener = new HttpListener();
            oListener.Prefixes.Add("http://127.0.0.1:" + iPort + "/content/");
            oListener.Start();
            oListener.BeginGetContext(OnRequest, Tuple.Create(oListener, sFolder));
            return oListener;
        }

        private static void OnRequest(IAsyncResult ar)
        {
            var oState = (Tuple<HttpListener, string>)ar.AsyncState;
            HttpListenerContext oContext;
            try
            {
                oContext = oState.Item1.EndGetContext(ar);
                oState.Item1.BeginGetContext(OnRequest, oState);
            }
            catch (Exception)
            {
                return; // stopped
            }
            string sFile = Path.Combine(oState.Item2, Path.GetFileName(oContext.Request.Url.AbsolutePath) + ".json");
            byte[] arrBody = File.Exists(sFile) ? File.ReadAllBytes(sFile) : Encoding.UTF8.GetBytes("Not found");
            oContext.Response.StatusCode = File.Exists(sFile) ? 200 : 404;
            oContext.Response.ContentType = "application/json; charset=utf-8";
            oContext.Response.OutputStream.Write(arrBody, 0, arrBody.Length);
            oContext.Response.Close();
        }

        private static void Main(string[] args)
        {
            int iPort = args.Length > 0 ? int.Parse(args[0]) : 8090;
            string sFolder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            Start(iPort, sFolder);
            Console.WriteLine("Serving " + sFolder + " at http://127.0.0.1:" + iPort + "/content/ - press Enter to stop.");
            Console.ReadLine();
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Fiddler.Tests
{
    /// <summary>
    /// Origin servers on loopback for the proxy to relay to, and the wait for the sessions they give.
    /// </summary>
    internal static class Loopback
    {
        /// <summary>
        /// An origin server (HTTPS with oCert): each request (head and body, as received) is kept in listSaw and
        /// answered by fnAnswer (by default 200 "origin"); a connection stays open for the next request until an
        /// answer says "Connection: close".
        /// </summary>
        public static int StartOrigin(Func<string, string> fnAnswer = null, List<string> listSaw = null, X509Certificate2 oCert = null)
        {
            fnAnswer = fnAnswer ?? (sRequest => "HTTP/1.1 200 OK\r\nContent-Length: 6\r\nConnection: close\r\n\r\norigin");
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient oConn = oListener.AcceptTcpClient();
                    new Thread(() => Serve(oConn, fnAnswer, listSaw, oCert)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)oListener.LocalEndpoint).Port;
        }

        private static void Serve(TcpClient oConn, Func<string, string> fnAnswer, List<string> listSaw, X509Certificate2 oCert)
        {
            using (oConn)
            {
                try
                {
                    Stream oStream = oConn.GetStream();
                    if (oCert != null)
                    {
                        SslStream oTls = new SslStream(oStream);
                        oTls.AuthenticateAsServer(oCert);
                        oStream = oTls;
                    }
                    string sPending = "";
                    byte[] arrBuf = new byte[8192];
                    int iRead;
                    while ((iRead = oStream.Read(arrBuf, 0, arrBuf.Length)) > 0)
                    {
                        sPending += Encoding.UTF8.GetString(arrBuf, 0, iRead);
                        int ixEnd = sPending.IndexOf("\r\n\r\n");
                        if (ixEnd < 0) continue;
                        string sHead = sPending.Substring(0, ixEnd + 4);
                        int iLen = sHead.Contains("chunked") ? sPending.IndexOf("0\r\n\r\n", ixEnd) + 5 - ixEnd - 4
                            : sHead.Contains("Content-Length: ") ? int.Parse(sHead.Split(new[] { "Content-Length: " }, 0)[1].Split('\r')[0]) : 0;
                        if (iLen < 0 || sPending.Length < ixEnd + 4 + iLen) continue;
                        string sRequest = sPending.Substring(0, ixEnd + 4 + iLen);
                        sPending = sPending.Substring(sRequest.Length);
                        if (listSaw != null) lock (listSaw) listSaw.Add(sRequest);
                        string sAnswer = fnAnswer(sRequest);
                        byte[] arrAnswer = Encoding.UTF8.GetBytes(sAnswer);
                        oStream.Write(arrAnswer, 0, arrAnswer.Length);
                        if (sAnswer.Contains("Connection: close")) break;
                    }
                }
                catch (Exception)
                {
                    // the client went away, or refused the certificate
                }
            }
        }

        /// <summary>The last recorded session that matches, once it has reached the state.</summary>
        public static Session WaitForSession(Func<Session, bool> fnMatch, SessionStates oState)
        {
            for (int i = 0; i < 400; i++, Thread.Sleep(25))
            {
                Session oS = FiddlerApplication.GetAllSessions().LastOrDefault(fnMatch);
                if (oS != null && oS.state == oState) return oS;
            }
            throw new TimeoutException("No session reached " + oState);
        }
    }

    /// <summary>
    /// The user's certificate stores (Mono: $XDG_CONFIG_HOME/.mono, fixed at their first use in a process) and,
    /// unless FIDDLER_USERDATA names one, the user folder in a test-only folder, removed when the tests end.
    /// </summary>
    internal static class TestStores
    {
        private static string sFolder;

        /// <summary>Sets the folders up on the first call, before any certificate work; returns the test-only folder.</summary>
        public static string Use()
        {
            lock (typeof(TestStores))
            {
                if (sFolder == null)
                {
                    sFolder = Path.Combine(Path.GetTempPath(), "FiddlerTests-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(sFolder);
                    Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(sFolder, "config"));
                    if (String.IsNullOrEmpty(Environment.GetEnvironmentVariable("FIDDLER_USERDATA")))
                    {
                        Environment.SetEnvironmentVariable("FIDDLER_USERDATA", Path.Combine(sFolder, "userdata"));
                    }
                    AppDomain.CurrentDomain.DomainUnload += delegate { try { Directory.Delete(sFolder, true); } catch (Exception) { } };
                }
                return sFolder;
            }
        }
    }
}

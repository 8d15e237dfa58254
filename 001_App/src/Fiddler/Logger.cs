using System;
using System.Collections.Generic;
using System.IO;
using App.Network;

namespace Fiddler
{
    /// <summary>
    /// The program's log: keeps the latest lines and tells listeners of each new one.
    /// </summary>
    public class Logger
    {
        private const int iMaxLines = 2000;

        private readonly Queue<string> queueLines = new Queue<string>();

        internal event EventHandler<LogEventArgs> OnLogString;

        public void LogString(string sMessage)
        {
            string sLine = DateTime.Now.ToString("HH:mm:ss:ffff") + " " + sMessage;
            lock (queueLines)
            {
                queueLines.Enqueue(sLine);
                if (queueLines.Count > iMaxLines)
                {
                    queueLines.Dequeue();
                }
            }
            EventHandler<LogEventArgs> oHandler = OnLogString;
            if (oHandler != null)
            {
                oHandler(this, new LogEventArgs(sMessage));
            }
        }

        public void LogFormat(string sFormat, params object[] args)
        {
            LogString(String.Format(sFormat, args));
        }

        public string[] GetLines()
        {
            lock (queueLines)
            {
                return queueLines.ToArray();
            }
        }

        /// <summary>
        /// Collects the log for the troubleshooter into FiddlerLog.txt in the per-user folder; there
        /// is no upload service in this version, so the file stays there.
        /// </summary>
        public void CollectAndUpload()
        {
            string sFilename = CONFIG.GetPath("Root") + "FiddlerLog.txt";
            try
            {
                Directory.CreateDirectory(CONFIG.GetPath("Root"));
                File.WriteAllLines(sFilename, GetLines());
                LogFormat("The log was collected into {0}", sFilename);
            }
            catch (Exception eX)
            {
                LogFormat("The log could not be collected into {0}: {1}", sFilename, eX.Message);
            }
        }
    }
}

/*
 * Writes the sessions given to the constructor into a .webtest XML file. Save writes a WebTest
 * root with fixed settings, then an Items element holding one Request per session in array order,
 * then a WebTestPlugins element only if LoadPlugins supplied plugins. WriteRequest turns one
 * session into its method, URL, headers and optional body. Progress is reported after each
 * request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Fiddler.WebTesting
{
    /// <summary>
    /// A Visual Studio web test (.webtest XML) made of captured sessions: one request item per session.
    /// </summary>
    public class FiddlerWebTest
    {
        /// <summary>
        /// The root declares this as its default namespace, and child elements written without a
        /// namespace stay in it.
        /// </summary>
        private const string WEBTEST_NS = "http://microsoft.com/schemas/VisualStudio/TeamTest/2006";
        private readonly Session[] _arrSessions;
        /// <summary>
        /// The list starts empty, so Save works without LoadPlugins. A list passed to LoadPlugins
        /// must not be null, because Save reads its Count.
        /// </summary>
        private List<PluginClassReference> _listPlugins = new List<PluginClassReference>();

        public FiddlerWebTest(Session[] arrSessions)
        {
            _arrSessions = arrSessions;
        }

        public void LoadPlugins(List<PluginClassReference> listPlugins)
        {
            _listPlugins = listPlugins;
        }

        public void Save(string sFilename, EventHandler<ProgressCallbackEventArgs> evtProgressNotifications)
        {
            // UTF8Encoding(false) writes the file without a byte order mark.
            XmlWriterSettings oSettings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (XmlWriter oXML = XmlWriter.Create(sFilename, oSettings))
            {
                oXML.WriteStartElement("WebTest", WEBTEST_NS);
                // "C:\tests\login.webtest" becomes the name "login". Every save gets a new Id.
                oXML.WriteAttributeString("Name", Path.GetFileNameWithoutExtension(sFilename));
                oXML.WriteAttributeString("Id", Guid.NewGuid().ToString());
                oXML.WriteAttributeString("Owner", String.Empty);
                oXML.WriteAttributeString("Priority", "0");
                oXML.WriteAttributeString("Enabled", "True");
                oXML.WriteAttributeString("Timeout", "0");
                oXML.WriteAttributeString("Description", String.Empty);
                oXML.WriteAttributeString("PreAuthenticate", "True");
                oXML.WriteAttributeString("Proxy", String.Empty);
                oXML.WriteAttributeString("StopOnError", "False");

                oXML.WriteStartElement("Items");
                for (int i = 0; i < _arrSessions.Length; i++)
                {
                    WriteRequest(oXML, _arrSessions[i]);
                    if (null != evtProgressNotifications)
                    {
                        // The float cast avoids integer division. With 4 sessions the second
                        // report is 2 / 4.0 = 0.5. An empty array gives an empty Items element and
                        // no reports.
                        evtProgressNotifications(this, new ProgressCallbackEventArgs((i + 1) / (float)_arrSessions.Length,
                            "Wrote request " + (i + 1) + " of " + _arrSessions.Length));
                    }
                }
                oXML.WriteEndElement();

                // The element is left out entirely when no plugins are chosen.
                if (_listPlugins.Count > 0)
                {
                    oXML.WriteStartElement("WebTestPlugins");
                    foreach (PluginClassReference oPlugin in _listPlugins)
                    {
                        oXML.WriteStartElement("WebTestPlugin");
                        oXML.WriteAttributeString("Classname", oPlugin.Classname);
                        oXML.WriteAttributeString("DisplayName", oPlugin.DisplayName);
                        oXML.WriteAttributeString("Description", oPlugin.Description);
                        oXML.WriteEndElement();
                    }
                    oXML.WriteEndElement();
                }
                // This closes the root. Disposing the writer then flushes the file.
                oXML.WriteEndElement();
            }
        }

        private static void WriteRequest(XmlWriter oXML, Session oSession)
        {
            HTTPRequestHeaders oHeaders = oSession.oRequest.headers;
            oXML.WriteStartElement("Request");
            oXML.WriteAttributeString("Method", oSession.RequestMethod);
            // "HTTP/1.1" is written as "1.1".
            oXML.WriteAttributeString("Version", oHeaders.HTTPVersion.Replace("HTTP/", String.Empty));
            oXML.WriteAttributeString("Url", oSession.fullUrl);
            oXML.WriteAttributeString("ThinkTime", "0");
            oXML.WriteAttributeString("Timeout", "60");
            // Each captured session is an item of its own: dependents and redirect targets are not fetched again
            oXML.WriteAttributeString("ParseDependentRequests", "False");
            oXML.WriteAttributeString("FollowRedirects", "False");
            oXML.WriteAttributeString("RecordResult", "True");
            oXML.WriteAttributeString("Cache", "False");
            oXML.WriteAttributeString("Encoding", "utf-8");

            // Host, Content-Length and Content-Type are written by the test from the Url and the body
            oXML.WriteStartElement("Headers");
            foreach (HTTPHeaderItem oHeader in oHeaders)
            {
                // The names are compared ignoring case, so "content-type" is skipped too.
                if (oHeader.Name.Equals("Host", StringComparison.OrdinalIgnoreCase)
                    || oHeader.Name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)
                    || oHeader.Name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                oXML.WriteStartElement("Header");
                oXML.WriteAttributeString("Name", oHeader.Name);
                oXML.WriteAttributeString("Value", oHeader.Value);
                oXML.WriteEndElement();
            }
            oXML.WriteEndElement();

            byte[] arrBody = oSession.requestBodyBytes;
            // A null or empty body writes no StringHttpBody element.
            if (null != arrBody && arrBody.Length > 0)
            {
                // The body is kept as Base64 of its UTF-16 text
                oXML.WriteStartElement("StringHttpBody");
                // The Content-Type is written here as an attribute instead of as a header, and as
                // an empty string when the lookup gives null.
                oXML.WriteAttributeString("ContentType", oHeaders["Content-Type"] ?? String.Empty);
                oXML.WriteAttributeString("InsertByteOrderMark", "False");
                // The bytes are decoded as UTF-8 and re-encoded as UTF-16 little-endian without a
                // BOM. The body "a=1" becomes 61 00 3D 00 31 00, written as "YQA9ADEA".
                oXML.WriteString(Convert.ToBase64String(Encoding.Unicode.GetBytes(Encoding.UTF8.GetString(arrBody))));
                oXML.WriteEndElement();
            }
            oXML.WriteEndElement();
        }
    }
}

/*
 * Answers intercepted requests from a list of user rules before the proxy contacts the server. The
 * constructor hooks HandleRequest to FiddlerApplication.BeforeRequest, and CreateView must run
 * before any rule is added, since AddRule puts each rule's row into lvRules. The UI thread edits
 * alRules, and proxy threads read it through the locked copies that GetRules returns. For each
 * request, enabled rules are tried in list order, and DoAction's result decides whether matching
 * stops or goes on. Answers are built by Respond, which fills the session's response headers and
 * body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace Fiddler
{
    /// <summary>
    /// The AutoResponder tab: while enabled, each request whose URL matches an enabled rule is answered by the rule's
    /// action (a saved response, a file, a URL or one of the *actions) before the proxy contacts the server.
    /// Match: "*" (all), "EXACT:url", "REGEX:pattern", "NOT:text", or text the URL contains (ignoring case).
    /// </summary>
    public class AutoResponder
    {
        /// <summary>Action suggestion: give the rule a response of its own, edited in the rule editor.</summary>
        public static string sNewResponseSuggestion = "Create New Response...";
        /// <summary>Action suggestion: pick a file to answer with.</summary>
        public static string sFindFileSuggestion = "Find a file...";

        /// <summary>
        /// List order is match order. Every access is locked because HandleRequest reads the rules
        /// on proxy threads while the UI thread adds and removes them.
        /// </summary>
        private readonly List<ResponderRule> alRules = new List<ResponderRule>();
        /// <summary>
        /// Holds distinct, non-empty action texts, kept unique by AddRuleSuggestions and handed out
        /// as a copy.
        /// </summary>
        private readonly List<string> alSuggestions = new List<string>();
        /// <summary>
        /// Written by the checkbox handler on the UI thread and read by proxy threads in
        /// HandleRequest. It stays false until the box is checked, so no rule fires before the user
        /// turns rules on.
        /// </summary>
        private volatile bool bEnabled;
        internal CheckBox cbEnabled;
        internal ListView lvRules;
        internal Button btnAdd, btnEdit, btnRemove;

        public AutoResponder()
        {
            // Each request raised through BeforeRequest passes through HandleRequest, which
            // returns at once while rules are off.
            FiddlerApplication.BeforeRequest += new SessionStateHandler(HandleRequest);
        }

        public void ClearRuleSuggestions()
        {
            lock (alSuggestions) { alSuggestions.Clear(); }
        }

        public void AddRuleSuggestions(string[] arrSuggestions)
        {
            lock (alSuggestions)
            {
                foreach (string sSuggestion in arrSuggestions)
                {
                    // Skips null and empty entries and exact, case-sensitive duplicates, so
                    // calling this twice with the same array leaves one entry for each text.
                    if (!string.IsNullOrEmpty(sSuggestion) && !alSuggestions.Contains(sSuggestion))
                    {
                        alSuggestions.Add(sSuggestion);
                    }
                }
            }
        }

        internal string[] GetRuleSuggestions()
        {
            // Returns a copy, so callers can enumerate it while other threads change the list.
            lock (alSuggestions) { return alSuggestions.ToArray(); }
        }

        internal ResponderRule[] GetRules()
        {
            // The copy lets HandleRequest walk the rules without holding the lock during latency
            // sleeps and actions.
            lock (alRules) { return alRules.ToArray(); }
        }

        /// <summary>Builds the tab's controls: the enable box, the rule list and its buttons.</summary>
        internal void CreateView(TabPage oPage)
        {
            cbEnabled = new CheckBox { Text = "Enable rules", AutoSize = true, Location = new System.Drawing.Point(6, 6) };
            // Mirrors the check state into the volatile field, so proxy threads never have to read
            // the control.
            cbEnabled.CheckedChanged += delegate { bEnabled = cbEnabled.Checked; };
            btnAdd = new Button { Text = "Add Rule", Location = new System.Drawing.Point(130, 3), Width = 80 };
            btnEdit = new Button { Text = "Edit", Location = new System.Drawing.Point(215, 3), Width = 60 };
            btnRemove = new Button { Text = "Remove", Location = new System.Drawing.Point(280, 3), Width = 70 };
            Panel pnlTop = new Panel { Dock = DockStyle.Top, Height = 30 };
            pnlTop.Controls.AddRange(new Control[] { cbEnabled, btnAdd, btnEdit, btnRemove });

            lvRules = new ListView { Dock = DockStyle.Fill, View = View.Details, CheckBoxes = true, FullRowSelect = true, HideSelection = false, AllowDrop = true };
            lvRules.Columns.Add("If request matches...", 260);
            lvRules.Columns.Add("then respond with...", 220);
            lvRules.Columns.Add("Latency", 60);
            lvRules.Columns.Add("Comment", 120);
            // Each row's Tag holds its ResponderRule, so ticking or unticking a row enables or
            // disables that rule directly.
            lvRules.ItemChecked += delegate (object s, ItemCheckedEventArgs e) { ((ResponderRule)e.Item.Tag).IsEnabled = e.Item.Checked; };
            lvRules.DoubleClick += delegate { EditSelectedRule(); };
            lvRules.KeyDown += delegate (object s, KeyEventArgs e) { if (e.KeyCode == Keys.Delete) RemoveSelectedRules(); };
            // Accepts only drags that carry a Session[]. Any other data gets DragDropEffects.None,
            // so DragDrop's cast always sees that type.
            lvRules.DragEnter += delegate (object s, DragEventArgs e) { e.Effect = e.Data.GetDataPresent(typeof(Session[])) ? DragDropEffects.Copy : DragDropEffects.None; };
            lvRules.DragDrop += delegate (object s, DragEventArgs e) { AddRulesFromSessions((Session[])e.Data.GetData(typeof(Session[]))); };

            // The new rule matches the selected session's URL, or "*" when nothing is selected,
            // and opens straight in its editor.
            btnAdd.Click += delegate { EditRule(AddRule(null, string.Empty)); };
            btnEdit.Click += delegate { EditSelectedRule(); };
            btnRemove.Click += delegate { RemoveSelectedRules(); };
            oPage.Controls.Add(lvRules);
            oPage.Controls.Add(pnlTop);
        }

        /// <summary>Adds an enabled rule; sMatch null means the URL of the first selected session, if any.</summary>
        internal ResponderRule AddRule(string sMatch, string sAction)
        {
            if (sMatch == null)
            {
                Session oSession = FiddlerApplication.UI.GetFirstSelectedSession();
                sMatch = (oSession != null) ? "EXACT:" + oSession.fullUrl : "*";
            }
            return AddRule(new ResponderRule(sMatch, null, null, sAction, null, 0, true));
        }

        private ResponderRule AddRule(ResponderRule oRule)
        {
            lock (alRules) { alRules.Add(oRule); }
            // The column order here must stay in step with the columns made in CreateView and with
            // the SubItems indexes in UpdateRuleItem.
            oRule.ruleListItem = new ListViewItem(new string[] { oRule.sMatch, oRule.sAction, oRule.iLatency.ToString(), oRule.sComment ?? string.Empty });
            oRule.ruleListItem.Tag = oRule;
            oRule.ruleListItem.Checked = oRule.IsEnabled;
            // Adding the row after the list entry keeps row order the same as match order.
            lvRules.Items.Add(oRule.ruleListItem);
            return oRule;
        }

        /// <summary>Sessions dropped on the list: one rule each, answering their URL with their saved response; several form a group.</summary>
        internal void AddRulesFromSessions(Session[] arrSessions)
        {
            ResponderGroup oGroup = null;
            // A group is made only when more than one session is dropped. A single session gets an
            // ungrouped rule.
            if (arrSessions.Length > 1)
            {
                // A new GUID for each drop keeps group keys distinct. The header counts every
                // dropped session, including any skipped below for having no response.
                oGroup = new ResponderGroup { Id = Guid.NewGuid().ToString(), Header = arrSessions.Length + " sessions added " + DateTime.Now.ToString("HH:mm:ss") };
                oGroup.ViewItem = new ListViewGroup(oGroup.Id, oGroup.Header);
                lvRules.Groups.Add(oGroup.ViewItem);
            }
            foreach (Session oSession in arrSessions)
            {
                // Sessions without response headers yield no rule, since the rule answers with
                // those headers.
                if (oSession.oResponse == null || oSession.oResponse.headers == null)
                {
                    continue;
                }
                // The action column becomes a label, for example "Session12_200" for session 12
                // with a 200 response. The imported headers and body are what actually answer the
                // request.
                ResponderRule oRule = AddRule(new ResponderRule("EXACT:" + oSession.fullUrl, (HTTPResponseHeaders)oSession.oResponse.headers.Clone(),
                    Utilities.Dupe(oSession.responseBodyBytes), "Session" + oSession.id + "_" + oSession.responseCode, null, 0, true));
                if (oGroup != null)
                {
                    oGroup.AddRule(oRule);
                }
            }
        }

        internal void EditSelectedRule()
        {
            if (lvRules.SelectedItems.Count > 0)
            {
                EditRule((ResponderRule)lvRules.SelectedItems[0].Tag);
            }
        }

        internal void EditRule(ResponderRule oRule)
        {
            // Each rule has at most one open editor. FormClosed clears the field so the next edit
            // opens a fresh form; otherwise the existing one is just brought to the front.
            if (oRule.editor == null)
            {
                oRule.editor = new UIARRuleEditor(oRule);
                oRule.editor.FormClosed += delegate { oRule.editor = null; };
                oRule.editor.Show(lvRules.FindForm());
            }
            oRule.editor.Activate();
        }

        internal void RemoveSelectedRules()
        {
            // The selection is copied first, because removing rows from lvRules changes
            // SelectedItems during the loop.
            ListViewItem[] arrItems = new ListViewItem[lvRules.SelectedItems.Count];
            lvRules.SelectedItems.CopyTo(arrItems, 0);
            foreach (ListViewItem oItem in arrItems)
            {
                ResponderRule oRule = (ResponderRule)oItem.Tag;
                // The rule is detached from its group before it leaves the rule list.
                if (oRule.Group != null)
                {
                    oRule.Group.RemoveRule(oRule);
                }
                lock (alRules) { alRules.Remove(oRule); }
                lvRules.Items.Remove(oItem);
            }
        }

        /// <summary>Shows a rule's values in its row (after the editor saved it).</summary>
        internal static void UpdateRuleItem(ResponderRule oRule)
        {
            // SubItems 0 to 3 match the columns Match, Action, Latency and Comment.
            ListViewItem oItem = oRule.ruleListItem;
            oItem.SubItems[0].Text = oRule.sMatch;
            oItem.SubItems[1].Text = oRule.sAction;
            oItem.SubItems[2].Text = oRule.iLatency.ToString();
            oItem.SubItems[3].Text = oRule.sComment ?? string.Empty;
            oItem.Checked = oRule.IsEnabled;
        }

        internal static bool IsMatch(string sMatch, string sUrl)
        {
            if (sMatch == "*")
            {
                return true;
            }
            if (sMatch.OICStartsWith("EXACT:"))
            {
                return string.Equals(sUrl, sMatch.Substring(6), StringComparison.Ordinal);
            }
            if (sMatch.OICStartsWith("REGEX:"))
            {
                return Regex.IsMatch(sUrl, sMatch.Substring(6));
            }
            if (sMatch.OICStartsWith("NOT:"))
            {
                return !sUrl.OICContains(sMatch.Substring(4));
            }
            return sUrl.OICContains(sMatch);
        }

        private void HandleRequest(Session oSession)
        {
            if (!bEnabled)
            {
                return;
            }
            // Rules are tried in snapshot order. The first action that returns true ends the loop.
            // Actions that return false, such as *flag, let later matching rules apply to the same
            // request.
            foreach (ResponderRule oRule in GetRules())
            {
                if (!oRule.IsEnabled || !IsMatch(oRule.sMatch, oSession.fullUrl))
                {
                    continue;
                }
                // The rule is turned off before its action runs, so it answers only this match.
                // The row is unticked through BeginInvoke because this code runs on a proxy
                // thread.
                if (oRule.bDisableOnMatch)
                {
                    oRule.IsEnabled = false;
                    lvRules.BeginInvoke(new MethodInvoker(delegate { oRule.ruleListItem.Checked = false; }));
                }
                if (oRule.iLatency > 0)
                {
                    // Latency is in milliseconds and blocks only this request's proxy thread
                    // before the action runs.
                    Thread.Sleep(oRule.iLatency);
                }
                if (DoAction(oSession, oRule))
                {
                    return;
                }
            }
        }

        /// <summary>Applies a matched rule's action; true when the request is dealt with and no later rule applies.</summary>
        private static bool DoAction(Session oSession, ResponderRule oRule)
        {
            string sAction = oRule.sAction;
            // An imported response takes precedence over the action text. Each session gets a
            // clone of the rule's headers, because Respond writes Content-Length into the headers
            // it is given.
            if (oRule.HasImportedResponse)
            {
                Respond(oSession, (HTTPResponseHeaders)oRule.responseHeaders.Clone(), oRule.responseBytes);
                return true;
            }
            // An empty action gives no answer, and matching continues with the next rule.
            if (sAction.Length == 0)
            {
                return false;
            }
            if (sAction.StartsWith("*"))
            {
                // For example, "*flag:ui-color=red" gives sArg "ui-color=red", sName "ui-color",
                // sValue "red" and the keyword "*flag". "*delay:500" gives sArg "500".
                string sArg = (sAction.IndexOf(':') > 0) ? sAction.Substring(sAction.IndexOf(':') + 1) : string.Empty;
                string sName = Utilities.TrimAfter(sArg, '='), sValue = (sArg.IndexOf('=') > 0) ? sArg.Substring(sArg.IndexOf('=') + 1) : string.Empty;
                switch (Utilities.TrimAfter(sAction, ':').ToLowerInvariant())
                {
                    // The breakpoint actions only set a session flag and return false, so the
                    // request still goes on to later rules or to the server.
                    case "*bpu":
                        oSession["x-breakrequest"] = "AutoResponder";
                        return false;
                    case "*bpafter":
                        oSession["x-breakresponse"] = "AutoResponder";
                        return false;
                    // Stops matching without setting a response, so the request goes on unanswered
                    // by any later rule.
                    case "*exit":
                        return true;
                    case "*drop":
                    case "*reset":
                        oSession.Abort();
                        return true;
                    case "*delay":
                        Thread.Sleep(int.Parse(sArg));
                        return false;
                    case "*flag":
                        oSession[sName] = sValue;
                        return false;
                    case "*header":
                        oSession.oRequest.headers[sName] = sValue;
                        return false;
                    case "*redir":
                        Respond(oSession, 307, "Temporary Redirect", null, "Location", sArg);
                        return true;
                    case "*replywithtunnel":
                        // The reply has no body; Respond gives it Content-Length 0.
                        Respond(oSession, 200, "Connection Established", null);
                        return true;
                    case "*corspreflightallow":
                        HTTPRequestHeaders oReq = oSession.oRequest.headers;
                        // Origin falls back to "*". Because Respond skips empty values, request
                        // headers that are absent leave out the matching Allow header.
                        Respond(oSession, 200, "OK", null, "Access-Control-Allow-Origin", oReq.Exists("Origin") ? oReq["Origin"] : "*",
                            "Access-Control-Allow-Methods", oReq["Access-Control-Request-Method"], "Access-Control-Allow-Headers", oReq["Access-Control-Request-Headers"],
                            "Access-Control-Allow-Credentials", "true");
                        return true;
                    default:
                        // *script: and unknown actions: this version has no script engine to run them.
                        FiddlerApplication.Log.LogFormat("AutoResponder: cannot run the action '{0}'.", sAction);
                        return false;
                }
            }
            // Only the scheme prefix is checked here; the whole text becomes the request's new
            // URI.
            if (sAction.OICStartsWith("http://") || sAction.OICStartsWith("https://"))
            {
                // The request goes on to this URL instead; its response is the answer.
                oSession.oRequest.headers.AssignRequestURI(sAction);
                return true;
            }
            // Any other action text is taken as a file name or path.
            RespondWithFile(oSession, sAction);
            return true;
        }

        /// <summary>A bare name is looked up in the Responses and TemplateResponses folders (as the load-from list shows them).
        /// A file starting "HTTP/" holds a whole response; any other is the body of a 200 response.</summary>
        internal static void RespondWithFile(Session oSession, string sFilename)
        {
            if (!Path.IsPathRooted(sFilename))
            {
                string sResponses = Path.Combine(CONFIG.GetPath("Responses"), sFilename);
                // When neither folder has the file, the path points into TemplateResponses, and
                // the 404 below names that path.
                sFilename = File.Exists(sResponses) ? sResponses : Path.Combine(CONFIG.GetPath("TemplateResponses"), sFilename);
            }
            if (!File.Exists(sFilename))
            {
                Respond(oSession, 404, "Not Found", Encoding.UTF8.GetBytes("AutoResponder: file not found: " + sFilename), "Content-Type", "text/plain");
                return;
            }
            byte[] arrFile = File.ReadAllBytes(sFilename);
            // The "HTTP/" test needs more than five bytes, so a file of exactly "HTTP/" counts as
            // a plain body.
            if (arrFile.Length > 5 && Encoding.ASCII.GetString(arrFile, 0, 5) == "HTTP/")
            {
                // Headers end at the first CRLFCRLF, else at LFLF, else the whole file is headers
                // with an empty body. For example, "HTTP/1.1 200 OK\r\n\r\nhi" gives iEnd 15,
                // iSkip 4 and the 2-byte body "hi".
                int iEnd = Utilities.IndexOfSequence(new byte[] { 13, 10, 13, 10 }, arrFile, 0);
                int iSkip = 4;
                if (iEnd < 0)
                {
                    iEnd = Utilities.IndexOfSequence(new byte[] { 10, 10 }, arrFile, 0);
                    iSkip = 2;
                }
                if (iEnd < 0)
                {
                    iEnd = arrFile.Length;
                    iSkip = 0;
                }
                byte[] arrBody = new byte[arrFile.Length - iEnd - iSkip];
                Buffer.BlockCopy(arrFile, iEnd + iSkip, arrBody, 0, arrBody.Length);
                Respond(oSession, HTTPResponseHeaders.Parse(Encoding.UTF8.GetString(arrFile, 0, iEnd)), arrBody);
                return;
            }
            // The Content-Type comes from the file extension, so the file's bytes are sent
            // unchanged as the body.
            Respond(oSession, 200, "OK", arrFile, "Content-Type", GetMIMEType(Path.GetExtension(sFilename)));
        }

        private static string GetMIMEType(string sExtension)
        {
            // The extension is lowercased, so ".HTML" also maps to text/html. Unknown or missing
            // extensions get application/octet-stream.
            switch (sExtension.ToLowerInvariant())
            {
                case ".htm":
                case ".html": return "text/html";
                case ".txt": return "text/plain";
                case ".css": return "text/css";
                case ".js": return "application/javascript";
                case ".json": return "application/json";
                case ".xml": return "text/xml";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                default: return "application/octet-stream";
            }
        }

        private static void Respond(Session oSession, int iCode, string sStatus, byte[] arrBody, params string[] arrHeaders)
        {
            HTTPResponseHeaders oHeaders = new HTTPResponseHeaders(iCode, sStatus);
            // Items alternate name, value. A trailing name without a value is ignored, and a pair
            // with a null or empty value is skipped.
            for (int i = 0; i + 1 < arrHeaders.Length; i += 2)
            {
                if (!string.IsNullOrEmpty(arrHeaders[i + 1]))
                {
                    oHeaders[arrHeaders[i]] = arrHeaders[i + 1];
                }
            }
            Respond(oSession, oHeaders, arrBody);
        }

        private static void Respond(Session oSession, HTTPResponseHeaders oHeaders, byte[] arrBody)
        {
            arrBody = arrBody ?? Utilities.emptyByteArray;
            // Content-Length is set from the body unless the headers carry Transfer-Encoding or
            // the code is 304. For example, the 404 text above gets its own byte count.
            if (!oHeaders.Exists("Transfer-Encoding") && oHeaders.HTTPResponseCode != 304)
            {
                oHeaders["Content-Length"] = arrBody.Length.ToString();
            }
            // Replaces whatever response body and headers the session already had.
            oSession.responseBodyBytes = arrBody;
            oSession.oResponse.headers = oHeaders;
        }
    }
}

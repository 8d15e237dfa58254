// STAND-IN for the syntax-editor control library the script editor (005_FSE) uses (namespaces QWhale.*).
// Only the members the editor calls are here. SyntaxEdit does the real editing work on a plain
// multi-line TextBox: text, selection, undo/redo (in its TextSource), cut/copy/paste through the
// clipboard, regex find that selects the hit, go to line, caret position events, TextChanged on every
// edit, save to a file, HTML export, and the search, go-to-line and settings dialogs. Syntax colouring
// (on screen), outlining, gutter, brace and separator options are kept as values only.
// Lines and columns are counted from 1.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using QWhale.Editor.Serialization;
using QWhale.Syntax.Lexer;
using Doc = QWhale.Editor.TextSource.TextSource;

namespace QWhale.Editor
{
    [Flags]
    public enum GutterOptions { None = 0, LineNumbers = 1, IconsHover = 2, IconsOutlining = 4 }

    [Flags]
    public enum SeparatorOptions { None = 0, Extended = 1, AlwaysVisible = 2 }

    [Flags]
    public enum ScrollingOptions { None = 0, AutoVertical = 1, AutoHorizontal = 2, Beyond0x = 4 }

    [Flags]
    public enum SelectionOptions { None = 0, UseTabs = 1, UseSpaces = 2, RTrimOnBackspace = 4, Drag = 8, ThreeClick = 16 }

    [Flags]
    public enum NotifyState { None = 0, Position = 1, Selection = 2, Edit = 4 }

    [Flags]
    public enum SearchOptions { Default = 0, MatchCase = 1, Regex = 2, Wrap = 4, MoveToSelection = 8 }

    public delegate void NotifyEvent(object sender, NotifyEventArgs e);

    public class NotifyEventArgs : EventArgs
    {
        public NotifyEventArgs(NotifyState state) { State = state; }

        public NotifyState State { get; private set; }
    }

    public class BracesSettings
    {
        public Color BackColor { get; set; }
        public TextSource.BracesOptions BracesOptions { get; set; }
    }

    public class GutterSettings
    {
        public Color BrushColor { get; set; }
        public Color LineNumbersBackColor { get; set; }
        public GutterOptions Options { get; set; }
    }

    public class HyperTextSettings
    {
        public bool HighlightHyperText { get; set; }
    }

    public class LineSeparatorSettings
    {
        public SeparatorOptions Options { get; set; }
    }

    public class ScrollingSettings
    {
        public ScrollingOptions Options { get; set; }
    }

    /// <summary>
    /// Outlining is kept as values: whether it is allowed, and whether the regions were last
    /// collapsed to their definitions or fully expanded.
    /// </summary>
    public class OutliningSettings
    {
        public bool AllowOutlining { get; set; }
        public bool Collapsed { get; private set; }

        public void FullExpand() { Collapsed = false; }

        public void CollapseToDefinitions() { Collapsed = AllowOutlining; }
    }

    /// <summary>
    /// The selection of a SyntaxEdit; the clipboard operations work on it.
    /// </summary>
    public class EditSelection
    {
        private readonly SyntaxEdit edit;

        internal EditSelection(SyntaxEdit edit) { this.edit = edit; }

        public SelectionOptions Options { get; set; }

        public string SelectedText
        {
            get
            {
                Doc d = edit.Pull();
                return d.Text.Substring(d.SelStart, d.SelLength);
            }
        }

        public void Clear()
        {
            Doc d = edit.Pull();
            if (d.SelLength > 0) d.Replace(d.SelStart, d.SelLength, String.Empty);
        }

        public bool CanCopy() { return edit.Pull().SelLength > 0; }

        public bool CanPaste() { return Clipboard.ContainsText(); }

        public void Copy()
        {
            if (CanCopy()) Clipboard.SetText(SelectedText);
        }

        public void Cut()
        {
            if (!CanCopy()) return;
            Copy();
            Clear();
        }

        public void Paste()
        {
            if (!CanPaste()) return;
            Doc d = edit.Pull();
            d.Replace(d.SelStart, d.SelLength, Clipboard.GetText());
        }
    }

    /// <summary>
    /// A file format the editor's text can be saved in (SaveFile with an exporter).
    /// </summary>
    public interface IExport
    {
        void Write(TextWriter writer, string sText, ILexer lexer);
    }

    /// <summary>
    /// Writes the text as an HTML page: the text escaped in a &lt;pre&gt;, comments, strings and the
    /// lexer's keywords coloured as its scheme says.
    /// </summary>
    public class HtmlExport : IExport
    {
        public void Write(TextWriter writer, string sText, ILexer lexer)
        {
            string[] arrKeywords = (lexer != null) ? lexer.Keywords : new string[0];
            string sKeywords = (arrKeywords.Length > 0) ? "|\\b(?:" + String.Join("|", Array.ConvertAll(arrKeywords, Regex.Escape)) + ")\\b" : String.Empty;
            Regex r = new Regex(@"(//[^\n]*|/\*[\s\S]*?\*/)|(""(?:\\.|[^""\\\n])*""|'(?:\\.|[^'\\\n])*')" + sKeywords);
            StringBuilder sb = new StringBuilder();
            int iAt = 0;
            foreach (Match m in r.Matches(sText))
            {
                sb.Append(Escape(sText.Substring(iAt, m.Index - iAt)));
                string sStyle = m.Groups[1].Success ? "Comment" : (m.Groups[2].Success ? "String" : "Keyword");
                string sColor = (lexer != null) ? lexer.StyleColor(sStyle) : null;
                sb.Append(sColor == null ? Escape(m.Value) : "<span style=\"color:" + sColor + "\">" + Escape(m.Value) + "</span>");
                iAt = m.Index + m.Length;
            }
            sb.Append(Escape(sText.Substring(iAt)));
            writer.Write("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"></head><body><pre>" + sb + "</pre></body></html>\n");
        }

        private static string Escape(string s)
        {
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }
    }

    /// <summary>
    /// The editor control: a view of a TextSource in a multi-line TextBox.
    /// </summary>
    public class SyntaxEdit : Control
    {
        private readonly EditBox txt;
        private Doc source;
        private bool bSyncing;
        private SearchDialog dlgSearch;

        public SyntaxEdit()
        {
            Braces = new BracesSettings();
            Gutter = new GutterSettings();
            HyperText = new HyperTextSettings();
            LineSeparator = new LineSeparatorSettings();
            Outlining = new OutliningSettings();
            Scrolling = new ScrollingSettings();
            Selection = new EditSelection(this);
            SyntaxSettings = new SyntaxSettings();
            GotoLineDialog = new GotoLineDialog();
            txt = new EditBox(this);
            txt.TextChanged += delegate
            {
                if (!bSyncing) source.Replace(0, source.Text.Length, txt.Text, txt.SelectionStart);
            };
            txt.KeyUp += delegate { CaretMoved(); };
            txt.MouseUp += delegate { CaretMoved(); };
            Controls.Add(txt);
            Source = new Doc();
        }

        public SyntaxEdit(IContainer container) : this()
        {
        }

        public BracesSettings Braces { get; private set; }
        public GutterSettings Gutter { get; private set; }
        public HyperTextSettings HyperText { get; private set; }
        public LineSeparatorSettings LineSeparator { get; private set; }
        public OutliningSettings Outlining { get; private set; }
        public ScrollingSettings Scrolling { get; private set; }
        public EditSelection Selection { get; private set; }
        public SyntaxSettings SyntaxSettings { get; private set; }
        public GotoLineDialog GotoLineDialog { get; private set; }
        public ILexer Lexer { get; set; }

        public event NotifyEvent SourceStateChanged;

        /// <summary>
        /// The document shown; several edits may show one document.
        /// </summary>
        public Doc Source
        {
            get { return source; }
            set
            {
                if (source != null)
                {
                    source.Changed -= OnSourceChanged;
                    source.StateChanged -= OnSourceStateChanged;
                }
                source = value;
                source.Changed += OnSourceChanged;
                source.StateChanged += OnSourceStateChanged;
                Show(true);
            }
        }

        public QWhale.Editor.Documents.Lines Lines { get { return source.Lines; } }

        public override string Text
        {
            get { return source.Text; }
            set { source.Text = value; }
        }

        /// <summary>
        /// The caret: X is the column, Y the line.
        /// </summary>
        public Point Position
        {
            get
            {
                string s = source.Text;
                int iCaret = Math.Min(source.SelStart, s.Length);
                int iLineStart = (iCaret == 0) ? 0 : s.LastIndexOf('\n', iCaret - 1) + 1;
                int iLine = 1;
                for (int i = 0; i < iLineStart; i++) if (s[i] == '\n') iLine++;
                return new Point(iCaret - iLineStart + 1, iLine);
            }
        }

        public bool WordWrap
        {
            get { return txt.WordWrap; }
            set { txt.WordWrap = value; }
        }

        protected override void OnForeColorChanged(EventArgs e)
        {
            txt.ForeColor = ForeColor;
            base.OnForeColorChanged(e);
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            txt.BackColor = BackColor;
            base.OnBackColorChanged(e);
        }

        /// <summary>
        /// Takes the view's selection into the document and returns the document.
        /// </summary>
        internal Doc Pull()
        {
            if (!bSyncing)
            {
                source.SelStart = Math.Min(txt.SelectionStart, source.Text.Length);
                source.SelLength = Math.Min(txt.SelectionLength, source.Text.Length - source.SelStart);
            }
            return source;
        }

        private void Show(bool bScroll)
        {
            bSyncing = true;
            if (txt.Text != source.Text) txt.Text = source.Text;
            txt.Select(source.SelStart, source.SelLength);
            if (bScroll) txt.ScrollToCaret();
            bSyncing = false;
        }

        private void OnSourceChanged(object sender, EventArgs e)
        {
            Show(true);
            OnTextChanged(EventArgs.Empty);
            source.State = NotifyState.Position | NotifyState.Edit;
        }

        private void OnSourceStateChanged(object sender, NotifyEventArgs e)
        {
            if (SourceStateChanged != null) SourceStateChanged(this, e);
        }

        private void CaretMoved()
        {
            Pull().State = NotifyState.Position;
        }

        private void SelectRange(int iStart, int iLength, bool bScroll)
        {
            source.SelStart = iStart;
            source.SelLength = iLength;
            Show(bScroll);
            source.State = NotifyState.Position;
        }

        /// <summary>
        /// Finds the next match after the selection (from the start again with Wrap) and selects it.
        /// Without a Regex, sText is the pattern (SearchOptions.Regex) or plain text.
        /// </summary>
        public bool Find(string sText, SearchOptions options, Regex regex)
        {
            if (regex == null)
            {
                string sPattern = ((options & SearchOptions.Regex) != 0) ? sText : Regex.Escape(sText);
                regex = new Regex(sPattern, ((options & SearchOptions.MatchCase) != 0) ? RegexOptions.None : RegexOptions.IgnoreCase);
            }
            Doc d = Pull();
            Match m = regex.Match(d.Text, d.SelStart + d.SelLength);
            if (!m.Success && (options & SearchOptions.Wrap) != 0) m = regex.Match(d.Text);
            if (!m.Success) return false;
            SelectRange(m.Index, m.Length, (options & SearchOptions.MoveToSelection) != 0);
            return true;
        }

        public bool MoveToLine(int iLine)
        {
            if (iLine < 1 || iLine > Lines.Count) return false;
            SelectRange(Lines.StartOf(iLine), 0, true);
            return true;
        }

        public bool SaveFile(string sFilename, Encoding encoding)
        {
            try
            {
                File.WriteAllText(sFilename, source.Text, encoding);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool SaveFile(string sFilename, IExport exporter, Encoding encoding)
        {
            try
            {
                using (StreamWriter w = new StreamWriter(sFilename, false, encoding))
                {
                    exporter.Write(w, source.Text, Lexer ?? source.Lexer);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Shows the (modeless) search dialog.
        /// </summary>
        public void DisplaySearchDialog()
        {
            if (dlgSearch == null || dlgSearch.IsDisposed) dlgSearch = new SearchDialog(this);
            dlgSearch.Show(FindForm());
            dlgSearch.Activate();
        }

        public void DisplayEditorSettingsDialog()
        {
            SyntaxSettings oCopy = SyntaxSettings.Clone();
            if (Dialogs.Run(FindForm(), "Editor Settings", new PropertyGrid { SelectedObject = oCopy, Size = new Size(320, 240) }) == DialogResult.OK)
            {
                SyntaxSettings = oCopy;
                oCopy.ApplyToEdit(this);
            }
        }

        /// <summary>
        /// The TextBox the user types into. Ctrl+Z is the document's undo; Tab types spaces
        /// when the document's Lines.UseSpaces is set.
        /// </summary>
        private class EditBox : TextBox
        {
            private readonly SyntaxEdit edit;

            public EditBox(SyntaxEdit edit)
            {
                this.edit = edit;
                Multiline = AcceptsReturn = AcceptsTab = true;
                ScrollBars = ScrollBars.Both;
                WordWrap = false;
                HideSelection = false;
                Dock = DockStyle.Fill;
            }

            protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
            {
                if (keyData == (Keys.Control | Keys.Z))
                {
                    edit.source.Undo();
                    return true;
                }
                if (keyData == Keys.Tab && edit.source.Lines.UseSpaces)
                {
                    SelectedText = "    ";
                    return true;
                }
                return base.ProcessCmdKey(ref msg, keyData);
            }
        }
    }
}

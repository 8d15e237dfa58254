// STAND-IN (see SyntaxEdit.cs): the document behind the editor control, with its undo/redo history,
// and the syntax pieces the editor is configured with (parser, scheme, settings, completion list).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using QWhale.Editor;
using QWhale.Syntax;
using QWhale.Syntax.Lexer;

namespace QWhale.Editor.TextSource
{
    [Flags]
    public enum BracesOptions { None = 0, Match = 1, Unmatched = 2 }

    /// <summary>
    /// The text of a document, the selection (SelStart, SelLength) and the undo and redo histories.
    /// </summary>
    public class TextSource : Component
    {
        private string sText = String.Empty;
        private readonly Stack<Tuple<string, int, int>> stUndo = new Stack<Tuple<string, int, int>>();
        private readonly Stack<Tuple<string, int, int>> stRedo = new Stack<Tuple<string, int, int>>();
        private NotifyState state;

        public TextSource()
        {
            Lines = new QWhale.Editor.Documents.Lines(this);
        }

        public TextSource(IContainer container) : this()
        {
            container.Add(this);
        }

        public BracesOptions BracesOptions { get; set; }
        public bool HighlightHyperText { get; set; }
        public ILexer Lexer { get; set; }
        public QWhale.Editor.Documents.Lines Lines { get; private set; }

        internal int SelStart { get; set; }
        internal int SelLength { get; set; }
        internal event EventHandler Changed;
        internal event NotifyEvent StateChanged;

        /// <summary>
        /// The whole document; setting it starts a new history.
        /// </summary>
        public string Text
        {
            get { return sText; }
            set
            {
                stUndo.Clear();
                stRedo.Clear();
                Restore(Tuple.Create(value ?? String.Empty, 0, 0));
            }
        }

        public NotifyState State
        {
            get { return state; }
            set
            {
                state = value;
                if (StateChanged != null) StateChanged(this, new NotifyEventArgs(value));
            }
        }

        /// <summary>
        /// Inserts the text at the caret and puts the caret after it.
        /// </summary>
        public int InsertBlock(string sBlock)
        {
            Replace(SelStart, 0, sBlock ?? String.Empty);
            return SelStart;
        }

        /// <summary>
        /// One edit: replaces a range, keeps the old state for Undo, puts the caret after the new text
        /// (or at iCaret).
        /// </summary>
        internal void Replace(int iStart, int iLength, string sNew, int iCaret = -1)
        {
            stUndo.Push(Snapshot());
            stRedo.Clear();
            string s = sText.Remove(iStart, iLength).Insert(iStart, sNew);
            Restore(Tuple.Create(s, (iCaret < 0) ? iStart + sNew.Length : iCaret, 0));
        }

        public bool CanUndo() { return stUndo.Count > 0; }

        public bool CanRedo() { return stRedo.Count > 0; }

        public void Undo()
        {
            if (!CanUndo()) return;
            stRedo.Push(Snapshot());
            Restore(stUndo.Pop());
        }

        public void Redo()
        {
            if (!CanRedo()) return;
            stUndo.Push(Snapshot());
            Restore(stRedo.Pop());
        }

        private Tuple<string, int, int> Snapshot()
        {
            return Tuple.Create(sText, SelStart, SelLength);
        }

        private void Restore(Tuple<string, int, int> oState)
        {
            sText = oState.Item1;
            SelStart = Math.Min(oState.Item2, sText.Length);
            SelLength = Math.Min(oState.Item3, sText.Length - SelStart);
            if (Changed != null) Changed(this, EventArgs.Empty);
        }
    }
}

namespace QWhale.Editor.Documents
{
    /// <summary>
    /// The lines of a document (split at '\n'), counted from 1.
    /// </summary>
    public class Lines
    {
        private readonly QWhale.Editor.TextSource.TextSource owner;

        internal Lines(QWhale.Editor.TextSource.TextSource owner) { this.owner = owner; }

        public bool UseSpaces { get; set; }

        public int Count { get { return owner.Text.Split('\n').Length; } }

        internal int StartOf(int iLine)
        {
            int iAt = 0;
            for (int i = 1; i < iLine; i++) iAt = owner.Text.IndexOf('\n', iAt) + 1;
            return iAt;
        }
    }
}

namespace QWhale.Syntax.Lexer
{
    /// <summary>
    /// What the editor and the HTML export read from a language's scheme.
    /// </summary>
    public interface ILexer
    {
        string[] Keywords { get; }

        /// <summary>The colour of a style ("Keyword", "Comment", "String"), or null.</summary>
        string StyleColor(string sStyle);
    }
}

namespace QWhale.Syntax
{
    [Flags]
    public enum SyntaxOptions { None = 0, Sync = 1, ShowReferences = 2, CompleteBrace = 4 }

    /// <summary>
    /// The assemblies and named types whose members code completion offers (kept; no pop-up is shown).
    /// </summary>
    public class CompletionRepository
    {
        public readonly List<Assembly> Assemblies = new List<Assembly>();
        public readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

        public void RegisterDefaultAssemblies()
        {
            RegisterAssembly(typeof(object).Assembly);
            RegisterAssembly(typeof(Uri).Assembly);
            RegisterAssembly(typeof(Form).Assembly);
        }

        public void RegisterAssembly(Assembly assembly)
        {
            if (!Assemblies.Contains(assembly)) Assemblies.Add(assembly);
        }

        public void RegisterType(string sName, Type type, bool bGlobal)
        {
            Types[sName] = type;
        }
    }
}

namespace QWhale.Syntax.Parsers
{
    /// <summary>
    /// The JScript.NET language: its scheme (XmlScheme) names the styles' colours and the keywords:
    /// &lt;LexScheme&gt;&lt;Style name="Keyword" color="Blue"/&gt;...&lt;Keywords&gt;break case ...&lt;/Keywords&gt;&lt;/LexScheme&gt;
    /// </summary>
    public class JScriptNETParser : ILexer
    {
        private string sScheme;
        private readonly Dictionary<string, string> dictStyles = new Dictionary<string, string>();

        public JScriptNETParser()
        {
            CompletionRepository = new CompletionRepository();
            Keywords = new string[0];
        }

        public CompletionRepository CompletionRepository { get; private set; }
        public char[] CodeCompletionChars { get; set; }
        public int DefaultState { get; set; }
        public SyntaxOptions Options { get; set; }
        public string[] Keywords { get; private set; }

        public string XmlScheme
        {
            get { return sScheme; }
            set
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(value);
                dictStyles.Clear();
                foreach (XmlElement el in doc.SelectNodes("/LexScheme/Style")) dictStyles[el.GetAttribute("name")] = el.GetAttribute("color");
                XmlNode nodeKeywords = doc.SelectSingleNode("/LexScheme/Keywords");
                Keywords = (nodeKeywords == null) ? new string[0] : nodeKeywords.InnerText.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                sScheme = value;
            }
        }

        public string StyleColor(string sStyle)
        {
            string sColor;
            return dictStyles.TryGetValue(sStyle, out sColor) ? sColor : null;
        }
    }
}

namespace QWhale.Editor.Serialization
{
    /// <summary>
    /// The editor's appearance settings, kept in an XML file and changed in the settings dialog.
    /// </summary>
    public class SyntaxSettings
    {
        public SyntaxSettings()
        {
            ForeColor = SystemColors.WindowText;
            BackColor = SystemColors.Window;
        }

        public bool WordWrap { get; set; }

        [XmlIgnore]
        public Color ForeColor { get; set; }

        [XmlIgnore]
        public Color BackColor { get; set; }

        [Browsable(false)]
        public string ForeColorName
        {
            get { return ColorTranslator.ToHtml(ForeColor); }
            set { ForeColor = ColorTranslator.FromHtml(value); }
        }

        [Browsable(false)]
        public string BackColorName
        {
            get { return ColorTranslator.ToHtml(BackColor); }
            set { BackColor = ColorTranslator.FromHtml(value); }
        }

        internal SyntaxSettings Clone()
        {
            return (SyntaxSettings)MemberwiseClone();
        }

        public void LoadFile(string sFilename)
        {
            using (FileStream fs = File.OpenRead(sFilename))
            {
                SyntaxSettings o = (SyntaxSettings)new XmlSerializer(typeof(SyntaxSettings)).Deserialize(fs);
                WordWrap = o.WordWrap;
                ForeColor = o.ForeColor;
                BackColor = o.BackColor;
            }
        }

        public void SaveFile(string sFilename)
        {
            using (FileStream fs = File.Create(sFilename))
            {
                new XmlSerializer(typeof(SyntaxSettings)).Serialize(fs, this);
            }
        }

        public void ApplyToEdit(SyntaxEdit edit)
        {
            edit.WordWrap = WordWrap;
            edit.ForeColor = ForeColor;
            edit.BackColor = BackColor;
        }
    }
}

/*
 * Builds the main editor form for tests without running its own constructor, then reaches its
 * private fields, methods and menus by reflection. Modal answers modal dialogs from a timer while
 * the call that opened them blocks. EditorTest gives each test a scratch folder and restores the
 * editor's registry values and settings file afterwards. The tests share static CONFIG state, the
 * registry and the settings file, so the assembly attribute turns off parallel runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;
using QWhale.Editor;
using QWhale.Syntax.Parsers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FSE.Tests
{
    /// <summary>
    /// The editor window built as frmMain's constructor builds it once the signature check
    /// (CONFIG.GetPath("fiddler")) has passed: the check stays in force, so the tests begin behind it.
    /// </summary>
    internal sealed class Editor : IDisposable
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        public readonly frmMain Form;

        public Editor(string sOpen, string sDialogFolder = null)
        {
            // These values are static and shared, so each new editor resets them and nothing
            // carries over from the previous test.
            CONFIG.OpenScriptFilename = sOpen;
            CONFIG.SaveScriptFilename = null;
            CONFIG.bDirty = false;
            // GetUninitializedObject runs no constructor and no field initializer of frmMain; only
            // the base Form constructor is then run on the object, and InitializeComponent builds
            // the controls.
            Form = (frmMain)FormatterServices.GetUninitializedObject(typeof(frmMain));
            typeof(Form).GetConstructor(System.Type.EmptyTypes).Invoke(Form, null);
            Call("InitializeComponent");
            Get<JScriptNETParser>("jScriptNETParser1").CompletionRepository.RegisterAssembly(typeof(Fiddler.CONFIG).Assembly);
            Form.Show();
            // the user's Scripts folder, where the file dialogs start, need not exist here
            if (sDialogFolder != null) Get<FileDialog>("dlgOpenFile").InitialDirectory = Get<FileDialog>("dlgSaveAs").InitialDirectory = sDialogFolder;
        }

        /// <summary>
        /// A misspelt name makes GetField return null, so the call throws instead of returning a
        /// default.
        /// </summary>
        public T Get<T>(string sField) { return (T)typeof(frmMain).GetField(sField, Any).GetValue(Form); }

        /// <summary>
        /// Exceptions thrown by the invoked method arrive wrapped in a TargetInvocationException.
        /// </summary>
        public void Call(string sMethod, params object[] args) { typeof(frmMain).GetMethod(sMethod, Any).Invoke(Form, args); }

        public void Click(string sMenuItem) { Get<MenuItem>(sMenuItem).PerformClick(); }

        /// <summary>
        /// Calls the form's protected OnKeyDown directly, so its KeyDown handling runs without a
        /// real keystroke.
        /// </summary>
        public void Key(Keys keys) { typeof(Control).GetMethod("OnKeyDown", Any).Invoke(Form, new object[] { new KeyEventArgs(keys) }); }

        public SyntaxEdit Edit { get { return Get<SyntaxEdit>("txtScript"); } }

        /// <summary>
        /// The SyntaxEdit adds its inner TextBox as its only child control, so index 0 is the box
        /// the user types into.
        /// </summary>
        public TextBox Box { get { return (TextBox)Edit.Controls[0]; } }

        public void Dispose()
        {
            CONFIG.bDirty = false;
            // Close is skipped when the form is already disposed, for example when a test closed
            // it itself.
            if (!Form.IsDisposed) Form.Close();
            Form.Dispose();
        }

        public static IEnumerable<T> All<T>(Control c) where T : Control
        {
            // Walks the control tree depth first and yields each match before its descendants; c
            // itself is never included.
            return c.Controls.Cast<Control>().SelectMany(x => (x is T ? new[] { (T)x } : new T[0]).Concat(All<T>(x)));
        }

        /// <summary>
        /// Ampersands mark mnemonics in button text, so they are removed before comparing; First
        /// throws when no button matches.
        /// </summary>
        public static void Press(Form f, string sButton) { All<Button>(f).First(b => b.Text.Replace("&", "") == sButton).PerformClick(); }

        public static Action<Form> FileDialog(string sPath, string sButton)
        {
            return f =>
            {
                // The file name box is found by layout: of all combo boxes, the one whose top edge
                // is closest to the "File name:" label's top edge sits on the same row.
                Label l = All<Label>(f).First(x => x.Text == "File name:");
                All<ComboBox>(f).OrderBy(c => Math.Abs(c.Top - l.Top)).First().Text = sPath;
                Press(f, sButton);
            };
        }

        /// <summary>Runs act; each driver answers the next modal dialog that shows (all are closed after 20 s).</summary>
        public static void Modal(Action act, params Action<Form>[] drivers)
        {
            // i counts the drivers already started, and last is the dialog most recently handed to
            // one.
            int i = 0;
            Form last = null;
            DateTime dtGiveUp = DateTime.Now.AddSeconds(20);
            using (Timer t = new Timer { Interval = 100 })
            {
                t.Tick += delegate
                {
                    // After 20 seconds every modal form is closed, so a dialog that no driver
                    // answers cannot hang the run.
                    if (DateTime.Now > dtGiveUp) foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray()) f.Close();
                    // While the previous dialog is still visible no new driver starts, so one
                    // dialog is never answered twice.
                    if (i >= drivers.Length || (last != null && !last.IsDisposed && last.Visible)) return;
                    last = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                    // BeginInvoke runs the driver later on the dialog's message loop rather than
                    // inside this Tick handler.
                    if (last != null) last.BeginInvoke(drivers[i++], last);
                };
                t.Start();
                // act blocks inside the modal loop; the Windows Forms timer runs on this same UI
                // thread, and that loop keeps its ticks coming.
                act();
            }
            // The test fails unless every driver found a dialog to answer.
            Assert.Equal(drivers.Length, i);
        }
    }

    /// <summary>Each test gets a scratch folder; the editor's registry key and settings file are put back after it.</summary>
    public abstract class EditorTest : IDisposable
    {
        private const string EditorKey = @"Software\Microsoft\Fiddler2\Editor";
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "fse-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Stays null when the key did not exist before the test.
        /// </summary>
        private readonly Dictionary<string, object> dictValues;
        private readonly string sSettings = CONFIG.GetPath("editorsettings");
        /// <summary>
        /// Stays null when no settings file existed, and Dispose then deletes the file.
        /// </summary>
        private readonly byte[] arrSettings;

        protected EditorTest()
        {
            Directory.CreateDirectory(Dir);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(EditorKey))
            {
                if (key != null) dictValues = key.GetValueNames().ToDictionary(n => n, n => key.GetValue(n));
            }
            if (File.Exists(sSettings)) arrSettings = File.ReadAllBytes(sSettings);
        }

        protected string Script(string sName, string sText)
        {
            File.WriteAllText(Path.Combine(Dir, sName), sText);
            return Path.Combine(Dir, sName);
        }

        /// <summary>
        /// Read once for the type, from the SampleRules.js file next to the test assembly.
        /// </summary>
        protected static readonly string SampleRules = File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(EditorTest).Assembly.Location), "SampleRules.js"));

        /// <summary>
        /// A minimal C# script with the three handler methods OnBeforeRequest, OnBeforeResponse and
        /// OnExecAction.
        /// </summary>
        protected const string CSharpRules = "using Fiddler;\npublic static class Handlers\n{\n" +
            "    public static void OnBeforeRequest(Session oSession)\n    {\n    }\n" +
            "    public static void OnBeforeResponse(Session oSession)\n    {\n    }\n" +
            "    public static bool OnExecAction(string[] sParams)\n    {\n        return false;\n    }\n}\n";

        public void Dispose()
        {
            // Passing false means a missing key raises no error; the key is recreated only when it
            // existed before the test.
            Registry.CurrentUser.DeleteSubKeyTree(EditorKey, false);
            if (dictValues != null)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(EditorKey))
                {
                    foreach (KeyValuePair<string, object> kv in dictValues) key.SetValue(kv.Key, kv.Value);
                }
            }
            if (arrSettings != null) File.WriteAllBytes(sSettings, arrSettings);
            else File.Delete(sSettings);
            Directory.Delete(Dir, true);
        }
    }
}

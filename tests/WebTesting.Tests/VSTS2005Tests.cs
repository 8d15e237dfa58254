/*
 * Tests VSTS2005.ExportSessions, which writes two hand-built sessions as a Visual Studio web test.
 * Export sets the plug-in folder pref and starts a timer, then calls the exporter. When the
 * plug-in dialog opens, the timer records the dialog's items, unchecks the named ones and clicks
 * the chosen button. MakePluginFolder uses Mono.Cecil to write an assembly with plug-in and
 * non-plug-in types, plus a .dll file that is not an assembly. Each test instance gets its own
 * temp folder; Dispose resets the pref and deletes the folder. Assertions read the written XML in
 * the TeamTest 2006 namespace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Fiddler;
using Fiddler.WebTesting;
using Mono.Cecil;
using Xunit;

namespace WebTesting.Tests
{
    // Run under xvfb-run: the export shows the plug-in dialog, which a timer answers through its own buttons.
    public class VSTS2005Tests : IDisposable
    {
        /// <summary>
        /// The only format these tests export successfully; "HTTPArchive v1.2" is refused.
        /// </summary>
        private const string FORMAT = "Visual Studio WebTest";
        private const string PREF_PLUGINS = "fiddler.config.path.webtestexport.plugins";
        /// <summary>
        /// Every element in the written file is in this namespace, so lookups without it find
        /// nothing.
        /// </summary>
        private static readonly XNamespace ns = "http://microsoft.com/schemas/VisualStudio/TeamTest/2006";
        private readonly string sDir = Path.Combine(Path.GetTempPath(), "webtest-" + Guid.NewGuid().ToString("N"));
        private readonly string sFile;
        /// <summary>
        /// Filled by the timer with the dialog's item texts; listProgress is filled by the progress
        /// callback.
        /// </summary>
        private readonly List<string> listShown = new List<string>();
        private readonly List<ProgressCallbackEventArgs> listProgress = new List<ProgressCallbackEventArgs>();

        public VSTS2005Tests()
        {
            Directory.CreateDirectory(sDir);
            sFile = Path.Combine(sDir, "out.webtest");
        }

        public void Dispose()
        {
            // Cleared so no other code later reads a folder that is about to be deleted.
            FiddlerApplication.Prefs.SetStringPref(PREF_PLUGINS, null);
            Directory.Delete(sDir, true);
        }

        private static Session MakeSession(string sRequest)
        {
            // Each session has request bytes only and a null response.
            return new Session(Encoding.UTF8.GetBytes(sRequest), null);
        }

        /// <summary>
        /// Static, so shared by all tests: a POST with a 7-byte form body and headers, then a GET
        /// carrying a Cookie.
        /// </summary>
        private static readonly Session[] arrSessions = {
            MakeSession("POST http://127.0.0.1:8080/form?x=1 HTTP/1.1\r\nHost: 127.0.0.1:8080\r\nAccept: text/html\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: 7\r\n\r\na=1&b=2"),
            MakeSession("GET http://127.0.0.1:8080/page HTTP/1.1\r\nHost: 127.0.0.1:8080\r\nCookie: s=9\r\n\r\n")
        };

        // Exports with the plug-in folder given; a timer answers the dialog with the named button,
        // after unchecking the plug-ins whose display name is listed
        private bool Export(string sPluginsFolder, string sFormat, string sButton, params string[] arrUncheck)
        {
            FiddlerApplication.Prefs.SetStringPref(PREF_PLUGINS, sPluginsFolder);
            // A Forms Timer ticks only through a message loop on this thread; while ExportSessions
            // runs, the plug-in dialog's loop delivers the ticks.
            using (Timer oTimer = new Timer { Interval = 100 })
            {
                oTimer.Tick += (s, e) =>
                {
                    frmSelectPlugins oForm = Application.OpenForms.OfType<frmSelectPlugins>().FirstOrDefault();
                    if (null == oForm) return;
                    // Stopped first, so the answering code runs only once, for the first dialog
                    // found.
                    oTimer.Stop();
                    // Controls are looked up by Name; the casts throw if a name is wrong.
                    CheckedListBox clbPlugins = (CheckedListBox)oForm.Controls["clbPlugins"];
                    for (int i = 0; i < clbPlugins.Items.Count; i++)
                    {
                        // Every item is recorded, checked or not, in list order.
                        listShown.Add(clbPlugins.Items[i].ToString());
                        if (arrUncheck.Contains(clbPlugins.Items[i].ToString())) clbPlugins.SetItemChecked(i, false);
                    }
                    ((Button)oForm.Controls[sButton]).PerformClick();
                };
                oTimer.Start();
                // Returns the exporter's success flag; the progress callback adds each event to
                // listProgress.
                return new VSTS2005().ExportSessions(sFormat, arrSessions,
                    new Dictionary<string, object> { { "Filename", sFile } }, (s, e) => listProgress.Add(e));
            }
        }

        // A plug-in assembly whose base class's assembly (the VS web-test framework) is not present
        private string MakePluginFolder()
        {
            string sFolder = Directory.CreateDirectory(Path.Combine(sDir, "plugins")).FullName;
            AssemblyDefinition oAsm = AssemblyDefinition.CreateAssembly(new AssemblyNameDefinition("MyPlugins", new Version(1, 0)), "MyPlugins", ModuleKind.Dll);
            ModuleDefinition oModule = oAsm.MainModule;
            AssemblyNameReference oFramework = new AssemblyNameReference("Microsoft.VisualStudio.QualityTools.WebTestFramework", new Version(10, 0, 0, 0));
            oModule.AssemblyReferences.Add(oFramework);
            TypeReference oBase = new TypeReference("Microsoft.VisualStudio.TestTools.WebTesting", "WebTestPlugin", oModule, oFramework);
            // Alpha derives directly from WebTestPlugin and carries the display name "Alpha
            // plug-in".
            TypeDefinition oAlpha = new TypeDefinition("My", "Alpha", TypeAttributes.Public, oBase);
            MethodReference oDisplayName = oModule.ImportReference(typeof(System.ComponentModel.DisplayNameAttribute).GetConstructor(new[] { typeof(string) }));
            oAlpha.CustomAttributes.Add(new CustomAttribute(oDisplayName) { ConstructorArguments = { new CustomAttributeArgument(oModule.TypeSystem.String, "Alpha plug-in") } });
            oModule.Types.Add(oAlpha);
            // Beta derives through Alpha and has no display name, so it is listed by its class
            // name.
            oModule.Types.Add(new TypeDefinition("My", "Beta", TypeAttributes.Public, oAlpha));
            // An abstract subclass and a plain object-derived type: the assertions show that
            // neither is listed.
            oModule.Types.Add(new TypeDefinition("My", "Abstract", TypeAttributes.Public | TypeAttributes.Abstract, oBase));
            oModule.Types.Add(new TypeDefinition("My", "NotAPlugin", TypeAttributes.Public, oModule.TypeSystem.Object));
            oAsm.Write(Path.Combine(sFolder, "MyPlugins.dll"));
            // A text file with a .dll extension; the export must still succeed and list only the
            // real plug-ins.
            File.WriteAllText(Path.Combine(sFolder, "readme.dll"), "not an assembly");
            return sFolder;
        }

        [Fact]
        public void ExportWritesOneRequestPerSessionAndTheCheckedPlugins()
        {
            // Beta is unchecked before OK, so only Alpha should be written.
            Assert.True(Export(MakePluginFolder(), FORMAT, "btnOK", "Beta"));

            // Plug-ins: concrete classes deriving (also through a class of the same assembly) from WebTestPlugin
            Assert.Equal(new[] { "Alpha plug-in", "Beta" }, listShown);
            XElement xTest = XDocument.Load(sFile).Root;
            // Only the checked plug-in is written, by its assembly-qualified name.
            Assert.Equal(new[] { "My.Alpha, MyPlugins, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null" },
                xTest.Descendants(ns + "WebTestPlugin").Select(x => (string)x.Attribute("Classname")));

            XElement[] arrRequests = xTest.Element(ns + "Items").Elements(ns + "Request").ToArray();
            Assert.Equal(2, arrRequests.Length);
            Assert.Equal("POST", (string)arrRequests[0].Attribute("Method"));
            Assert.Equal("http://127.0.0.1:8080/form?x=1", (string)arrRequests[0].Attribute("Url"));
            // Host, Content-Type and Content-Length are absent from the Header elements; the
            // content type appears on the body element instead.
            Assert.Equal(new[] { "Accept=text/html" }, arrRequests[0].Descendants(ns + "Header").Select(x => x.Attribute("Name").Value + "=" + x.Attribute("Value").Value));
            XElement xBody = arrRequests[0].Element(ns + "StringHttpBody");
            Assert.Equal("application/x-www-form-urlencoded", (string)xBody.Attribute("ContentType"));
            // The body is stored as Base64 of UTF-16 bytes; decoding gives back the 7-character
            // form string.
            Assert.Equal("a=1&b=2", Encoding.Unicode.GetString(Convert.FromBase64String(xBody.Value)));
            Assert.Equal("GET", (string)arrRequests[1].Attribute("Method"));
            Assert.Equal("Cookie", (string)arrRequests[1].Descendants(ns + "Header").Single().Attribute("Name"));
            Assert.Null(arrRequests[1].Element(ns + "StringHttpBody"));
            // One progress event per session: 50 after the first of two, and 100 after the second.
            Assert.Equal(new[] { 50, 100 }, listProgress.Select(e => e.PercentComplete));
        }

        [Fact]
        public void CancelInTheDialogWritesNothing()
        {
            // Cancel makes the export return false, after the dialog has listed both plug-ins, and
            // no file is written.
            Assert.False(Export(MakePluginFolder(), FORMAT, "btnCancel"));
            Assert.Equal(2, listShown.Count);
            Assert.False(File.Exists(sFile));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void EmptyOrMissingPluginFolderExportsWithoutPlugins(bool bCreateFolder)
        {
            string sFolder = Path.Combine(sDir, "none");
            // Runs once with an empty folder and once with a folder that does not exist.
            if (bCreateFolder) Directory.CreateDirectory(sFolder);
            Assert.True(Export(sFolder, FORMAT, "btnOK"));
            Assert.Empty(listShown);
            XElement xTest = XDocument.Load(sFile).Root;
            Assert.Equal(2, xTest.Element(ns + "Items").Elements().Count());
            // With no plug-ins, no WebTestPlugins element is written.
            Assert.Null(xTest.Element(ns + "WebTestPlugins"));
        }

        [Fact]
        public void OtherFormatIsRefused()
        {
            // An unsupported format returns false before any plug-ins are listed or any file is
            // written.
            Assert.False(Export(MakePluginFolder(), "HTTPArchive v1.2", "btnOK"));
            Assert.Empty(listShown);
            Assert.False(File.Exists(sFile));
        }
    }
}

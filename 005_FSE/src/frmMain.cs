/*
 * Hosts the script editor window: a syntax-highlighting editor over a TextSource document, a
 * class-explorer tree of script-visible types, menus and a status bar. The constructor registers
 * assemblies for code completion. Load restores window placement and font from a per-user registry
 * key, opens CONFIG.OpenScriptFilename, and then applies stored editor settings. Closing asks
 * about unsaved changes and then writes the window, editor and CONFIG settings. LoadScript and
 * SaveScript share state through CONFIG's open and save filenames and its bDirty flag, which
 * TextChanged sets; the extension picked at load sets ScriptLanguage, which chooses the helper
 * used to insert snippets and to find handler methods.
 */
namespace FSE
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Diagnostics;
    using System.Globalization;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using System.IO;
    using Microsoft.Win32;
    using QWhale.Editor;
    using QWhale.Editor.Documents;
    using QWhale.Editor.Serialization;
    using QWhale.Editor.TextSource;
    using QWhale.Syntax;
    using QWhale.Syntax.Lexer;
    using QWhale.Syntax.Parsers;
    using FSE.Analytics;

    //-------------------------------------------------------------------------
    public class frmMain : System.Windows.Forms.Form
    {
        private System.Windows.Forms.StatusBar sbStatus;
        private System.Windows.Forms.MainMenu mnuMain;
        private System.Windows.Forms.MenuItem menuItem6;
        private System.Windows.Forms.MenuItem menuItem12;
        private System.Windows.Forms.MenuItem menuItem13;
        private System.Windows.Forms.StatusBarPanel sbpLocation;
        private System.Windows.Forms.StatusBarPanel sbpStatus;
        private System.Windows.Forms.MenuItem mnuFile;
        private System.Windows.Forms.MenuItem mnuEdit;
        private System.Windows.Forms.MenuItem mnuHelp;
        private System.Windows.Forms.MenuItem miFileExit;
        private System.Windows.Forms.MenuItem miFileSave;
        private System.Windows.Forms.MenuItem miEditCopy;
        private System.Windows.Forms.MenuItem miEditPaste;
        private System.Windows.Forms.MenuItem miEditCut;
        private System.Windows.Forms.MenuItem miEditUndo;
        private System.Windows.Forms.MenuItem miEditRedo;
        private System.Windows.Forms.MenuItem miHelpAbout;
        private System.Windows.Forms.MenuItem miEditFind;
        private System.Windows.Forms.MenuItem miFileOpen;
        private System.Windows.Forms.SaveFileDialog dlgSaveAs;
        private System.Windows.Forms.OpenFileDialog dlgOpenFile;
        private System.Windows.Forms.MenuItem miFileSaveAs;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem miEditGotoLine;
        private System.Windows.Forms.MenuItem miHelpScriptReference;
        private MenuItem menuItem2;
        private MenuItem mnuInsert;
        private MenuItem miInsertToolsItem;
        private MenuItem miInsertRulesOption;
        private MenuItem miInsertContextItem;
        private MenuItem miEditExpandBlocks;
        private MenuItem miEditCollapseBlocks;
        private MenuItem mnuView;
        private MenuItem miViewLineNumbers;
        private MenuItem menuItem4;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.MenuItem miViewClassExplorer;
        private System.Windows.Forms.Panel pnlClassExplorer;
        private System.Windows.Forms.Panel pnlInfo;
        private System.Windows.Forms.Splitter splitter2;
        /// <summary>
        /// Shows the selected tree node's tooltip text; its font size is the one SaveFormSettings
        /// stores as FontSize.
        /// </summary>
        private System.Windows.Forms.Label lblInfo;
        /// <summary>
        /// Each top-level node is built in InitializeComponent with a placeholder child, so it
        /// shows an expand button; BeforeExpand fills it on demand.
        /// </summary>
        private System.Windows.Forms.TreeView tv_Inspector;
        private System.Windows.Forms.MenuItem miConfigureEditor;
        private System.Windows.Forms.FontDialog dlgFont;
        private System.Windows.Forms.MenuItem menuItem3;
        private SyntaxEdit txtScript;
        /// <summary>
        /// The document currently shown in txtScript. LoadScript swaps in a new instance, and undo,
        /// redo and snippet insertion act on this field rather than on txtScript.Source.
        /// </summary>
        private TextSource docScript;
        /// <summary>
        /// The lexer shared by the editor and by every TextSource built here; its completion
        /// repository receives assemblies in the constructor.
        /// </summary>
        private JScriptNETParser jScriptNETParser1;
        private MenuItem miHelpDiscuss;
        private MenuItem miHelpSendFeedback;
        private MenuItem mnuGo;
        private MenuItem miGoOnBeforeRequest;
        private MenuItem miGoOnBeforeResponse;
        private MenuItem miGoOnExecAction;
        private MenuItem menuItem8;
        private System.Windows.Forms.MenuItem miViewAdjustFont;
        MenuItem miInsertResponseHideOnStatus;
        MenuItem miInsertResponseBreakURL;
        MenuItem miInsertRequestBreakURL;
        MenuItem miInsertRequestHideHosts;
        MenuItem miInsertResponse;
        MenuItem miInsertRequest;
        MenuItem menuItem5;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Null until a loaded file's extension is .js or .cs; while it is null, InsertCodeFor and
        /// NavigateTo only make their analytics call.
        /// </summary>
        private Fiddler.ScriptLanguage? scriptLanguage = null;


        public frmMain()
		{
			InitializeComponent();

            string s_FiddlerPath = CONFIG.GetPath("fiddler");

            try
            {
                // Default assemblies go first, then the assembly at the configured path, then the
                // global name FiddlerObject bound to its Fiddler.FiddlerScript type, so script
                // names can resolve to those types.
                this.jScriptNETParser1.CompletionRepository.RegisterDefaultAssemblies();
 
                Assembly asmFiddler = Assembly.LoadFile(s_FiddlerPath);
                this.jScriptNETParser1.CompletionRepository.RegisterAssembly(asmFiddler);
                this.jScriptNETParser1.CompletionRepository.RegisterType("FiddlerObject", asmFiddler.GetType("Fiddler.FiddlerScript"), true);
            }
            catch (Exception eX)
            {
                // A failure here, such as no file at that path, only loses completion for those
                // types; the form still opens.
                string sMsg = "Unable to load Fiddler for code-completion support.";

                FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackException(eX);

                MessageBox.Show(String.Format("{0}\n{1}\n\n{2}",sMsg, s_FiddlerPath, eX.Message), "Failed Binding");
            }

		}

        public Fiddler.ScriptLanguage? ScriptLanguage
        {
            get
            {
                return this.scriptLanguage;
            }

            // Private: only LoadScript changes the language. Each change enables or disables the
            // Insert menu and the three go-to-handler items together.
            private set
            {
                this.scriptLanguage = value;

                // Disable some or all menu bar items if no script type has been chosen (default is disabled)
                this.mnuInsert.Enabled = this.scriptLanguage.HasValue;
                this.miGoOnBeforeRequest.Enabled = this.scriptLanguage.HasValue;
                this.miGoOnBeforeResponse.Enabled = this.scriptLanguage.HasValue;
                this.miGoOnExecAction.Enabled = this.scriptLanguage.HasValue;

                FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("ScriptLanguage", this.scriptLanguage.HasValue ? this.scriptLanguage.Value.ToString() : "Unknown");
            }
        }

        private void LoadEditorSettings()
        {
            try
            {
                // Holding Shift while settings load offers a way out: answering Yes returns before
                // the stored file is read and keeps the current appearance. No is the default
                // button.
                if (Keys.Shift == ModifierKeys)
                    if (DialogResult.Yes == MessageBox.Show("The SHIFT Key is down. Would you like to start FSE with " +
                        "default appearance settings?", "Safe Mode", MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
                        return;
                
                string sPath = CONFIG.GetPath("EditorSettings");
                // A missing settings file is not an error; the editor keeps its current settings.
                if (File.Exists(sPath))
                {
                    this.txtScript.SyntaxSettings.LoadFile(sPath);
                    this.txtScript.SyntaxSettings.ApplyToEdit(this.txtScript);  // Apply the settings to the editor.
                }
            }
            catch(Exception eX)
            {
                // Errors are only tracked and never shown, so a bad settings file does not stop
                // startup.
                FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackException(eX);
            }
        }

        private void SaveEditorSettings()
        {
            try
            {
               
                string sPath = CONFIG.GetPath("EditorSettings");
                // Writes to the same path LoadEditorSettings reads; Closing calls it only when the
                // close goes ahead.
                this.txtScript.SyntaxSettings.SaveFile(sPath);
            }
            catch (Exception eX)
            {
                FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackException(eX);
            }
           
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Placeholder");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("FiddlerObject", new System.Windows.Forms.TreeNode[] {
            treeNode1});
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Placeholder");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("FiddlerApplication", new System.Windows.Forms.TreeNode[] {
            treeNode3});
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("Placeholder");
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("FiddlerApplication.UI", new System.Windows.Forms.TreeNode[] {
            treeNode5});
            System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("Placeholder");
            System.Windows.Forms.TreeNode treeNode8 = new System.Windows.Forms.TreeNode("FiddlerApplication.oProxy", new System.Windows.Forms.TreeNode[] {
            treeNode7});
            System.Windows.Forms.TreeNode treeNode9 = new System.Windows.Forms.TreeNode("Placeholder");
            System.Windows.Forms.TreeNode treeNode10 = new System.Windows.Forms.TreeNode("CONFIG", new System.Windows.Forms.TreeNode[] {
            treeNode9});
            System.Windows.Forms.TreeNode treeNode11 = new System.Windows.Forms.TreeNode("Placeholder");
            System.Windows.Forms.TreeNode treeNode12 = new System.Windows.Forms.TreeNode("Utilities", new System.Windows.Forms.TreeNode[] {
            treeNode11});
            System.Windows.Forms.TreeNode treeNode13 = new System.Windows.Forms.TreeNode("Placeholder");
            System.Windows.Forms.TreeNode treeNode14 = new System.Windows.Forms.TreeNode("Session", new System.Windows.Forms.TreeNode[] {
            treeNode13});
            System.Windows.Forms.TreeNode treeNode15 = new System.Windows.Forms.TreeNode("Placeholder");
            System.Windows.Forms.TreeNode treeNode16 = new System.Windows.Forms.TreeNode("HTTPRequestHeaders", new System.Windows.Forms.TreeNode[] {
            treeNode15});
            System.Windows.Forms.TreeNode treeNode17 = new System.Windows.Forms.TreeNode("Placeholder");
            System.Windows.Forms.TreeNode treeNode18 = new System.Windows.Forms.TreeNode("HTTPResponseHeaders", new System.Windows.Forms.TreeNode[] {
            treeNode17});
            System.Windows.Forms.TreeNode treeNode19 = new System.Windows.Forms.TreeNode("Placeholder");
            System.Windows.Forms.TreeNode treeNode20 = new System.Windows.Forms.TreeNode("WebSocketMessage", new System.Windows.Forms.TreeNode[] {
            treeNode19});
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.sbStatus = new System.Windows.Forms.StatusBar();
            this.sbpLocation = new System.Windows.Forms.StatusBarPanel();
            this.sbpStatus = new System.Windows.Forms.StatusBarPanel();
            this.mnuMain = new System.Windows.Forms.MainMenu(this.components);
            this.mnuFile = new System.Windows.Forms.MenuItem();
            this.miFileOpen = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.miFileSave = new System.Windows.Forms.MenuItem();
            this.miFileSaveAs = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.miFileExit = new System.Windows.Forms.MenuItem();
            this.mnuEdit = new System.Windows.Forms.MenuItem();
            this.miEditUndo = new System.Windows.Forms.MenuItem();
            this.miEditRedo = new System.Windows.Forms.MenuItem();
            this.menuItem12 = new System.Windows.Forms.MenuItem();
            this.miEditCut = new System.Windows.Forms.MenuItem();
            this.miEditCopy = new System.Windows.Forms.MenuItem();
            this.miEditPaste = new System.Windows.Forms.MenuItem();
            this.menuItem13 = new System.Windows.Forms.MenuItem();
            this.miEditFind = new System.Windows.Forms.MenuItem();
            this.mnuGo = new System.Windows.Forms.MenuItem();
            this.miGoOnBeforeRequest = new System.Windows.Forms.MenuItem();
            this.miGoOnBeforeResponse = new System.Windows.Forms.MenuItem();
            this.miGoOnExecAction = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.miEditGotoLine = new System.Windows.Forms.MenuItem();
            this.mnuInsert = new System.Windows.Forms.MenuItem();
            this.miInsertToolsItem = new System.Windows.Forms.MenuItem();
            this.miInsertRulesOption = new System.Windows.Forms.MenuItem();
            this.miInsertContextItem = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.miInsertRequest = new System.Windows.Forms.MenuItem();
            this.miInsertRequestHideHosts = new System.Windows.Forms.MenuItem();
            this.miInsertRequestBreakURL = new System.Windows.Forms.MenuItem();
            this.miInsertResponse = new System.Windows.Forms.MenuItem();
            this.miInsertResponseBreakURL = new System.Windows.Forms.MenuItem();
            this.miInsertResponseHideOnStatus = new System.Windows.Forms.MenuItem();
            this.mnuView = new System.Windows.Forms.MenuItem();
            this.miEditCollapseBlocks = new System.Windows.Forms.MenuItem();
            this.miEditExpandBlocks = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.miViewLineNumbers = new System.Windows.Forms.MenuItem();
            this.miViewAdjustFont = new System.Windows.Forms.MenuItem();
            this.miConfigureEditor = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.miViewClassExplorer = new System.Windows.Forms.MenuItem();
            this.mnuHelp = new System.Windows.Forms.MenuItem();
            this.miHelpScriptReference = new System.Windows.Forms.MenuItem();
            this.miHelpDiscuss = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.miHelpSendFeedback = new System.Windows.Forms.MenuItem();
            this.miHelpAbout = new System.Windows.Forms.MenuItem();
            this.dlgSaveAs = new System.Windows.Forms.SaveFileDialog();
            this.dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.pnlClassExplorer = new System.Windows.Forms.Panel();
            this.tv_Inspector = new System.Windows.Forms.TreeView();
            this.splitter2 = new System.Windows.Forms.Splitter();
            this.pnlInfo = new System.Windows.Forms.Panel();
            this.lblInfo = new System.Windows.Forms.Label();
            this.dlgFont = new System.Windows.Forms.FontDialog();
            this.txtScript = new QWhale.Editor.SyntaxEdit(this.components);
            this.jScriptNETParser1 = new QWhale.Syntax.Parsers.JScriptNETParser();
            this.docScript = new QWhale.Editor.TextSource.TextSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.sbpLocation)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpStatus)).BeginInit();
            this.pnlClassExplorer.SuspendLayout();
            this.pnlInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // sbStatus
            // 
            this.sbStatus.Location = new System.Drawing.Point(0, 392);
            this.sbStatus.Name = "sbStatus";
            this.sbStatus.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.sbpLocation,
            this.sbpStatus});
            this.sbStatus.ShowPanels = true;
            this.sbStatus.Size = new System.Drawing.Size(672, 22);
            this.sbStatus.TabIndex = 2;
            // 
            // sbpLocation
            // 
            this.sbpLocation.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
            this.sbpLocation.Name = "sbpLocation";
            // 
            // sbpStatus
            // 
            this.sbpStatus.Name = "sbpStatus";
            this.sbpStatus.Width = 1000;
            // 
            // mnuMain
            // 
            this.mnuMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuFile,
            this.mnuEdit,
            this.mnuGo,
            this.mnuInsert,
            this.mnuView,
            this.mnuHelp});
            // 
            // mnuFile
            // 
            this.mnuFile.Index = 0;
            this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miFileOpen,
            this.menuItem1,
            this.miFileSave,
            this.miFileSaveAs,
            this.menuItem6,
            this.miFileExit});
            this.mnuFile.Text = "&File";
            // 
            // miFileOpen
            // 
            this.miFileOpen.Index = 0;
            this.miFileOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
            this.miFileOpen.Text = "&Open...";
            this.miFileOpen.Click += new System.EventHandler(this.miFileOpen_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 1;
            this.menuItem1.Text = "-";
            // 
            // miFileSave
            // 
            this.miFileSave.Index = 2;
            this.miFileSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
            this.miFileSave.Text = "&Save";
            this.miFileSave.Click += new System.EventHandler(this.miFileSave_Click);
            // 
            // miFileSaveAs
            // 
            this.miFileSaveAs.Index = 3;
            this.miFileSaveAs.Text = "Save &As...";
            this.miFileSaveAs.Click += new System.EventHandler(this.miFileSaveAs_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 4;
            this.menuItem6.Text = "-";
            // 
            // miFileExit
            // 
            this.miFileExit.Index = 5;
            this.miFileExit.Text = "E&xit";
            this.miFileExit.Click += new System.EventHandler(this.miFileExit_Click);
            // 
            // mnuEdit
            // 
            this.mnuEdit.Index = 1;
            this.mnuEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miEditUndo,
            this.miEditRedo,
            this.menuItem12,
            this.miEditCut,
            this.miEditCopy,
            this.miEditPaste,
            this.menuItem13,
            this.miEditFind});
            this.mnuEdit.Text = "&Edit";
            this.mnuEdit.Popup += new System.EventHandler(this.mnuEdit_Popup);
            // 
            // miEditUndo
            // 
            this.miEditUndo.Index = 0;
            this.miEditUndo.Text = "&Undo";
            this.miEditUndo.Click += new System.EventHandler(this.miEditUndo_Click);
            // 
            // miEditRedo
            // 
            this.miEditRedo.Index = 1;
            this.miEditRedo.Shortcut = System.Windows.Forms.Shortcut.CtrlY;
            this.miEditRedo.Text = "&Redo";
            this.miEditRedo.Click += new System.EventHandler(this.miEditRedo_Click);
            // 
            // menuItem12
            // 
            this.menuItem12.Index = 2;
            this.menuItem12.Text = "-";
            // 
            // miEditCut
            // 
            this.miEditCut.Index = 3;
            this.miEditCut.Text = "Cu&t";
            this.miEditCut.Click += new System.EventHandler(this.miEditCut_Click);
            // 
            // miEditCopy
            // 
            this.miEditCopy.Index = 4;
            this.miEditCopy.Text = "&Copy";
            this.miEditCopy.Click += new System.EventHandler(this.miEditCopy_Click);
            // 
            // miEditPaste
            // 
            this.miEditPaste.Index = 5;
            this.miEditPaste.Text = "&Paste";
            this.miEditPaste.Click += new System.EventHandler(this.miEditPaste_Click);
            // 
            // menuItem13
            // 
            this.menuItem13.Index = 6;
            this.menuItem13.Text = "-";
            // 
            // miEditFind
            // 
            this.miEditFind.Index = 7;
            this.miEditFind.Shortcut = System.Windows.Forms.Shortcut.CtrlF;
            this.miEditFind.Text = "&Find...";
            this.miEditFind.Click += new System.EventHandler(this.miEditFind_Click);
            // 
            // mnuGo
            // 
            this.mnuGo.Index = 2;
            this.mnuGo.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miGoOnBeforeRequest,
            this.miGoOnBeforeResponse,
            this.miGoOnExecAction,
            this.menuItem8,
            this.miEditGotoLine});
            this.mnuGo.Text = "&Go";
            // 
            // miGoOnBeforeRequest
            // 
            this.miGoOnBeforeRequest.Index = 0;
            this.miGoOnBeforeRequest.Text = "to On&BeforeRequest";
            this.miGoOnBeforeRequest.Click += new System.EventHandler(this.miGoOnBeforeRequest_Click);
            // 
            // miGoOnBeforeResponse
            // 
            this.miGoOnBeforeResponse.Index = 1;
            this.miGoOnBeforeResponse.Text = "to OnBefore&Response";
            this.miGoOnBeforeResponse.Click += new System.EventHandler(this.miGoOnBeforeResponse_Click);
            // 
            // miGoOnExecAction
            // 
            this.miGoOnExecAction.Index = 2;
            this.miGoOnExecAction.Text = "to On&ExecAction";
            this.miGoOnExecAction.Click += new System.EventHandler(this.miGoOnExecAction_Click);
            // 
            // menuItem8
            // 
            this.menuItem8.Index = 3;
            this.menuItem8.Text = "-";
            // 
            // miEditGotoLine
            // 
            this.miEditGotoLine.Index = 4;
            this.miEditGotoLine.Shortcut = System.Windows.Forms.Shortcut.CtrlG;
            this.miEditGotoLine.Text = "&Goto Line...";
            this.miEditGotoLine.Click += new System.EventHandler(this.miEditGotoLine_Click);
            // 
            // mnuInsert
            // 
            this.mnuInsert.Index = 3;
            this.mnuInsert.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miInsertToolsItem,
            this.miInsertRulesOption,
            this.miInsertContextItem,
            this.menuItem5,
            this.miInsertRequest,
            this.miInsertResponse});
            this.mnuInsert.Text = "&Insert";
            // 
            // miInsertToolsItem
            // 
            this.miInsertToolsItem.Index = 0;
            this.miInsertToolsItem.Text = "&Tools Menu Item";
            this.miInsertToolsItem.Click += new System.EventHandler(this.miInsertToolsItem_Click);
            // 
            // miInsertRulesOption
            // 
            this.miInsertRulesOption.Index = 1;
            this.miInsertRulesOption.Text = "&Rules Menu Option";
            this.miInsertRulesOption.Click += new System.EventHandler(this.miInsertRulesOption_Click);
            // 
            // miInsertContextItem
            // 
            this.miInsertContextItem.Index = 2;
            this.miInsertContextItem.Text = "&Context Menu Item";
            this.miInsertContextItem.Click += new System.EventHandler(this.miInsertContextItem_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 3;
            this.menuItem5.Text = "-";
            // 
            // miInsertRequest
            // 
            this.miInsertRequest.Index = 4;
            this.miInsertRequest.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miInsertRequestHideHosts,
            this.miInsertRequestBreakURL});
            this.miInsertRequest.Text = "OnR&equest";
            // 
            // miInsertRequestHideHosts
            // 
            this.miInsertRequestHideHosts.Index = 0;
            this.miInsertRequestHideHosts.Text = "Hide based on Hostname";
            this.miInsertRequestHideHosts.Click += new System.EventHandler(this.miInsertRequestHideHosts_Click);
            // 
            // miInsertRequestBreakURL
            // 
            this.miInsertRequestBreakURL.Index = 1;
            this.miInsertRequestBreakURL.Text = "Break based on URL";
            this.miInsertRequestBreakURL.Click += new System.EventHandler(this.miInsertRequestBreakURL_Click);
            // 
            // miInsertResponse
            // 
            this.miInsertResponse.Index = 5;
            this.miInsertResponse.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miInsertResponseBreakURL,
            this.miInsertResponseHideOnStatus});
            this.miInsertResponse.Text = "OnRespon&se";
            // 
            // miInsertResponseBreakURL
            // 
            this.miInsertResponseBreakURL.Index = 0;
            this.miInsertResponseBreakURL.Text = "Break based on URL";
            this.miInsertResponseBreakURL.Click += new System.EventHandler(this.miInsertResponseBreakURL_Click);
            // 
            // miInsertResponseHideOnStatus
            // 
            this.miInsertResponseHideOnStatus.Index = 1;
            this.miInsertResponseHideOnStatus.Text = "Hide based on Response Status";
            this.miInsertResponseHideOnStatus.Click += new System.EventHandler(this.miInsertResponseHideOnStatus_Click);
            // 
            // mnuView
            // 
            this.mnuView.Index = 4;
            this.mnuView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miEditCollapseBlocks,
            this.miEditExpandBlocks,
            this.menuItem4,
            this.miViewLineNumbers,
            this.miViewAdjustFont,
            this.miConfigureEditor,
            this.menuItem3,
            this.miViewClassExplorer});
            this.mnuView.Text = "&View";
            // 
            // miEditCollapseBlocks
            // 
            this.miEditCollapseBlocks.Index = 0;
            this.miEditCollapseBlocks.Text = "&Collapse Regions";
            this.miEditCollapseBlocks.Click += new System.EventHandler(this.miEditCollapseBlocks_Click);
            // 
            // miEditExpandBlocks
            // 
            this.miEditExpandBlocks.Index = 1;
            this.miEditExpandBlocks.Text = "&Expand Regions";
            this.miEditExpandBlocks.Click += new System.EventHandler(this.miEditExpandBlocks_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 2;
            this.menuItem4.Text = "-";
            // 
            // miViewLineNumbers
            // 
            this.miViewLineNumbers.Index = 3;
            this.miViewLineNumbers.Text = "&Line Numbers";
            this.miViewLineNumbers.Click += new System.EventHandler(this.miViewLineNumbers_Click);
            // 
            // miViewAdjustFont
            // 
            this.miViewAdjustFont.Index = 4;
            this.miViewAdjustFont.Text = "&Adjust Font...";
            this.miViewAdjustFont.Click += new System.EventHandler(this.miViewAdjustFont_Click);
            // 
            // miConfigureEditor
            // 
            this.miConfigureEditor.Index = 5;
            this.miConfigureEditor.Text = "Editor Con&figuration...";
            this.miConfigureEditor.Click += new System.EventHandler(this.miConfigureEditor_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 6;
            this.menuItem3.Text = "-";
            // 
            // miViewClassExplorer
            // 
            this.miViewClassExplorer.Checked = true;
            this.miViewClassExplorer.Index = 7;
            this.miViewClassExplorer.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftC;
            this.miViewClassExplorer.Text = "Class E&xplorer";
            this.miViewClassExplorer.Click += new System.EventHandler(this.miViewClassExplorer_Click);
            // 
            // mnuHelp
            // 
            this.mnuHelp.Index = 5;
            this.mnuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miHelpScriptReference,
            this.miHelpDiscuss,
            this.menuItem2,
            this.miHelpSendFeedback,
            this.miHelpAbout});
            this.mnuHelp.Text = "&Help";
            // 
            // miHelpScriptReference
            // 
            this.miHelpScriptReference.Index = 0;
            this.miHelpScriptReference.Shortcut = System.Windows.Forms.Shortcut.F1;
            this.miHelpScriptReference.Text = "&Script Reference";
            this.miHelpScriptReference.Click += new System.EventHandler(this.miHelpScriptReference_Click);
            // 
            // miHelpDiscuss
            // 
            this.miHelpDiscuss.Index = 1;
            this.miHelpDiscuss.Text = "Ask a Question...";
            this.miHelpDiscuss.Click += new System.EventHandler(this.miHelpDiscuss_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 2;
            this.menuItem2.Text = "-";
            // 
            // miHelpSendFeedback
            // 
            this.miHelpSendFeedback.Index = 3;
            this.miHelpSendFeedback.Text = "Send &Feedback...";
            this.miHelpSendFeedback.Click += new System.EventHandler(this.miHelpSendFeedback_Click);
            // 
            // miHelpAbout
            // 
            this.miHelpAbout.Index = 4;
            this.miHelpAbout.Text = "&About...";
            this.miHelpAbout.Click += new System.EventHandler(this.miHelpAbout_Click);
            // 
            // dlgSaveAs
            // 
            this.dlgSaveAs.Filter = "FiddlerScript files (*.js;*.cs)|*.js;*.cs|HTML (*.htm)|*.htm|All Files|*.*";
            // 
            // dlgOpenFile
            // 
            this.dlgOpenFile.Filter = "FiddlerScript files (*.js;*.cs)|*.js;*.cs|All Files|*.*";
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Right;
            this.splitter1.Location = new System.Drawing.Point(429, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 392);
            this.splitter1.TabIndex = 1;
            this.splitter1.TabStop = false;
            // 
            // pnlClassExplorer
            // 
            this.pnlClassExplorer.Controls.Add(this.tv_Inspector);
            this.pnlClassExplorer.Controls.Add(this.splitter2);
            this.pnlClassExplorer.Controls.Add(this.pnlInfo);
            this.pnlClassExplorer.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlClassExplorer.Location = new System.Drawing.Point(432, 0);
            this.pnlClassExplorer.Name = "pnlClassExplorer";
            this.pnlClassExplorer.Size = new System.Drawing.Size(240, 392);
            this.pnlClassExplorer.TabIndex = 5;
            // 
            // tv_Inspector
            // 
            this.tv_Inspector.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tv_Inspector.Location = new System.Drawing.Point(0, 51);
            this.tv_Inspector.Name = "tv_Inspector";
            treeNode1.Name = "";
            treeNode1.Text = "Placeholder";
            treeNode2.Name = "";
            treeNode2.Tag = "Fiddler.FiddlerScript";
            treeNode2.Text = "FiddlerObject";
            treeNode2.ToolTipText = "The global object named \"FiddlerObject\" implements the FiddlerScript interface.";
            treeNode3.Name = "Node2";
            treeNode3.Text = "Placeholder";
            treeNode4.Name = "Node0";
            treeNode4.Tag = "Fiddler.FiddlerApplication";
            treeNode4.Text = "FiddlerApplication";
            treeNode4.ToolTipText = "The FiddlerApplication class exposes useful objects and events.";
            treeNode5.Name = "Node1";
            treeNode5.Text = "Placeholder";
            treeNode6.Name = "Node0";
            treeNode6.Tag = "Fiddler.frmViewer";
            treeNode6.Text = "FiddlerApplication.UI";
            treeNode6.ToolTipText = "The UI object exposes Fiddler\'s User-Interface and useful functions.";
            treeNode7.Name = "";
            treeNode7.Text = "Placeholder";
            treeNode8.Name = "";
            treeNode8.Tag = "Fiddler.Proxy";
            treeNode8.Text = "FiddlerApplication.oProxy";
            treeNode8.ToolTipText = "The proxy object represents Fiddler\'s listening proxy and adds the ability to sen" +
    "d new requests";
            treeNode9.Name = "Node3";
            treeNode9.Text = "Placeholder";
            treeNode10.Name = "Node1";
            treeNode10.Tag = "Fiddler.CONFIG";
            treeNode10.Text = "CONFIG";
            treeNode10.ToolTipText = "The CONFIG object exposes Fiddler configuration settings.";
            treeNode11.Name = "Node1";
            treeNode11.Text = "Placeholder";
            treeNode12.Name = "Node0";
            treeNode12.Tag = "Fiddler.Utilities";
            treeNode12.Text = "Utilities";
            treeNode12.ToolTipText = "The Utilities class is full of useful static functions.";
            treeNode13.Name = "";
            treeNode13.Text = "Placeholder";
            treeNode14.Name = "";
            treeNode14.Tag = "Fiddler.Session";
            treeNode14.Text = "Session";
            treeNode14.ToolTipText = "Fiddler Session objects are generally passed into event handlers as the oSession" +
    " variable.";
            treeNode15.Name = "Node6";
            treeNode15.Text = "Placeholder";
            treeNode16.Name = "Node1";
            treeNode16.Tag = "Fiddler.HTTPRequestHeaders";
            treeNode16.Text = "HTTPRequestHeaders";
            treeNode16.ToolTipText = "Usually exposed as oSession.oRequest.";
            treeNode17.Name = "Node7";
            treeNode17.Text = "Placeholder";
            treeNode18.Name = "Node0";
            treeNode18.Tag = "Fiddler.HTTPResponseHeaders";
            treeNode18.Text = "HTTPResponseHeaders";
            treeNode18.ToolTipText = "Usually exposed as oSession.oResponse.";
            treeNode19.Name = "Node1";
            treeNode19.Text = "Placeholder";
            treeNode20.Name = "Node0";
            treeNode20.Tag = "Fiddler.WebSocketMessage";
            treeNode20.Text = "WebSocketMessage";
            treeNode20.ToolTipText = "Represents a single WebSocket Message.";
            this.tv_Inspector.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode2,
            treeNode4,
            treeNode6,
            treeNode8,
            treeNode10,
            treeNode12,
            treeNode14,
            treeNode16,
            treeNode18,
            treeNode20});
            this.tv_Inspector.Size = new System.Drawing.Size(240, 341);
            this.tv_Inspector.TabIndex = 1;
            this.tv_Inspector.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tv_Inspector_BeforeExpand);
            this.tv_Inspector.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tv_Inspector_AfterSelect);
            this.tv_Inspector.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tv_Inspector_KeyDown);
            // 
            // splitter2
            // 
            this.splitter2.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter2.Location = new System.Drawing.Point(0, 48);
            this.splitter2.Name = "splitter2";
            this.splitter2.Size = new System.Drawing.Size(240, 3);
            this.splitter2.TabIndex = 6;
            this.splitter2.TabStop = false;
            // 
            // pnlInfo
            // 
            this.pnlInfo.Controls.Add(this.lblInfo);
            this.pnlInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlInfo.Location = new System.Drawing.Point(0, 0);
            this.pnlInfo.Name = "pnlInfo";
            this.pnlInfo.Size = new System.Drawing.Size(240, 48);
            this.pnlInfo.TabIndex = 5;
            // 
            // lblInfo
            // 
            this.lblInfo.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblInfo.Location = new System.Drawing.Point(0, 0);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(240, 48);
            this.lblInfo.TabIndex = 0;
            this.lblInfo.Text = "Click on an item for information.";
            this.lblInfo.UseMnemonic = false;
            // 
            // dlgFont
            // 
            this.dlgFont.Color = System.Drawing.SystemColors.ControlText;
            this.dlgFont.FontMustExist = true;
            this.dlgFont.ShowEffects = false;
            // 
            // txtScript
            // 
            this.txtScript.BackColor = System.Drawing.SystemColors.Window;
            this.txtScript.Braces.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.txtScript.Braces.BracesOptions = QWhale.Editor.TextSource.BracesOptions.Match | QWhale.Editor.TextSource.BracesOptions.Unmatched;
            this.txtScript.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.txtScript.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtScript.Font = new System.Drawing.Font("Lucida Console", 9F);
            this.txtScript.Gutter.BrushColor = System.Drawing.SystemColors.Window;
            this.txtScript.Gutter.LineNumbersBackColor = System.Drawing.SystemColors.GrayText;
            this.txtScript.Gutter.Options = QWhale.Editor.GutterOptions.IconsHover | QWhale.Editor.GutterOptions.IconsOutlining;
            this.txtScript.HyperText.HighlightHyperText = true;
            this.txtScript.Lexer = this.jScriptNETParser1;
            this.txtScript.LineSeparator.Options = QWhale.Editor.SeparatorOptions.Extended | QWhale.Editor.SeparatorOptions.AlwaysVisible;
            this.txtScript.Location = new System.Drawing.Point(0, 0);
            this.txtScript.Name = "txtScript";
            this.txtScript.Outlining.AllowOutlining = true;
            this.txtScript.Scrolling.Options = QWhale.Editor.ScrollingOptions.AutoVertical | QWhale.Editor.ScrollingOptions.AutoHorizontal | QWhale.Editor.ScrollingOptions.Beyond0x;
            this.txtScript.Selection.Options = QWhale.Editor.SelectionOptions.UseTabs | QWhale.Editor.SelectionOptions.UseSpaces | QWhale.Editor.SelectionOptions.RTrimOnBackspace | QWhale.Editor.SelectionOptions.Drag | QWhale.Editor.SelectionOptions.ThreeClick;
            this.txtScript.Size = new System.Drawing.Size(429, 392);
            this.txtScript.Source = this.docScript;
            this.txtScript.TabIndex = 0;
            this.txtScript.SourceStateChanged += new QWhale.Editor.NotifyEvent(this.txtScript_SourceStateChanged);
            this.txtScript.TextChanged += new System.EventHandler(this.txtScript_TextChanged);
            // 
            // jScriptNETParser1
            // 
            this.jScriptNETParser1.CodeCompletionChars = new char[] {
        '.',
        '(',
        ',',
        '/'};
            this.jScriptNETParser1.DefaultState = 0;
            this.jScriptNETParser1.Options = QWhale.Syntax.SyntaxOptions.Sync | QWhale.Syntax.SyntaxOptions.ShowReferences | QWhale.Syntax.SyntaxOptions.CompleteBrace;
            this.jScriptNETParser1.XmlScheme = ((string)(resources.GetObject("jScriptNETParser1.XmlScheme")));
            // 
            // docScript
            // 
            this.docScript.BracesOptions = QWhale.Editor.TextSource.BracesOptions.Match | QWhale.Editor.TextSource.BracesOptions.Unmatched;
            this.docScript.HighlightHyperText = true;
            this.docScript.Lexer = this.jScriptNETParser1;
            // 
            // frmMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(672, 414);
            this.Controls.Add(this.txtScript);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.pnlClassExplorer);
            this.Controls.Add(this.sbStatus);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Menu = this.mnuMain;
            this.Name = "frmMain";
            this.Text = "Fiddler ScriptEditor";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmMain_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.sbpLocation)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpStatus)).EndInit();
            this.pnlClassExplorer.ResumeLayout(false);
            this.pnlInfo.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
		
		/// <summary>
		/// Saves to the remembered save path, or falls through to Save As when there is none, as
		/// after opening a SampleRules file. The result tells Closing whether the close may
		/// continue.
		/// </summary>
		bool SaveScript()
		{
			if(CONFIG.SaveScriptFilename!=null)
			    return SaveScript(CONFIG.SaveScriptFilename);
			else
				return actDoSaveAs();
		}

		bool SaveScript(string sFilename)
		{
			bool bRetVal = false;

			try
			{
				// A false result is turned into an exception, so both kinds of failure reach the
				// same message box and return false.
				if(!this.txtScript.SaveFile(sFilename, Encoding.UTF8))
                    throw new Exception("unable to save file");
          
				// On success both names point at the saved file, so later Saves go there without
				// prompting.
				CONFIG.OpenScriptFilename = CONFIG.SaveScriptFilename  = sFilename;
				CONFIG.bDirty = false;
				bRetVal = true;
			}
			catch(Exception eX)
			{
                FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackException(eX);

				MessageBox.Show(eX.Message, "File Save Failure");
			}

			return bRetVal;
		}

		bool LoadScript(string sFilename)
		{
			bool bRetVal = false;

            try
            {
                // Set the OpenScriptFilename to blank while we're loading. There's a chance that
                // attaching this new script to TextSource will cause a parse, which could invoke a code-completion
                // Reflection lookup on a TypeName in the source. This can take a shitload of time and solidly block the UI.
                CONFIG.OpenScriptFilename = String.Empty;

                // Reads as UTF-8 but lets a byte-order mark choose another encoding.
                StreamReader txtstream = new StreamReader(sFilename, Encoding.UTF8, true);
                
                // A fresh TextSource is built for each load and configured like the one in
                // InitializeComponent. The field itself is replaced because mnuEdit_Popup, undo,
                // redo and InsertCodeFor all use docScript.
                this.docScript = new TextSource();
                
                this.docScript.BracesOptions = BracesOptions.Match | BracesOptions.Unmatched;
                this.docScript.HighlightHyperText = true;
                this.docScript.Lexer = this.jScriptNETParser1;
                // Load the script text
                this.docScript.Text = txtstream.ReadToEnd();
                
                this.docScript.Lines.UseSpaces = true;  // force spaces to be used since we're mixing sources
                this.txtScript.Source = this.docScript;
                txtstream.Close();

                // Set only after the text is attached, which ends the blank-name window set above.
                CONFIG.OpenScriptFilename = sFilename;
                // Unless, they're filenames are SampleRules.js or SampleRules.cs, make both of
                // them point to the same place.
                if (Path.GetFileNameWithoutExtension(sFilename) != "SampleRules")
                {
                    CONFIG.SaveScriptFilename = sFilename;
                }
                else
                {
                    // For example, opening SampleRules.js leaves the save name null, so Save shows
                    // Save As instead of overwriting the sample.
                    CONFIG.SaveScriptFilename = null;
                }

                // Cleared only after the text and source are in place, so the file starts
                // unmodified whatever change events the load itself raised.
                CONFIG.bDirty = false;
                bRetVal = true;

                string ext = Path.GetExtension(sFilename);

                // The comparison ignores case, so Rules.JS and rules.js both select JScript. Any
                // other extension, or none, clears the language and disables the Insert and go-to
                // items.
                if (ext.Equals(".js", StringComparison.OrdinalIgnoreCase))
                {
                    ScriptLanguage = Fiddler.ScriptLanguage.JScript;
                }
                else if (ext.Equals(".cs", StringComparison.OrdinalIgnoreCase))
                {
                    ScriptLanguage = Fiddler.ScriptLanguage.CSharp;
                }
                else
                {
                    ScriptLanguage = null;
                }

                // Sends the extension without its dot, for example "cs"; a file with no extension
                // sends an empty string.
                FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("LoadedFileExtension", ext.Length > 0 ? ext.Substring(1) : String.Empty);
                
            }
            catch (Exception eX)
            {
                FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackException(eX);

                MessageBox.Show(String.Format("Unable to load:\n\t{0}\n\n{1}", sFilename, eX.Message), "File Load Failure");
            }

			return bRetVal;
		}

        /// <summary>
        /// Inserts the snippet that the current language's helper returns for the element, after
        /// clearing the editor's selection; with no language set, only the analytics call runs.
        /// </summary>
        private void InsertCodeFor(Fiddler.ScriptElement element)
        {
            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("InsertCodeFor", element.ToString());

            if (this.ScriptLanguage.HasValue)
            {
                this.txtScript.Selection.Clear();
                string toInsert = Fiddler.ScriptHelperFactory.Instance.GetHelper(this.ScriptLanguage.Value).GetCodeFor(element);
                this.docScript.InsertBlock(toInsert);
            }
        }

		private void actInsertToolsItem()
		{
			InsertCodeFor(Fiddler.ScriptElement.ToolsAddIn);
		}

		private void actInsertRulesOption()
		{
			InsertCodeFor(Fiddler.ScriptElement.RuleMenuAddIn);
		}

		private void actInsertContextItem()
		{
			InsertCodeFor(Fiddler.ScriptElement.ContextMenuAddIn);
		}

        private void actInsertRequestHideHosts()
        {
            InsertCodeFor(Fiddler.ScriptElement.HideHost);
        }
        private void actInsertRequestBreakURL()
        {
            InsertCodeFor(Fiddler.ScriptElement.BreakRequestURL);
        }

		private void actDoFind()
		{
			txtScript.DisplaySearchDialog();
		}

        private void actDoGotoLine()
        {
            // The starting value for the dialog. The dialog is also given the line count, and it
            // writes the chosen line back through ref; MoveToLine runs only on OK.
            int iLineNumber = 1;

            if (DialogResult.OK == txtScript.GotoLineDialog.Execute(this,
                this.txtScript.Lines.Count,
                ref iLineNumber))
            {
                txtScript.MoveToLine(iLineNumber);
            }
        }
		
		private void actDoExit()
		{
			this.Close();
		}

		private bool actDoSaveAs()
		{
			// Cleared so the dialog does not offer the name from an earlier Save As.
			this.dlgSaveAs.FileName = String.Empty;

            // We can magically seed the "Save As" dialog with a filename. It's 
            // the extension that really matters
            this.dlgSaveAs.DefaultExt = Path.GetExtension(CONFIG.OpenScriptFilename);

			// DefaultExt is taken from the open file, for example ".cs" from CustomRules.cs, so a
			// name typed without an extension gets that one. A false return means the dialog was
			// cancelled or the save failed.
			if (DialogResult.OK == this.dlgSaveAs.ShowDialog())
			{
                // For example, "Rules.htm" writes an HTML rendering through HtmlExport and returns
                // at once, leaving the open and save names and bDirty unchanged. Any other name
                // goes through SaveScript.
                if (this.dlgSaveAs.FileName.EndsWith(".htm"))
                {
                    return this.txtScript.SaveFile(this.dlgSaveAs.FileName, new HtmlExport(), Encoding.UTF8);
                }
                else
                {
                    return SaveScript(this.dlgSaveAs.FileName);
                }
			}
            
            return false;
		}

		private void actDoFileOpen()
		{
			// LoadScript reports its own errors, so its result is not checked here.
			if (DialogResult.OK == this.dlgOpenFile.ShowDialog())
			{
				LoadScript(this.dlgOpenFile.FileName);
            }
		}

		private void actDoAbout()
		{
            // Collecting, running finalizers and collecting again also frees objects released by
            // finalizers before the memory figures are read.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // Byte counts are integer-divided before formatting; for example, 157,286,400 bytes
            // becomes 150 and shows as 150.00. An IntPtr.Size of 8 means a 64-bit process.
            MessageBox.Show(String.Format("FiddlerScript Editor ({0})\n\n{1}, VM: {2:N2}mb, WS: {3:N2}mb\n{4}\n{5}\n\nCopyright ©2003-2025 Example Tools Inc.\nAll rights reserved.",
                Application.ProductVersion,
                (8 == IntPtr.Size) ? "64-bit" : "32-bit",
                Process.GetCurrentProcess().PagedMemorySize64/(1024*1024),
                Process.GetCurrentProcess().WorkingSet64/(1024*1024),
                ".NET " + Environment.Version?.ToString() ,
                Environment.OSVersion.VersionString),
                "About FiddlerScript Editor", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

		private void miFileExit_Click(object sender, System.EventArgs e)
		{
            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("Menu", "Exit");

			actDoExit();
		}

		private void miHelpAbout_Click(object sender, System.EventArgs e)
		{
            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("Menu", "About");

			actDoAbout();
		}

		/// <summary>
		/// Reads the bounds, state and font size written by SaveFormSettings, keyed by the form's
		/// Name, and each value falls back to the form's current one when absent. A missing key
		/// leaves the form as designed, and any read or cast failure is only tracked.
		/// </summary>
		public static void RetrieveFormSettings(frmMain f)
		{
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Fiddler2\Editor", RegistryKeyPermissionCheck.ReadSubTree);

                if (key == null)
                    return;

                f.Top = (int)key.GetValue(f.Name + "_Top", f.Top);
                f.Left = (int)key.GetValue(f.Name + "_Left", f.Left);
                f.Height = (int)key.GetValue(f.Name + "_Height", f.Height);
                f.Width = (int)key.GetValue(f.Name + "_Width", f.Width);

                Screen s = Screen.FromPoint(new Point(f.Left, f.Top));
                // The saved rectangle is compared with the bounds of the screen that contains its
                // top-left point. When this test flags it as off that screen, the window is moved
                // to 20,20.
                if (((s.Bounds.Top > f.Top || s.Bounds.Left > f.Left) &&
                    (s.Bounds.Left > f.Left + f.Width || s.Bounds.Top > f.Top + f.Height)) ||
                    ((s.Bounds.Top + s.Bounds.Height < f.Top || s.Bounds.Left + s.Bounds.Width < f.Left) &&
                    (s.Bounds.Left + s.Bounds.Width > f.Left + f.Width || s.Bounds.Top + s.Bounds.Height > f.Top + f.Height)))
                {
                    f.Top = 20;
                    f.Left = 20;
                }

                // The state is stored as an int, and the cast unboxes it back to the enum.
                f.WindowState = (FormWindowState)key.GetValue(f.Name + "_WState", f.WindowState);

                float flFontsize = 0;

                // The size is stored as an invariant-culture string, for example "9.75". A missing
                // value gives null, TryParse fails, and the fonts stay as they are.
                if (float.TryParse((string)key.GetValue("FontSize"), NumberStyles.Float, CultureInfo.InvariantCulture, out flFontsize))
                    f.SetFontSize(flFontsize);

                key.Close();
            }
            catch (Exception eX)
            {
                FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackException(eX);
            }
			
		}

		/// <summary>
		/// Writes the values RetrieveFormSettings reads and creates the key when it is missing; it
		/// is called from Closing only after the close is confirmed.
		/// </summary>
		public static void SaveFormSettings(frmMain f)
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Fiddler2\Editor", RegistryKeyPermissionCheck.ReadWriteSubTree);
			key.SetValue(f.Name + "_WState", (int)f.WindowState);
			// For a maximized or minimized window, the state is stored first. The form is then
			// hidden and set to Normal, so the Top, Left, Height and Width stored next are its
			// normal bounds.
			if (f.WindowState != FormWindowState.Normal)
			{
				f.Hide();
				f.WindowState = FormWindowState.Normal;
			}

			key.SetValue(f.Name + "_Top", f.Top);
			key.SetValue(f.Name + "_Left", f.Left);
			key.SetValue(f.Name + "_Height",f.Height);
			key.SetValue(f.Name + "_Width", f.Width);

            // Only the info label's size is stored; on load, SetFontSize applies it to the editor,
            // the tree and the label alike.
            key.SetValue("FontSize", f.lblInfo.Font.Size.ToString(CultureInfo.InvariantCulture));
            key.Close();
        }
		


		private void frmMain_Load(object sender, System.EventArgs e)
		{
			RetrieveFormSettings(this);

			// Both dialogs start in the user script folder.
			dlgSaveAs.InitialDirectory = CONFIG.GetPath("userscriptfolder");
			dlgOpenFile.InitialDirectory = CONFIG.GetPath("userscriptfolder");
			
			// A null name starts with an empty editor and no script language.
			if(CONFIG.OpenScriptFilename != null)
				LoadScript(CONFIG.OpenScriptFilename);
            
            // Runs after the script load, so stored editor settings are applied to the editor
            // after its source has been replaced.
            LoadEditorSettings();

		}

		private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
            // Cancel is the default button, and any answer other than Yes or No keeps the form
            // open. Yes also keeps it open when SaveScript fails or its Save As dialog is
            // cancelled.
            if (CONFIG.bDirty)
            {
                DialogResult dr = MessageBox.Show("Save changes to script before closing?", "Save changes?", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button3);
                switch (dr)
                {
                    case DialogResult.Yes:
                        e.Cancel = !(SaveScript());
                        break;
                    case DialogResult.No:
                        e.Cancel = false;
                        break;
                    default:    // Cancel
                        e.Cancel = true;
                        break;
                }
            }
		
			// Settings are written only when the close goes ahead, including a clean close where
			// no prompt was shown.
			if (!e.Cancel)
			{
				SaveFormSettings(this);
                SaveEditorSettings();
				CONFIG.SaveSettings();
			}
		}

		private void miFileSaveAs_Click(object sender, System.EventArgs e)
		{
            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("Menu", "SaveAs");

			actDoSaveAs();		
		}

		private void miFileOpen_Click(object sender, System.EventArgs e)
		{
            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("Menu", "Open");

			actDoFileOpen();
		}

		private void miFileSave_Click(object sender, System.EventArgs e)
		{
            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("Menu", "Save");

			SaveScript();
		}

		private void mnuEdit_Popup(object sender, System.EventArgs e)
		{
            // Enabled states are recomputed each time the menu opens; Cut uses the same CanCopy
            // test as Copy.
            miEditUndo.Enabled = this.docScript.CanUndo();
            miEditRedo.Enabled = this.docScript.CanRedo();
            miEditCopy.Enabled = this.txtScript.Selection.CanCopy();
            miEditCut.Enabled = this.txtScript.Selection.CanCopy();
            miEditPaste.Enabled = this.txtScript.Selection.CanPaste(); 

		}

		private void miEditFind_Click(object sender, System.EventArgs e)
		{
            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("Menu", "Find");

			actDoFind();
		}

		private void miEditUndo_Click(object sender, System.EventArgs e)
		{
            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("Menu", "Undo");

            this.docScript.Undo();
		}

		private void miEditRedo_Click(object sender, System.EventArgs e)
		{
            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("Menu", "Redo");

            this.docScript.Redo();
		}

		private void miEditCut_Click(object sender, System.EventArgs e)
		{
            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("Menu", "Cut");

            this.txtScript.Selection.Cut();
		}

		private void miEditCopy_Click(object sender, System.EventArgs e)
		{
            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("Menu", "Copy");

            this.txtScript.Selection.Copy();
		}

		private void miEditPaste_Click(object sender, System.EventArgs e)
		{
            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("Menu", "Paste");

            this.txtScript.Selection.Paste();
		}

		private void miEditGotoLine_Click(object sender, System.EventArgs e)
		{
            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("Menu", "GoToLine");

            actDoGotoLine();
		}

		private void miHelpScriptReference_Click(object sender, System.EventArgs e)
		{
            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("Menu", "ScriptReference");

			// The using disposes only the returned Process object; whatever Start launched keeps
			// running.
			using (Process.Start("http://www.scripteditor.example/dev/scriptsamples.asp"))
			{
			}
		}

		private void miInsertToolsItem_Click(object sender, System.EventArgs e)
		{
			actInsertToolsItem();
		}

		private void miInsertRulesOption_Click(object sender, System.EventArgs e)
		{
			actInsertRulesOption();
		}

		private void miInsertContextItem_Click(object sender, System.EventArgs e)
		{
			actInsertContextItem();
		}

		private void txtScript_TextChanged(object sender, System.EventArgs e)
		{
			// Any edit marks the script modified; in this form, only SaveScript(string) and
			// LoadScript clear the flag.
			CONFIG.bDirty = true;
		}

		private void miEditExpandBlocks_Click(object sender, System.EventArgs e)
		{
            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("Menu", "ExpandRegions");

            this.txtScript.Outlining.FullExpand();

		}

		private void miEditCollapseBlocks_Click(object sender, System.EventArgs e)
		{
            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("Menu", "CollapseRegions");

            this.txtScript.Outlining.CollapseToDefinitions();
		}

		private void miViewLineNumbers_Click(object sender, System.EventArgs e)
		{
			MenuItem mi = sender as MenuItem;

			// Toggles the check mark, then sets or clears only the LineNumbers bit, keeping the
			// icon and outlining bits set in InitializeComponent.
			mi.Checked = !mi.Checked;
			this.txtScript.Gutter.Options = mi.Checked ? 
				this.txtScript.Gutter.Options | GutterOptions.LineNumbers : 
				this.txtScript.Gutter.Options & ~GutterOptions.LineNumbers;

            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("Menu", 
                String.Format("{0}LineNumbers", mi.Checked ? "Show" : "Hide"));
		}

        private void tv_Inspector_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // If we're at the second-level, populate it with some goodies
            if (e.Node.Parent == null)
            {
                try
                {
                    // The type name comes from the node's Tag, for example "Fiddler.frmViewer" for
                    // the node shown as FiddlerApplication.UI, or from its text when Tag is empty.
                    // ClassExplorer.CalcTreeView receives the node and that name; expanding deeper
                    // nodes does nothing here.
                    string sClassName = e.Node.Text;
                    if ((e.Node.Tag != null) && (((string)e.Node.Tag).Length > 0))
                        sClassName = (string)e.Node.Tag;

                    ClassExplorer.CalcTreeView(e.Node, sClassName);

                }
                catch (Exception eX)
                {
                    FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackException(eX);

                    MessageBox.Show(eX.Message, "Class Exploration Failed");
                }
            }
        }

        private void miViewClassExplorer_Click(object sender, System.EventArgs e)
        {
            this.miViewClassExplorer.Checked = !this.miViewClassExplorer.Checked;
            // The menu check and the panel's visibility change together; both start as shown,
            // since Checked is true in InitializeComponent.
            this.pnlClassExplorer.Visible = this.miViewClassExplorer.Checked;

            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("Menu", 
                String.Format("{0}ClassExplorer", this.miViewClassExplorer.Checked ? "Show" : "Hide"));
        }

        private void tv_Inspector_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Nodes with no tooltip text leave the label empty.
            this.lblInfo.Text = e.Node.ToolTipText;
        }

        private void miInsertRequestHideHosts_Click(object sender, System.EventArgs e)
        {
            // Give the user the option of putting a hostname, that, when encountered, will hide the session
            actInsertRequestHideHosts();
        }

        private void miInsertRequestBreakURL_Click(object sender, System.EventArgs e)
        {
            actInsertRequestBreakURL();
        }

        private void miInsertResponseHideOnStatus_Click(object sender, System.EventArgs e)
        {
            InsertCodeFor(Fiddler.ScriptElement.HideOnStatus);
        }

        private void miInsertResponseBreakURL_Click(object sender, System.EventArgs e)
        {
            InsertCodeFor(Fiddler.ScriptElement.BreakResponseURL);
        }

        private void miConfigureEditor_Click(object sender, System.EventArgs e)
        {
            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("Menu", "EditorConfiguration");
            this.txtScript.DisplayEditorSettingsDialog();
        }

        private void txtScript_SourceStateChanged(object sender, NotifyEventArgs e)
        {
            if ((e.State & NotifyState.Position) != 0)
            {
                // Shows line:column from the editor's Y and X; for example, X=12 and Y=4 shows
                // "4:12".
                this.sbpLocation.Text = this.txtScript.Position.Y.ToString() + ":" + this.txtScript.Position.X.ToString();
            }
        }

        private void miHelpDiscuss_Click(object sender, System.EventArgs e)
        {
            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("Menu", "AskQuestion");
            Utilities.LaunchHyperlink("https://api.scripteditor.example/r/?SCRIPTFORUM");
        }

        private void miHelpSendFeedback_Click(object sender, System.EventArgs e)
        {
            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("Menu", "SendFeedback");
            try
            {
                // Opens the mailto handler with the product version in the subject. If Start
                // throws, such as when no handler is registered, the catch shows the address to
                // write to instead.
                using (Process.Start("mailto:feedback@scripteditor.example?Subject=FSE%20v" +System.Windows.Forms.Application.ProductVersion))
                {
                }
            }
            catch (Exception eX)
            {
                FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackException(eX);

                MessageBox.Show("Looks like you don't have a mailto: handler installed.\nJust send an email to feedback@scripteditor.example\n" + eX.Message, "Oops");
            }
        }

        private void tv_Inspector_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+C with a node selected copies the node's text; both flags are set, so the
            // keystroke goes no further.
            if ((e.KeyData == (Keys.C | Keys.Control)) && (this.tv_Inspector.SelectedNode != null))
            {
                e.Handled = e.SuppressKeyPress = true;
                Utilities.CopyToClipboard(tv_Inspector.SelectedNode.Text);
            }
        }

        private void miGoOnBeforeRequest_Click(object sender, EventArgs e)
        {
            this.NavigateTo("OnBeforeRequest");  
        }

        private void miGoOnBeforeResponse_Click(object sender, EventArgs e)
        {
            this.NavigateTo("OnBeforeResponse"); 
        }

        private void miGoOnExecAction_Click(object sender, EventArgs e)
        {
            this.NavigateTo("OnExecAction"); 
        }

        /// <summary>
        /// Asks the language helper for a regex matching the method's signature and searches with
        /// it, wrapping past the end and moving to the match. On a hit, the Selection flag is added
        /// to the source's state; with no language set, nothing but the analytics call runs.
        /// </summary>
        private void NavigateTo(string methodName)
        {
            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("GoTo", methodName);
    
            if (this.ScriptLanguage.HasValue)
            {
                Regex regex = Fiddler.ScriptHelperFactory.Instance.GetHelper(this.ScriptLanguage.Value).ComposeRegexMatchingSignatureOf(methodName);

                if (this.txtScript.Find(" ", SearchOptions.Regex | SearchOptions.Default | SearchOptions.Wrap | SearchOptions.MoveToSelection, regex))
                {
                    this.txtScript.Source.State |= NotifyState.Selection;
                }
            }
        }

        /// <summary>
        /// Keeps each control's font family and gives all three the same size; RetrieveFormSettings
        /// uses it to restore the stored FontSize.
        /// </summary>
        private void SetFontSize(float flFontSize)
        {
            this.txtScript.Font = new Font(this.txtScript.Font.FontFamily, flFontSize);
            this.tv_Inspector.Font = new Font(this.tv_Inspector.Font.FontFamily, flFontSize);
            this.lblInfo.Font = new Font(this.lblInfo.Font.FontFamily, flFontSize);
        }

        private void miViewAdjustFont_Click(object sender, EventArgs e)
        {
            FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("Menu", "AdjustFont");
            // Seeds the dialog with the editor's face and size. On OK, the editor takes the chosen
            // font whole, while the tree and label take only its size.
            this.dlgFont.Font = new Font(this.txtScript.Font.Name, this.txtScript.Font.Size);
            if (DialogResult.OK == dlgFont.ShowDialog())
            {
                this.txtScript.Font = dlgFont.Font;
                this.tv_Inspector.Font = new Font(this.tv_Inspector.Font.FontFamily, dlgFont.Font.Size);
                this.lblInfo.Font = new Font(this.lblInfo.Font.FontFamily, dlgFont.Font.Size);
            }
        }

        private void frmMain_KeyDown(object sender, KeyEventArgs e)
        {
            // The form sees these keys before the focused control because KeyPreview is on. Ctrl
            // with either plus key grows the editor by one point up to 32 (31.5 becomes 32), and
            // the tree and label to the tree's size plus one, capped at 24; Handled and
            // SuppressKeyPress keep the key out of the editor.
            if ((e.KeyData == (Keys.Add | Keys.Control)) ||             // VS.NET-like
                (e.KeyData == (Keys.Oemplus | Keys.Control)))   // VS-like
            {
                FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("FontSize", "Increase");

                e.Handled = e.SuppressKeyPress = true;

                float flNewSize = Math.Min(this.txtScript.Font.Size + 1.0f, 32f);

                this.txtScript.Font = new Font(this.txtScript.Font.FontFamily, flNewSize);

                flNewSize = Math.Min(this.tv_Inspector.Font.Size + 1.0f, 24f);
                this.tv_Inspector.Font = new Font(this.tv_Inspector.Font.FontFamily, flNewSize);
                this.lblInfo.Font = new Font(this.lblInfo.Font.FontFamily, flNewSize);
            }
            else if ((e.KeyData == (Keys.Control | Keys.Subtract)) ||        // VS.NET-like
                (e.KeyData == (Keys.OemMinus | Keys.Control)))    // VS2005-like
            {
                FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("FontSize", "Decrease");
                e.Handled = e.SuppressKeyPress = true;

                // Shrinks by one point, with floors of 2 for the editor and 8 for the tree and
                // label; for example, a tree at 8.25 goes to 8.
                float flNewSize = Math.Max(this.txtScript.Font.Size - 1.0f, 2.0f);
                this.txtScript.Font = new Font(this.txtScript.Font.FontFamily, flNewSize);

                flNewSize = Math.Max(this.tv_Inspector.Font.Size - 1.0f, 8.0f);
                this.tv_Inspector.Font = new Font(this.tv_Inspector.Font.FontFamily, flNewSize);
                this.lblInfo.Font = new Font(this.lblInfo.Font.FontFamily, flNewSize);
            }
            else if ((e.KeyData == (Keys.D0 | Keys.Control)) ||         // VS.NET-like
                (e.KeyData == (Keys.Control | Keys.NumPad0)))                   // VS2005-like
            {
                FSE.Analytics.AnalyticsFactory.Instance.Analytics.TrackFeature("FontSize", "Default");
                e.Handled = e.SuppressKeyPress = true;

                // Ctrl+0 resets the editor to 9 points, the size set in InitializeComponent, and
                // the tree and label to 8.25.
                this.txtScript.Font = new Font(this.txtScript.Font.FontFamily, 9f);
                this.tv_Inspector.Font = new Font(this.tv_Inspector.Font.FontFamily, 8.25f);
                this.lblInfo.Font = new Font(this.lblInfo.Font.FontFamily, 8.25f);
            }
        }
    }
}

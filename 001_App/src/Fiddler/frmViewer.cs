/*
 * Builds the viewer's main window: a six-menu menu bar, a right-click menu for the session list, a
 * status bar, a session list with a command box below it, and a tabbed area whose inspector page
 * stacks request and response tabs around hidden notice and breakpoint panels. The constructor
 * runs InitializeComponent, which creates every control, lays it out and binds each event to a
 * handler method of this class by name. Only then does it publish the form as
 * FiddlerApplication.UI. Several menu items in the main menu and the context menu share one
 * handler, so those handlers serve more than one sender. Dispose releases the components container
 * and then the controls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Fiddler
{
	public partial class frmViewer : System.Windows.Forms.Form
	{
		/// <summary>
		/// Runs the designer setup before publishing the instance, so the form is exposed through
		/// FiddlerApplication.UI only after every control field has been filled.
		/// </summary>
		public frmViewer()
		{
			// Every control field is null until this returns, and no event handler is bound before
			// it either.
			InitializeComponent();
			// This is one shared slot, so constructing a second frmViewer replaces the first; the
			// last one built wins.
			FiddlerApplication.UI = this;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components stays null if construction stopped before InitializeComponent assigned
			// it. When disposing is false (the finalizer path), managed objects must not be
			// touched.
			if (disposing && (components != null))
			{
				// Disposes what was registered with the container: mnuMain, imglSessionIcons,
				// TrayIcon, mnuNotify and imglToolbar.
				components.Dispose();
			}
			// The base call disposes the child controls in Controls and the window handle, so it
			// has to run on both paths.
			base.Dispose(disposing);
		}

		#region Designer Controls

		/// <summary>
		/// Only components constructed with this container are disposed through it; the two
		/// ContextMenus and the three file dialogs are created without it.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Assigned to the form's Menu, with File, Edit, Rules, Tools, View and Help at Index 0 to
		/// 5 in that order.
		/// </summary>
		internal System.Windows.Forms.MainMenu mnuMain;
		/// <summary>
		/// FileMenu_Popup runs each time the menu opens, before it is shown, so item states can be
		/// set there; Edit, Remove, Tools and Save have Popup handlers of their own.
		/// </summary>
		internal System.Windows.Forms.MenuItem FileMenu;
		internal System.Windows.Forms.MenuItem miCaptureEnabled;
		internal System.Windows.Forms.MenuItem FileSeparator1;
		internal System.Windows.Forms.MenuItem NewViewerMenuItem;
		internal System.Windows.Forms.MenuItem LoadArchiveMenuItem;
		/// <summary>
		/// At design time this holds only a separator at Index 0 followed by two commands, so any
		/// item inserted at the top moves their indexes.
		/// </summary>
		internal System.Windows.Forms.MenuItem RecentArchivesMenu;
		internal System.Windows.Forms.MenuItem RecentArchivesSeparator;
		internal System.Windows.Forms.MenuItem ClearRecentArchivesMenuItem;
		internal System.Windows.Forms.MenuItem DeleteOldArchivesMenuItem;
		internal System.Windows.Forms.MenuItem SaveMenu;
		internal System.Windows.Forms.MenuItem SaveAllSessionsMenuItem;
		internal System.Windows.Forms.MenuItem SaveSeparator1;
		/// <summary>
		/// OnSaveSessionsToZipClick, OnSaveSessionsClick and OnSaveHeadersClick are bound both here
		/// and in the context menu's Save submenu.
		/// </summary>
		internal System.Windows.Forms.MenuItem SaveSelectedSessionsMenu;
		internal System.Windows.Forms.MenuItem SaveSelectedAsZipMenuItem;
		internal System.Windows.Forms.MenuItem SaveSelectedAsTextMenuItem;
		internal System.Windows.Forms.MenuItem SaveSelectedSeparator;
		internal System.Windows.Forms.MenuItem SaveSelectedHeadersAsTextMenuItem;
		internal System.Windows.Forms.MenuItem SaveRequestsMenu;
		internal System.Windows.Forms.MenuItem SaveAllRequestsMenuItem;
		internal System.Windows.Forms.MenuItem SaveRequestBodyMenuItem;
		internal System.Windows.Forms.MenuItem SaveResponsesMenu;
		internal System.Windows.Forms.MenuItem SaveAllResponsesMenuItem;
		internal System.Windows.Forms.MenuItem SaveResponseBodyMenuItem;
		internal System.Windows.Forms.MenuItem OpenAsLocalFileMenuItem;
		internal System.Windows.Forms.MenuItem FileSeparator2;
		internal System.Windows.Forms.MenuItem ExitMenuItem;
		internal System.Windows.Forms.MenuItem EditMenu;
		internal System.Windows.Forms.MenuItem CopyMenu;
		/// <summary>
		/// Text after the tab character is only a label. Menus bind keys only for items whose
		/// Shortcut property is set, such as F12, Ctrl+F or F11; keys like Ctrl+C must come through
		/// frmViewer_KeyDown (KeyPreview is on) or lvSessions_KeyDown.
		/// </summary>
		internal System.Windows.Forms.MenuItem CopySessionMenuItem;
		internal System.Windows.Forms.MenuItem CopyUrlMenuItem;
		internal System.Windows.Forms.MenuItem CopyHeadersMenuItem;
		internal System.Windows.Forms.MenuItem CopyFullSummaryMenuItem;
		internal System.Windows.Forms.MenuItem CopyBriefSummaryMenuItem;
		internal System.Windows.Forms.MenuItem RemoveMenu;
		internal System.Windows.Forms.MenuItem RemoveSelectedSessionsMenuItem;
		internal System.Windows.Forms.MenuItem RemoveDeselectSessionsMenuItem;
		internal System.Windows.Forms.MenuItem RemoveAllSessionsMenuItem;
		internal System.Windows.Forms.MenuItem SelectAllMenuItem;
		internal System.Windows.Forms.MenuItem UndeleteMenuItem;
		internal System.Windows.Forms.MenuItem PasteToSessionMenuItem;
		internal System.Windows.Forms.MenuItem EditSeparator1;
		/// <summary>
		/// All six colour items and the None item share OnMarkClick, which tells them apart only by
		/// sender; the strikethrough item has its own handler.
		/// </summary>
		internal System.Windows.Forms.MenuItem MarkMenu;
		internal System.Windows.Forms.MenuItem MarkStrikethroughMenuItem;
		internal System.Windows.Forms.MenuItem miHighlightRed;
		internal System.Windows.Forms.MenuItem miHighlightBlue;
		internal System.Windows.Forms.MenuItem miHighlightGold;
		internal System.Windows.Forms.MenuItem miHighlightGreen;
		internal System.Windows.Forms.MenuItem miHighlightOrange;
		internal System.Windows.Forms.MenuItem miHighlightPurple;
		internal System.Windows.Forms.MenuItem MarkSeparator;
		internal System.Windows.Forms.MenuItem miHighlightNone;
		internal System.Windows.Forms.MenuItem UnlockEditMenuItem;
		internal System.Windows.Forms.MenuItem EditSeparator2;
		internal System.Windows.Forms.MenuItem FindSessionMenuItem;
		internal System.Windows.Forms.MenuItem mnuRules;
		internal System.Windows.Forms.MenuItem miManipulateIgnoreImages;
		internal System.Windows.Forms.MenuItem miRulesIgnoreConnects;
		internal System.Windows.Forms.MenuItem RulesSeparator1;
		/// <summary>
		/// The three RadioCheck items share OnBreakpointModeClick, with the disabled one checked at
		/// start. RadioCheck only draws a bullet and does not uncheck sibling items.
		/// </summary>
		internal System.Windows.Forms.MenuItem AutoBreakpointsMenu;
		internal System.Windows.Forms.MenuItem miRulesBreakAtRequest;
		internal System.Windows.Forms.MenuItem miRulesBreakAtResponse;
		internal System.Windows.Forms.MenuItem AutoBreakpointsDisabledMenuItem;
		internal System.Windows.Forms.MenuItem AutoBreakpointsSeparator;
		/// <summary>
		/// Starts checked. It is a separate item from miManipulateIgnoreImages at the top of the
		/// Rules menu.
		/// </summary>
		internal System.Windows.Forms.MenuItem IgnoreImagesMenuItem;
		internal System.Windows.Forms.MenuItem CustomRulesMenuItem;
		internal System.Windows.Forms.MenuItem RulesSeparator2;
		internal System.Windows.Forms.MenuItem miManipulateRequireProxyAuth;
		internal System.Windows.Forms.MenuItem miManipulateGZIP;
		internal System.Windows.Forms.MenuItem miRulesRemoveEncoding;
		internal System.Windows.Forms.MenuItem mnuTools;
		internal System.Windows.Forms.MenuItem OptionsMenuItem;
		internal System.Windows.Forms.MenuItem WinInetOptionsMenuItem;
		internal System.Windows.Forms.MenuItem ToolsSeparator1;
		internal System.Windows.Forms.MenuItem ClearWinInetCacheMenuItem;
		internal System.Windows.Forms.MenuItem ClearWinInetCookiesMenuItem;
		internal System.Windows.Forms.MenuItem ToolsSeparator2;
		internal System.Windows.Forms.MenuItem TextWizardMenuItem;
		internal System.Windows.Forms.MenuItem CompareTextMenuItem;
		internal System.Windows.Forms.MenuItem ToolsSeparator3;
		internal System.Windows.Forms.MenuItem ViewMenu;
		internal System.Windows.Forms.MenuItem ShowToolbarMenuItem;
		internal System.Windows.Forms.MenuItem ViewSeparator1;
		/// <summary>
		/// The three layout items share OnViewLayoutClick; the default layout starts checked.
		/// </summary>
		internal System.Windows.Forms.MenuItem miViewDefault;
		internal System.Windows.Forms.MenuItem miViewStacked;
		internal System.Windows.Forms.MenuItem miViewWide;
		internal System.Windows.Forms.MenuItem ViewSeparator2;
		/// <summary>
		/// Has no click handler and no child items at design time.
		/// </summary>
		internal System.Windows.Forms.MenuItem TabsMenuItem;
		internal System.Windows.Forms.MenuItem StatisticsMenuItem;
		internal System.Windows.Forms.MenuItem InspectorMenuItem;
		internal System.Windows.Forms.MenuItem ComposerMenuItem;
		internal System.Windows.Forms.MenuItem ViewSeparator3;
		internal System.Windows.Forms.MenuItem MinimizeToTrayMenuItem;
		internal System.Windows.Forms.MenuItem AlwaysOnTopMenuItem;
		internal System.Windows.Forms.MenuItem ViewSeparator4;
		internal System.Windows.Forms.MenuItem SessionListFormatMenuItem;
		/// <summary>
		/// Starts checked like miAutoScroll in the context menu; nothing here links the Checked
		/// states of the two.
		/// </summary>
		internal System.Windows.Forms.MenuItem AutoScrollSessionListMenuItem;
		internal System.Windows.Forms.MenuItem RefreshMenuItem;
		/// <summary>
		/// Its thirteen items set no Index, so their order comes from the AddRange order alone.
		/// </summary>
		internal System.Windows.Forms.MenuItem HelpMenu;
		internal System.Windows.Forms.MenuItem WelcomeMenuItem;
		internal System.Windows.Forms.MenuItem HelpMenuItem;
		internal System.Windows.Forms.MenuItem GetFiddlerBookMenuItem;
		internal System.Windows.Forms.MenuItem ForumMenuItem;
		internal System.Windows.Forms.MenuItem HelpSeparator1;
		internal System.Windows.Forms.MenuItem HttpReferenceMenuItem;
		internal System.Windows.Forms.MenuItem HelpSeparator2;
		internal System.Windows.Forms.MenuItem TroubleshootingMenuItem;
		internal System.Windows.Forms.MenuItem GetPrioritySupportMenuItem;
		internal System.Windows.Forms.MenuItem CheckForUpdatesMenuItem;
		internal System.Windows.Forms.MenuItem SendFeedbackMenuItem;
		internal System.Windows.Forms.MenuItem HelpSeparator3;
		internal System.Windows.Forms.MenuItem AboutMenuItem;
		/// <summary>
		/// Set as lvSessions.ContextMenu, with twenty items at Index 0 to 19;
		/// mnuSessionContext_Popup runs before it opens.
		/// </summary>
		internal System.Windows.Forms.ContextMenu mnuSessionContext;
		internal System.Windows.Forms.MenuItem miAutoScroll;
		internal System.Windows.Forms.MenuItem SessionContextSeparator1;
		internal System.Windows.Forms.MenuItem miSessionCopy;
		internal System.Windows.Forms.MenuItem CopyUrlOnlyMenuItem;
		internal System.Windows.Forms.MenuItem CopyColumnsMenuItem;
		internal System.Windows.Forms.MenuItem CopyBriefSummaryContextMenuItem;
		internal System.Windows.Forms.MenuItem CopySeparator1;
		internal System.Windows.Forms.MenuItem CopyHeadersContextMenuItem;
		internal System.Windows.Forms.MenuItem CopySeparator2;
		internal System.Windows.Forms.MenuItem CopySessionContextMenuItem;
		internal System.Windows.Forms.MenuItem CopyResponseUriMenuItem;
		internal System.Windows.Forms.MenuItem CopyFullSummaryContextMenuItem;
		internal System.Windows.Forms.MenuItem miSessionSave;
		internal System.Windows.Forms.MenuItem SaveSelectedSessionMenu;
		internal System.Windows.Forms.MenuItem SaveSelectedZipMenuItem;
		internal System.Windows.Forms.MenuItem miSessionSaveAs;
		internal System.Windows.Forms.MenuItem SaveSelectedSeparator2;
		/// <summary>
		/// Bound to OnSaveHeadersClick under the Save submenu, so it saves headers-only text rather
		/// than deleting anything.
		/// </summary>
		internal System.Windows.Forms.MenuItem miSessionDelete;
		internal System.Windows.Forms.MenuItem SaveSeparator2;
		internal System.Windows.Forms.MenuItem SaveRequestsContextMenu;
		internal System.Windows.Forms.MenuItem SaveAllRequestsContextMenuItem;
		/// <summary>
		/// Bound to OnSaveRequestBodyClick, the request-body save.
		/// </summary>
		internal System.Windows.Forms.MenuItem miSessionRemove;
		internal System.Windows.Forms.MenuItem SaveResponsesContextMenu;
		internal System.Windows.Forms.MenuItem SaveAllResponsesContextMenuItem;
		/// <summary>
		/// The default item of the Responses save submenu, bound to OnSaveResponseBodyClick.
		/// </summary>
		internal System.Windows.Forms.MenuItem miSessionResume;
		internal System.Windows.Forms.MenuItem SaveAndOpenLocalFileMenuItem;
		/// <summary>
		/// This is the parent of the context menu's three removal items.
		/// </summary>
		internal System.Windows.Forms.MenuItem miSessionRemoveAll;
		/// <summary>
		/// Bound to OnRemoveSelectedClick; miSessionSaveAll next to it is bound to
		/// OnRemoveUnselectedClick.
		/// </summary>
		internal System.Windows.Forms.MenuItem miSessionCopyUrl;
		internal System.Windows.Forms.MenuItem miSessionSaveAll;
		internal System.Windows.Forms.MenuItem RemoveAllContextMenuItem;
		internal System.Windows.Forms.MenuItem miSessionHideMenu;
		internal System.Windows.Forms.MenuItem SessionContextSeparator2;
		internal System.Windows.Forms.MenuItem miSessionComment;
		/// <summary>
		/// Hidden at start; its only child is AverageMenuItem.
		/// </summary>
		internal System.Windows.Forms.MenuItem miSessionColumnFilter;
		internal System.Windows.Forms.MenuItem AverageMenuItem;
		internal System.Windows.Forms.MenuItem miSessionMarkMenu;
		internal System.Windows.Forms.MenuItem ContextMarkStrikethroughMenuItem;
		internal System.Windows.Forms.MenuItem miMarkRed;
		internal System.Windows.Forms.MenuItem miMarkBlue;
		internal System.Windows.Forms.MenuItem miMarkGold;
		internal System.Windows.Forms.MenuItem miMarkGreen;
		internal System.Windows.Forms.MenuItem miMarkOrange;
		internal System.Windows.Forms.MenuItem miMarkPurple;
		internal System.Windows.Forms.MenuItem ContextMarkSeparator;
		internal System.Windows.Forms.MenuItem miMarkNone;
		internal System.Windows.Forms.MenuItem miSessionReplay;
		internal System.Windows.Forms.MenuItem ReplayRequestMenuItem;
		internal System.Windows.Forms.MenuItem ReplayUnconditionalMenuItem;
		internal System.Windows.Forms.MenuItem ReplayAndEditMenuItem;
		internal System.Windows.Forms.MenuItem ReissueAndVerifyMenuItem;
		internal System.Windows.Forms.MenuItem ReplaySequentialMenuItem;
		internal System.Windows.Forms.MenuItem ReplayFromComposerMenuItem;
		internal System.Windows.Forms.MenuItem ReplaySeparator;
		internal System.Windows.Forms.MenuItem RevisitInIEMenuItem;
		internal System.Windows.Forms.MenuItem miSessionSelect;
		internal System.Windows.Forms.MenuItem SelectParentMenuItem;
		internal System.Windows.Forms.MenuItem SelectChildMenuItem;
		internal System.Windows.Forms.MenuItem SelectDuplicateMenuItem;
		internal System.Windows.Forms.MenuItem SelectMatchingValueMenuItem;
		internal System.Windows.Forms.MenuItem miSessionCompare;
		internal System.Windows.Forms.MenuItem miSessionCometPeek;
		internal System.Windows.Forms.MenuItem miSessionAbort;
		internal System.Windows.Forms.MenuItem miSessionCloneResponse;
		internal System.Windows.Forms.MenuItem miSessionUnlock;
		internal System.Windows.Forms.MenuItem SessionContextSeparator3;
		internal System.Windows.Forms.MenuItem miSessionInspect;
		internal System.Windows.Forms.MenuItem miSessionProperties;
		/// <summary>
		/// Images are addressed by index elsewhere on the form: statistics tab 21 ("timer"),
		/// inspector tab 19 ("inspect"), responder tab 23, builder tab 35, and both warning buttons
		/// 12 ("Error"), so reordering the stream changes those icons.
		/// </summary>
		internal System.Windows.Forms.ImageList imglSessionIcons;
		/// <summary>
		/// Six panels in fixed order. sbpCapture and sbpBreakpoints are OwnerDraw, so the
		/// StatusBar's DrawItem event paints them and their Text is not shown.
		/// </summary>
		internal System.Windows.Forms.StatusBar sbStatus;
		internal System.Windows.Forms.StatusBarPanel sbpCapture;
		internal System.Windows.Forms.StatusBarPanel sbpProcessFilter;
		internal System.Windows.Forms.StatusBarPanel sbpBreakpoints;
		internal System.Windows.Forms.StatusBarPanel sbpSelCount;
		internal System.Windows.Forms.StatusBarPanel sbpMemory;
		/// <summary>
		/// At 1000 px it is wider than the 984 px client area, so it takes up whatever space the
		/// other panels leave.
		/// </summary>
		internal System.Windows.Forms.StatusBarPanel sbpInfo;
		internal System.Windows.Forms.Panel pnlSessions;
		/// <summary>
		/// Fills pnlSessions above txtExec. Double-click goes to OnSessionActionClick, and
		/// ItemShowProperties reuses the Properties menu handler.
		/// </summary>
		internal Fiddler.SessionListView lvSessions;
		/// <summary>
		/// Eleven columns in this order; AllowColumnReorder lets the user change their display
		/// order.
		/// </summary>
		internal System.Windows.Forms.ColumnHeader NumberColumnHeader;
		internal System.Windows.Forms.ColumnHeader ResultColumnHeader;
		internal System.Windows.Forms.ColumnHeader ProtocolColumnHeader;
		internal System.Windows.Forms.ColumnHeader HostColumnHeader;
		internal System.Windows.Forms.ColumnHeader UrlColumnHeader;
		internal System.Windows.Forms.ColumnHeader BodyColumnHeader;
		internal System.Windows.Forms.ColumnHeader CacheColumnHeader;
		internal System.Windows.Forms.ColumnHeader ContentTypeColumnHeader;
		internal System.Windows.Forms.ColumnHeader ProcessColumnHeader;
		internal System.Windows.Forms.ColumnHeader CommentColumnHeader;
		internal System.Windows.Forms.ColumnHeader CustomColumnHeader;
		internal Fiddler.QuickExec txtExec;
		/// <summary>
		/// Docking is laid out from the last added control to the first, so pnlTopNotice takes the
		/// top, sbStatus the bottom, pnlSessions the left 400 px, this 3 px splitter x=400, and
		/// pnlInspector fills from x=403.
		/// </summary>
		internal System.Windows.Forms.Splitter splitterMain;
		internal System.Windows.Forms.Panel pnlInspector;
		/// <summary>
		/// Pages appear in Controls.Add order, so SelectedIndex 0 is WelcomeScreenTab; the pages'
		/// TabIndex values do not set their order.
		/// </summary>
		internal System.Windows.Forms.TabControl tabsViews;
		/// <summary>
		/// The form's Shown event is subscribed within this tab's designer section.
		/// </summary>
		internal WelcomeScreen.Views.WinForms.WelcomeScreenTabItem WelcomeScreenTab;
		internal System.Windows.Forms.TabPage pageStatistics;
		/// <summary>
		/// Top-docked children stack in reverse add order: pnlInfoBar at y=0 (26 px),
		/// pnlInfoTipRequest at y=26, tabsRequest at y=50 (245 px), the splitter at y=295,
		/// pnlSessionControls at y=298, pnlInfoTip at y=323. tabsResponse fills the rest, which is
		/// 0 px high at design size.
		/// </summary>
		internal System.Windows.Forms.TabPage pageInspector;
		internal System.Windows.Forms.TabControl tabsResponse;
		/// <summary>
		/// Shared by tabsRequest and tabsResponse; ContextMenu.SourceControl tells which one opened
		/// it.
		/// </summary>
		internal System.Windows.Forms.ContextMenu InspectorContextMenu;
		internal System.Windows.Forms.MenuItem InspectorPropertiesMenuItem;
		internal System.Windows.Forms.MenuItem CopyToImageMenuItem;
		internal System.Windows.Forms.MenuItem InspectorSeparator;
		internal System.Windows.Forms.MenuItem HideInspectorMenuItem;
		/// <summary>
		/// Hidden at start. Both of its buttons dock Fill on the same area, and
		/// btnResponseBodyDropped is itself hidden.
		/// </summary>
		internal System.Windows.Forms.Panel pnlInfoTip;
		internal System.Windows.Forms.Button btnResponseBodyDropped;
		internal System.Windows.Forms.Button btnDecodeResponse;
		internal System.Windows.Forms.Panel pnlSessionControls;
		internal System.Windows.Forms.ComboBox cbxLoadFrom;
		internal System.Windows.Forms.Label lblBreakpoint;
		internal System.Windows.Forms.Button btnTamperSendClient;
		internal System.Windows.Forms.Button btnTamperSendServer;
		internal System.Windows.Forms.Splitter splitterInspector;
		internal System.Windows.Forms.TabControl tabsRequest;
		internal System.Windows.Forms.Panel pnlInfoTipRequest;
		internal System.Windows.Forms.Button btnDecodeRequest;
		internal System.Windows.Forms.Panel pnlInfoBar;
		internal System.Windows.Forms.Button btnPromptHTTPS;
		internal System.Windows.Forms.TabPage pageResponder;
		internal System.Windows.Forms.TabPage pageBuilder;
		/// <summary>
		/// AddExtension is false, so the chosen name is kept without an added extension.
		/// </summary>
		internal System.Windows.Forms.SaveFileDialog SaveFileDialog;
		/// <summary>
		/// Visible is not set here, so the icon starts hidden; its right-click menu is mnuNotify.
		/// </summary>
		internal System.Windows.Forms.NotifyIcon TrayIcon;
		internal System.Windows.Forms.ContextMenuStrip mnuNotify;
		internal System.Windows.Forms.ToolStripMenuItem miNotifyRestore;
		/// <summary>
		/// CheckOnClick toggles Checked before the Click event is raised, so
		/// miNotifyCapturing_Click already sees the new state.
		/// </summary>
		internal System.Windows.Forms.ToolStripMenuItem miNotifyCapturing;
		internal System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		internal System.Windows.Forms.ToolStripMenuItem miNotifyExit;
		/// <summary>
		/// Both filters match *.saz, so only FilterIndex (1 plain, 2 password) tells the two
		/// choices apart.
		/// </summary>
		internal System.Windows.Forms.SaveFileDialog SaveArchiveDialog;
		/// <summary>
		/// Multiselect is on, so all picked files are in FileNames; the second filter also accepts
		/// *.raz.
		/// </summary>
		internal System.Windows.Forms.OpenFileDialog OpenArchiveDialog;
		internal System.Windows.Forms.ImageList imglToolbar;
		/// <summary>
		/// Hidden at start. It is added last, so it docks first across the full 984 px width above
		/// every other panel.
		/// </summary>
		internal System.Windows.Forms.Panel pnlTopNotice;
		internal System.Windows.Forms.Button btnWarnDetached;

		/// <summary>
		/// Required designer method. Do not modify.
		/// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmViewer));
            this.mnuMain = new System.Windows.Forms.MainMenu(this.components);
            this.FileMenu = new System.Windows.Forms.MenuItem();
            this.miCaptureEnabled = new System.Windows.Forms.MenuItem();
            this.FileSeparator1 = new System.Windows.Forms.MenuItem();
            this.NewViewerMenuItem = new System.Windows.Forms.MenuItem();
            this.LoadArchiveMenuItem = new System.Windows.Forms.MenuItem();
            this.RecentArchivesMenu = new System.Windows.Forms.MenuItem();
            this.RecentArchivesSeparator = new System.Windows.Forms.MenuItem();
            this.ClearRecentArchivesMenuItem = new System.Windows.Forms.MenuItem();
            this.DeleteOldArchivesMenuItem = new System.Windows.Forms.MenuItem();
            this.SaveMenu = new System.Windows.Forms.MenuItem();
            this.SaveAllSessionsMenuItem = new System.Windows.Forms.MenuItem();
            this.SaveSeparator1 = new System.Windows.Forms.MenuItem();
            this.SaveSelectedSessionsMenu = new System.Windows.Forms.MenuItem();
            this.SaveSelectedAsZipMenuItem = new System.Windows.Forms.MenuItem();
            this.SaveSelectedAsTextMenuItem = new System.Windows.Forms.MenuItem();
            this.SaveSelectedSeparator = new System.Windows.Forms.MenuItem();
            this.SaveSelectedHeadersAsTextMenuItem = new System.Windows.Forms.MenuItem();
            this.SaveRequestsMenu = new System.Windows.Forms.MenuItem();
            this.SaveAllRequestsMenuItem = new System.Windows.Forms.MenuItem();
            this.SaveRequestBodyMenuItem = new System.Windows.Forms.MenuItem();
            this.SaveResponsesMenu = new System.Windows.Forms.MenuItem();
            this.SaveAllResponsesMenuItem = new System.Windows.Forms.MenuItem();
            this.SaveResponseBodyMenuItem = new System.Windows.Forms.MenuItem();
            this.OpenAsLocalFileMenuItem = new System.Windows.Forms.MenuItem();
            this.FileSeparator2 = new System.Windows.Forms.MenuItem();
            this.ExitMenuItem = new System.Windows.Forms.MenuItem();
            this.EditMenu = new System.Windows.Forms.MenuItem();
            this.CopyMenu = new System.Windows.Forms.MenuItem();
            this.CopySessionMenuItem = new System.Windows.Forms.MenuItem();
            this.CopyUrlMenuItem = new System.Windows.Forms.MenuItem();
            this.CopyHeadersMenuItem = new System.Windows.Forms.MenuItem();
            this.CopyFullSummaryMenuItem = new System.Windows.Forms.MenuItem();
            this.CopyBriefSummaryMenuItem = new System.Windows.Forms.MenuItem();
            this.RemoveMenu = new System.Windows.Forms.MenuItem();
            this.RemoveSelectedSessionsMenuItem = new System.Windows.Forms.MenuItem();
            this.RemoveDeselectSessionsMenuItem = new System.Windows.Forms.MenuItem();
            this.RemoveAllSessionsMenuItem = new System.Windows.Forms.MenuItem();
            this.SelectAllMenuItem = new System.Windows.Forms.MenuItem();
            this.UndeleteMenuItem = new System.Windows.Forms.MenuItem();
            this.PasteToSessionMenuItem = new System.Windows.Forms.MenuItem();
            this.EditSeparator1 = new System.Windows.Forms.MenuItem();
            this.MarkMenu = new System.Windows.Forms.MenuItem();
            this.MarkStrikethroughMenuItem = new System.Windows.Forms.MenuItem();
            this.miHighlightRed = new System.Windows.Forms.MenuItem();
            this.miHighlightBlue = new System.Windows.Forms.MenuItem();
            this.miHighlightGold = new System.Windows.Forms.MenuItem();
            this.miHighlightGreen = new System.Windows.Forms.MenuItem();
            this.miHighlightOrange = new System.Windows.Forms.MenuItem();
            this.miHighlightPurple = new System.Windows.Forms.MenuItem();
            this.MarkSeparator = new System.Windows.Forms.MenuItem();
            this.miHighlightNone = new System.Windows.Forms.MenuItem();
            this.UnlockEditMenuItem = new System.Windows.Forms.MenuItem();
            this.EditSeparator2 = new System.Windows.Forms.MenuItem();
            this.FindSessionMenuItem = new System.Windows.Forms.MenuItem();
            this.mnuRules = new System.Windows.Forms.MenuItem();
            this.miManipulateIgnoreImages = new System.Windows.Forms.MenuItem();
            this.miRulesIgnoreConnects = new System.Windows.Forms.MenuItem();
            this.RulesSeparator1 = new System.Windows.Forms.MenuItem();
            this.AutoBreakpointsMenu = new System.Windows.Forms.MenuItem();
            this.miRulesBreakAtRequest = new System.Windows.Forms.MenuItem();
            this.miRulesBreakAtResponse = new System.Windows.Forms.MenuItem();
            this.AutoBreakpointsDisabledMenuItem = new System.Windows.Forms.MenuItem();
            this.AutoBreakpointsSeparator = new System.Windows.Forms.MenuItem();
            this.IgnoreImagesMenuItem = new System.Windows.Forms.MenuItem();
            this.CustomRulesMenuItem = new System.Windows.Forms.MenuItem();
            this.RulesSeparator2 = new System.Windows.Forms.MenuItem();
            this.miManipulateRequireProxyAuth = new System.Windows.Forms.MenuItem();
            this.miManipulateGZIP = new System.Windows.Forms.MenuItem();
            this.miRulesRemoveEncoding = new System.Windows.Forms.MenuItem();
            this.mnuTools = new System.Windows.Forms.MenuItem();
            this.OptionsMenuItem = new System.Windows.Forms.MenuItem();
            this.WinInetOptionsMenuItem = new System.Windows.Forms.MenuItem();
            this.ToolsSeparator1 = new System.Windows.Forms.MenuItem();
            this.ClearWinInetCacheMenuItem = new System.Windows.Forms.MenuItem();
            this.ClearWinInetCookiesMenuItem = new System.Windows.Forms.MenuItem();
            this.ToolsSeparator2 = new System.Windows.Forms.MenuItem();
            this.TextWizardMenuItem = new System.Windows.Forms.MenuItem();
            this.CompareTextMenuItem = new System.Windows.Forms.MenuItem();
            this.ToolsSeparator3 = new System.Windows.Forms.MenuItem();
            this.ViewMenu = new System.Windows.Forms.MenuItem();
            this.ShowToolbarMenuItem = new System.Windows.Forms.MenuItem();
            this.ViewSeparator1 = new System.Windows.Forms.MenuItem();
            this.miViewDefault = new System.Windows.Forms.MenuItem();
            this.miViewStacked = new System.Windows.Forms.MenuItem();
            this.miViewWide = new System.Windows.Forms.MenuItem();
            this.ViewSeparator2 = new System.Windows.Forms.MenuItem();
            this.TabsMenuItem = new System.Windows.Forms.MenuItem();
            this.StatisticsMenuItem = new System.Windows.Forms.MenuItem();
            this.InspectorMenuItem = new System.Windows.Forms.MenuItem();
            this.ComposerMenuItem = new System.Windows.Forms.MenuItem();
            this.ViewSeparator3 = new System.Windows.Forms.MenuItem();
            this.MinimizeToTrayMenuItem = new System.Windows.Forms.MenuItem();
            this.AlwaysOnTopMenuItem = new System.Windows.Forms.MenuItem();
            this.ViewSeparator4 = new System.Windows.Forms.MenuItem();
            this.SessionListFormatMenuItem = new System.Windows.Forms.MenuItem();
            this.AutoScrollSessionListMenuItem = new System.Windows.Forms.MenuItem();
            this.RefreshMenuItem = new System.Windows.Forms.MenuItem();
            this.HelpMenu = new System.Windows.Forms.MenuItem();
            this.WelcomeMenuItem = new System.Windows.Forms.MenuItem();
            this.HelpMenuItem = new System.Windows.Forms.MenuItem();
            this.GetFiddlerBookMenuItem = new System.Windows.Forms.MenuItem();
            this.ForumMenuItem = new System.Windows.Forms.MenuItem();
            this.HelpSeparator1 = new System.Windows.Forms.MenuItem();
            this.HttpReferenceMenuItem = new System.Windows.Forms.MenuItem();
            this.HelpSeparator2 = new System.Windows.Forms.MenuItem();
            this.TroubleshootingMenuItem = new System.Windows.Forms.MenuItem();
            this.GetPrioritySupportMenuItem = new System.Windows.Forms.MenuItem();
            this.CheckForUpdatesMenuItem = new System.Windows.Forms.MenuItem();
            this.SendFeedbackMenuItem = new System.Windows.Forms.MenuItem();
            this.HelpSeparator3 = new System.Windows.Forms.MenuItem();
            this.AboutMenuItem = new System.Windows.Forms.MenuItem();
            this.mnuSessionContext = new System.Windows.Forms.ContextMenu();
            this.miAutoScroll = new System.Windows.Forms.MenuItem();
            this.SessionContextSeparator1 = new System.Windows.Forms.MenuItem();
            this.miSessionCopy = new System.Windows.Forms.MenuItem();
            this.CopyUrlOnlyMenuItem = new System.Windows.Forms.MenuItem();
            this.CopyColumnsMenuItem = new System.Windows.Forms.MenuItem();
            this.CopyBriefSummaryContextMenuItem = new System.Windows.Forms.MenuItem();
            this.CopySeparator1 = new System.Windows.Forms.MenuItem();
            this.CopyHeadersContextMenuItem = new System.Windows.Forms.MenuItem();
            this.CopySeparator2 = new System.Windows.Forms.MenuItem();
            this.CopySessionContextMenuItem = new System.Windows.Forms.MenuItem();
            this.CopyResponseUriMenuItem = new System.Windows.Forms.MenuItem();
            this.CopyFullSummaryContextMenuItem = new System.Windows.Forms.MenuItem();
            this.miSessionSave = new System.Windows.Forms.MenuItem();
            this.SaveSelectedSessionMenu = new System.Windows.Forms.MenuItem();
            this.SaveSelectedZipMenuItem = new System.Windows.Forms.MenuItem();
            this.miSessionSaveAs = new System.Windows.Forms.MenuItem();
            this.SaveSelectedSeparator2 = new System.Windows.Forms.MenuItem();
            this.miSessionDelete = new System.Windows.Forms.MenuItem();
            this.SaveSeparator2 = new System.Windows.Forms.MenuItem();
            this.SaveRequestsContextMenu = new System.Windows.Forms.MenuItem();
            this.SaveAllRequestsContextMenuItem = new System.Windows.Forms.MenuItem();
            this.miSessionRemove = new System.Windows.Forms.MenuItem();
            this.SaveResponsesContextMenu = new System.Windows.Forms.MenuItem();
            this.SaveAllResponsesContextMenuItem = new System.Windows.Forms.MenuItem();
            this.miSessionResume = new System.Windows.Forms.MenuItem();
            this.SaveAndOpenLocalFileMenuItem = new System.Windows.Forms.MenuItem();
            this.miSessionRemoveAll = new System.Windows.Forms.MenuItem();
            this.miSessionCopyUrl = new System.Windows.Forms.MenuItem();
            this.miSessionSaveAll = new System.Windows.Forms.MenuItem();
            this.RemoveAllContextMenuItem = new System.Windows.Forms.MenuItem();
            this.miSessionHideMenu = new System.Windows.Forms.MenuItem();
            this.SessionContextSeparator2 = new System.Windows.Forms.MenuItem();
            this.miSessionComment = new System.Windows.Forms.MenuItem();
            this.miSessionColumnFilter = new System.Windows.Forms.MenuItem();
            this.AverageMenuItem = new System.Windows.Forms.MenuItem();
            this.miSessionMarkMenu = new System.Windows.Forms.MenuItem();
            this.ContextMarkStrikethroughMenuItem = new System.Windows.Forms.MenuItem();
            this.miMarkRed = new System.Windows.Forms.MenuItem();
            this.miMarkBlue = new System.Windows.Forms.MenuItem();
            this.miMarkGold = new System.Windows.Forms.MenuItem();
            this.miMarkGreen = new System.Windows.Forms.MenuItem();
            this.miMarkOrange = new System.Windows.Forms.MenuItem();
            this.miMarkPurple = new System.Windows.Forms.MenuItem();
            this.ContextMarkSeparator = new System.Windows.Forms.MenuItem();
            this.miMarkNone = new System.Windows.Forms.MenuItem();
            this.miSessionReplay = new System.Windows.Forms.MenuItem();
            this.ReplayRequestMenuItem = new System.Windows.Forms.MenuItem();
            this.ReplayUnconditionalMenuItem = new System.Windows.Forms.MenuItem();
            this.ReplayAndEditMenuItem = new System.Windows.Forms.MenuItem();
            this.ReissueAndVerifyMenuItem = new System.Windows.Forms.MenuItem();
            this.ReplaySequentialMenuItem = new System.Windows.Forms.MenuItem();
            this.ReplayFromComposerMenuItem = new System.Windows.Forms.MenuItem();
            this.ReplaySeparator = new System.Windows.Forms.MenuItem();
            this.RevisitInIEMenuItem = new System.Windows.Forms.MenuItem();
            this.miSessionSelect = new System.Windows.Forms.MenuItem();
            this.SelectParentMenuItem = new System.Windows.Forms.MenuItem();
            this.SelectChildMenuItem = new System.Windows.Forms.MenuItem();
            this.SelectDuplicateMenuItem = new System.Windows.Forms.MenuItem();
            this.SelectMatchingValueMenuItem = new System.Windows.Forms.MenuItem();
            this.miSessionCompare = new System.Windows.Forms.MenuItem();
            this.miSessionCometPeek = new System.Windows.Forms.MenuItem();
            this.miSessionAbort = new System.Windows.Forms.MenuItem();
            this.miSessionCloneResponse = new System.Windows.Forms.MenuItem();
            this.miSessionUnlock = new System.Windows.Forms.MenuItem();
            this.SessionContextSeparator3 = new System.Windows.Forms.MenuItem();
            this.miSessionInspect = new System.Windows.Forms.MenuItem();
            this.miSessionProperties = new System.Windows.Forms.MenuItem();
            this.imglSessionIcons = new System.Windows.Forms.ImageList(this.components);
            this.sbStatus = new System.Windows.Forms.StatusBar();
            this.sbpCapture = new System.Windows.Forms.StatusBarPanel();
            this.sbpProcessFilter = new System.Windows.Forms.StatusBarPanel();
            this.sbpBreakpoints = new System.Windows.Forms.StatusBarPanel();
            this.sbpSelCount = new System.Windows.Forms.StatusBarPanel();
            this.sbpMemory = new System.Windows.Forms.StatusBarPanel();
            this.sbpInfo = new System.Windows.Forms.StatusBarPanel();
            this.pnlSessions = new System.Windows.Forms.Panel();
            this.lvSessions = new Fiddler.SessionListView();
            this.NumberColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.ResultColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.ProtocolColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.HostColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.UrlColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.BodyColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.CacheColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.ContentTypeColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.ProcessColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.CommentColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.CustomColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.txtExec = new Fiddler.QuickExec();
            this.splitterMain = new System.Windows.Forms.Splitter();
            this.pnlInspector = new System.Windows.Forms.Panel();
            this.tabsViews = new System.Windows.Forms.TabControl();
            this.WelcomeScreenTab = new WelcomeScreen.Views.WinForms.WelcomeScreenTabItem();
            this.pageStatistics = new System.Windows.Forms.TabPage();
            this.pageInspector = new System.Windows.Forms.TabPage();
            this.tabsResponse = new System.Windows.Forms.TabControl();
            this.InspectorContextMenu = new System.Windows.Forms.ContextMenu();
            this.InspectorPropertiesMenuItem = new System.Windows.Forms.MenuItem();
            this.CopyToImageMenuItem = new System.Windows.Forms.MenuItem();
            this.InspectorSeparator = new System.Windows.Forms.MenuItem();
            this.HideInspectorMenuItem = new System.Windows.Forms.MenuItem();
            this.pnlInfoTip = new System.Windows.Forms.Panel();
            this.btnResponseBodyDropped = new System.Windows.Forms.Button();
            this.btnDecodeResponse = new System.Windows.Forms.Button();
            this.pnlSessionControls = new System.Windows.Forms.Panel();
            this.cbxLoadFrom = new System.Windows.Forms.ComboBox();
            this.lblBreakpoint = new System.Windows.Forms.Label();
            this.btnTamperSendClient = new System.Windows.Forms.Button();
            this.btnTamperSendServer = new System.Windows.Forms.Button();
            this.splitterInspector = new System.Windows.Forms.Splitter();
            this.tabsRequest = new System.Windows.Forms.TabControl();
            this.pnlInfoTipRequest = new System.Windows.Forms.Panel();
            this.btnDecodeRequest = new System.Windows.Forms.Button();
            this.pnlInfoBar = new System.Windows.Forms.Panel();
            this.btnPromptHTTPS = new System.Windows.Forms.Button();
            this.pageResponder = new System.Windows.Forms.TabPage();
            this.pageBuilder = new System.Windows.Forms.TabPage();
            this.SaveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.TrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.mnuNotify = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miNotifyRestore = new System.Windows.Forms.ToolStripMenuItem();
            this.miNotifyCapturing = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.miNotifyExit = new System.Windows.Forms.ToolStripMenuItem();
            this.SaveArchiveDialog = new System.Windows.Forms.SaveFileDialog();
            this.OpenArchiveDialog = new System.Windows.Forms.OpenFileDialog();
            this.imglToolbar = new System.Windows.Forms.ImageList(this.components);
            this.pnlTopNotice = new System.Windows.Forms.Panel();
            this.btnWarnDetached = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.sbpCapture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpProcessFilter)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpBreakpoints)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpSelCount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpMemory)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpInfo)).BeginInit();
            this.pnlSessions.SuspendLayout();
            this.pnlInspector.SuspendLayout();
            this.tabsViews.SuspendLayout();
            this.pageInspector.SuspendLayout();
            this.pnlInfoTip.SuspendLayout();
            this.pnlSessionControls.SuspendLayout();
            this.pnlInfoTipRequest.SuspendLayout();
            this.pnlInfoBar.SuspendLayout();
            this.mnuNotify.SuspendLayout();
            this.pnlTopNotice.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuMain
            // 
            this.mnuMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.FileMenu,
            this.EditMenu,
            this.mnuRules,
            this.mnuTools,
            this.ViewMenu,
            this.HelpMenu});
            // 
            // FileMenu
            // 
            this.FileMenu.Index = 0;
            this.FileMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miCaptureEnabled,
            this.FileSeparator1,
            this.NewViewerMenuItem,
            this.LoadArchiveMenuItem,
            this.RecentArchivesMenu,
            this.SaveMenu,
            this.FileSeparator2,
            this.ExitMenuItem});
            this.FileMenu.Text = "&文件";
            this.FileMenu.Popup += new System.EventHandler(this.FileMenu_Popup);
            // 
            // miCaptureEnabled
            // 
            this.miCaptureEnabled.Index = 0;
            this.miCaptureEnabled.Shortcut = System.Windows.Forms.Shortcut.F12;
            this.miCaptureEnabled.Text = "&抓取数据";
            this.miCaptureEnabled.Click += new System.EventHandler(this.miCaptureEnabled_Click);
            // 
            // FileSeparator1
            // 
            this.FileSeparator1.Index = 1;
            this.FileSeparator1.Text = "-";
            // 
            // NewViewerMenuItem
            // 
            this.NewViewerMenuItem.Index = 2;
            this.NewViewerMenuItem.Text = "&新建查看器";
            this.NewViewerMenuItem.Click += new System.EventHandler(this.NewViewerMenuItem_Click);
            // 
            // LoadArchiveMenuItem
            // 
            this.LoadArchiveMenuItem.Index = 3;
            this.LoadArchiveMenuItem.Text = "&加载存档.";
            this.LoadArchiveMenuItem.Click += new System.EventHandler(this.LoadArchiveMenuItem_Click);
            // 
            // RecentArchivesMenu
            // 
            this.RecentArchivesMenu.Index = 4;
            this.RecentArchivesMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.RecentArchivesSeparator,
            this.ClearRecentArchivesMenuItem,
            this.DeleteOldArchivesMenuItem});
            this.RecentArchivesMenu.Text = "&最近存档";
            this.RecentArchivesMenu.Popup += new System.EventHandler(this.RecentArchivesMenu_Popup);
            // 
            // RecentArchivesSeparator
            // 
            this.RecentArchivesSeparator.Index = 0;
            this.RecentArchivesSeparator.Text = "-";
            // 
            // ClearRecentArchivesMenuItem
            // 
            this.ClearRecentArchivesMenuItem.Index = 1;
            this.ClearRecentArchivesMenuItem.Text = "&清除列表";
            this.ClearRecentArchivesMenuItem.Click += new System.EventHandler(this.ClearRecentArchivesMenuItem_Click);
            // 
            // DeleteOldArchivesMenuItem
            // 
            this.DeleteOldArchivesMenuItem.Index = 2;
            this.DeleteOldArchivesMenuItem.Text = "&删除旧存档";
            this.DeleteOldArchivesMenuItem.Click += new System.EventHandler(this.DeleteOldArchivesMenuItem_Click);
            // 
            // SaveMenu
            // 
            this.SaveMenu.Index = 5;
            this.SaveMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.SaveAllSessionsMenuItem,
            this.SaveSeparator1,
            this.SaveSelectedSessionsMenu,
            this.SaveRequestsMenu,
            this.SaveResponsesMenu});
            this.SaveMenu.Text = "&保存";
            this.SaveMenu.Popup += new System.EventHandler(this.SaveMenu_Popup);
            // 
            // SaveAllSessionsMenuItem
            // 
            this.SaveAllSessionsMenuItem.Index = 0;
            this.SaveAllSessionsMenuItem.Text = "&所有会话";
            this.SaveAllSessionsMenuItem.Click += new System.EventHandler(this.SaveAllSessionsMenuItem_Click);
            // 
            // SaveSeparator1
            // 
            this.SaveSeparator1.Index = 1;
            this.SaveSeparator1.Text = "-";
            // 
            // SaveSelectedSessionsMenu
            // 
            this.SaveSelectedSessionsMenu.Index = 2;
            this.SaveSelectedSessionsMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.SaveSelectedAsZipMenuItem,
            this.SaveSelectedAsTextMenuItem,
            this.SaveSelectedSeparator,
            this.SaveSelectedHeadersAsTextMenuItem});
            this.SaveSelectedSessionsMenu.Text = "&所选会话";
            // 
            // SaveSelectedAsZipMenuItem
            // 
            this.SaveSelectedAsZipMenuItem.DefaultItem = true;
            this.SaveSelectedAsZipMenuItem.Index = 0;
            this.SaveSelectedAsZipMenuItem.Text = "&存档在ZIP";
            this.SaveSelectedAsZipMenuItem.Click += new System.EventHandler(this.OnSaveSessionsToZipClick);
            // 
            // SaveSelectedAsTextMenuItem
            // 
            this.SaveSelectedAsTextMenuItem.Index = 1;
            this.SaveSelectedAsTextMenuItem.Text = "&到文本";
            this.SaveSelectedAsTextMenuItem.Click += new System.EventHandler(this.OnSaveSessionsClick);
            // 
            // SaveSelectedSeparator
            // 
            this.SaveSelectedSeparator.Index = 2;
            this.SaveSelectedSeparator.Text = "-";
            // 
            // SaveSelectedHeadersAsTextMenuItem
            // 
            this.SaveSelectedHeadersAsTextMenuItem.Index = 3;
            this.SaveSelectedHeadersAsTextMenuItem.Text = "到文本(&仅标头)...";
            this.SaveSelectedHeadersAsTextMenuItem.Click += new System.EventHandler(this.OnSaveHeadersClick);
            // 
            // SaveRequestsMenu
            // 
            this.SaveRequestsMenu.Index = 3;
            this.SaveRequestsMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.SaveAllRequestsMenuItem,
            this.SaveRequestBodyMenuItem});
            this.SaveRequestsMenu.Text = "&请求";
            // 
            // SaveAllRequestsMenuItem
            // 
            this.SaveAllRequestsMenuItem.Index = 0;
            this.SaveAllRequestsMenuItem.Text = "&全部请求.";
            this.SaveAllRequestsMenuItem.Click += new System.EventHandler(this.OnSaveRequestsClick);
            // 
            // SaveRequestBodyMenuItem
            // 
            this.SaveRequestBodyMenuItem.Index = 1;
            this.SaveRequestBodyMenuItem.Text = "&请求主体";
            this.SaveRequestBodyMenuItem.Click += new System.EventHandler(this.OnSaveRequestBodyClick);
            // 
            // SaveResponsesMenu
            // 
            this.SaveResponsesMenu.Index = 4;
            this.SaveResponsesMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.SaveAllResponsesMenuItem,
            this.SaveResponseBodyMenuItem,
            this.OpenAsLocalFileMenuItem});
            this.SaveResponsesMenu.Text = "&响应";
            // 
            // SaveAllResponsesMenuItem
            // 
            this.SaveAllResponsesMenuItem.Index = 0;
            this.SaveAllResponsesMenuItem.Text = "&全部响应";
            this.SaveAllResponsesMenuItem.Click += new System.EventHandler(this.OnSaveResponsesClick);
            // 
            // SaveResponseBodyMenuItem
            // 
            this.SaveResponseBodyMenuItem.Index = 1;
            this.SaveResponseBodyMenuItem.Text = "&响应主体";
            this.SaveResponseBodyMenuItem.Click += new System.EventHandler(this.OnSaveResponseBodyClick);
            // 
            // OpenAsLocalFileMenuItem
            // 
            this.OpenAsLocalFileMenuItem.Index = 2;
            this.OpenAsLocalFileMenuItem.Text = "&打开为本地文件";
            this.OpenAsLocalFileMenuItem.Click += new System.EventHandler(this.miFileSaveAndOpenResponse_Click);
            // 
            // FileSeparator2
            // 
            this.FileSeparator2.Index = 6;
            this.FileSeparator2.Text = "-";
            // 
            // ExitMenuItem
            // 
            this.ExitMenuItem.Index = 7;
            this.ExitMenuItem.Text = "&退出";
            this.ExitMenuItem.Click += new System.EventHandler(this.ExitMenuItem_Click);
            // 
            // EditMenu
            // 
            this.EditMenu.Index = 1;
            this.EditMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.CopyMenu,
            this.RemoveMenu,
            this.SelectAllMenuItem,
            this.UndeleteMenuItem,
            this.PasteToSessionMenuItem,
            this.EditSeparator1,
            this.MarkMenu,
            this.UnlockEditMenuItem,
            this.EditSeparator2,
            this.FindSessionMenuItem});
            this.EditMenu.Text = "&编辑";
            this.EditMenu.Popup += new System.EventHandler(this.EditMenu_Popup);
            // 
            // CopyMenu
            // 
            this.CopyMenu.Index = 0;
            this.CopyMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.CopySessionMenuItem,
            this.CopyUrlMenuItem,
            this.CopyHeadersMenuItem,
            this.CopyFullSummaryMenuItem,
            this.CopyBriefSummaryMenuItem});
            this.CopyMenu.Text = "&复制";
            // 
            // CopySessionMenuItem
            // 
            this.CopySessionMenuItem.Index = 0;
            this.CopySessionMenuItem.Text = "&会话\tCtrl+Shift+S";
            this.CopySessionMenuItem.Click += new System.EventHandler(this.OnCopyClick);
            // 
            // CopyUrlMenuItem
            // 
            this.CopyUrlMenuItem.Index = 1;
            this.CopyUrlMenuItem.Text = "&仅URL\tCtrl+U";
            this.CopyUrlMenuItem.Click += new System.EventHandler(this.OnCopyUrlClick);
            // 
            // CopyHeadersMenuItem
            // 
            this.CopyHeadersMenuItem.Index = 2;
            this.CopyHeadersMenuItem.Text = "&仅标头\tCtrl+Shift+C";
            this.CopyHeadersMenuItem.Click += new System.EventHandler(this.OnCopyHeadersClick);
            // 
            // CopyFullSummaryMenuItem
            // 
            this.CopyFullSummaryMenuItem.Index = 3;
            this.CopyFullSummaryMenuItem.Text = "&完整摘要\tCtrl+C";
            this.CopyFullSummaryMenuItem.Click += new System.EventHandler(this.OnCopySummaryClick);
            // 
            // CopyBriefSummaryMenuItem
            // 
            this.CopyBriefSummaryMenuItem.Index = 4;
            this.CopyBriefSummaryMenuItem.Text = "&简介摘要\tCtrl+Shift+T";
            this.CopyBriefSummaryMenuItem.Click += new System.EventHandler(this.OnCopyHeadlinesClick);
            // 
            // RemoveMenu
            // 
            this.RemoveMenu.Index = 1;
            this.RemoveMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.RemoveSelectedSessionsMenuItem,
            this.RemoveDeselectSessionsMenuItem,
            this.RemoveAllSessionsMenuItem});
            this.RemoveMenu.Text = "&移除";
            this.RemoveMenu.Popup += new System.EventHandler(this.RemoveMenu_Popup);
            // 
            // RemoveSelectedSessionsMenuItem
            // 
            this.RemoveSelectedSessionsMenuItem.Index = 0;
            this.RemoveSelectedSessionsMenuItem.Text = "&选中的会话\tDel";
            this.RemoveSelectedSessionsMenuItem.Click += new System.EventHandler(this.OnRemoveSelectedClick);
            // 
            // RemoveDeselectSessionsMenuItem
            // 
            this.RemoveDeselectSessionsMenuItem.Index = 1;
            this.RemoveDeselectSessionsMenuItem.Text = "&取消会话选择\tShift+Del";
            this.RemoveDeselectSessionsMenuItem.Click += new System.EventHandler(this.OnRemoveUnselectedClick);
            // 
            // RemoveAllSessionsMenuItem
            // 
            this.RemoveAllSessionsMenuItem.Index = 2;
            this.RemoveAllSessionsMenuItem.Text = "&所有会话\tCtrl+X";
            this.RemoveAllSessionsMenuItem.Click += new System.EventHandler(this.OnRemoveAllClick);
            // 
            // SelectAllMenuItem
            // 
            this.SelectAllMenuItem.Index = 2;
            this.SelectAllMenuItem.Text = "&全选\tCtrl+A";
            this.SelectAllMenuItem.Click += new System.EventHandler(this.SelectAllMenuItem_Click);
            // 
            // UndeleteMenuItem
            // 
            this.UndeleteMenuItem.Index = 3;
            this.UndeleteMenuItem.Text = "&取消删除";
            this.UndeleteMenuItem.Click += new System.EventHandler(this.UndeleteMenuItem_Click);
            // 
            // PasteToSessionMenuItem
            // 
            this.PasteToSessionMenuItem.Index = 4;
            this.PasteToSessionMenuItem.Text = "&粘贴到会话";
            this.PasteToSessionMenuItem.Click += new System.EventHandler(this.PasteToSessionMenuItem_Click);
            // 
            // EditSeparator1
            // 
            this.EditSeparator1.Index = 5;
            this.EditSeparator1.Text = "-";
            // 
            // MarkMenu
            // 
            this.MarkMenu.Index = 6;
            this.MarkMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MarkStrikethroughMenuItem,
            this.miHighlightRed,
            this.miHighlightBlue,
            this.miHighlightGold,
            this.miHighlightGreen,
            this.miHighlightOrange,
            this.miHighlightPurple,
            this.MarkSeparator,
            this.miHighlightNone});
            this.MarkMenu.Text = "&标记";
            // 
            // MarkStrikethroughMenuItem
            // 
            this.MarkStrikethroughMenuItem.Index = 0;
            this.MarkStrikethroughMenuItem.Text = "删除线\tMinus";
            this.MarkStrikethroughMenuItem.Click += new System.EventHandler(this.MarkStrikethroughMenuItem_Click);
            // 
            // miHighlightRed
            // 
            this.miHighlightRed.Index = 1;
            this.miHighlightRed.Text = "&红色\tCtrl+1";
            this.miHighlightRed.Click += new System.EventHandler(this.OnMarkClick);
            // 
            // miHighlightBlue
            // 
            this.miHighlightBlue.Index = 2;
            this.miHighlightBlue.Text = "&蓝色\tCtrl+2";
            this.miHighlightBlue.Click += new System.EventHandler(this.OnMarkClick);
            // 
            // miHighlightGold
            // 
            this.miHighlightGold.Index = 3;
            this.miHighlightGold.Text = "&金色\tCtrl+3";
            this.miHighlightGold.Click += new System.EventHandler(this.OnMarkClick);
            // 
            // miHighlightGreen
            // 
            this.miHighlightGreen.Index = 4;
            this.miHighlightGreen.Text = "&绿色\tCtrl+4";
            this.miHighlightGreen.Click += new System.EventHandler(this.OnMarkClick);
            // 
            // miHighlightOrange
            // 
            this.miHighlightOrange.Index = 5;
            this.miHighlightOrange.Text = "&橙色\tCtrl+5";
            this.miHighlightOrange.Click += new System.EventHandler(this.OnMarkClick);
            // 
            // miHighlightPurple
            // 
            this.miHighlightPurple.Index = 6;
            this.miHighlightPurple.Text = "&紫色\tCtrl+6";
            this.miHighlightPurple.Click += new System.EventHandler(this.OnMarkClick);
            // 
            // MarkSeparator
            // 
            this.MarkSeparator.Index = 7;
            this.MarkSeparator.Text = "-";
            // 
            // miHighlightNone
            // 
            this.miHighlightNone.Index = 8;
            this.miHighlightNone.Text = "&取消标记\tCtrl+0";
            this.miHighlightNone.Click += new System.EventHandler(this.OnMarkClick);
            // 
            // UnlockEditMenuItem
            // 
            this.UnlockEditMenuItem.Index = 7;
            this.UnlockEditMenuItem.Text = "&解锁编辑\tF2";
            this.UnlockEditMenuItem.Click += new System.EventHandler(this.UnlockEditMenuItem_Click);
            // 
            // EditSeparator2
            // 
            this.EditSeparator2.Index = 8;
            this.EditSeparator2.Text = "-";
            // 
            // FindSessionMenuItem
            // 
            this.FindSessionMenuItem.Index = 9;
            this.FindSessionMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlF;
            this.FindSessionMenuItem.Text = "&查找会话";
            this.FindSessionMenuItem.Click += new System.EventHandler(this.FindSessionMenuItem_Click);
            // 
            // mnuRules
            // 
            this.mnuRules.Index = 2;
            this.mnuRules.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miManipulateIgnoreImages,
            this.miRulesIgnoreConnects,
            this.RulesSeparator1,
            this.AutoBreakpointsMenu,
            this.CustomRulesMenuItem,
            this.RulesSeparator2,
            this.miManipulateRequireProxyAuth,
            this.miManipulateGZIP,
            this.miRulesRemoveEncoding});
            this.mnuRules.Text = "&规则";
            // 
            // miManipulateIgnoreImages
            // 
            this.miManipulateIgnoreImages.Index = 0;
            this.miManipulateIgnoreImages.Text = "&隐藏图像请求";
            this.miManipulateIgnoreImages.Click += new System.EventHandler(this.miManipulateIgnoreImages_Click);
            // 
            // miRulesIgnoreConnects
            // 
            this.miRulesIgnoreConnects.Index = 1;
            this.miRulesIgnoreConnects.Text = "&隐藏连接";
            this.miRulesIgnoreConnects.Click += new System.EventHandler(this.miRulesIgnoreConnects_Click);
            // 
            // RulesSeparator1
            // 
            this.RulesSeparator1.Index = 2;
            this.RulesSeparator1.Text = "-";
            // 
            // AutoBreakpointsMenu
            // 
            this.AutoBreakpointsMenu.Index = 3;
            this.AutoBreakpointsMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miRulesBreakAtRequest,
            this.miRulesBreakAtResponse,
            this.AutoBreakpointsDisabledMenuItem,
            this.AutoBreakpointsSeparator,
            this.IgnoreImagesMenuItem});
            this.AutoBreakpointsMenu.Text = "&自动断点";
            // 
            // miRulesBreakAtRequest
            // 
            this.miRulesBreakAtRequest.Index = 0;
            this.miRulesBreakAtRequest.RadioCheck = true;
            this.miRulesBreakAtRequest.Shortcut = System.Windows.Forms.Shortcut.F11;
            this.miRulesBreakAtRequest.Text = "&之前请求";
            this.miRulesBreakAtRequest.Click += new System.EventHandler(this.OnBreakpointModeClick);
            // 
            // miRulesBreakAtResponse
            // 
            this.miRulesBreakAtResponse.Index = 1;
            this.miRulesBreakAtResponse.RadioCheck = true;
            this.miRulesBreakAtResponse.Shortcut = System.Windows.Forms.Shortcut.AltF11;
            this.miRulesBreakAtResponse.Text = "&之后请求";
            this.miRulesBreakAtResponse.Click += new System.EventHandler(this.OnBreakpointModeClick);
            // 
            // AutoBreakpointsDisabledMenuItem
            // 
            this.AutoBreakpointsDisabledMenuItem.Checked = true;
            this.AutoBreakpointsDisabledMenuItem.Index = 2;
            this.AutoBreakpointsDisabledMenuItem.RadioCheck = true;
            this.AutoBreakpointsDisabledMenuItem.Shortcut = System.Windows.Forms.Shortcut.ShiftF11;
            this.AutoBreakpointsDisabledMenuItem.Text = "&禁用";
            this.AutoBreakpointsDisabledMenuItem.Click += new System.EventHandler(this.OnBreakpointModeClick);
            // 
            // AutoBreakpointsSeparator
            // 
            this.AutoBreakpointsSeparator.Index = 3;
            this.AutoBreakpointsSeparator.Text = "-";
            // 
            // IgnoreImagesMenuItem
            // 
            this.IgnoreImagesMenuItem.Checked = true;
            this.IgnoreImagesMenuItem.Index = 4;
            this.IgnoreImagesMenuItem.Text = "&忽略图像";
            this.IgnoreImagesMenuItem.Click += new System.EventHandler(this.IgnoreImagesMenuItem_Click);
            // 
            // CustomRulesMenuItem
            // 
            this.CustomRulesMenuItem.Index = 4;
            this.CustomRulesMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlR;
            this.CustomRulesMenuItem.Text = "&自定义规则";
            this.CustomRulesMenuItem.Click += new System.EventHandler(this.CustomRulesMenuItem_Click);
            // 
            // RulesSeparator2
            // 
            this.RulesSeparator2.Index = 5;
            this.RulesSeparator2.Text = "-";
            // 
            // miManipulateRequireProxyAuth
            // 
            this.miManipulateRequireProxyAuth.Index = 6;
            this.miManipulateRequireProxyAuth.Text = "&需要代理身份验证";
            this.miManipulateRequireProxyAuth.Click += new System.EventHandler(this.miManipulateRequireProxyAuth_Click);
            // 
            // miManipulateGZIP
            // 
            this.miManipulateGZIP.Index = 7;
            this.miManipulateGZIP.Text = "&应用GZIP编码";
            this.miManipulateGZIP.Click += new System.EventHandler(this.miManipulateGZIP_Click);
            // 
            // miRulesRemoveEncoding
            // 
            this.miRulesRemoveEncoding.Index = 8;
            this.miRulesRemoveEncoding.Text = "&移除所有编码";
            this.miRulesRemoveEncoding.Click += new System.EventHandler(this.miRulesRemoveEncoding_Click);
            // 
            // mnuTools
            // 
            this.mnuTools.Index = 3;
            this.mnuTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.OptionsMenuItem,
            this.WinInetOptionsMenuItem,
            this.ToolsSeparator1,
            this.ClearWinInetCacheMenuItem,
            this.ClearWinInetCookiesMenuItem,
            this.ToolsSeparator2,
            this.TextWizardMenuItem,
            this.CompareTextMenuItem,
            this.ToolsSeparator3});
            this.mnuTools.Text = "&工具";
            this.mnuTools.Popup += new System.EventHandler(this.mnuTools_Popup);
            // 
            // OptionsMenuItem
            // 
            this.OptionsMenuItem.Index = 0;
            this.OptionsMenuItem.Text = "&选项";
            this.OptionsMenuItem.Click += new System.EventHandler(this.OptionsMenuItem_Click);
            // 
            // WinInetOptionsMenuItem
            // 
            this.WinInetOptionsMenuItem.Index = 1;
            this.WinInetOptionsMenuItem.Text = "&WinINET选项.";
            this.WinInetOptionsMenuItem.Click += new System.EventHandler(this.WinInetOptionsMenuItem_Click);
            // 
            // ToolsSeparator1
            // 
            this.ToolsSeparator1.Index = 2;
            this.ToolsSeparator1.Text = "-";
            // 
            // ClearWinInetCacheMenuItem
            // 
            this.ClearWinInetCacheMenuItem.Index = 3;
            this.ClearWinInetCacheMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftX;
            this.ClearWinInetCacheMenuItem.Text = "&清理WinINET缓存";
            this.ClearWinInetCacheMenuItem.Click += new System.EventHandler(this.ClearWinInetCacheMenuItem_Click);
            // 
            // ClearWinInetCookiesMenuItem
            // 
            this.ClearWinInetCookiesMenuItem.Index = 4;
            this.ClearWinInetCookiesMenuItem.Text = "清理WinINET Coo&kies";
            this.ClearWinInetCookiesMenuItem.Click += new System.EventHandler(this.ClearWinInetCookiesMenuItem_Click);
            // 
            // ToolsSeparator2
            // 
            this.ToolsSeparator2.Index = 5;
            this.ToolsSeparator2.Text = "-";
            // 
            // TextWizardMenuItem
            // 
            this.TextWizardMenuItem.Index = 6;
            this.TextWizardMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlE;
            this.TextWizardMenuItem.Text = "&文本向导";
            this.TextWizardMenuItem.Click += new System.EventHandler(this.TextWizardMenuItem_Click);
            // 
            // CompareTextMenuItem
            // 
            this.CompareTextMenuItem.Index = 7;
            this.CompareTextMenuItem.Text = "&比较文本\tCtrl+W";
            this.CompareTextMenuItem.Click += new System.EventHandler(this.OnCompareClick);
            // 
            // ToolsSeparator3
            // 
            this.ToolsSeparator3.Index = 8;
            this.ToolsSeparator3.Text = "-";
            // 
            // ViewMenu
            // 
            this.ViewMenu.Index = 4;
            this.ViewMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.ShowToolbarMenuItem,
            this.ViewSeparator1,
            this.miViewDefault,
            this.miViewStacked,
            this.miViewWide,
            this.ViewSeparator2,
            this.TabsMenuItem,
            this.StatisticsMenuItem,
            this.InspectorMenuItem,
            this.ComposerMenuItem,
            this.ViewSeparator3,
            this.MinimizeToTrayMenuItem,
            this.AlwaysOnTopMenuItem,
            this.ViewSeparator4,
            this.SessionListFormatMenuItem,
            this.AutoScrollSessionListMenuItem,
            this.RefreshMenuItem});
            this.ViewMenu.Text = "&视图";
            // 
            // ShowToolbarMenuItem
            // 
            this.ShowToolbarMenuItem.Checked = true;
            this.ShowToolbarMenuItem.Index = 0;
            this.ShowToolbarMenuItem.Text = "&显示工具栏";
            this.ShowToolbarMenuItem.Click += new System.EventHandler(this.ShowToolbarMenuItem_Click);
            // 
            // ViewSeparator1
            // 
            this.ViewSeparator1.Index = 1;
            this.ViewSeparator1.Text = "-";
            // 
            // miViewDefault
            // 
            this.miViewDefault.Checked = true;
            this.miViewDefault.Index = 2;
            this.miViewDefault.RadioCheck = true;
            this.miViewDefault.Text = "&默认布局";
            this.miViewDefault.Click += new System.EventHandler(this.OnViewLayoutClick);
            // 
            // miViewStacked
            // 
            this.miViewStacked.Index = 3;
            this.miViewStacked.RadioCheck = true;
            this.miViewStacked.Text = "&堆叠布局";
            this.miViewStacked.Click += new System.EventHandler(this.OnViewLayoutClick);
            // 
            // miViewWide
            // 
            this.miViewWide.Index = 4;
            this.miViewWide.RadioCheck = true;
            this.miViewWide.Text = "&宽松布局";
            this.miViewWide.Click += new System.EventHandler(this.OnViewLayoutClick);
            // 
            // ViewSeparator2
            // 
            this.ViewSeparator2.Index = 5;
            this.ViewSeparator2.Text = "-";
            // 
            // TabsMenuItem
            // 
            this.TabsMenuItem.Index = 6;
            this.TabsMenuItem.Text = "&标签页";
            // 
            // StatisticsMenuItem
            // 
            this.StatisticsMenuItem.Index = 7;
            this.StatisticsMenuItem.Shortcut = System.Windows.Forms.Shortcut.F7;
            this.StatisticsMenuItem.Text = "&统计";
            this.StatisticsMenuItem.Click += new System.EventHandler(this.StatisticsMenuItem_Click);
            // 
            // InspectorMenuItem
            // 
            this.InspectorMenuItem.Index = 8;
            this.InspectorMenuItem.Shortcut = System.Windows.Forms.Shortcut.F8;
            this.InspectorMenuItem.Text = "&检查器";
            this.InspectorMenuItem.Click += new System.EventHandler(this.InspectorMenuItem_Click);
            // 
            // ComposerMenuItem
            // 
            this.ComposerMenuItem.Index = 9;
            this.ComposerMenuItem.Shortcut = System.Windows.Forms.Shortcut.F9;
            this.ComposerMenuItem.Text = "&组合器";
            this.ComposerMenuItem.Click += new System.EventHandler(this.ComposerMenuItem_Click);
            // 
            // ViewSeparator3
            // 
            this.ViewSeparator3.Index = 10;
            this.ViewSeparator3.Text = "-";
            // 
            // MinimizeToTrayMenuItem
            // 
            this.MinimizeToTrayMenuItem.Index = 11;
            this.MinimizeToTrayMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlM;
            this.MinimizeToTrayMenuItem.Text = "&最小化到托盘";
            this.MinimizeToTrayMenuItem.Click += new System.EventHandler(this.MinimizeToTrayMenuItem_Click);
            // 
            // AlwaysOnTopMenuItem
            // 
            this.AlwaysOnTopMenuItem.Index = 12;
            this.AlwaysOnTopMenuItem.Text = "&窗口置顶";
            this.AlwaysOnTopMenuItem.Click += new System.EventHandler(this.AlwaysOnTopMenuItem_Click);
            // 
            // ViewSeparator4
            // 
            this.ViewSeparator4.Index = 13;
            this.ViewSeparator4.Text = "-";
            // 
            // SessionListFormatMenuItem
            // 
            this.SessionListFormatMenuItem.Index = 14;
            this.SessionListFormatMenuItem.Shortcut = System.Windows.Forms.Shortcut.F6;
            this.SessionListFormatMenuItem.Text = "&会话列表格式";
            this.SessionListFormatMenuItem.Click += new System.EventHandler(this.SessionListFormatMenuItem_Click);
            // 
            // AutoScrollSessionListMenuItem
            // 
            this.AutoScrollSessionListMenuItem.Checked = true;
            this.AutoScrollSessionListMenuItem.Index = 15;
            this.AutoScrollSessionListMenuItem.Text = "&自动滚动会话列表";
            this.AutoScrollSessionListMenuItem.Click += new System.EventHandler(this.AutoScrollSessionListMenuItem_Click);
            // 
            // RefreshMenuItem
            // 
            this.RefreshMenuItem.Index = 16;
            this.RefreshMenuItem.Shortcut = System.Windows.Forms.Shortcut.F5;
            this.RefreshMenuItem.Text = "&刷新";
            this.RefreshMenuItem.Click += new System.EventHandler(this.RefreshMenuItem_Click);
            // 
            // HelpMenu
            // 
            this.HelpMenu.Index = 5;
            this.HelpMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.WelcomeMenuItem,
            this.HelpMenuItem,
            this.GetFiddlerBookMenuItem,
            this.ForumMenuItem,
            this.HelpSeparator1,
            this.HttpReferenceMenuItem,
            this.HelpSeparator2,
            this.TroubleshootingMenuItem,
            this.GetPrioritySupportMenuItem,
            this.CheckForUpdatesMenuItem,
            this.SendFeedbackMenuItem,
            this.HelpSeparator3,
            this.AboutMenuItem});
            this.HelpMenu.Text = "&帮助";
            // 
            // WelcomeMenuItem
            // 
            this.WelcomeMenuItem.Text = "&欢迎窗口";
            this.WelcomeMenuItem.Click += new System.EventHandler(this.WelcomeMenuItem_Click);
            // 
            // HelpMenuItem
            // 
            this.HelpMenuItem.Shortcut = System.Windows.Forms.Shortcut.F1;
            this.HelpMenuItem.Text = "&帮助";
            this.HelpMenuItem.Click += new System.EventHandler(this.HelpMenuItem_Click);
            // 
            // GetFiddlerBookMenuItem
            // 
            this.GetFiddlerBookMenuItem.Text = "&获取Fiddler书籍";
            this.GetFiddlerBookMenuItem.Click += new System.EventHandler(this.GetFiddlerBookMenuItem_Click);
            // 
            // ForumMenuItem
            // 
            this.ForumMenuItem.Text = "&论坛";
            this.ForumMenuItem.Click += new System.EventHandler(this.ForumMenuItem_Click);
            // 
            // HelpSeparator1
            // 
            this.HelpSeparator1.Text = "-";
            // 
            // HttpReferenceMenuItem
            // 
            this.HttpReferenceMenuItem.Text = "HTTP &引用";
            this.HttpReferenceMenuItem.Click += new System.EventHandler(this.HttpReferenceMenuItem_Click);
            // 
            // HelpSeparator2
            // 
            this.HelpSeparator2.Text = "-";
            // 
            // TroubleshootingMenuItem
            // 
            this.TroubleshootingMenuItem.Text = "&疑难解答";
            this.TroubleshootingMenuItem.Click += new System.EventHandler(this.TroubleshootingMenuItem_Click);
            // 
            // GetPrioritySupportMenuItem
            // 
            this.GetPrioritySupportMenuItem.Text = "&得到优先支持";
            this.GetPrioritySupportMenuItem.Click += new System.EventHandler(this.GetPrioritySupportMenuItem_Click);
            // 
            // CheckForUpdatesMenuItem
            // 
            this.CheckForUpdatesMenuItem.Text = "&检查更新";
            this.CheckForUpdatesMenuItem.Click += new System.EventHandler(this.CheckForUpdatesMenuItem_Click);
            // 
            // SendFeedbackMenuItem
            // 
            this.SendFeedbackMenuItem.Text = "&发送反馈";
            this.SendFeedbackMenuItem.Click += new System.EventHandler(this.SendFeedbackMenuItem_Click);
            // 
            // HelpSeparator3
            // 
            this.HelpSeparator3.Text = "-";
            // 
            // AboutMenuItem
            // 
            this.AboutMenuItem.Text = "&关于";
            this.AboutMenuItem.Click += new System.EventHandler(this.AboutMenuItem_Click);
            // 
            // mnuSessionContext
            // 
            this.mnuSessionContext.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miAutoScroll,
            this.SessionContextSeparator1,
            this.miSessionCopy,
            this.miSessionSave,
            this.miSessionRemoveAll,
            this.miSessionHideMenu,
            this.SessionContextSeparator2,
            this.miSessionComment,
            this.miSessionColumnFilter,
            this.miSessionMarkMenu,
            this.miSessionReplay,
            this.miSessionSelect,
            this.miSessionCompare,
            this.miSessionCometPeek,
            this.miSessionAbort,
            this.miSessionCloneResponse,
            this.miSessionUnlock,
            this.SessionContextSeparator3,
            this.miSessionInspect,
            this.miSessionProperties});
            this.mnuSessionContext.Popup += new System.EventHandler(this.mnuSessionContext_Popup);
            // 
            // miAutoScroll
            // 
            this.miAutoScroll.Checked = true;
            this.miAutoScroll.Index = 0;
            this.miAutoScroll.Text = "自动滚动会话列表";
            this.miAutoScroll.Click += new System.EventHandler(this.miAutoScroll_Click);
            // 
            // SessionContextSeparator1
            // 
            this.SessionContextSeparator1.Index = 1;
            this.SessionContextSeparator1.Text = "-";
            // 
            // miSessionCopy
            // 
            this.miSessionCopy.Index = 2;
            this.miSessionCopy.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.CopyUrlOnlyMenuItem,
            this.CopyColumnsMenuItem,
            this.CopyBriefSummaryContextMenuItem,
            this.CopySeparator1,
            this.CopyHeadersContextMenuItem,
            this.CopySeparator2,
            this.CopySessionContextMenuItem,
            this.CopyResponseUriMenuItem,
            this.CopyFullSummaryContextMenuItem});
            this.miSessionCopy.Text = "&复制";
            // 
            // CopyUrlOnlyMenuItem
            // 
            this.CopyUrlOnlyMenuItem.Index = 0;
            this.CopyUrlOnlyMenuItem.Text = "仅 &Url\tCtrl+U";
            this.CopyUrlOnlyMenuItem.Click += new System.EventHandler(this.OnCopyUrlClick);
            // 
            // CopyColumnsMenuItem
            // 
            this.CopyColumnsMenuItem.Index = 1;
            this.CopyColumnsMenuItem.Text = "&列";
            this.CopyColumnsMenuItem.Click += new System.EventHandler(this.miSessionCopyColumn_Click);
            // 
            // CopyBriefSummaryContextMenuItem
            // 
            this.CopyBriefSummaryContextMenuItem.Index = 2;
            this.CopyBriefSummaryContextMenuItem.Text = "&简洁摘要\tCtrl+Shift+T";
            this.CopyBriefSummaryContextMenuItem.Click += new System.EventHandler(this.OnCopyHeadlinesClick);
            // 
            // CopySeparator1
            // 
            this.CopySeparator1.Index = 3;
            this.CopySeparator1.Text = "-";
            // 
            // CopyHeadersContextMenuItem
            // 
            this.CopyHeadersContextMenuItem.DefaultItem = true;
            this.CopyHeadersContextMenuItem.Index = 4;
            this.CopyHeadersContextMenuItem.Text = "&仅标头\tCtrl+Shift+C";
            this.CopyHeadersContextMenuItem.Click += new System.EventHandler(this.OnCopyHeadersClick);
            // 
            // CopySeparator2
            // 
            this.CopySeparator2.Index = 5;
            this.CopySeparator2.Text = "-";
            // 
            // CopySessionContextMenuItem
            // 
            this.CopySessionContextMenuItem.Index = 6;
            this.CopySessionContextMenuItem.Text = "&会话\tCtrl+Shift+S";
            this.CopySessionContextMenuItem.Click += new System.EventHandler(this.OnCopyClick);
            // 
            // CopyResponseUriMenuItem
            // 
            this.CopyResponseUriMenuItem.Index = 7;
            this.CopyResponseUriMenuItem.Text = "响应数据&URI";
            this.CopyResponseUriMenuItem.Click += new System.EventHandler(this.miSessionCopyDataUri_Click);
            // 
            // CopyFullSummaryContextMenuItem
            // 
            this.CopyFullSummaryContextMenuItem.Index = 8;
            this.CopyFullSummaryContextMenuItem.Text = "&全部摘要\tCtrl+C";
            this.CopyFullSummaryContextMenuItem.Click += new System.EventHandler(this.OnCopySummaryClick);
            // 
            // miSessionSave
            // 
            this.miSessionSave.Index = 3;
            this.miSessionSave.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.SaveSelectedSessionMenu,
            this.SaveSeparator2,
            this.SaveRequestsContextMenu,
            this.SaveResponsesContextMenu,
            this.SaveAndOpenLocalFileMenuItem});
            this.miSessionSave.Text = "&保存";
            // 
            // SaveSelectedSessionMenu
            // 
            this.SaveSelectedSessionMenu.Index = 0;
            this.SaveSelectedSessionMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.SaveSelectedZipMenuItem,
            this.miSessionSaveAs,
            this.SaveSelectedSeparator2,
            this.miSessionDelete});
            this.SaveSelectedSessionMenu.Text = "&选中会话";
            // 
            // SaveSelectedZipMenuItem
            // 
            this.SaveSelectedZipMenuItem.DefaultItem = true;
            this.SaveSelectedZipMenuItem.Index = 0;
            this.SaveSelectedZipMenuItem.Text = "&存档在ZIP";
            this.SaveSelectedZipMenuItem.Click += new System.EventHandler(this.OnSaveSessionsToZipClick);
            // 
            // miSessionSaveAs
            // 
            this.miSessionSaveAs.Index = 1;
            this.miSessionSaveAs.Text = "到文本...";
            this.miSessionSaveAs.Click += new System.EventHandler(this.OnSaveSessionsClick);
            // 
            // SaveSelectedSeparator2
            // 
            this.SaveSelectedSeparator2.Index = 2;
            this.SaveSelectedSeparator2.Text = "-";
            // 
            // miSessionDelete
            // 
            this.miSessionDelete.Index = 3;
            this.miSessionDelete.Text = "到文本(&仅标头)...";
            this.miSessionDelete.Click += new System.EventHandler(this.OnSaveHeadersClick);
            // 
            // SaveSeparator2
            // 
            this.SaveSeparator2.Index = 1;
            this.SaveSeparator2.Text = "-";
            // 
            // SaveRequestsContextMenu
            // 
            this.SaveRequestsContextMenu.Index = 2;
            this.SaveRequestsContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.SaveAllRequestsContextMenuItem,
            this.miSessionRemove});
            this.SaveRequestsContextMenu.Text = "&请求";
            // 
            // SaveAllRequestsContextMenuItem
            // 
            this.SaveAllRequestsContextMenuItem.DefaultItem = true;
            this.SaveAllRequestsContextMenuItem.Index = 0;
            this.SaveAllRequestsContextMenuItem.Text = "&全部请求";
            this.SaveAllRequestsContextMenuItem.Click += new System.EventHandler(this.OnSaveRequestsClick);
            // 
            // miSessionRemove
            // 
            this.miSessionRemove.Index = 1;
            this.miSessionRemove.Text = "&请求主体";
            this.miSessionRemove.Click += new System.EventHandler(this.OnSaveRequestBodyClick);
            // 
            // SaveResponsesContextMenu
            // 
            this.SaveResponsesContextMenu.Index = 3;
            this.SaveResponsesContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.SaveAllResponsesContextMenuItem,
            this.miSessionResume});
            this.SaveResponsesContextMenu.Text = "&响应";
            // 
            // SaveAllResponsesContextMenuItem
            // 
            this.SaveAllResponsesContextMenuItem.Index = 0;
            this.SaveAllResponsesContextMenuItem.Text = "&全部响应";
            this.SaveAllResponsesContextMenuItem.Click += new System.EventHandler(this.OnSaveResponsesClick);
            // 
            // miSessionResume
            // 
            this.miSessionResume.DefaultItem = true;
            this.miSessionResume.Index = 1;
            this.miSessionResume.Text = "&响应主体";
            this.miSessionResume.Click += new System.EventHandler(this.OnSaveResponseBodyClick);
            // 
            // SaveAndOpenLocalFileMenuItem
            // 
            this.SaveAndOpenLocalFileMenuItem.Index = 4;
            this.SaveAndOpenLocalFileMenuItem.Text = "...并打开为本地&文件";
            this.SaveAndOpenLocalFileMenuItem.Click += new System.EventHandler(this.OnSaveAndOpenResponseClick);
            // 
            // miSessionRemoveAll
            // 
            this.miSessionRemoveAll.Index = 4;
            this.miSessionRemoveAll.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miSessionCopyUrl,
            this.miSessionSaveAll,
            this.RemoveAllContextMenuItem});
            this.miSessionRemoveAll.Text = "&移除";
            // 
            // miSessionCopyUrl
            // 
            this.miSessionCopyUrl.Index = 0;
            this.miSessionCopyUrl.Text = "&选择会话\tDel";
            this.miSessionCopyUrl.Click += new System.EventHandler(this.OnRemoveSelectedClick);
            // 
            // miSessionSaveAll
            // 
            this.miSessionSaveAll.Index = 1;
            this.miSessionSaveAll.Text = "&取消选择会话\tShift+Del";
            this.miSessionSaveAll.Click += new System.EventHandler(this.OnRemoveUnselectedClick);
            // 
            // RemoveAllContextMenuItem
            // 
            this.RemoveAllContextMenuItem.Index = 2;
            this.RemoveAllContextMenuItem.Text = "&所有会话\tCtrl+X";
            this.RemoveAllContextMenuItem.Click += new System.EventHandler(this.OnRemoveAllClick);
            // 
            // miSessionHideMenu
            // 
            this.miSessionHideMenu.Index = 5;
            this.miSessionHideMenu.Text = "&立即过滤";
            this.miSessionHideMenu.Popup += new System.EventHandler(this.miSessionHideMenu_Popup);
            // 
            // SessionContextSeparator2
            // 
            this.SessionContextSeparator2.Index = 6;
            this.SessionContextSeparator2.Text = "-";
            // 
            // miSessionComment
            // 
            this.miSessionComment.Index = 7;
            this.miSessionComment.Text = "描述/注释&t...\tM";
            this.miSessionComment.Click += new System.EventHandler(this.miSessionComment_Click);
            // 
            // miSessionColumnFilter
            // 
            this.miSessionColumnFilter.Index = 8;
            this.miSessionColumnFilter.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.AverageMenuItem});
            this.miSessionColumnFilter.Text = "&运算";
            this.miSessionColumnFilter.Visible = false;
            // 
            // AverageMenuItem
            // 
            this.AverageMenuItem.Index = 0;
            this.AverageMenuItem.Text = "&求平均值";
            this.AverageMenuItem.Click += new System.EventHandler(this.AverageMenuItem_Click);
            // 
            // miSessionMarkMenu
            // 
            this.miSessionMarkMenu.Index = 9;
            this.miSessionMarkMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.ContextMarkStrikethroughMenuItem,
            this.miMarkRed,
            this.miMarkBlue,
            this.miMarkGold,
            this.miMarkGreen,
            this.miMarkOrange,
            this.miMarkPurple,
            this.ContextMarkSeparator,
            this.miMarkNone});
            this.miSessionMarkMenu.Text = "&标记";
            // 
            // ContextMarkStrikethroughMenuItem
            // 
            this.ContextMarkStrikethroughMenuItem.Index = 0;
            this.ContextMarkStrikethroughMenuItem.Text = "删除线\tMinus";
            this.ContextMarkStrikethroughMenuItem.Click += new System.EventHandler(this.ContextMarkStrikethroughMenuItem_Click);
            // 
            // miMarkRed
            // 
            this.miMarkRed.Index = 1;
            this.miMarkRed.Text = "&红色\tCtrl+1";
            this.miMarkRed.Click += new System.EventHandler(this.OnMarkClick);
            // 
            // miMarkBlue
            // 
            this.miMarkBlue.Index = 2;
            this.miMarkBlue.Text = "&蓝色\tCtrl+2";
            this.miMarkBlue.Click += new System.EventHandler(this.OnMarkClick);
            // 
            // miMarkGold
            // 
            this.miMarkGold.Index = 3;
            this.miMarkGold.Text = "&金色\tCtrl+3";
            this.miMarkGold.Click += new System.EventHandler(this.OnMarkClick);
            // 
            // miMarkGreen
            // 
            this.miMarkGreen.Index = 4;
            this.miMarkGreen.Text = "&绿色\tCtrl+4";
            this.miMarkGreen.Click += new System.EventHandler(this.OnMarkClick);
            // 
            // miMarkOrange
            // 
            this.miMarkOrange.Index = 5;
            this.miMarkOrange.Text = "&橙色\tCtrl+5";
            this.miMarkOrange.Click += new System.EventHandler(this.OnMarkClick);
            // 
            // miMarkPurple
            // 
            this.miMarkPurple.Index = 6;
            this.miMarkPurple.Text = "&紫色\tCtrl+6";
            this.miMarkPurple.Click += new System.EventHandler(this.OnMarkClick);
            // 
            // ContextMarkSeparator
            // 
            this.ContextMarkSeparator.Index = 7;
            this.ContextMarkSeparator.Text = "-";
            // 
            // miMarkNone
            // 
            this.miMarkNone.Index = 8;
            this.miMarkNone.Text = "&取消标记\tCtrl+0";
            this.miMarkNone.Click += new System.EventHandler(this.OnMarkClick);
            // 
            // miSessionReplay
            // 
            this.miSessionReplay.Index = 10;
            this.miSessionReplay.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.ReplayRequestMenuItem,
            this.ReplayUnconditionalMenuItem,
            this.ReplayAndEditMenuItem,
            this.ReissueAndVerifyMenuItem,
            this.ReplaySequentialMenuItem,
            this.ReplayFromComposerMenuItem,
            this.ReplaySeparator,
            this.RevisitInIEMenuItem});
            this.miSessionReplay.Text = "数据重放";
            // 
            // ReplayRequestMenuItem
            // 
            this.ReplayRequestMenuItem.Index = 0;
            this.ReplayRequestMenuItem.Text = "&重放请求\tR";
            this.ReplayRequestMenuItem.Click += new System.EventHandler(this.OnReissueSelectedClick);
            // 
            // ReplayUnconditionalMenuItem
            // 
            this.ReplayUnconditionalMenuItem.Index = 1;
            this.ReplayUnconditionalMenuItem.Text = "&无条件重放\tU";
            this.ReplayUnconditionalMenuItem.Click += new System.EventHandler(this.OnUnconditionalReissueClick);
            // 
            // ReplayAndEditMenuItem
            // 
            this.ReplayAndEditMenuItem.Index = 2;
            this.ReplayAndEditMenuItem.Text = "&重放并编辑\tE";
            this.ReplayAndEditMenuItem.Click += new System.EventHandler(this.OnReissueBreakClick);
            // 
            // ReissueAndVerifyMenuItem
            // 
            this.ReissueAndVerifyMenuItem.Index = 3;
            this.ReissueAndVerifyMenuItem.Text = "&重新签发并验证\tV";
            this.ReissueAndVerifyMenuItem.Click += new System.EventHandler(this.OnReissueSessionsClick);
            // 
            // ReplaySequentialMenuItem
            // 
            this.ReplaySequentialMenuItem.Index = 4;
            this.ReplaySequentialMenuItem.Text = "依次重放\tS";
            this.ReplaySequentialMenuItem.Click += new System.EventHandler(this.ReplaySequentialMenuItem_Click);
            // 
            // ReplayFromComposerMenuItem
            // 
            this.ReplayFromComposerMenuItem.Index = 5;
            this.ReplayFromComposerMenuItem.Text = "&从组合器重放";
            this.ReplayFromComposerMenuItem.Click += new System.EventHandler(this.OnComposeByCloningClick);
            // 
            // ReplaySeparator
            // 
            this.ReplaySeparator.Index = 6;
            this.ReplaySeparator.Text = "-";
            // 
            // RevisitInIEMenuItem
            // 
            this.RevisitInIEMenuItem.Index = 7;
            this.RevisitInIEMenuItem.Text = "在&IE中重新访问";
            this.RevisitInIEMenuItem.Click += new System.EventHandler(this.miSessionRevisit_Click);
            // 
            // miSessionSelect
            // 
            this.miSessionSelect.Index = 11;
            this.miSessionSelect.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.SelectParentMenuItem,
            this.SelectChildMenuItem,
            this.SelectDuplicateMenuItem,
            this.SelectMatchingValueMenuItem});
            this.miSessionSelect.Text = "&选择";
            // 
            // SelectParentMenuItem
            // 
            this.SelectParentMenuItem.Index = 0;
            this.SelectParentMenuItem.Text = "&父请求\tP";
            this.SelectParentMenuItem.Click += new System.EventHandler(this.OnSelectParentClick);
            // 
            // SelectChildMenuItem
            // 
            this.SelectChildMenuItem.Index = 1;
            this.SelectChildMenuItem.Text = "&子请求\tC";
            this.SelectChildMenuItem.Click += new System.EventHandler(this.OnSelectChildrenClick);
            // 
            // SelectDuplicateMenuItem
            // 
            this.SelectDuplicateMenuItem.Index = 2;
            this.SelectDuplicateMenuItem.Text = "&重复请求\tD";
            this.SelectDuplicateMenuItem.Click += new System.EventHandler(this.OnSelectDuplicatesClick);
            // 
            // SelectMatchingValueMenuItem
            // 
            this.SelectMatchingValueMenuItem.Index = 3;
            this.SelectMatchingValueMenuItem.Text = "匹配值\tAlt+Click";
            this.SelectMatchingValueMenuItem.Click += new System.EventHandler(this.OnSelectMatchingColumnClick);
            // 
            // miSessionCompare
            // 
            this.miSessionCompare.Index = 12;
            this.miSessionCompare.Text = "&比较\tCtrl+W";
            this.miSessionCompare.Click += new System.EventHandler(this.OnCompareClick);
            // 
            // miSessionCometPeek
            // 
            this.miSessionCometPeek.Index = 13;
            this.miSessionCometPeek.Text = "COMETPeek(慧眼)";
            this.miSessionCometPeek.Click += new System.EventHandler(this.miSessionCometPeek_Click);
            // 
            // miSessionAbort
            // 
            this.miSessionAbort.Index = 14;
            this.miSessionAbort.Text = "终止会话";
            this.miSessionAbort.Click += new System.EventHandler(this.miSessionAbort_Click);
            // 
            // miSessionCloneResponse
            // 
            this.miSessionCloneResponse.Index = 15;
            this.miSessionCloneResponse.Text = "&克隆响应";
            this.miSessionCloneResponse.Click += new System.EventHandler(this.miSessionCloneResponse_Click);
            // 
            // miSessionUnlock
            // 
            this.miSessionUnlock.Index = 16;
            this.miSessionUnlock.Text = "&解锁编辑\tF2";
            this.miSessionUnlock.Click += new System.EventHandler(this.miSessionUnlock_Click);
            // 
            // SessionContextSeparator3
            // 
            this.SessionContextSeparator3.Index = 17;
            this.SessionContextSeparator3.Text = "-";
            // 
            // miSessionInspect
            // 
            this.miSessionInspect.Index = 18;
            this.miSessionInspect.Text = "&在新窗口检查\tShift+Enter";
            this.miSessionInspect.Click += new System.EventHandler(this.miSessionInspect_Click);
            // 
            // miSessionProperties
            // 
            this.miSessionProperties.Index = 19;
            this.miSessionProperties.Text = "&属性\tAlt+Enter";
            this.miSessionProperties.Click += new System.EventHandler(this.miSessionProperties_Click);
            // 
            // imglSessionIcons
            // 
            this.imglSessionIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imglSessionIcons.ImageStream")));
            this.imglSessionIcons.TransparentColor = System.Drawing.Color.Magenta;
            this.imglSessionIcons.Images.SetKeyName(0, "Send");
            this.imglSessionIcons.Images.SetKeyName(1, "SendBP");
            this.imglSessionIcons.Images.SetKeyName(2, "Receive");
            this.imglSessionIcons.Images.SetKeyName(3, "ReceiveBP");
            this.imglSessionIcons.Images.SetKeyName(4, "Doc");
            this.imglSessionIcons.Images.SetKeyName(5, "Image");
            this.imglSessionIcons.Images.SetKeyName(6, "Script");
            this.imglSessionIcons.Images.SetKeyName(7, "XML");
            this.imglSessionIcons.Images.SetKeyName(8, "HTML");
            this.imglSessionIcons.Images.SetKeyName(9, "CSS");
            this.imglSessionIcons.Images.SetKeyName(10, "Redir");
            this.imglSessionIcons.Images.SetKeyName(11, "Cache");
            this.imglSessionIcons.Images.SetKeyName(12, "Error");
            this.imglSessionIcons.Images.SetKeyName(13, "Secure");
            this.imglSessionIcons.Images.SetKeyName(14, "abort");
            this.imglSessionIcons.Images.SetKeyName(15, "Auth");
            this.imglSessionIcons.Images.SetKeyName(16, "HEAD");
            this.imglSessionIcons.Images.SetKeyName(17, "unchecked");
            this.imglSessionIcons.Images.SetKeyName(18, "checked");
            this.imglSessionIcons.Images.SetKeyName(19, "inspect");
            this.imglSessionIcons.Images.SetKeyName(20, "builder");
            this.imglSessionIcons.Images.SetKeyName(21, "timer");
            this.imglSessionIcons.Images.SetKeyName(22, "timeline");
            this.imglSessionIcons.Images.SetKeyName(23, "unlitbolt");
            this.imglSessionIcons.Images.SetKeyName(24, "bolt");
            this.imglSessionIcons.Images.SetKeyName(25, "filter");
            this.imglSessionIcons.Images.SetKeyName(26, "browser");
            this.imglSessionIcons.Images.SetKeyName(27, "movie");
            this.imglSessionIcons.Images.SetKeyName(28, "audio");
            this.imglSessionIcons.Images.SetKeyName(29, "font");
            this.imglSessionIcons.Images.SetKeyName(30, "flash");
            this.imglSessionIcons.Images.SetKeyName(31, "silverlight");
            this.imglSessionIcons.Images.SetKeyName(32, "post");
            this.imglSessionIcons.Images.SetKeyName(33, "json");
            this.imglSessionIcons.Images.SetKeyName(34, "socket");
            this.imglSessionIcons.Images.SetKeyName(35, "compose");
            this.imglSessionIcons.Images.SetKeyName(36, "editunlocked");
            this.imglSessionIcons.Images.SetKeyName(37, "http206");
            this.imglSessionIcons.Images.SetKeyName(38, "SPDY");
            this.imglSessionIcons.Images.SetKeyName(39, "RPC");
            this.imglSessionIcons.Images.SetKeyName(40, "HTTP2");
            // 
            // sbStatus
            // 
            this.sbStatus.Location = new System.Drawing.Point(0, 395);
            this.sbStatus.Name = "sbStatus";
            this.sbStatus.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.sbpCapture,
            this.sbpProcessFilter,
            this.sbpBreakpoints,
            this.sbpSelCount,
            this.sbpMemory,
            this.sbpInfo});
            this.sbStatus.ShowPanels = true;
            this.sbStatus.Size = new System.Drawing.Size(984, 22);
            this.sbStatus.TabIndex = 0;
            this.sbStatus.PanelClick += new System.Windows.Forms.StatusBarPanelClickEventHandler(this.sbStatus_PanelClick);
            this.sbStatus.MouseMove += new System.Windows.Forms.MouseEventHandler(this.sbStatus_MouseMove);
            // 
            // sbpCapture
            // 
            this.sbpCapture.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
            this.sbpCapture.Icon = ((System.Drawing.Icon)(resources.GetObject("sbpCapture.Icon")));
            this.sbpCapture.MinWidth = 85;
            this.sbpCapture.Name = "sbpCapture";
            this.sbpCapture.Style = System.Windows.Forms.StatusBarPanelStyle.OwnerDraw;
            this.sbpCapture.Width = 85;
            // 
            // sbpProcessFilter
            // 
            this.sbpProcessFilter.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
            this.sbpProcessFilter.MinWidth = 110;
            this.sbpProcessFilter.Name = "sbpProcessFilter";
            this.sbpProcessFilter.Text = "所有进程";
            this.sbpProcessFilter.Width = 110;
            // 
            // sbpBreakpoints
            // 
            this.sbpBreakpoints.Icon = ((System.Drawing.Icon)(resources.GetObject("sbpBreakpoints.Icon")));
            this.sbpBreakpoints.MinWidth = 22;
            this.sbpBreakpoints.Name = "sbpBreakpoints";
            this.sbpBreakpoints.Style = System.Windows.Forms.StatusBarPanelStyle.OwnerDraw;
            this.sbpBreakpoints.Width = 22;
            // 
            // sbpSelCount
            // 
            this.sbpSelCount.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
            this.sbpSelCount.MinWidth = 50;
            this.sbpSelCount.Name = "sbpSelCount";
            this.sbpSelCount.ToolTipText = "会话数量";
            this.sbpSelCount.Width = 80;
            // 
            // sbpMemory
            // 
            this.sbpMemory.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
            this.sbpMemory.Name = "sbpMemory";
            this.sbpMemory.Text = "0mb";
            this.sbpMemory.Width = 60;
            // 
            // sbpInfo
            // 
            this.sbpInfo.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
            this.sbpInfo.Name = "sbpInfo";
            this.sbpInfo.Width = 1000;
            // 
            // pnlSessions
            // 
            this.pnlSessions.BackColor = System.Drawing.SystemColors.Control;
            this.pnlSessions.Controls.Add(this.lvSessions);
            this.pnlSessions.Controls.Add(this.txtExec);
            this.pnlSessions.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlSessions.Location = new System.Drawing.Point(0, 26);
            this.pnlSessions.Name = "pnlSessions";
            this.pnlSessions.Size = new System.Drawing.Size(400, 369);
            this.pnlSessions.TabIndex = 1;
            // 
            // lvSessions
            // 
            this.lvSessions.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.lvSessions.AllowColumnReorder = true;
            this.lvSessions.AllowDrop = true;
            this.lvSessions.AutoArrange = false;
            this.lvSessions.BackColor = System.Drawing.SystemColors.Window;
            this.lvSessions.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lvSessions.CausesValidation = false;
            this.lvSessions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.NumberColumnHeader,
            this.ResultColumnHeader,
            this.ProtocolColumnHeader,
            this.HostColumnHeader,
            this.UrlColumnHeader,
            this.BodyColumnHeader,
            this.CacheColumnHeader,
            this.ContentTypeColumnHeader,
            this.ProcessColumnHeader,
            this.CommentColumnHeader,
            this.CustomColumnHeader});
            this.lvSessions.ContextMenu = this.mnuSessionContext;
            this.lvSessions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvSessions.EmptyText = "没有捕获会话\n(或者所有会话都被过滤器隐藏)";
            this.lvSessions.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lvSessions.FullRowSelect = true;
            this.lvSessions.HideSelection = false;
            this.lvSessions.LabelWrap = false;
            this.lvSessions.Location = new System.Drawing.Point(0, 0);
            this.lvSessions.Name = "lvSessions";
            this.lvSessions.Size = new System.Drawing.Size(400, 348);
            this.lvSessions.SmallImageList = this.imglSessionIcons;
            this.lvSessions.TabIndex = 1;
            this.lvSessions.UseCompatibleStateImageBehavior = false;
            this.lvSessions.View = System.Windows.Forms.View.Details;
            this.lvSessions.ItemShowProperties += new System.EventHandler(this.miSessionProperties_Click);
            this.lvSessions.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.lvSessions_ItemDrag);
            this.lvSessions.SelectedIndexChanged += new System.EventHandler(this.lvSessions_SelectedIndexChanged);
            this.lvSessions.DragDrop += new System.Windows.Forms.DragEventHandler(this.lvSessions_DragDrop);
            this.lvSessions.DragEnter += new System.Windows.Forms.DragEventHandler(this.lvSessions_DragEnter);
            this.lvSessions.DoubleClick += new System.EventHandler(this.OnSessionActionClick);
            this.lvSessions.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvSessions_KeyDown);
            this.lvSessions.KeyUp += new System.Windows.Forms.KeyEventHandler(this.lvSessions_KeyUp);
            // 
            // NumberColumnHeader
            // 
            this.NumberColumnHeader.Text = "#";
            this.NumberColumnHeader.Width = 45;
            // 
            // ResultColumnHeader
            // 
            this.ResultColumnHeader.Text = "结果";
            this.ResultColumnHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.ResultColumnHeader.Width = 50;
            // 
            // ProtocolColumnHeader
            // 
            this.ProtocolColumnHeader.Text = "协议";
            this.ProtocolColumnHeader.Width = 55;
            // 
            // HostColumnHeader
            // 
            this.HostColumnHeader.Text = "Host";
            this.HostColumnHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.HostColumnHeader.Width = 120;
            // 
            // UrlColumnHeader
            // 
            this.UrlColumnHeader.Text = "URL";
            this.UrlColumnHeader.Width = 150;
            // 
            // BodyColumnHeader
            // 
            this.BodyColumnHeader.Text = "Body";
            this.BodyColumnHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.BodyColumnHeader.Width = 52;
            // 
            // CacheColumnHeader
            // 
            this.CacheColumnHeader.Text = "缓存";
            // 
            // ContentTypeColumnHeader
            // 
            this.ContentTypeColumnHeader.Text = "Content-Type";
            this.ContentTypeColumnHeader.Width = 80;
            // 
            // ProcessColumnHeader
            // 
            this.ProcessColumnHeader.Text = "进程";
            // 
            // CommentColumnHeader
            // 
            this.CommentColumnHeader.Text = "注释";
            this.CommentColumnHeader.Width = 80;
            // 
            // CustomColumnHeader
            // 
            this.CustomColumnHeader.Text = "自定义";
            // 
            // txtExec
            // 
            this.txtExec.AllowDrop = true;
            this.txtExec.BackColor = System.Drawing.Color.Black;
            this.txtExec.CueText = "[QuickExec] ALT+Q > type 帮助了解更多";
            this.txtExec.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.txtExec.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.txtExec.ForeColor = System.Drawing.Color.Lime;
            this.txtExec.Location = new System.Drawing.Point(0, 348);
            this.txtExec.Name = "txtExec";
            this.txtExec.Size = new System.Drawing.Size(400, 21);
            this.txtExec.TabIndex = 2;
            this.txtExec.TextChanged += new System.EventHandler(this.txtExec_TextChanged);
            this.txtExec.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtExec_DragDrop);
            this.txtExec.DragOver += new System.Windows.Forms.DragEventHandler(this.txtExec_DragOver);
            this.txtExec.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtExec_KeyUp);
            // 
            // splitterMain
            // 
            this.splitterMain.BackColor = System.Drawing.Color.LightSlateGray;
            this.splitterMain.Location = new System.Drawing.Point(400, 26);
            this.splitterMain.Name = "splitterMain";
            this.splitterMain.Size = new System.Drawing.Size(3, 369);
            this.splitterMain.TabIndex = 2;
            this.splitterMain.TabStop = false;
            this.splitterMain.DoubleClick += new System.EventHandler(this.splitterMain_DoubleClick);
            // 
            // pnlInspector
            // 
            this.pnlInspector.BackColor = System.Drawing.SystemColors.Control;
            this.pnlInspector.Controls.Add(this.tabsViews);
            this.pnlInspector.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlInspector.Location = new System.Drawing.Point(403, 26);
            this.pnlInspector.Name = "pnlInspector";
            this.pnlInspector.Size = new System.Drawing.Size(581, 369);
            this.pnlInspector.TabIndex = 3;
            // 
            // tabsViews
            // 
            this.tabsViews.AllowDrop = true;
            this.tabsViews.Controls.Add(this.WelcomeScreenTab);
            this.tabsViews.Controls.Add(this.pageStatistics);
            this.tabsViews.Controls.Add(this.pageInspector);
            this.tabsViews.Controls.Add(this.pageResponder);
            this.tabsViews.Controls.Add(this.pageBuilder);
            this.tabsViews.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabsViews.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tabsViews.HotTrack = true;
            this.tabsViews.ImageList = this.imglSessionIcons;
            this.tabsViews.Location = new System.Drawing.Point(0, 0);
            this.tabsViews.Margin = new System.Windows.Forms.Padding(0);
            this.tabsViews.Multiline = true;
            this.tabsViews.Name = "tabsViews";
            this.tabsViews.SelectedIndex = 0;
            this.tabsViews.Size = new System.Drawing.Size(581, 369);
            this.tabsViews.SizeMode = System.Windows.Forms.TabSizeMode.FillToRight;
            this.tabsViews.TabIndex = 0;
            this.tabsViews.SelectedIndexChanged += new System.EventHandler(this.tabsViews_SelectedIndexChanged);
            this.tabsViews.DragOver += new System.Windows.Forms.DragEventHandler(this.tabsViews_DragOver);
            this.tabsViews.MouseClick += new System.Windows.Forms.MouseEventHandler(this.tabsViews_MouseClick);
            // 
            // WelcomeScreenTab
            // 
            this.WelcomeScreenTab.UseVisualStyleBackColor = true;
            this.Shown += new System.EventHandler(this.frmViewer_Shown);
            // 
            // pageStatistics
            // 
            this.pageStatistics.BackColor = System.Drawing.Color.Transparent;
            this.pageStatistics.ImageIndex = 21;
            this.pageStatistics.Location = new System.Drawing.Point(4, 23);
            this.pageStatistics.Name = "pageStatistics";
            this.pageStatistics.Size = new System.Drawing.Size(573, 342);
            this.pageStatistics.TabIndex = 1;
            this.pageStatistics.Text = "统计";
            this.pageStatistics.UseVisualStyleBackColor = true;
            // 
            // pageInspector
            // 
            this.pageInspector.Controls.Add(this.tabsResponse);
            this.pageInspector.Controls.Add(this.pnlInfoTip);
            this.pageInspector.Controls.Add(this.pnlSessionControls);
            this.pageInspector.Controls.Add(this.splitterInspector);
            this.pageInspector.Controls.Add(this.tabsRequest);
            this.pageInspector.Controls.Add(this.pnlInfoTipRequest);
            this.pageInspector.Controls.Add(this.pnlInfoBar);
            this.pageInspector.ImageIndex = 19;
            this.pageInspector.Location = new System.Drawing.Point(4, 23);
            this.pageInspector.Name = "pageInspector";
            this.pageInspector.Size = new System.Drawing.Size(573, 342);
            this.pageInspector.TabIndex = 0;
            this.pageInspector.Text = "探测器";
            this.pageInspector.UseVisualStyleBackColor = true;
            // 
            // tabsResponse
            // 
            this.tabsResponse.AllowDrop = true;
            this.tabsResponse.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.tabsResponse.ContextMenu = this.InspectorContextMenu;
            this.tabsResponse.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabsResponse.HotTrack = true;
            this.tabsResponse.ImageList = this.imglSessionIcons;
            this.tabsResponse.ItemSize = new System.Drawing.Size(42, 18);
            this.tabsResponse.Location = new System.Drawing.Point(0, 347);
            this.tabsResponse.Margin = new System.Windows.Forms.Padding(0);
            this.tabsResponse.Multiline = true;
            this.tabsResponse.Name = "tabsResponse";
            this.tabsResponse.SelectedIndex = 0;
            this.tabsResponse.Size = new System.Drawing.Size(573, 0);
            this.tabsResponse.TabIndex = 5;
            this.tabsResponse.SelectedIndexChanged += new System.EventHandler(this.tabsResponse_SelectedIndexChanged);
            this.tabsResponse.MouseClick += new System.Windows.Forms.MouseEventHandler(this.tabsResponse_MouseClick);
            // 
            // InspectorContextMenu
            // 
            this.InspectorContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.InspectorPropertiesMenuItem,
            this.CopyToImageMenuItem,
            this.InspectorSeparator,
            this.HideInspectorMenuItem});
            // 
            // InspectorPropertiesMenuItem
            // 
            this.InspectorPropertiesMenuItem.Index = 0;
            this.InspectorPropertiesMenuItem.Text = "探测器&属性";
            this.InspectorPropertiesMenuItem.Click += new System.EventHandler(this.InspectorPropertiesMenuItem_Click);
            // 
            // CopyToImageMenuItem
            // 
            this.CopyToImageMenuItem.Index = 1;
            this.CopyToImageMenuItem.Text = "&复制到图片";
            this.CopyToImageMenuItem.Click += new System.EventHandler(this.CopyToImageMenuItem_Click);
            // 
            // InspectorSeparator
            // 
            this.InspectorSeparator.Index = 2;
            this.InspectorSeparator.Text = "-";
            // 
            // HideInspectorMenuItem
            // 
            this.HideInspectorMenuItem.Index = 3;
            this.HideInspectorMenuItem.Text = "&隐藏探测器";
            this.HideInspectorMenuItem.Click += new System.EventHandler(this.HideInspectorMenuItem_Click);
            // 
            // pnlInfoTip
            // 
            this.pnlInfoTip.BackColor = System.Drawing.SystemColors.Info;
            this.pnlInfoTip.Controls.Add(this.btnResponseBodyDropped);
            this.pnlInfoTip.Controls.Add(this.btnDecodeResponse);
            this.pnlInfoTip.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlInfoTip.ForeColor = System.Drawing.SystemColors.InfoText;
            this.pnlInfoTip.Location = new System.Drawing.Point(0, 323);
            this.pnlInfoTip.Name = "pnlInfoTip";
            this.pnlInfoTip.Size = new System.Drawing.Size(573, 24);
            this.pnlInfoTip.TabIndex = 7;
            this.pnlInfoTip.Visible = false;
            // 
            // pnlSessionControls
            // 
            this.pnlSessionControls.BackColor = System.Drawing.Color.Red;
            this.pnlSessionControls.Controls.Add(this.cbxLoadFrom);
            this.pnlSessionControls.Controls.Add(this.lblBreakpoint);
            this.pnlSessionControls.Controls.Add(this.btnTamperSendClient);
            this.pnlSessionControls.Controls.Add(this.btnTamperSendServer);
            this.pnlSessionControls.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlSessionControls.ForeColor = System.Drawing.SystemColors.WindowText;
            this.pnlSessionControls.Location = new System.Drawing.Point(0, 298);
            this.pnlSessionControls.Name = "pnlSessionControls";
            this.pnlSessionControls.Size = new System.Drawing.Size(573, 25);
            this.pnlSessionControls.TabIndex = 3;
            this.pnlSessionControls.Visible = false;
            // 
            // btnResponseBodyDropped
            // 
            this.btnResponseBodyDropped.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnResponseBodyDropped.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnResponseBodyDropped.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnResponseBodyDropped.Location = new System.Drawing.Point(0, 0);
            this.btnResponseBodyDropped.Name = "btnResponseBodyDropped";
            this.btnResponseBodyDropped.Size = new System.Drawing.Size(573, 24);
            this.btnResponseBodyDropped.TabIndex = 2;
            this.btnResponseBodyDropped.Text = "丢弃响应体以保存内存.";
            this.btnResponseBodyDropped.UseVisualStyleBackColor = true;
            this.btnResponseBodyDropped.Visible = false;
            this.btnResponseBodyDropped.Click += new System.EventHandler(this.btnResponseBodyDropped_Click);
            // 
            // btnDecodeResponse
            // 
            this.btnDecodeResponse.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnDecodeResponse.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnDecodeResponse.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnDecodeResponse.Location = new System.Drawing.Point(0, 0);
            this.btnDecodeResponse.Name = "btnDecodeResponse";
            this.btnDecodeResponse.Size = new System.Drawing.Size(573, 24);
            this.btnDecodeResponse.TabIndex = 1;
            this.btnDecodeResponse.Text = "对响应体进行编码。单击解码。";
            this.btnDecodeResponse.UseVisualStyleBackColor = true;
            this.btnDecodeResponse.Click += new System.EventHandler(this.btnDecodeResponse_Click);
            // 
            // cbxLoadFrom
            // 
            this.cbxLoadFrom.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxLoadFrom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxLoadFrom.Location = new System.Drawing.Point(410, 1);
            this.cbxLoadFrom.MaxDropDownItems = 20;
            this.cbxLoadFrom.Name = "cbxLoadFrom";
            this.cbxLoadFrom.Size = new System.Drawing.Size(158, 21);
            this.cbxLoadFrom.TabIndex = 5;
            this.cbxLoadFrom.SelectionChangeCommitted += new System.EventHandler(this.cbxLoadFrom_SelectionChangeCommitted);
            // 
            // lblBreakpoint
            // 
            this.lblBreakpoint.Location = new System.Drawing.Point(6, 5);
            this.lblBreakpoint.Name = "lblBreakpoint";
            this.lblBreakpoint.Size = new System.Drawing.Size(162, 14);
            this.lblBreakpoint.TabIndex = 4;
            this.lblBreakpoint.Text = "断点.篡改,那么:";
            // 
            // btnTamperSendClient
            // 
            this.btnTamperSendClient.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(85)))), ((int)(((byte)(217)))), ((int)(((byte)(6)))));
            this.btnTamperSendClient.ForeColor = System.Drawing.Color.Black;
            this.btnTamperSendClient.Location = new System.Drawing.Point(296, 1);
            this.btnTamperSendClient.Name = "btnTamperSendClient";
            this.btnTamperSendClient.Size = new System.Drawing.Size(112, 23);
            this.btnTamperSendClient.TabIndex = 2;
            this.btnTamperSendClient.Text = "&运行至完成";
            this.btnTamperSendClient.UseVisualStyleBackColor = false;
            this.btnTamperSendClient.Click += new System.EventHandler(this.btnTamperSendClient_Click);
            // 
            // btnTamperSendServer
            // 
            this.btnTamperSendServer.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.btnTamperSendServer.ForeColor = System.Drawing.Color.Black;
            this.btnTamperSendServer.Location = new System.Drawing.Point(174, 1);
            this.btnTamperSendServer.Name = "btnTamperSendServer";
            this.btnTamperSendServer.Size = new System.Drawing.Size(120, 23);
            this.btnTamperSendServer.TabIndex = 0;
            this.btnTamperSendServer.Text = "&响应中断";
            this.btnTamperSendServer.UseVisualStyleBackColor = false;
            this.btnTamperSendServer.Click += new System.EventHandler(this.btnTamperSendServer_Click);
            // 
            // splitterInspector
            // 
            this.splitterInspector.BackColor = System.Drawing.Color.LightSlateGray;
            this.splitterInspector.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitterInspector.Location = new System.Drawing.Point(0, 295);
            this.splitterInspector.Name = "splitterInspector";
            this.splitterInspector.Size = new System.Drawing.Size(573, 3);
            this.splitterInspector.TabIndex = 6;
            this.splitterInspector.TabStop = false;
            this.splitterInspector.DoubleClick += new System.EventHandler(this.splitterInspector_DoubleClick);
            // 
            // tabsRequest
            // 
            this.tabsRequest.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.tabsRequest.ContextMenu = this.InspectorContextMenu;
            this.tabsRequest.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabsRequest.HotTrack = true;
            this.tabsRequest.ImageList = this.imglSessionIcons;
            this.tabsRequest.ItemSize = new System.Drawing.Size(42, 18);
            this.tabsRequest.Location = new System.Drawing.Point(0, 50);
            this.tabsRequest.Margin = new System.Windows.Forms.Padding(0);
            this.tabsRequest.Multiline = true;
            this.tabsRequest.Name = "tabsRequest";
            this.tabsRequest.SelectedIndex = 0;
            this.tabsRequest.Size = new System.Drawing.Size(573, 245);
            this.tabsRequest.TabIndex = 4;
            this.tabsRequest.SelectedIndexChanged += new System.EventHandler(this.tabsRequest_SelectedIndexChanged);
            this.tabsRequest.MouseClick += new System.Windows.Forms.MouseEventHandler(this.tabsRequest_MouseClick);
            // 
            // pnlInfoTipRequest
            // 
            this.pnlInfoTipRequest.BackColor = System.Drawing.SystemColors.Info;
            this.pnlInfoTipRequest.Controls.Add(this.btnDecodeRequest);
            this.pnlInfoTipRequest.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlInfoTipRequest.ForeColor = System.Drawing.SystemColors.InfoText;
            this.pnlInfoTipRequest.Location = new System.Drawing.Point(0, 26);
            this.pnlInfoTipRequest.Name = "pnlInfoTipRequest";
            this.pnlInfoTipRequest.Size = new System.Drawing.Size(573, 24);
            this.pnlInfoTipRequest.TabIndex = 9;
            this.pnlInfoTipRequest.Visible = false;
            // 
            // btnDecodeRequest
            // 
            this.btnDecodeRequest.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnDecodeRequest.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnDecodeRequest.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnDecodeRequest.Location = new System.Drawing.Point(0, 0);
            this.btnDecodeRequest.Name = "btnDecodeRequest";
            this.btnDecodeRequest.Size = new System.Drawing.Size(573, 24);
            this.btnDecodeRequest.TabIndex = 1;
            this.btnDecodeRequest.Text = "请求体已编码.点击解码.";
            this.btnDecodeRequest.UseVisualStyleBackColor = true;
            this.btnDecodeRequest.Click += new System.EventHandler(this.btnDecodeRequest_Click);
            // 
            // pnlInfoBar
            // 
            this.pnlInfoBar.BackColor = System.Drawing.Color.Yellow;
            this.pnlInfoBar.Controls.Add(this.btnPromptHTTPS);
            this.pnlInfoBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlInfoBar.ForeColor = System.Drawing.Color.Black;
            this.pnlInfoBar.Location = new System.Drawing.Point(0, 0);
            this.pnlInfoBar.Name = "pnlInfoBar";
            this.pnlInfoBar.Size = new System.Drawing.Size(573, 26);
            this.pnlInfoBar.TabIndex = 10;
            this.pnlInfoBar.Visible = false;
            // 
            // btnPromptHTTPS
            // 
            this.btnPromptHTTPS.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnPromptHTTPS.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnPromptHTTPS.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPromptHTTPS.ImageAlign = System.Drawing.ContentAlignment.BottomRight;
            this.btnPromptHTTPS.ImageIndex = 12;
            this.btnPromptHTTPS.ImageList = this.imglSessionIcons;
            this.btnPromptHTTPS.Location = new System.Drawing.Point(0, 0);
            this.btnPromptHTTPS.Name = "btnPromptHTTPS";
            this.btnPromptHTTPS.Size = new System.Drawing.Size(573, 26);
            this.btnPromptHTTPS.TabIndex = 4;
            this.btnPromptHTTPS.Text = " 禁止HTTPS解密.点击配置...";
            this.btnPromptHTTPS.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnPromptHTTPS.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnPromptHTTPS.UseVisualStyleBackColor = true;
            this.btnPromptHTTPS.Click += new System.EventHandler(this.btnPromptHTTPS_Click);
            // 
            // pageResponder
            // 
            this.pageResponder.ImageIndex = 23;
            this.pageResponder.Location = new System.Drawing.Point(4, 23);
            this.pageResponder.Name = "pageResponder";
            this.pageResponder.Size = new System.Drawing.Size(573, 342);
            this.pageResponder.TabIndex = 5;
            this.pageResponder.Text = "自动响应";
            this.pageResponder.UseVisualStyleBackColor = true;
            // 
            // pageBuilder
            // 
            this.pageBuilder.AllowDrop = true;
            this.pageBuilder.ImageIndex = 35;
            this.pageBuilder.Location = new System.Drawing.Point(4, 23);
            this.pageBuilder.Name = "pageBuilder";
            this.pageBuilder.Size = new System.Drawing.Size(573, 342);
            this.pageBuilder.TabIndex = 4;
            this.pageBuilder.Text = "组合器";
            this.pageBuilder.UseVisualStyleBackColor = true;
            // 
            // SaveFileDialog
            // 
            this.SaveFileDialog.AddExtension = false;
            this.SaveFileDialog.Filter = "所有文件(*.*)|*.*";
            this.SaveFileDialog.Title = "保存到...";
            // 
            // TrayIcon
            // 
            this.TrayIcon.ContextMenuStrip = this.mnuNotify;
            this.TrayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.TrayIcon.Text = "Fiddler 网络抓包工具";
            this.TrayIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseClick);
            // 
            // mnuNotify
            // 
            this.mnuNotify.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miNotifyRestore,
            this.miNotifyCapturing,
            this.toolStripMenuItem1,
            this.miNotifyExit});
            this.mnuNotify.Name = "mnuNotify";
            this.mnuNotify.Size = new System.Drawing.Size(191, 76);
            // 
            // miNotifyRestore
            // 
            this.miNotifyRestore.Name = "miNotifyRestore";
            this.miNotifyRestore.Size = new System.Drawing.Size(190, 22);
            this.miNotifyRestore.Text = "&Restore";
            this.miNotifyRestore.Click += new System.EventHandler(this.miNotifyRestore_Click);
            // 
            // miNotifyCapturing
            // 
            this.miNotifyCapturing.CheckOnClick = true;
            this.miNotifyCapturing.Name = "miNotifyCapturing";
            this.miNotifyCapturing.Size = new System.Drawing.Size(190, 22);
            this.miNotifyCapturing.Text = "&Capture Traffic";
            this.miNotifyCapturing.Click += new System.EventHandler(this.miNotifyCapturing_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(187, 6);
            // 
            // miNotifyExit
            // 
            this.miNotifyExit.Name = "miNotifyExit";
            this.miNotifyExit.Size = new System.Drawing.Size(190, 22);
            this.miNotifyExit.Text = "E&xit";
            this.miNotifyExit.Click += new System.EventHandler(this.miNotifyExit_Click);
            // 
            // SaveArchiveDialog
            // 
            this.SaveArchiveDialog.DefaultExt = "saz";
            this.SaveArchiveDialog.Filter = "会话存档 (*.saz)|*.saz|密码保护 SAZ (*.saz)|*.saz";
            this.SaveArchiveDialog.Title = "保存会话存档";
            // 
            // OpenArchiveDialog
            // 
            this.OpenArchiveDialog.DefaultExt = "saz";
            this.OpenArchiveDialog.Filter = "会话存档 (*.saz)|*.saz|修复损坏|*.saz;*.raz|All files|*.*";
            this.OpenArchiveDialog.Multiselect = true;
            this.OpenArchiveDialog.Title = "加载会话存档";
            // 
            // imglToolbar
            // 
            this.imglToolbar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imglToolbar.ImageStream")));
            this.imglToolbar.TransparentColor = System.Drawing.Color.Magenta;
            this.imglToolbar.Images.SetKeyName(0, "textplain");
            this.imglToolbar.Images.SetKeyName(1, "image");
            this.imglToolbar.Images.SetKeyName(2, "script");
            this.imglToolbar.Images.SetKeyName(3, "xml");
            this.imglToolbar.Images.SetKeyName(4, "html");
            this.imglToolbar.Images.SetKeyName(5, "css");
            this.imglToolbar.Images.SetKeyName(6, "redirect");
            this.imglToolbar.Images.SetKeyName(7, "cached");
            this.imglToolbar.Images.SetKeyName(8, "redbang");
            this.imglToolbar.Images.SetKeyName(9, "lock");
            this.imglToolbar.Images.SetKeyName(10, "noentry");
            this.imglToolbar.Images.SetKeyName(11, "key");
            this.imglToolbar.Images.SetKeyName(12, "info");
            this.imglToolbar.Images.SetKeyName(13, "unchecked");
            this.imglToolbar.Images.SetKeyName(14, "checked");
            this.imglToolbar.Images.SetKeyName(15, "inspect");
            this.imglToolbar.Images.SetKeyName(16, "builder");
            this.imglToolbar.Images.SetKeyName(17, "timer");
            this.imglToolbar.Images.SetKeyName(18, "timeline");
            this.imglToolbar.Images.SetKeyName(19, "darkbolt");
            this.imglToolbar.Images.SetKeyName(20, "litbolt");
            this.imglToolbar.Images.SetKeyName(21, "filter");
            this.imglToolbar.Images.SetKeyName(22, "ie");
            this.imglToolbar.Images.SetKeyName(23, "back");
            this.imglToolbar.Images.SetKeyName(24, "copy");
            this.imglToolbar.Images.SetKeyName(25, "find");
            this.imglToolbar.Images.SetKeyName(26, "help");
            this.imglToolbar.Images.SetKeyName(27, "comment");
            this.imglToolbar.Images.SetKeyName(28, "refresh");
            this.imglToolbar.Images.SetKeyName(29, "remove");
            this.imglToolbar.Images.SetKeyName(30, "tools");
            this.imglToolbar.Images.SetKeyName(31, "resume");
            this.imglToolbar.Images.SetKeyName(32, "save");
            this.imglToolbar.Images.SetKeyName(33, "mark");
            this.imglToolbar.Images.SetKeyName(34, "close");
            this.imglToolbar.Images.SetKeyName(35, "tearoff");
            this.imglToolbar.Images.SetKeyName(36, "streaming");
            this.imglToolbar.Images.SetKeyName(37, "clearcache");
            this.imglToolbar.Images.SetKeyName(38, "connected");
            this.imglToolbar.Images.SetKeyName(39, "notconnected");
            this.imglToolbar.Images.SetKeyName(40, "decoder");
            this.imglToolbar.Images.SetKeyName(41, "crosshair");
            this.imglToolbar.Images.SetKeyName(42, "camera");
            this.imglToolbar.Images.SetKeyName(43, "Win8");
            this.imglToolbar.Images.SetKeyName(44, "textwizard");
            this.imglToolbar.Images.SetKeyName(45, "RemoveDupes");
            // 
            // pnlTopNotice
            // 
            this.pnlTopNotice.BackColor = System.Drawing.Color.Yellow;
            this.pnlTopNotice.Controls.Add(this.btnWarnDetached);
            this.pnlTopNotice.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTopNotice.ForeColor = System.Drawing.Color.Black;
            this.pnlTopNotice.Location = new System.Drawing.Point(0, 0);
            this.pnlTopNotice.Name = "pnlTopNotice";
            this.pnlTopNotice.Size = new System.Drawing.Size(984, 26);
            this.pnlTopNotice.TabIndex = 11;
            this.pnlTopNotice.Visible = false;
            // 
            // btnWarnDetached
            // 
            this.btnWarnDetached.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnWarnDetached.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnWarnDetached.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnWarnDetached.ImageAlign = System.Drawing.ContentAlignment.BottomRight;
            this.btnWarnDetached.ImageIndex = 12;
            this.btnWarnDetached.ImageList = this.imglSessionIcons;
            this.btnWarnDetached.Location = new System.Drawing.Point(0, 0);
            this.btnWarnDetached.Name = "btnWarnDetached";
            this.btnWarnDetached.Size = new System.Drawing.Size(984, 26);
            this.btnWarnDetached.TabIndex = 4;
            this.btnWarnDetached.Text = "系统代理已更改.单击可重新启用捕获.";
            this.btnWarnDetached.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnWarnDetached.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnWarnDetached.UseVisualStyleBackColor = true;
            this.btnWarnDetached.Click += new System.EventHandler(this.btnWarnDetached_Click);
            // 
            // frmViewer
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.ClientSize = new System.Drawing.Size(984, 417);
            this.Controls.Add(this.pnlInspector);
            this.Controls.Add(this.splitterMain);
            this.Controls.Add(this.pnlSessions);
            this.Controls.Add(this.sbStatus);
            this.Controls.Add(this.pnlTopNotice);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Menu = this.mnuMain;
            this.Name = "frmViewer";
            this.Text = "Fiddler 简体中文版 --by:Norvevan汉化 吾爱破解专用版";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmViewer_Closing);
            this.Load += new System.EventHandler(this.frmViewer_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmViewer_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.sbpCapture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpProcessFilter)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpBreakpoints)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpSelCount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpMemory)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpInfo)).EndInit();
            this.pnlSessions.ResumeLayout(false);
            this.pnlSessions.PerformLayout();
            this.pnlInspector.ResumeLayout(false);
            this.tabsViews.ResumeLayout(false);
            this.pageInspector.ResumeLayout(false);
            this.pnlInfoTip.ResumeLayout(false);
            this.pnlSessionControls.ResumeLayout(false);
            this.pnlInfoTipRequest.ResumeLayout(false);
            this.pnlInfoBar.ResumeLayout(false);
            this.mnuNotify.ResumeLayout(false);
            this.pnlTopNotice.ResumeLayout(false);
            this.ResumeLayout(false);
        }
		#endregion
	}
}

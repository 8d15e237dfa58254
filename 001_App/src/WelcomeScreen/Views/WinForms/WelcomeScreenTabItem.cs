/*
 * Builds a welcome tab page around one layout panel whose size is held within fixed limits and
 * which stays centred as the tab resizes. The panel has a header row with a clickable logo, a body
 * row that splits into left and right stacks of sections, and a footer with a startup checkbox.
 * The sections are exposed as read-only properties. Each resize or client size change recomputes
 * the panel's position and size in CenterPanel.
 */
using System;
using System.Windows.Forms;
using WelcomeScreen.Models;
using Fiddler;

namespace WelcomeScreen.Views.WinForms
{
    public class WelcomeScreenTabItem : TabPage
    {
        private TableLayoutPanel LayoutPanel;
        private TableLayoutPanel LeftPanel;
        private RecentSection recentSection;
        private StartSection startSection;
        private TableLayoutPanel RightPanel;
        private LearnSection learnSection;
        private ArticlesSection topArticlesSection;
        private BannerSection bannerSection;
        private Panel HeaderPanel;
        private PictureBox logoPictureBox;
        private Panel FooterPanel;
        /// <summary>
        /// Public, unlike the panels, and it starts checked.
        /// </summary>
        public CheckBox ShowOnStartupCheckBox;

        public WelcomeScreenTabItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These return the sections created in InitializeComponent, so they are non-null once the
        /// constructor has run.
        /// </summary>
        public StartSection StartSection => startSection;
        public RecentSection RecentSection => recentSection;

        public LearnSection LearnSection => learnSection;

        public ArticlesSection TopArticlesSection => topArticlesSection;

        public BannerSection BannerSection => bannerSection;

        public System.Drawing.Color Colors { get; private set; }

        /// <summary>
        /// Three columns at 45/10/45 percent. At 900 wide, minus 15 padding per side, that is 870,
        /// which splits into 391.5/87/391.5; the middle column stays an empty gutter. The panel is
        /// held between 640×540 and 900×650. The logo click opens its link in the default browser
        /// (Utilities.LaunchHyperlink, which tells the user when no browser starts).
        /// </summary>
        private void InitializeComponent()
        {
            this.LayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.FooterPanel = new System.Windows.Forms.Panel();
            this.ShowOnStartupCheckBox = new System.Windows.Forms.CheckBox();
            this.HeaderPanel = new System.Windows.Forms.Panel();
            this.logoPictureBox = new System.Windows.Forms.PictureBox();
            this.RightPanel = new System.Windows.Forms.TableLayoutPanel();
            this.learnSection = new LearnSection();
            this.topArticlesSection = new ArticlesSection();
            this.bannerSection = new BannerSection();
            this.LeftPanel = new System.Windows.Forms.TableLayoutPanel();
            this.recentSection = new RecentSection();
            this.startSection = new StartSection();
            this.LayoutPanel.SuspendLayout();
            this.FooterPanel.SuspendLayout();
            this.HeaderPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
            this.RightPanel.SuspendLayout();
            this.LeftPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // LayoutPanel
            // 
            this.LayoutPanel.Padding = new System.Windows.Forms.Padding(15);
            this.LayoutPanel.BackColor = System.Drawing.Color.White;
            this.LayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.LayoutPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.LayoutPanel.ColumnCount = 3;
            this.LayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 45F));
            this.LayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.LayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 45F));
            this.LayoutPanel.Controls.Add(this.LeftPanel, 0, 1);
            this.LayoutPanel.Controls.Add(this.RightPanel, 2, 1);
            this.LayoutPanel.Controls.Add(this.HeaderPanel, 0, 0);
            this.LayoutPanel.Controls.Add(this.FooterPanel, 0, 2);
            this.LayoutPanel.Location = new System.Drawing.Point(95, 33);
            this.LayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.LayoutPanel.Name = "LayoutPanel";
            this.LayoutPanel.RowCount = 3;
            this.LayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.LayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.LayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.LayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.LayoutPanel.MinimumSize = new System.Drawing.Size(640, 540);
            this.LayoutPanel.MaximumSize = new System.Drawing.Size(900, 650);
            this.LayoutPanel.TabIndex = 0;
            // 
            // FooterPanel
            // 
            this.FooterPanel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right) )));
            this.FooterPanel.AutoSizeMode = ((AutoSizeMode)(AutoSizeMode.GrowAndShrink ));
            this.LayoutPanel.SetColumnSpan(this.FooterPanel, 2);
            this.FooterPanel.Controls.Add(this.ShowOnStartupCheckBox);
            this.FooterPanel.Location = new System.Drawing.Point(3, 554);
            this.FooterPanel.Name = "FooterPanel";
            this.FooterPanel.Size = new System.Drawing.Size(359, 23);
            this.FooterPanel.TabIndex = 3;
            // 
            // ShowOnStartupCheckBox
            // 
            this.ShowOnStartupCheckBox.AutoSize = true;
            this.ShowOnStartupCheckBox.Checked = true;
            this.ShowOnStartupCheckBox.CheckState = ((CheckState)(CheckState.Checked));
            this.ShowOnStartupCheckBox.Location = new System.Drawing.Point(0, 4);
            this.ShowOnStartupCheckBox.Name = "ShowOnStartupCheckBox";
            this.ShowOnStartupCheckBox.Size = new System.Drawing.Size(103, 17);
            this.ShowOnStartupCheckBox.TabIndex = 0;
            this.ShowOnStartupCheckBox.Text = "在启动时显示";
            this.ShowOnStartupCheckBox.UseVisualStyleBackColor = true;
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.AutoSizeMode = ((AutoSizeMode)(AutoSizeMode.GrowAndShrink ));
            this.LayoutPanel.SetColumnSpan(this.HeaderPanel, 3);
            this.HeaderPanel.Controls.Add(this.logoPictureBox);
            this.HeaderPanel.Location = new System.Drawing.Point(3, 3);
            this.HeaderPanel.Name = "HeaderPanel";
            this.HeaderPanel.Size = new System.Drawing.Size(674, 46);
            this.HeaderPanel.TabIndex = 2;
            // 
            // logoPictureBox
            // 
            this.logoPictureBox.Image = ((System.Drawing.Image)(WelcomeScreen.Resources.ImageResources.Logo));
            this.logoPictureBox.Location = new System.Drawing.Point(0, 0);
            this.logoPictureBox.Cursor = Cursors.Hand;
            this.logoPictureBox.Click += delegate(object sender, EventArgs e) {
              Utilities.LaunchHyperlink("https://www.product-home.example/fiddler");
            };
            this.logoPictureBox.Size = new System.Drawing.Size(228, 33);
            this.logoPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            this.logoPictureBox.TabIndex = 0;
            this.logoPictureBox.TabStop = false;
            // 
            // RightPanel
            // 
            this.RightPanel.ColumnCount = 1;
            this.RightPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.RightPanel.Controls.Add(this.learnSection, 0, 0);
            this.RightPanel.Controls.Add(this.topArticlesSection, 0, 1);
            this.RightPanel.Controls.Add(this.bannerSection, 0, 2);
            this.RightPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RightPanel.Location = new System.Drawing.Point(365, 52);
            this.RightPanel.Margin = new System.Windows.Forms.Padding(0);
            this.RightPanel.Name = "RightPanel";
            this.RightPanel.RowCount = 3;
            this.LayoutPanel.SetRowSpan(this.RightPanel, 2);
            this.RightPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.RightPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.RightPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.RightPanel.Size = new System.Drawing.Size(315, 528);
            this.RightPanel.TabIndex = 1;
            // 
            // learnSection
            // 
            this.learnSection.AutoSizeMode = ((AutoSizeMode)(AutoSizeMode.GrowAndShrink ));
            this.learnSection.Dock = ((DockStyle)(DockStyle.Fill ));
            this.learnSection.Location = new System.Drawing.Point(0, 0);
            this.learnSection.Margin = ((Padding)(new Padding(0) ));
            this.learnSection.Name = "learnSection";
            this.learnSection.Size = new System.Drawing.Size(315, 176);
            this.learnSection.TabIndex = 0;
            // 
            // topArticlesSection
            // 
            this.topArticlesSection.AutoSizeMode = ((AutoSizeMode)(AutoSizeMode.GrowAndShrink ));
            this.topArticlesSection.Dock = ((DockStyle)(DockStyle.Fill ));
            this.topArticlesSection.Location = new System.Drawing.Point(0, 176);
            this.topArticlesSection.Margin = ((Padding)(new Padding(0) ));
            this.topArticlesSection.Name = "topArticlesSection";
            this.topArticlesSection.Size = new System.Drawing.Size(315, 176);
            this.topArticlesSection.TabIndex = 1;
            // 
            // bannerSection
            // 
            this.bannerSection.AutoSizeMode = ((AutoSizeMode)(AutoSizeMode.GrowAndShrink ));
            this.bannerSection.Dock = ((DockStyle)(DockStyle.Fill ));
            this.bannerSection.Location = new System.Drawing.Point(0, 352);
            this.bannerSection.Margin = ((Padding)(new Padding(0) ));
            this.bannerSection.Name = "bannerSection";
            this.bannerSection.Size = new System.Drawing.Size(315, 176);
            this.bannerSection.TabIndex = 2;
            // 
            // LeftPanel
            // 
            this.LeftPanel.ColumnCount = 1;
            this.LeftPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.LeftPanel.Controls.Add(this.recentSection, 0, 1);
            this.LeftPanel.Controls.Add(this.startSection, 0, 0);
            this.LeftPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LeftPanel.Location = new System.Drawing.Point(0, 52);
            this.LeftPanel.Margin = new System.Windows.Forms.Padding(0);
            this.LeftPanel.Name = "LeftPanel";
            this.LeftPanel.RowCount = 2;
            this.LeftPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.LeftPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.LeftPanel.Size = new System.Drawing.Size(315, 499);
            this.LeftPanel.TabIndex = 0;
            // 
            // recentSection
            // 
            this.recentSection.AutoSizeMode = ((AutoSizeMode)(AutoSizeMode.GrowAndShrink ));
            this.recentSection.Dock = ((DockStyle)(DockStyle.Fill ));
            this.recentSection.Location = new System.Drawing.Point(0, 249);
            this.recentSection.Margin = ((Padding)(new Padding(0) ));
            this.recentSection.Name = "recentSection";
            this.recentSection.Size = new System.Drawing.Size(315, 250);
            this.recentSection.TabIndex = 0;
            // 
            // startSection
            // 
            this.startSection.AutoSizeMode = ((AutoSizeMode)(AutoSizeMode.GrowAndShrink ));
            this.startSection.Dock = ((DockStyle)(DockStyle.Fill ));
            this.startSection.Location = new System.Drawing.Point(0, 0);
            this.startSection.Margin = ((Padding)(new Padding(0) ));
            this.startSection.Name = "startSection";
            this.startSection.Size = new System.Drawing.Size(315, 249);
            this.startSection.TabIndex = 1;
            // 
            // WelcomeScreenTabItem
            // 
            this.ClientSize = new System.Drawing.Size(870, 646);
            this.Controls.Add(this.LayoutPanel);
            this.Text = "开始使用";
            this.LayoutPanel.ResumeLayout(false);
            this.FooterPanel.ResumeLayout(false);
            this.FooterPanel.PerformLayout();
            this.HeaderPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
            this.RightPanel.ResumeLayout(false);
            this.LeftPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// CenterPanel depends only on the current ClientSize and the panel's limits, so running it
        /// from both this event and OnResize gives the same result.
        /// </summary>
        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);

            CenterPanel();
        }

        protected override void OnResize(EventArgs eventargs)
        {
            base.OnResize(eventargs);

            CenterPanel();
        }
        private void CenterPanel()
        {
            // Suspending layout lets the separate Left, Size and Top changes take effect in a
            // single layout pass.
            SuspendLayout();

            // horizontal alignment
            LayoutPanel.Left = Math.Max(0, (ClientSize.Width - LayoutPanel.MaximumSize.Width) / 2);
            // A positive offset means the tab is wider than the panel's maximum, so the panel can
            // take its full 900 width. For example, a 1000-wide tab gives Left 50. A 700-wide tab
            // gives a negative offset, clamped to 0, and the panel takes the tab's width. Widths
            // under 640 are raised back to the MinimumSize.
            if (LayoutPanel.Left > 0)
            {
                // For bigger screen regions
                LayoutPanel.Size = new System.Drawing.Size(LayoutPanel.MaximumSize.Width, LayoutPanel.Size.Height);
            }
            else
            {
                // For smaller screen regions
                LayoutPanel.Size = new System.Drawing.Size(ClientSize.Width, LayoutPanel.Size.Height);
            }

            // vertical alignment
            LayoutPanel.Top = Math.Max(0, (ClientSize.Height - LayoutPanel.MaximumSize.Height) / 2);
            // Same rule as the width: a 700-tall tab gives Top 25 and height 650; a 600-tall tab
            // gives Top 0 and height 600, and anything under 540 is raised to the minimum.
            if (LayoutPanel.Top > 0)
            {
                // For bigger screen regions
                LayoutPanel.Size = new System.Drawing.Size(LayoutPanel.Size.Width, LayoutPanel.MaximumSize.Height);
            }
            else
            {
                // For smaller screen regions
                LayoutPanel.Size = new System.Drawing.Size(LayoutPanel.Size.Width, ClientSize.Height);
            }

            // With no argument, ResumeLayout lays out at once, so the docked sections fill the new
            // size.
            ResumeLayout();
        }

    }
}

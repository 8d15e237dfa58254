/*
 * A fixed-size WinForms dialog that acts as the AppContainer warning view. It shows text and a
 * painted info icon above Yes, No and Cancel buttons. ShowWarning shows it modally as built.
 * ShowWinConfigPanel first grows the form, adds a panel with a red warning label and a WinConfig
 * button, and then shows it modally. Each button calls Close and then raises its matching event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Notifications
{
	internal class AppContainerConfigurationMessageBox : Form, IAppContainerWarningView
	{
		private Panel pnlWinConfig;

		private Label lblWarning;

		private Button btnWinConfig;

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Panel pnlContent;

		private System.Windows.Forms.Button btnYes;

		private System.Windows.Forms.Button btnNo;

		private System.Windows.Forms.Button btnCancel;

		private System.Windows.Forms.Label lblText;

		private System.Windows.Forms.PictureBox picIcon;

		public event EventHandler YesClicked;

		public event EventHandler NoClicked;

		public event EventHandler CancelClicked;

		public event EventHandler WinConfigClicked;

		public AppContainerConfigurationMessageBox()
		{
			InitializeComponent();
			lblText.Text = "Windows uses an isolation technology called 'AppContainer' that may interfere with traffic capture from Immersive Applications and the Edge browser. Use the WinConfig button in Examplesoft Fiddler's toolbar to enable traffic capture.\n\nWould you like to learn more?\n\nTo disable this warning, click 'Cancel'.";
		}

		/// <summary>
		/// Because this is implemented explicitly, ShowWarning can be reached only through the
		/// interface, while ShowWinConfigPanel is public.
		/// </summary>
		void IAppContainerWarningView.ShowWarning()
		{
			ShowDialog();
		}

		public void ShowWinConfigPanel()
		{
			pnlWinConfig = new Panel();
			lblWarning = new Label();
			btnWinConfig = new Button();
			pnlWinConfig.SuspendLayout();
			pnlContent.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)picIcon).BeginInit();
			SuspendLayout();
			pnlContent.Controls.Add(pnlWinConfig);
			// Index 1 places the panel between lblText and picIcon. WinForms docks from the back,
			// so picIcon docks left first, the panel takes the bottom to the right of it, and
			// lblText fills the rest.
			pnlContent.Controls.SetChildIndex(pnlWinConfig, 1);
			// The content grows from 166 to 228. After the 20-pixel top padding that leaves 208,
			// which is picIcon's new height, split as 81 for the panel and 127 for lblText.
			pnlContent.Size = new System.Drawing.Size(473, 228);
			pnlWinConfig.Controls.Add(btnWinConfig);
			pnlWinConfig.Controls.Add(lblWarning);
			pnlWinConfig.Dock = DockStyle.Bottom;
			pnlWinConfig.Location = new System.Drawing.Point(77, 147);
			pnlWinConfig.Name = "pnlWinConfig";
			pnlWinConfig.Size = new System.Drawing.Size(396, 81);
			pnlWinConfig.TabIndex = 2;
			lblText.Size = new System.Drawing.Size(396, 127);
			picIcon.Size = new System.Drawing.Size(77, 208);
			// The buttons move down 62 pixels (181 to 243), matching the growth of the content and
			// of the client area (218 to 280).
			btnYes.Location = new System.Drawing.Point(186, 243);
			btnNo.Location = new System.Drawing.Point(282, 243);
			btnCancel.Location = new System.Drawing.Point(376, 243);
			lblWarning.Dock = DockStyle.Top;
			lblWarning.Font = new System.Drawing.Font("Microsoft Sans Serif", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			lblWarning.ForeColor = System.Drawing.Color.Red;
			lblWarning.Location = new System.Drawing.Point(0, 0);
			lblWarning.Name = "lblWarning";
			lblWarning.Size = new System.Drawing.Size(396, 50);
			lblWarning.TabIndex = 0;
			lblWarning.Text = "警告：默认浏览器可能正在AppContainer中运行。为了让Fiddler工作，您必须使用WinConfig工具启用默认浏览器容器的环回流量.";
			btnWinConfig.ImageList = Fiddler.FiddlerApplication.UI.imglToolbar;
			btnWinConfig.ImageKey = "Win8";
			btnWinConfig.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			btnWinConfig.Location = new System.Drawing.Point(297, 47);
			btnWinConfig.Name = "btnWinConfig";
			btnWinConfig.Size = new System.Drawing.Size(80, 25);
			btnWinConfig.TabIndex = 1;
			btnWinConfig.Text = "Win配置项";
			btnWinConfig.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			btnWinConfig.UseVisualStyleBackColor = true;
			btnWinConfig.Click += btnWinConfig_Click;
			ClientSize = new System.Drawing.Size(473, 280);
			pnlContent.ResumeLayout(false);
			pnlWinConfig.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)picIcon).EndInit();
			ResumeLayout(false);
			ShowDialog();
		}

		private void picIcon_Paint(object sender, PaintEventArgs e)
		{
			// picIcon has no image set, so this handler draws all it shows.
			e.Graphics.DrawIcon(SystemIcons.Information, 40, 0);
		}

		private void btnYes_Click(object sender, EventArgs e)
		{
			Close();
			RaiseEvent(YesClicked, e);
		}

		private void btnNo_Click(object sender, System.EventArgs e)
		{
			Close();
			RaiseEvent(NoClicked, e);
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Close();
			RaiseEvent(CancelClicked, e);
		}

		private void btnWinConfig_Click(object sender, System.EventArgs e)
		{
			Close();
			RaiseEvent(WinConfigClicked, e);
		}

		/// <summary>
		/// The null check covers unsubscribed events; the presenter never subscribes to NoClicked.
		/// </summary>
		private void RaiseEvent(EventHandler handler, System.EventArgs eventArgs)
		{
			if (handler != null)
			{
				handler(this, eventArgs);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// No is both AcceptButton and, like Cancel, has DialogResult.Cancel, so pressing Enter
		/// picks No.
		/// </summary>
		private void InitializeComponent()
		{
			pnlContent = new System.Windows.Forms.Panel();
			lblText = new System.Windows.Forms.Label();
			picIcon = new System.Windows.Forms.PictureBox();
			btnYes = new System.Windows.Forms.Button();
			btnNo = new System.Windows.Forms.Button();
			btnCancel = new System.Windows.Forms.Button();
			pnlContent.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)picIcon).BeginInit();
			SuspendLayout();
			pnlContent.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			pnlContent.BackColor = System.Drawing.SystemColors.InactiveBorder;
			pnlContent.Controls.Add(lblText);
			pnlContent.Controls.Add(picIcon);
			pnlContent.Location = new System.Drawing.Point(0, 0);
			pnlContent.Name = "pnlContent";
			pnlContent.Padding = new System.Windows.Forms.Padding(0, 20, 0, 0);
			pnlContent.Size = new System.Drawing.Size(473, 166);
			pnlContent.TabIndex = 0;
			lblText.Dock = DockStyle.Fill;
			lblText.Font = new System.Drawing.Font("Microsoft Sans Serif", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			lblText.Location = new System.Drawing.Point(77, 20);
			lblText.Name = "lblText";
			lblText.Size = new System.Drawing.Size(396, 146);
			lblText.TabIndex = 0;
			lblText.Text = "lblText";
			picIcon.Dock = DockStyle.Left;
			picIcon.Location = new System.Drawing.Point(0, 20);
			picIcon.Name = "picIcon";
			picIcon.Size = new System.Drawing.Size(77, 146);
			picIcon.TabIndex = 1;
			picIcon.TabStop = false;
			picIcon.Paint += picIcon_Paint;
			btnYes.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnYes.Location = new System.Drawing.Point(186, 181);
			btnYes.Name = "btnYes";
			btnYes.Size = new System.Drawing.Size(77, 25);
			btnYes.TabIndex = 3;
			btnYes.Text = "&Yes";
			btnYes.UseVisualStyleBackColor = true;
			btnYes.Click += btnYes_Click;
			btnNo.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnNo.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			btnNo.Location = new System.Drawing.Point(282, 181);
			btnNo.Name = "btnNo";
			btnNo.Size = new System.Drawing.Size(77, 25);
			btnNo.TabIndex = 1;
			btnNo.Text = "&No";
			btnNo.UseVisualStyleBackColor = true;
			btnNo.Click += btnNo_Click;
			btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			btnCancel.Location = new System.Drawing.Point(376, 181);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new System.Drawing.Size(77, 25);
			btnCancel.TabIndex = 2;
			btnCancel.Text = "&Cancel";
			btnCancel.UseVisualStyleBackColor = true;
			btnCancel.Click += btnCancel_Click;
			AcceptButton = btnNo;
			AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(473, 218);
			Controls.Add(btnCancel);
			Controls.Add(btnNo);
			Controls.Add(btnYes);
			Controls.Add(pnlContent);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			KeyPreview = true;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "AppContainerConfigurationMessageBox";
			ShowIcon = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "AppContainer Configuration";
			pnlContent.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)picIcon).EndInit();
			ResumeLayout(false);
		}
	}
}

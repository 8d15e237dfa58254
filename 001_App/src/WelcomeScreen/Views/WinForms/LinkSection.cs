using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelcomeScreen.Views.WinForms
{
    /// <summary>
    /// A welcome-tab section: a heading over a column of links, each running its action when clicked.
    /// </summary>
    public class LinkSection : UserControl
    {
        private readonly Label lblTitle;

        private readonly FlowLayoutPanel pnlLinks;

        protected LinkSection(string sTitle)
        {
            this.pnlLinks = new FlowLayoutPanel();
            this.pnlLinks.Dock = DockStyle.Fill;
            this.pnlLinks.FlowDirection = FlowDirection.TopDown;
            this.pnlLinks.WrapContents = false;
            this.pnlLinks.AutoScroll = true;
            this.lblTitle = new Label();
            this.lblTitle.Dock = DockStyle.Top;
            this.lblTitle.Font = new Font(this.Font.FontFamily, 12F, FontStyle.Bold);
            this.lblTitle.Height = 28;
            this.lblTitle.Text = sTitle;
            this.Controls.Add(this.pnlLinks);
            this.Controls.Add(this.lblTitle);
        }

        public LinkLabel[] Links
        {
            get
            {
                LinkLabel[] arrLinks = new LinkLabel[this.pnlLinks.Controls.Count];
                this.pnlLinks.Controls.CopyTo(arrLinks, 0);
                return arrLinks;
            }
        }

        public LinkLabel AddLink(string sText, Image oIcon, Action oAction)
        {
            LinkLabel oLink = new LinkLabel();
            oLink.AutoSize = true;
            oLink.Text = sText;
            if (oIcon != null)
            {
                oLink.Image = oIcon;
                oLink.ImageAlign = ContentAlignment.MiddleLeft;
                oLink.Padding = new Padding(oIcon.Width + 4, 2, 0, 2);
            }
            oLink.LinkClicked += delegate (object sender, LinkLabelLinkClickedEventArgs e) { oAction(); };
            this.pnlLinks.Controls.Add(oLink);
            return oLink;
        }

        public void ClearLinks()
        {
            this.pnlLinks.Controls.Clear();
        }
    }
}

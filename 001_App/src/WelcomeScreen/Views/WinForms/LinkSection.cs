/*
 * Builds a titled section whose links form one scrolling top-down column; subclasses pass the
 * heading to the constructor, fill the column through AddLink and can empty it with ClearLinks
 * before refilling.
 */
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
            // Without wrapping the links stay in one column, and AutoScroll adds a scrollbar once
            // they outgrow the section.
            this.pnlLinks.WrapContents = false;
            this.pnlLinks.AutoScroll = true;
            this.lblTitle = new Label();
            this.lblTitle.Dock = DockStyle.Top;
            this.lblTitle.Font = new Font(this.Font.FontFamily, 12F, FontStyle.Bold);
            this.lblTitle.Height = 28;
            this.lblTitle.Text = sTitle;
            // The fill panel is added before the Top-docked title, so the title takes the top
            // strip and the panel fills the space below it.
            this.Controls.Add(this.pnlLinks);
            this.Controls.Add(this.lblTitle);
        }

        /// <summary>
        /// Adds a link; with an icon, the two stand in a row.
        /// </summary>
        public LinkLabel AddLink(string sText, Image oIcon, Action oAction)
        {
            LinkLabel oLink = new LinkLabel();
            oLink.AutoSize = true;
            oLink.Text = sText;
            oLink.LinkClicked += delegate (object sender, LinkLabelLinkClickedEventArgs e) { oAction(); };
            if (oIcon == null)
            {
                this.pnlLinks.Controls.Add(oLink);
                return oLink;
            }
            // With an icon, the picture and link share an auto-sized, margin-free row that enters
            // the column as one item; the link itself is returned either way.
            FlowLayoutPanel oRow = new FlowLayoutPanel();
            oRow.AutoSize = true;
            oRow.WrapContents = false;
            oRow.Margin = Padding.Empty;
            PictureBox oPicture = new PictureBox();
            oPicture.Image = oIcon;
            oPicture.Size = oIcon.Size;
            oRow.Controls.Add(oPicture);
            oRow.Controls.Add(oLink);
            this.pnlLinks.Controls.Add(oRow);
            return oLink;
        }

        public void ClearLinks()
        {
            this.pnlLinks.Controls.Clear();
        }
    }
}

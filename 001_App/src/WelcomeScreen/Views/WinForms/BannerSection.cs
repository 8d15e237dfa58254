/*
 * Shows one banner as a bold title over a text block over a link; the Banner setter fills all
 * three and stores the address the link opens, and the link appears only when that address is
 * non-empty.
 */
using System.Drawing;
using System.Windows.Forms;
using App.Settings2;
using Fiddler;

namespace WelcomeScreen.Views.WinForms
{
    /// <summary>
    /// The promotional banner: a title, a text and a link; empty until a banner is set.
    /// </summary>
    public class BannerSection : UserControl
    {
        private readonly Label lblTitle;

        private readonly Label lblText;

        private readonly LinkLabel lnkMore;

        private string sLink;

        public BannerSection()
        {
            this.lnkMore = new LinkLabel();
            this.lnkMore.Dock = DockStyle.Top;
            this.lnkMore.Text = "了解更多...";
            this.lnkMore.Visible = false;
            // Reads sLink at click time, so it opens the link of the most recently set banner.
            this.lnkMore.LinkClicked += delegate { Utilities.LaunchHyperlink(this.sLink); };
            this.lblText = new Label();
            this.lblText.Dock = DockStyle.Top;
            this.lblText.Height = 60;
            this.lblTitle = new Label();
            this.lblTitle.Dock = DockStyle.Top;
            this.lblTitle.Font = new Font(this.Font.FontFamily, 12F, FontStyle.Bold);
            this.lblTitle.Height = 28;
            // With Dock Top, the control added last sits highest, so this order stacks title, then
            // text, then link from the top down.
            this.Controls.Add(this.lnkMore);
            this.Controls.Add(this.lblText);
            this.Controls.Add(this.lblTitle);
        }

        public Banner Banner
        {
            set
            {
                this.lblTitle.Text = value.Title;
                this.lblText.Text = value.Text;
                this.sLink = value.Link;
                this.lnkMore.Visible = !string.IsNullOrEmpty(value.Link);
            }
        }
    }
}

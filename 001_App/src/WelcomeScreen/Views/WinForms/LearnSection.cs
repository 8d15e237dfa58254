using System;
using System.Drawing;
using Fiddler;
using WelcomeScreen.Models;
using WelcomeScreen.Resources;

namespace WelcomeScreen.Views.WinForms
{
    /// <summary>
    /// One link for each member of Icons, with the bitmap of the same name.
    /// </summary>
    public class LearnSection : LinkSection
    {
        private static readonly string[] arrTexts = { "文档", "文章", "博客", "视频" };

        public LearnSection() : base("学习")
        {
            foreach (Icons oIcon in Enum.GetValues(typeof(Icons)))
            {
                string sKeyword = "Welcome" + oIcon;
                AddLink(arrTexts[(int)oIcon], (Image)ImageResources.ResourceManager.GetObject(oIcon.ToString()),
                    delegate { Utilities.LaunchHyperlink(CONFIG.GetRedirUrl(sKeyword)); });
            }
        }
    }
}

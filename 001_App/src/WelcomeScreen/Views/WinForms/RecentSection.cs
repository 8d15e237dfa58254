namespace WelcomeScreen.Views.WinForms
{
    /// <summary>
    /// The recent archives; the window fills it from its recent-archives list.
    /// </summary>
    public class RecentSection : LinkSection
    {
        public RecentSection() : base("最近的存档")
        {
        }
    }
}

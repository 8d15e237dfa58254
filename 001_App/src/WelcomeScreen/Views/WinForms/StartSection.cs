namespace WelcomeScreen.Views.WinForms
{
    /// <summary>
    /// The actions the main window offers; the window adds them.
    /// </summary>
    public class StartSection : LinkSection
    {
        public StartSection() : base("开始")
        {
        }
    }
}

namespace App.Settings2
{
    /// <summary>
    /// The banner the content service sends (JSON).
    /// </summary>
    public class Banner
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public string Link { get; set; }
    }
}

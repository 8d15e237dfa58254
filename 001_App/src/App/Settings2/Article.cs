namespace App.Settings2
{
    /// <summary>
    /// One of the top articles the content service sends (JSON).
    /// </summary>
    public class Article
    {
        public string Title { get; set; }

        public string Link { get; set; }
    }
}

namespace App.Helpers.Objects.InApp
{
    /// <summary>
    /// The text that introduces the topics or the courses.
    /// </summary>
    public class ContentDescription
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }
}

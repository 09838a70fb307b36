namespace App.Helpers.Constants
{
    /// <summary>
    /// Kinds of content as the server numbers them (SearchResult.EntityType, Lesson's type id).
    /// </summary>
    public enum ObjectType
    {
        Meditation = 1,
        Practice = 2,
        Training = 4
    }
}

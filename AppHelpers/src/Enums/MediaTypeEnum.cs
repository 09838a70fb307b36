namespace App.Helpers.Enums
{
    /// <summary>
    /// Type ids of playable media as the player and the deep links carry them (typeid).
    /// </summary>
    public enum MediaTypeEnum
    {
        Meditation = 1,
        Practice = 2,
        Topic = 3,
        Lesson = 4
    }
}

namespace App.Helpers.Objects
{
    /// <summary>
    /// One viewing of a media item by a user.
    /// </summary>
    public class WatchedMedia : MeditationBaseModel
    {
    }
}

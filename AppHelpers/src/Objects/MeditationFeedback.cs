/*
 * Integer feedback a user gave for a media item, tied to a mood ID.
 */
namespace App.Helpers.Objects
{
    public class MeditationFeedback : BaseModel
    {
        public long UserId { get; set; }
        public long MoodId { get; set; }
        public long MediaId { get; set; }
        public int Feedback { get; set; }
    }
}

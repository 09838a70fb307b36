/*
 * Media record with an ID and two nullable IDs, MeditationId and PracticeId.
 */
namespace App.Helpers.Objects
{
    public class Media
    {
        public long Id { get; set; }
        public long? MeditationId { get; set; }
        public long? PracticeId { get; set; }
    }
}

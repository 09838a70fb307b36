/*
 * A user's comment on a media item, with its text, active flag, the author's full name and
 * AuthorPick.
 */
namespace App.Helpers.Objects
{
    public class MeditationComments : MeditationBaseModel
    {
        public string Text { get; set; }
        public bool Active { get; set; }

        public string AuthorFullName { get; set; }
        public string AuthorPick { get; set; }
    }
}

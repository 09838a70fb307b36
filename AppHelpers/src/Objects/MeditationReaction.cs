/*
 * A user's ReactionId for a media item. An extended form also carries a ReactionComment, which
 * holds its own id, ratingid and comment text.
 */
using System.Dynamic;

namespace App.Helpers.Objects
{
    public class MeditationReaction : MeditationBaseModel
    {
        public int ReactionId { get; set; }
    }

    public class MeditationReactionExtended : MeditationReaction
    {
        /// <summary>
        /// Ctro
        /// </summary>
        public MeditationReactionExtended()
        {
        }

        /// <summary>
        /// The empty constructor does not create this, so it stays null unless assigned.
        /// </summary>
        public ReactionComment Comment { get; set; }
    }

    public class ReactionComment
    {
        public long id { get; set; }

        public long ratingid { get; set; }

        public string comment { get; set; }
    }
}

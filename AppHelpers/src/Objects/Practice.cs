/*
 * Practice media item whose constructor creates the aggregated values while the base constructor
 * creates Details, plus a static converter that turns a practice into a Meditation.
 */
namespace App.Helpers.Objects
{
    /// <summary>
    /// Meditation Practice
    /// </summary>
    public class Practice : BaseMediaDetailedModel
    {
        public Practice()
        {
            AgregatedValues = new AgregatedInformation();
        }

        public int Premium { get; set; }
        public AgregatedInformation AgregatedValues { get; set; }

        /// <summary>
        /// Copies the shared fields but sets TypeId to 2 and Premium to 0 no matter what the
        /// practice holds. Details, AgregatedValues and KeyWords are the same objects as in the
        /// practice, so a change through one shows in the other.
        /// </summary>
        public static Meditation UglyHack(Practice pr)
        {
            return new Meditation
            {
                Id = pr.Id,
                Active = pr.Active,
                MediaId = pr.MediaId,
                AgregatedValues = pr.AgregatedValues,
                Details = pr.Details,
                Premium = 0,
                AuthorFullName = pr.AuthorFullName,
                AuthorId = pr.AuthorId,
                CdnMediaUrl = pr.CdnMediaUrl,
                CdnThumbUrl = pr.CdnThumbUrl,
                Name = pr.Name,
                Description = pr.Description,
                KeyWords = pr.KeyWords,
                TypeId = 2,
                Created = pr.Created
            };
        }
    }
}

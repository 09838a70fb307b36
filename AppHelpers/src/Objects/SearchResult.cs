/*
 * Flat search-row models and the converters that build them from meditations, practices and
 * watched media. SearchResult holds the shared display fields, and its converters set EntityType
 * from ObjectType. SearchAllResult adds Premium and MediaId and has its own converters. Each
 * converter walks its input list in order and returns one new row per element, so an empty list
 * gives an empty list and a null list throws.
 */
using System.Collections.Generic;
using App.Helpers.Constants;

namespace App.Helpers.Objects
{
    public class SearchResult
    {
        public long EntityId { get; set; }
        public string EntityName { get; set; }
        public string EntityAuthor { get; set; }
        public string EntityThumbnail { get; set; }
        public int EntityType { get; set; }
        public double EntityRating { get; set; }
        public string EntityAverageColor { get; set; }
        public int Duration { get; set; }

        /// <summary>
        /// If the calling application has support to perform a search this value is irrelevant.
        /// </summary>
        public int Result { get; set; }

        /// <summary>
        /// Translates a list of Meditaion objects to SearchResult collection
        /// </summary>
        public static List<SearchResult> FromMeditation(List<Meditation> meditations)
        {
            // Reads Details and AgregatedValues on every item, so both must be non-null. The
            // constructors create both, but a null from JSON or from reassignment would throw
            // here.
            List<SearchResult> ret = new List<SearchResult>();
            foreach (var med in meditations)
            {
                ret.Add(new SearchResult
                {
                    EntityAuthor = med.AuthorFullName,
                    EntityAverageColor = med.Details.ThumbnailAverageColor,
                    EntityId = med.Id,
                    EntityName = med.Name,
                    EntityRating = med.AgregatedValues.Rating,
                    EntityThumbnail = med.CdnThumbUrl,
                    EntityType = (int)ObjectType.Meditation,
                    Duration = med.Details.Duration
                });
            }
            return ret;
        }

        /// <summary>
        /// Translates a list of Practice objects to SearchResult collection
        /// </summary>
        public static List<SearchResult> FromPractice(List<Practice> meditations)
        {
            // Same mapping as FromMeditation, except that EntityType is always Practice.
            List<SearchResult> ret = new List<SearchResult>();
            foreach (var med in meditations)
            {
                ret.Add(new SearchResult
                {
                    EntityAuthor = med.AuthorFullName,
                    EntityAverageColor = med.Details.ThumbnailAverageColor,
                    EntityId = med.Id,
                    EntityName = med.Name,
                    EntityRating = med.AgregatedValues.Rating,
                    EntityThumbnail = med.CdnThumbUrl,
                    EntityType = (int)ObjectType.Practice,
                    Duration = med.Details.Duration
                });
            }
            return ret;
        }
    }

    /// <summary>
    /// Search row that also carries Premium and MediaId, used where a listing mixes entity types.
    /// </summary>
    public class SearchAllResult : SearchResult
    {
        public int Premium { get; set; }
        public SearchAllResult()
        {

        }

        public long MediaId { get; set; }
        /// <summary>
        /// Copies the shared display fields but forces EntityType to 3 and Premium to 0. Result is
        /// not copied, and MediaId stays 0.
        /// </summary>
        public SearchAllResult(SearchResult sr)
        {
            EntityAuthor = sr.EntityAuthor;
            EntityAverageColor = sr.EntityAverageColor;
            EntityId = sr.EntityId;
            EntityName = sr.EntityName;
            EntityRating = sr.EntityRating;
            EntityThumbnail = sr.EntityThumbnail;
            EntityType = 3;
            Duration = sr.Duration;
            Premium = 0;
        }
        /// <summary>
        /// This hides the base FromMeditation, and the type named at the call site picks which one
        /// runs. A TypeId of 0 falls back to Meditation, and any other value is kept. For example,
        /// a practice converted by UglyHack has TypeId 2, so its EntityType is 2. Premium is copied
        /// from each meditation.
        /// </summary>
        public static new List<SearchAllResult> FromMeditation(List<Meditation> meditations)
        {
            List<SearchAllResult> ret = new List<SearchAllResult>();
            foreach (var med in meditations)
            {
                ret.Add(new SearchAllResult
                {
                    EntityAuthor = med.AuthorFullName,
                    EntityAverageColor = med.Details.ThumbnailAverageColor,
                    EntityId = med.Id,
                    EntityName = med.Name,
                    EntityRating = med.AgregatedValues.Rating,
                    EntityThumbnail = med.CdnThumbUrl,
                    EntityType = med.TypeId == 0 ? (int)ObjectType.Meditation : med.TypeId,
                    Duration = med.Details.Duration,
                    Premium = med.Premium
                });
            }
            return ret;
        }

        /// <summary>
        /// Copies only the listed fields, so EntityAuthor stays null and EntityRating and Duration
        /// stay 0. MediaId comes through, unlike in the other converters.
        /// </summary>
        public static List<SearchAllResult> FromWatchedMedia(List<WatchedMediaExt> meditations)
        {
            List<SearchAllResult> ret = new List<SearchAllResult>();
            foreach (var med in meditations)
            {
                ret.Add(new SearchAllResult
                {
                    EntityAverageColor = med.EntityAverageColor,
                    EntityId = med.EntityId,
                    EntityName = med.EntityName,
                    EntityThumbnail = med.EntityThumbnail,
                    EntityType = med.EntityType,
                    Premium = med.Premium,
                    MediaId = med.MediaId
                });
            }
            return ret;
        }
    }
}

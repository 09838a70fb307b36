/*
 * Flat record of a media item with its author, detail and rating fields held directly on the
 * object rather than in a nested MediaDetails; UserPortal.GetHistory deserializes lists of it. A
 * static converter turns a list of these records into SearchAllResult rows for list screens.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace App.Helpers.Objects
{
    public class BookmarkedMedia
    {

        /// <summary>
        /// Base Media ID
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// Base Media Creation Date
        /// </summary>
        public DateTime Created { get; set; }
        public long DetaildId { get; set; }
        public bool IsVideo { get; set; }
        public int VideoHeigh { get; set; }
        public int VideoWidth { get; set; }
        public int Duration { get; set; }
        public string Type { get; set; }
        public double Rating { get; set; }
        public string ThumbnailAverageColor { get; set; }
        public string CdnMediaUrl { get; set; }

        public string CdnThumbUrl { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string[] KeyWords { get; set; }

        /// <summary>
        /// Marked JsonIgnore so only the KeyWords array is serialized; the getter joins with commas
        /// and the setter splits on them, so {"calm","sleep"} becomes "calm,sleep". Nothing is
        /// trimmed, so "calm, sleep" yields " sleep". A null KeyWords or a null value makes these
        /// accessors throw.
        /// </summary>
        [JsonIgnore]
        public string KeyWordsStr
        {
            get
            {
                return string.Join(',', KeyWords);
            }
            set
            {
                KeyWords = value.Split(',');
            }
        }

        public long AuthorId { get; set; }
        public string AuthorFullName { get; set; }

        public bool Active { get; set; }

        /// <summary>
        /// Media Id
        /// </summary>
        public long MediaId { get; set; }

        public int TypeId { get; set; }

        public int Premium { get; set; }

        /// <summary>
        /// Transforms a list of objects into a collection of SearchResult objects
        /// </summary>
        public static List<SearchAllResult> ToSearchResult(List<BookmarkedMedia> meditations)
        {
            // Builds one row per record in input order, so an empty list gives an empty list.
            // EntityType is TypeId as stored, EntityId is Id, and MediaId is not set, so it stays
            // 0.
            List<SearchAllResult> ret = new List<SearchAllResult>();
            foreach (var med in meditations)
            {
                ret.Add(new SearchAllResult
                {
                    EntityAuthor = med.AuthorFullName,
                    EntityAverageColor = med.ThumbnailAverageColor,
                    EntityId = med.Id,
                    EntityName = med.Name,
                    EntityRating = med.Rating,
                    EntityThumbnail = med.CdnThumbUrl,
                    EntityType = med.TypeId,
                    Duration = med.Duration,
                    Premium = med.Premium
                });
            }
            return ret;
        }
    }
}

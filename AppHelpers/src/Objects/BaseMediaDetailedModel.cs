using Newtonsoft.Json;

namespace App.Helpers.Objects
{
    /// <summary>
    /// Base class for all meditation media  items
    /// </summary>
    public class BaseMediaDetailedModel : BaseModel
    {
        /// <summary>
        /// Ctro
        /// </summary>
        public BaseMediaDetailedModel()
        {
            // Details is never null after construction, although deserialized JSON containing a
            // null value overwrites it.
            Details = new MediaDetails();
        }


        /// <summary>
        /// Author's full name
        /// </summary>
        public string AuthorFullName { get; set; }

        /// <summary>
        /// Author Id
        /// </summary>
        public long AuthorId { get; set; }

        /// <summary>
        /// Published
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Media original url
        /// </summary>
        public string MediaRawUrl { get; set; }

        /// <summary>
        /// Media Database register
        /// </summary>
        public long MediaId { get; set; }

        /// <summary>
        /// Media thumbnail url
        /// </summary>
        public string ThumbRawUrl { get; set; }
        public string CdnMediaUrl { get; set; }

        public string CdnThumbUrl { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string[] KeyWords { get; set; }
        /// <summary>
        /// Excluded from JSON so the array alone is serialized.
        /// </summary>
        [JsonIgnore]
        public string KeyWordsStr
        {
            get
            {
                // Throws when KeyWords is null. For example, ["calm","sleep"] becomes
                // "calm,sleep".
                return string.Join(',', KeyWords);
            }
            set
            {
                // Throws on null. No trimming is done, so "a, b" gives "a" and " b".
                KeyWords = value.Split(',');
            }
        }

        public MediaDetails Details { get; set; }

        public int TypeId { get; set; }
    }
}

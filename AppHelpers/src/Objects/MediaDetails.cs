using App.Helpers.Worker.HttpHandler;
using Newtonsoft.Json;
using System;

namespace App.Helpers.Objects
{
    /// <summary>
    /// Meditation information
    /// </summary>
    public class MediaDetails
    {

        /// <summary>
        /// Record ID
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// Meditation ID
        /// </summary>
        public long MediaId { get; set; }

        /// <summary>
        /// Video
        /// </summary>
        public bool IsVideo { get; set; }

        /// <summary>
        /// Height if video
        /// </summary>
        public int VideoHeigh { get; set; }

        /// <summary>
        /// Length if video
        /// </summary>
        public int VideoWidth { get; set; }

        /// <summary>
        /// Seconds
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// Mp3
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Average Color
        /// </summary>
        public string ThumbnailAverageColor { get; set; }
    }
}

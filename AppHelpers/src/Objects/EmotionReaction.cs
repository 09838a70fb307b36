using Newtonsoft.Json;
using System.Collections.Generic;

namespace App.Helpers.Objects
{
    /// <summary>
    /// Governing emotions/meditations
    /// </summary>
    public class EmotionReaction
    {
        /// <summary>
        /// Emotion
        /// </summary>
        public string Mood { get; set; }

        /// <summary>
        /// Unique Key for requesting media
        /// </summary>
        public string Uk { get; set; }

        /// <summary>
        /// Database Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// List of emotions by mood.
        /// </summary>
        public List<Emotion> Emotions { get; set; }
    }
}

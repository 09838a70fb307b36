/*
 * Emotion entry; EmotionName maps to the JSON key "emotion", and KeyWord keeps its own name.
 */
using Newtonsoft.Json;

namespace App.Helpers.Objects
{
    public class Emotion
    {
        [JsonProperty("emotion")]
        public string EmotionName { get; set; }
        public string KeyWord { get; set; }
    }
}

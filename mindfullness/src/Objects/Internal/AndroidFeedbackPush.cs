/*
 * Shapes a push payload for Newtonsoft.Json as a "notification" object with title and body and a
 * "data" object with an action, text, a mood response and a media object.
 */
using Newtonsoft.Json;
using System;

namespace mindfullness.src.Objects.Internal
{
    public class AndroidFeedbackPush
    {
        [JsonProperty("notification")]
        public Notification Nots { get; set; }
        [JsonProperty("data")]
        public Data Dat { get; set; }

        /// <summary>
        /// Both parts start non-null, so callers can set fields without creating them first.
        /// </summary>
        public AndroidFeedbackPush ()
        {
            Nots = new Notification();
            Dat = new Data();
        }

        public class Notification
        {
            [JsonProperty("title")]
            public string Title { get; set; }
            [JsonProperty("body")]
            public string Body { get; set; }
        }

        public class Data
        {
            [JsonProperty("action")]
            public string Action { get; set; }

            /// <summary>
            /// Without a JsonProperty attribute, these keep their C# names as JSON keys.
            /// </summary>
            public string Text { get; set; }
            public long MoodResponse { get; set; }

            public App.Helpers.Objects.BaseMediaDetailedModel MediaObject { get; set; }
        }
    }
}

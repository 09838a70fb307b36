using Newtonsoft.Json;
using System;

namespace App.Helpers.Objects
{
    /// <summary>
    /// Class holding data sent through Apple's Push Notifications
    /// </summary>
    public class AppleFeedbackPush
    {
        /// <summary>
        /// Ctro
        /// </summary>
        public AppleFeedbackPush()
        {
            // Created eagerly so that the nested Alert and Data are never null on a freshly built
            // push.
            aps = new Aps();
        }

        /// <summary>
        /// [aps] key containing major push object.
        /// </summary>
        public Aps aps { get; set; }

        /// <summary>
        /// Owned object
        /// </summary>
        public class Aps
        {
            /// <summary>
            /// Ctro
            /// </summary>
            public Aps()
            {
                // Both children are created up front, so a sender only fills in fields and never
                // null-checks.
                Alert = new Alert();
                Data = new Data();
            }
            /// <summary>
            /// Alert object
            /// </summary>
            public Alert Alert { get; set; }

            /// <summary>
            /// Custom data
            /// </summary>
            public Data Data { get; set; }
        }

        /// <summary>
        /// Owned object
        /// </summary>
        public class Alert
        {
            /// <summary>
            /// Push Title
            /// </summary>
            public string Title { get; set; }

            /// <summary>
            /// Push body
            /// </summary>
            public string Body { get; set; }
        }

        /// <summary>
        /// Owned object
        /// </summary>
        public class Data
        {
            /// <summary>
            /// Custom message
            /// </summary>
            public string Text { get; set; }

            /// <summary>
            /// Action requested
            /// </summary>
            public string Action { get; set; }

            /// <summary>
            /// Millis representing the mood requested in this push.
            /// </summary>
            public long MoodResponse { get; set; }

            /// <summary>
            /// Media embedded data.
            /// </summary>
            public BaseMediaDetailedModel MediaObject { get; set; }
        }
    }
}

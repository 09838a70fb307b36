/*
 * Forwards events to App Center Analytics, either by name alone or with string properties copied
 * into a new dictionary before they are sent.
 */
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;
namespace App.Background.Work.Helpers
{
    public class AnalyticsTracker
    {
		public static void Track(string name)
		{			
			Analytics.TrackEvent(name);
		}

        public static void Track(string name, Dictionary<string, string> pairs)
        {
            Dictionary<string, string> dictionaryOfProperties = new Dictionary<string, string>();

            // A null pairs argument throws here, before any event is sent.
            foreach (var pair in pairs)
            {
                dictionaryOfProperties.Add(pair.Key, pair.Value);
            }

            Analytics.TrackEvent(name, dictionaryOfProperties);

        }
    }
}

/*
 * Turns incoming Android intents into in-app navigation, either from a link URI that contains the
 * app scheme or from a custom intent action whose string extras carry a type id and an item id.
 * CheckForDeepLink handles intents whose flags include BroughtToFront and navigates at once.
 * SaveDeepUrl handles intents flagged NewTask by saving a URL string in preferences under
 * "DeepLinkId", and it converts the custom action into the same link shape that GenerateDeepUrl
 * builds. Link URLs have a last path segment that is Base64 of ASCII "typeId.itemId".
 * NavigateToLink and ParseMediaLink decode that segment and pick a details screen, and
 * organization links take a separate asynchronous lookup.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net; 
using App.Background.Work.Helpers;
using App.Background.Work.Views.Base;
using App.Helpers.Entities;
using App.Helpers.Enums;
using App.Helpers.Objects.Organization;
using App.Helpers.Portals;
using App.Helpers.Settings;
using mindfullness.src.Activity;
using mindfullness.src.Activity.Org;
using mindfullness.src.Activity.Topic;
using mindfullness.src.Permissions;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text;

namespace mindfullness.src.Helpers
{
    /// <summary>
    /// All members are static, so the class keeps no state of its own; any state lives in the
    /// intent, preferences or the global settings store.
    /// </summary>
    public class DeepLinkNavigationHelper
    {
        /// <summary>
        /// Matched as a case-insensitive substring anywhere in the URI text, not as the URI scheme
        /// alone.
        /// </summary>
        public const string AppScheme = "dalvetra.app";

        /// <summary>
        /// Checks if incoming activity intent is a deep link
        /// </summary>
        /// <param name="activity"></param>
        /// <returns>true if it has deep link, false if it doesn't</returns>
        public static bool CheckForDeepLink(Android.App.Activity activity)
        {
            // Only intents that bring an existing activity to the front are handled here; intents
            // flagged NewTask go through SaveDeepUrl instead.
            if (activity.Intent == null || !activity.Intent.Flags.HasFlag(ActivityFlags.BroughtToFront))
                return false;

            if (activity.Intent.Data != null && activity.Intent.Data.ToString().Contains(AppScheme,StringComparison.InvariantCultureIgnoreCase))
            {
                NavigateToLink(activity.Intent.Data.ToString(), activity as LogicActivity);

                // Clearing the data means a later check on the same intent no longer matches the
                // scheme test and cannot open the same link again.
                activity.Intent.SetData(Android.Net.Uri.Empty);
                activity.Finish();

                return true;
            }
            else if (!string.IsNullOrWhiteSpace(activity.Intent.Action) && activity.Intent.Action.Equals("com.full.mind.mindfullness.DeepLink", StringComparison.InvariantCultureIgnoreCase))
            {
                // Long ID + long TypeID (a lesson opens within its training)
                long deepTypeId = -1;
                long deepId = -1;

                string deepTypeIdS = activity.Intent.GetStringExtra("typeid");
                string deepIdS = activity.Intent.GetStringExtra("id");

                // A missing extra gives null, TryParse fails, and the method reports no deep link
                // without navigating.
                if (!long.TryParse(deepTypeIdS, out deepTypeId))
                    return false;

                if (!long.TryParse(deepIdS, out deepId))
                    return false;

                // a lesson of a training
                if (deepTypeId == (long)MediaTypeEnum.Lesson)
                {
                    // A lesson needs both a training id and a lesson id; deepId must still parse
                    // above, but this branch does not use it.
                    string trainingIdS = activity.Intent.GetStringExtra("trainingid");
                    string lessonIdS = activity.Intent.GetStringExtra("lessonId");

                    long trainingId = 0;
                    long playingMedia = 0;

                    if (!long.TryParse(trainingIdS, out trainingId))
                        return false;

                    if (!long.TryParse(lessonIdS, out playingMedia))
                        return false;

                    // Unlike the other branch, this one does not finish the current activity.
                    NavigateToLessonDetails(trainingId, playingMedia, activity as LogicActivity);
                }
                else
                {
                    NavigateToMeditationDetails(deepId, deepTypeId, activity as LogicActivity);

                    activity.Finish();
                }

                return true;
            }

            // if it isnt the root discard it (common bug is creating the same activity multiple times)
            if(!activity.IsTaskRoot && activity is AuthenticateActivity)
            {
                activity.Finish();
                return true;
            }

            return false;
        }

        public static void SaveDeepUrl(Android.App.Activity activity)
        {
            // The mirror of CheckForDeepLink: only intents that start a new task are saved here,
            // for handling once the app is ready.
            if (activity.Intent == null || !activity.Intent.Flags.HasFlag(ActivityFlags.NewTask))
                return;

            if (activity.Intent.Data != null && activity.Intent.Data.ToString().Contains(AppScheme, StringComparison.InvariantCultureIgnoreCase))
            {
                // The full link text is stored unchanged and overwrites any earlier value under
                // the same key.
                PreferencesHelper.SaveValue(activity, "DeepLinkId", activity.Intent.Data.ToString());
            }
            else if (!string.IsNullOrWhiteSpace(activity.Intent.Action) && activity.Intent.Action.Equals("com.full.mind.mindfullness.DeepLink", StringComparison.InvariantCultureIgnoreCase))
            {
                // Long ID + long TypeID
                long deepTypeId = -1;
                long deepId = -1;

                string deepTypeIdS = activity.Intent.GetStringExtra("typeid");
                string deepIdS = activity.Intent.GetStringExtra("id");

                if (!long.TryParse(deepTypeIdS, out deepTypeId))
                    return;

                if (!long.TryParse(deepIdS, out deepId))
                    return;

                // After successful parsing, both values are -1 only if the extras literally held
                // "-1".
                if (deepTypeId != -1 && deepId != -1)
                {
                    // save it the same way we would with an ordinary link
                    PreferencesHelper.SaveValue(activity, "DeepLinkId", GenerateDeepUrl("https://dalvetra.app/media/",(int)deepTypeId,deepId));
                }

                return;
            }
        }

        public static void NavigateToLink(string url, LogicActivity ba)
        {
            long itemId = -1;
            long deepTypeId = -1;

            try
            {
                // Any URL containing this word anywhere takes the organization route before media
                // parsing is tried.
                if (url.Contains("organization", StringComparison.InvariantCultureIgnoreCase))
                {
                    // organization share url (www.dalvetra.app/organization/....)
                    int idx = url.LastIndexOf("/") + 1;
                    // The last path segment decodes to ASCII "orgId.inheritBenefits", for example
                    // "12.1" gives orgId 12 and inheritBenefits 1.
                    byte[] data = System.Convert.FromBase64String(url.Substring(idx, url.Length - idx));
                    string org = System.Text.ASCIIEncoding.ASCII.GetString(data);

                    string[] orgData = org.Split(".");

                    int orgId = -1;

                    if (!int.TryParse(orgData[0], out orgId))
                        return;

                    int inheritBenefits = -1;

                    // If no dot was present, orgData[1] throws, and the catch below reports the
                    // error.
                    if (!int.TryParse(orgData[1], out inheritBenefits))
                        return;

                    // The lookup is asynchronous. The store updates and navigation, or the error
                    // message of a failure, run later on the UI thread.
                    OrganizationPortal.GetOrganization((Organization arg) =>
                    {
                        // The callback may arrive off the UI thread, so store changes and
                        // navigation are marshalled back to it.
                        ba.ExecuteOnUIThread(() =>
                        {
                            
                            // The organization object is stored as JSON, and the benefits flag is
                            // stored as its decimal text.
                            GlobalSettings.Instance.AddStore("userorganization", JsonConvert.SerializeObject(arg));
                            GlobalSettings.Instance.AddStore("userorganizationinheritbenefits", inheritBenefits.ToString());
                            GlobalSettings.Instance.Store.Remove("organizationOwner");

                           Navigation.GoTo(ba, typeof(JoinOrganizationActivity), false);
                        });
                        
                    }, ba, orgId, (code, str) =>
                    {
                        ba.ExecuteOnUIThread(() => ba.HandleBaseError(new Exception("OrganizationPortal.GetOrganization failed: " + code), ba.Resources.GetString(mindfullness.Resource.String.no_server_connection)));
                    });

                    // Returns before the lookup completes; navigation happens later in the success
                    // callback.
                    return;
                }

                deepTypeId = ParseMediaLink(url, out itemId);

                // Failed parses return -1, and zero ids are also refused, so only positive type
                // and item ids navigate.
                if (itemId <= 0 || deepTypeId <= 0)
                    return;

                switch (deepTypeId)
                {
                    // Meditation and music share one details screen, which receives the type id so
                    // it can tell them apart.
                    case 1: // meditation
                        NavigateToMeditationDetails(itemId, deepTypeId, ba);
                        break;
                    case 2: // music
                        NavigateToMeditationDetails(itemId, deepTypeId, ba);
                        break;
                    case 3: // topic
                        NavigateToTopicDetails(itemId, ba);
                        break;
                    case 4: // training
                        NavigateToTrainingDetails(itemId, ba);
                        break;
                    // Unknown type ids such as the lesson type are ignored here and reach no
                    // screen.
                    default:
                        return;
                }
            }
            catch(Exception e)
            {
                // Ids still read -1 here if the failure came before or during ParseMediaLink, for
                // example from a malformed Base64 segment.
                DataMessageException de = new DataMessageException("DeepLinking", e);
                de.AddData("url", url);
                de.AddData("item id", itemId.ToString());
                de.AddData("typeid", deepTypeId.ToString());
                ba.HandleBaseError(de, ba.Resources.GetString(mindfullness.Resource.String.cantfindmedia)); // message for the media not found
            }
        }

        protected static long ParseMediaLink(string url, out long mediaId)
        {
            long typeId = -1;
            mediaId = -1;

            // Everything from the first "?target_url=" onward is dropped, so
            // "…/media/ABC?target_url=x" becomes "…/media/ABC".
            if (url.Contains("?target_url="))
            {
                // remove the target url parameter
                int idx = url.IndexOf("?target_url=");
                url = url.Substring(0, idx);
            }

            // convert from app.dalvetra to the media id
            // old style link: standard video share url (www.dalvetra.app/media/XXXXX)
            // new style link: object type id + target media id

            string[] urlParts = url.Split("/");

            // Only the text after the last "/" is decoded; a trailing slash leaves an empty
            // segment, which decodes to empty data and returns -1 below.
            string data = System.Text.ASCIIEncoding.ASCII.GetString(System.Convert.FromBase64String(urlParts[urlParts.Length - 1]));
            // long format
            string[] urlSplitParts = data.Split(".");

            // Input with no dot returns -1 before any index into the parts is used; extra
            // dot-separated parts are ignored.
            if (string.IsNullOrWhiteSpace(data) || !data.Contains("."))
                return -1;

            if (!long.TryParse(urlSplitParts[0], out typeId))
                return -1;

            if (!long.TryParse(urlSplitParts[1], out mediaId))
                return -1;

            // Returns the type id, with the media id passed back through the out parameter; both
            // are -1 on failure.
            return typeId;
        }

        /// <summary>
        /// The bundle keys "id" and "typeid" match the intent extras that CheckForDeepLink reads.
        /// </summary>
        public static void NavigateToMeditationDetails(long id, long typeId, LogicActivity la)
        {
            Dictionary<string, string> bundle = new Dictionary<string, string>();
            bundle.Add("id", id.ToString());
            bundle.Add("typeid", typeId.ToString());

            // ActivityPicker chooses the concrete details activity for this caller rather than a
            // fixed type.
            Navigation.GoTo(la, ActivityPicker.MeditationDetails(la), bundle);
        }

        /// <summary>
        /// Keys "trainingid" and "lessonId" are case-specific strings that the receiving screen has
        /// to read exactly.
        /// </summary>
        public static void NavigateToLessonDetails(long trainingId, long playingMedia, LogicActivity la)
        {
            Dictionary<string, string> bundle = new Dictionary<string, string>();
            bundle.Add("trainingid", trainingId.ToString());
            bundle.Add("lessonId", playingMedia.ToString());

            Navigation.GoTo(la, ActivityPicker.LessonDetailsPicker(la), bundle);
        }

        public static void NavigateToTrainingDetails(long trainingId, LogicActivity la)
        {
            Dictionary<string, string> bundle = new Dictionary<string, string>();
            bundle.Add("trainingid", trainingId.ToString());

            Navigation.GoTo(la, ActivityPicker.TrainingDetailsPicker(la), bundle);
        }

        /// <summary>
        /// Unlike the other targets, the topic screen is a fixed activity type.
        /// </summary>
        public static void NavigateToTopicDetails(long id, LogicActivity la)
        {
            Dictionary<string, string> bundle = new Dictionary<string, string>();
            bundle.Add("id", id.ToString());

            Navigation.GoTo(la, typeof(TopicDetailsActivity), bundle);
        }

        public static string GenerateDeepUrl(string publicUrl, int typeId, long id)
        {
            // For typeId 1 and id 42 the text is "1.42", and its ASCII bytes are Base64-encoded
            // and appended to publicUrl, so publicUrl should end with "/" for ParseMediaLink to
            // find the segment.
            string video = string.Format("{0}.{1}", typeId, id);
            string idConverted = System.Convert.ToBase64String(System.Text.ASCIIEncoding.ASCII.GetBytes(video));
            return publicUrl + idConverted;
        }
    }
}

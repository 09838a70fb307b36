/*
 * Reads and writes single values in one private SharedPreferences file, addressed by the key
 * constants declared here. Each save opens an editor, writes or removes one key and calls Commit,
 * which writes synchronously before returning. Getters fall back to defaults when a key is absent:
 * an empty string, false, or -1 for int and long. Reading a key with a getter of a different type
 * than it was saved with throws. Only SaveValue and GetValue are extension methods on Context.
 */
using System.Text;
using Android.Content;

namespace App.Background.Work.Helpers
{
    public static class PreferencesHelper
    {
        /// <summary>
        /// Every method uses this one file name; changing it makes all previously saved values
        /// unreachable.
        /// </summary>
        const string PreferencesName = "mindfullness.preferences";

		/// <summary>
		/// The key strings are what is stored: renaming a constant is harmless, but changing its
		/// string loses data saved under the old key.
		/// </summary>
		public const string UserMessagePrefix = "usermessages.";
		public const string ExternalProviderId = "ExProvId";
		public const string OfflineModeDetails = "offlinemode";
		public const string PurchaseToken = "PurchaseToken";
		public const string SubscriptionInfo = "SubscriptionInfo";
        public const string InroVideoPlayed = "InroVideoPlayed";
        public const string LoginToken = "LoginToken";
        public const string UserObject = "UserObject";
        public const string ConfigObject = "ConfigObject";
        public const string NextAdShowTime = "NextAdShowTime";
        public const string MeditationPremiumSubscriptionTutorialShown = "MeditationPremiumSubscriptionTutorialShown";
        public const string FirstAppTour = "FirstAppTour";
        public const string FCNToken = "FCNToken";
        public const string FeedbackRequest = "com.full.mind.mindfullness.Feedback";
        public const string DeviceAuthenticationToken = "DeviceAuthenticationToken";
        public const string ProviderDeviceToken = "ProviderDeviceToken";
        public const string GoogleNotificationDeviceID = "GoogleNotificationDeviceID";
        public const string DeepLinkId = "DeepLinkId";
        public const string BackgroundObjects = "bgobjects";
        public const string CurrentBackGround = "currentbackground";
        public const string Recomendations = "recomendations";
        public const string UserSex = "UserSex";
        public const string SurveyId = "SurveyId";
        public const string SurveyBasedProposition = "SurveyBasedProposition";
        public const string WasUserAskedForNotificationPermission = "notificationpermissionrequest";
        public const string LstLogInDate = "LstLogInDate";
        public const string NextCheckForDemographicsData = "NextCheckForDemographicsData";
        public const string UserInputName = "UserInputName";
        
        public static void SaveValue(this Context context, string key, string value)
        {
            // Removal and put share one editor; within a commit the removals are applied before
            // the puts, so the new value is kept.
            ISharedPreferencesEditor editor = context.GetSharedPreferences(PreferencesName, FileCreationMode.Private).Edit();
            editor.Remove(key);            
            editor.PutString(key, value);
            editor.Commit();
        }

        public static void SaveIntValue(Context context, string key, int value)
        {
            ISharedPreferencesEditor editor = context.GetSharedPreferences(PreferencesName, FileCreationMode.Private).Edit();
            editor.PutInt(key, value);
            editor.Commit();
        }

        public static void SaveLongValue(Context context, string key, long value)
        {
            ISharedPreferencesEditor editor = context.GetSharedPreferences(PreferencesName, FileCreationMode.Private).Edit();
            editor.PutLong(key, value);
            editor.Commit();
        }

        public static void SaveBoolValue(Context context, string key, bool value) 
        {
            ISharedPreferencesEditor editor = context.GetSharedPreferences(PreferencesName, FileCreationMode.Private).Edit();
			editor.PutBoolean(key, value);
			editor.Commit();
		}

		public static void RemoveValue(Context context, string key)
		{
			ISharedPreferencesEditor editor = context.GetSharedPreferences(PreferencesName, FileCreationMode.Private).Edit();			
			editor.Remove(key);
			editor.Commit();
		}

        public static string GetValue(this Context context, string key)
        {
			// An empty result also comes from a stored empty string, so callers cannot tell an
			// absent key from an empty value.
			return context.GetSharedPreferences(PreferencesName, FileCreationMode.Private).GetString(key, "");
        }

		public static bool GetBool(Context context, string key)
		{
			return context.GetSharedPreferences(PreferencesName, FileCreationMode.Private).GetBoolean(key, false);
		}

        public static int GetInt(Context context, string key)
        {
            // -1 is the absent default here and for longs, so a stored -1 cannot be told apart
            // from a missing key.
            return context.GetSharedPreferences(PreferencesName, FileCreationMode.Private).GetInt(key, -1);
        }

		public static long GetLong(Context context, string key)
		{
			return context.GetSharedPreferences(PreferencesName, FileCreationMode.Private).GetLong(key, -1);
		}        
    }
}

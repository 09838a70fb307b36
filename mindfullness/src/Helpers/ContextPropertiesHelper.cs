using System;
using Android.Content;
using Android.OS;
using App.Background.Work.Helpers;
using App.Helpers.Objects;
using mindfullness.src.Activity.Base;
using Newtonsoft.Json;

namespace mindfullness.src.Helpers
{
    /// <summary>
    /// The user's subscription as kept on the device (pref SubscriptionInfo).
    /// </summary>
    public static class ContextPropertiesHelper
    {
        /// <summary>
        /// The stored subscription, valid or not; null when none is stored.
        /// </summary>
        public static SubscriptionInfo ActiveSubscription(this Context context)
        {
            var json = PreferencesHelper.GetValue(context, PreferencesHelper.SubscriptionInfo);
            return string.IsNullOrWhiteSpace(json) ? null : JsonConvert.DeserializeObject<SubscriptionInfo>(json);
        }

        public static void ClearSubscription(Context context)
        {
            PreferencesHelper.RemoveValue(context, PreferencesHelper.SubscriptionInfo);
        }

        /// <summary>
        /// Reads the subscription from the server into the preferences, then hands it (or null) to
        /// the callback; on an error the stored one stays.
        /// </summary>
        public static void PopulateSubscriptionInfo(DalvetraBaseActivity activity, Action<SubscriptionInfo> callback)
        {
            App.Helpers.Portals.v2.SubscriptionPortal.Get(info =>
            {
                if (info == null)
                    ClearSubscription(activity);
                else
                    PreferencesHelper.SaveValue(activity, PreferencesHelper.SubscriptionInfo, JsonConvert.SerializeObject(info));
                callback?.Invoke(info);
            }, activity, (code, message) => callback?.Invoke(ActiveSubscription(activity)));
        }
    }

    /// <summary>
    /// The device's registration for push messages (its Firebase token).
    /// </summary>
    public class PushNotificationHelper
    {
        public DeviceRegistrationInfo GenerateObject(long userId, string token)
        {
            return new DeviceRegistrationInfo
            {
                UserId = userId,
                ProviderToken = token,
                UserTag = Guid.NewGuid(),
                DeviceOs = "Android " + (int)Build.VERSION.SdkInt,
                DeviceManufacturer = Build.Manufacturer,
                DeviceModel = Build.Model
            };
        }

        /// <summary>
        /// Remembers the token the device registers with; a token Firebase has not handed over
        /// yet is taken from the preferences (NotificationService.OnNewToken keeps it there).
        /// </summary>
        public void RegisterDevice(DeviceRegistrationInfo info, Context context)
        {
            if (string.IsNullOrWhiteSpace(info.ProviderToken))
                info.ProviderToken = PreferencesHelper.GetValue(context, PreferencesHelper.ProviderDeviceToken);
            PreferencesHelper.SaveValue(context, PreferencesHelper.GoogleNotificationDeviceID, info.ProviderToken);
        }
    }
}

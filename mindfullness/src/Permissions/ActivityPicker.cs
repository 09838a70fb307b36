using System;
using System.Threading.Tasks;
using Android.Content;
using App.Background.Work.Views.Base;
using App.Helpers.Objects;
using mindfullness.src.Activity.Landing;
using mindfullness.src.Activity.MeditationDetails;
using mindfullness.src.Activity.Search;
using mindfullness.src.Activity.Trainings;
using mindfullness.src.Dialogs;
using mindfullness.src.Exceptions;
using mindfullness.src.Helpers;
using mindfullness.src.Helpers.Billing;

namespace mindfullness.src.Permissions
{
    /// <summary>
    /// What the user's subscription opens (pref SubscriptionInfo, SkuType 1 Plus, 2 Premium,
    /// counted only until ValidUntil) and the screen each kind of content opens in for them.
    /// </summary>
    public static class ActivityPicker
    {
        static int Level(Context context)
        {
            var subscription = ContextPropertiesHelper.ActiveSubscription(context);
            return subscription != null && subscription.ValidUntil > DateTime.UtcNow ? subscription.SkuType : 0;
        }

        /// <summary>Plus or Premium: offline copies, the full player.</summary>
        public static bool ElidgebleForPlus(Context context) => Level(context) >= 1;

        /// <summary>Premium: premium meditations and courses.</summary>
        public static bool ElidgebleForPremium(Context context) => Level(context) >= 2;

        /// <summary>Users without a subscription see ads.</summary>
        public static bool ElidgebleForAd(Context context) => Level(context) == 0;

        public static Type MeditationDetails(Context context) =>
            ElidgebleForPlus(context) ? typeof(SoundPlusActivity) : typeof(SoundActivity);

        public static Type LessonDetailsPicker(Context context) =>
            ElidgebleForPremium(context) ? typeof(PremiumLessonActivity) : typeof(LessonActivity);

        public static Type TrainingDetailsPicker(Context context) =>
            ElidgebleForPremium(context) ? typeof(PremiumTrainingDetailsActivity) : typeof(TrainingDetailsActivity);

        /// <summary>
        /// Search runs on the user's session; without one it throws InvalidTokenException.
        /// </summary>
        public static Type SearchPicker(Context context)
        {
            CheckSession(context);
            return typeof(SearchActivity);
        }

        /// <summary>
        /// Bookmarks are the user's own; without a session it throws InvalidTokenException.
        /// </summary>
        public static Type BookmarkPicker(Context context)
        {
            CheckSession(context);
            return typeof(BookmarkActivity);
        }

        static void CheckSession(Context context)
        {
            if (AuthenticationHelper.CheckToken(context) == null)
                throw new InvalidTokenException();
        }
    }

    /// <summary>
    /// Offers the subscription a feature needs.
    /// </summary>
    public static class SubscriptionActivityPicker
    {
        /// <summary>
        /// level 1: the feature needs Plus; 2: it needs Premium. A user without a subscription
        /// gets the plans dialog, a Plus user who needs Premium the upgrade, and a Premium user
        /// (from the profile's subscription button) the change down to Plus.
        /// </summary>
        public static async void GetDialog(int level, LogicActivity activity)
        {
            var subscription = ContextPropertiesHelper.ActiveSubscription(activity);
            var helper = new GooglePurchaseHelper();
            try
            {
                if (!ActivityPicker.ElidgebleForPlus(activity))
                {
                    var dialog = new SubscriptionDialog(activity) { Activity = activity, PurchaseAction = sku => helper.RunPurchaseFlow(activity, sku) };
                    dialog.Show();
                    await Setup(dialog, dialog.Setup);
                }
                else if (level >= 2 && !ActivityPicker.ElidgebleForPremium(activity))
                {
                    var dialog = new UpgradeToPermium(activity) { Activity = activity, PurchaseAction = sku => helper.RunUpgradeFlow(activity, sku, subscription) };
                    dialog.Show();
                    await Setup(dialog, dialog.Setup);
                }
                else if (level >= 2)
                {
                    var dialog = new DegradeToPlus(activity) { Activity = activity, PurchaseAction = sku => helper.RunDegradeFlow(activity, sku, subscription) };
                    dialog.Show();
                    await Setup(dialog, dialog.Setup);
                }
            }
            catch (Exception e)
            {
                activity.HandleBaseError(e);
            }
        }

        /// <summary>
        /// Without plans from Google Play the dialog cannot offer anything: it closes and says so.
        /// </summary>
        static async Task Setup(Android.App.Dialog dialog, Func<Task> setup)
        {
            try
            {
                await setup();
            }
            catch (BillingUnAvailableException)
            {
                dialog.Dismiss();
                var context = dialog.Context;
                GeneralDialog.CreateInfoDialog(context, context.GetString(Resource.String.c_billing_unavailable_title),
                    context.GetString(Resource.String.c_billing_unavailable_description), null).Show();
            }
        }
    }
}

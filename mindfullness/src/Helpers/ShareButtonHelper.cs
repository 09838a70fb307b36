/*
 * Offers two ways to share a content item: copy its public link to the clipboard, or post it
 * through the Facebook share dialog. The link is the configured public share URL plus Base64 of
 * ASCII "typeId.detailsId", the same shape that DeepLinkNavigationHelper parses. The configuration
 * is awaited first, and then a list dialog is built whose item labels and actions are paired by
 * index.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using App.Background.Work.Helpers;
using App.Helpers.Settings;
using mindfullness.src.Activity.Base;
using mindfullness.src.Dialogs;
using Xamarin.Facebook;
using Xamarin.Facebook.Share.Model;
using Xamarin.Facebook.Share.Widget;

namespace mindfullness.src.Helpers
{
    public class ShareButtonHelper
    {
        /// <summary>
        /// Declared async void, so callers cannot await it. Errors raised before the dialog is
        /// built are caught below.
        /// </summary>
        public static async void Click(DalvetraBaseActivity activity, IFacebookCallback impl, long detailsId, int typeId)
        {
            try
            {
                ShareDialog shareDialog = new ShareDialog(activity);

                // Exceptions from loading the configuration land in the catch block below.
                ApplicationConfiguration config = await activity.GetConfig();

                string url = config.PublicShareUrl;
                string video = string.Format("{0}.{1}", typeId, detailsId);

                var idConverted = System.Convert.ToBase64String(System.Text.ASCIIEncoding.ASCII.GetBytes(video));
                System.Collections.Generic.List<Action> actions = new System.Collections.Generic.List<Action>();

                // Labels at index 0 and 1 pair with the copy and share actions added below, in
                // that order.
                string[] items = new[] { activity.Resources.GetString(mindfullness.Resource.String.share_copy), activity.Resources.GetString(mindfullness.Resource.String.share_url) };

                actions.Add(() =>
                {
                    ClipboardManager clip = (ClipboardManager)activity.GetSystemService(Context.ClipboardService);
                    // Copies the full link as plain text with an empty label.
                    ClipData clipData = ClipData.NewPlainText("", url + idConverted);
                    clip.PrimaryClip = clipData;
                });
                actions.Add(() =>
                {
                    ShareLinkContent.Builder builder = new ShareLinkContent.Builder();
                    builder.SetContentUrl(Android.Net.Uri.Parse(url + idConverted));
                    builder.SetShareHashtag(new ShareHashtag.Builder().SetHashtag("#dalvetra").Build() as ShareHashtag);

                    ShareLinkContent shareLinkContent = builder.Build();

                    // A fresh callback manager is created on each share, and the caller's callback
                    // is registered with it before the dialog is shown.
                    ICallbackManager callbackManager = CallbackManagerFactory.Create();

                    shareDialog.RegisterCallback(callbackManager, impl);

                    shareDialog.Show(shareLinkContent as Java.Lang.Object);
                });

                // The actions run only when the user picks an item, so they execute after this
                // method has returned.
                ListDialog ld = new ListDialog(activity, items, actions.ToArray());
            }
            catch (Exception e)
            {
                App.Background.Work.Helpers.ErrorHandler.HandleBaseError(e);
            }
        }
    }
}

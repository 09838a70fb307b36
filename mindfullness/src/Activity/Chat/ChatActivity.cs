using System;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using App.Background.Work.Helpers;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Chat.Engine;
using mindfullness.src.Activity.Landing;

namespace mindfullness.src.Activity.Chat
{
    /// <summary>
    /// The onboarding chat: loads the script the server sends and runs it from its step 0 in the
    /// chat views; the list scrolls to the newest message and the permissions a step needs are
    /// asked for. Without a script the user goes on to the main menu.
    /// </summary>
    [Android.App.Activity(Label = "ChatActivity")]
    public class ChatActivity : DalvetraBaseActivity
    {
        const int PermissionRequestCode = 4711;

        protected ChatContext Chat { get; set; }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.chat_activity);
            Initialize();

            var source = new ChatSource();
            await source.BuildSource(this);
            if (source.Actions == null)
            {
                Navigation.GoToClearHistory(this, typeof(LandingMenuActivity), true);
                return;
            }

            Chat = new ChatContext(this, source);
            Chat.ViewNeedResize += Chat_ViewNeedResize;
            Chat.NeedPermissionRequest += Chat_NeedPermissionRequest;
            new ChatExecuter(Chat, this).Execute();
            // Read by the last-login step of the next chat.
            PreferencesHelper.SaveValue(this, "LstLogInDate", DateTime.Now.ToString("o"));
        }

        private void Chat_ViewNeedResize(int viewHeight)
        {
            var scroll = FindViewById<ScrollView>(Resource.Id.MainActivity_ScrollView1);
            scroll.Post(() => scroll.FullScroll(FocusSearchDirection.Down));
        }

        private void Chat_NeedPermissionRequest(string permission)
        {
            if (CheckSelfPermission(permission) != Permission.Granted)
            {
                RequestPermissions(new[] { permission }, PermissionRequestCode);
            }
        }
    }
}

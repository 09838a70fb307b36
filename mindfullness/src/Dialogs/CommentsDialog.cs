/*
 * Shows a comment screen for one media item by wiring itself into an activity execution context
 * instead of calling Show directly. OnCreate strips the title bar, sets the comments layout and
 * replaces the root background with the shared dialog background. ShowInExecutionContext registers
 * a comments UI flow, a comments loader that also acts as the pager, and a comment count loader,
 * then runs the context. The dialog becomes visible only when the context raises UiBuildCompleted,
 * so it never appears before its UI has been built.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Content;
using Android.Runtime;
using Android.Views;

using mindfullness;
using App.Background.Work.Views;
using AndroidX.RecyclerView.Widget;
using Android.Content.PM;
using Xamarin.Essentials;
using AndroidX.AppCompat.App;
using Google.Android.Material.BottomSheet;
using App.Background.Work.Views.Controls.List;
using mindfullness.src.Dialogs;
using Android.Graphics.Drawables;
using Android.Graphics;
using mindfullness.src.Helpers;
using Google.Android.Material.TextField;
using Object = Java.Lang.Object;
using Exception = Java.Lang.Exception;
using Google.Android.Material.Button;
using App.Background.Work.Helpers;
using App.Helpers;
using App.Helpers.Objects;
using App.Background.Work.Views.Controls;
using Android.Content.Res;

using mindfullness.src.DataLoad.BaseUiFlow;
using mindfullness.src.Activity.Base;
using AndroidX.Lifecycle;
using mindfullness.src.DataLoad;
using mindfullness.src.DataLoad.Comments;

namespace mindfullness.src.Dialogs
{
    public class CommentsDialog : Android.App.Dialog
    {
        protected System.Action<MeditationComments> SaveComment { get; set; }
        protected TextInputEditText Text { get; set; }
        protected MeditationComments ActiveComment { get; set; }
        protected long MediaId { get; set; }
        protected long UserId { get; set; }

        public System.Action<long> Delete { get; set; }

        public CommentsDialog(Context context) : base(context)
        {
        }

        public CommentsDialog(Context context, int themeResId) : base(context, themeResId)
        {
        }

        protected CommentsDialog(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected CommentsDialog(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener)
            : base(context, cancelable, cancelListener)
        {
        }

        protected CommentsDialog(Context context, bool cancelable, EventHandler cancelHandler)
            : base(context, cancelable, cancelHandler)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // NoTitle must precede SetContentView.
            this.RequestWindowFeature((int)WindowFeatures.NoTitle);
            this.SetContentView(Resource.Layout.comments_dialog_layout);
            // The dialog root takes its background from TextBackgroundHelper, so this dialog uses
            // the same background source as the meditation list dialog.
            FindViewById<ViewGroup>(Resource.Id.dialog).Background = TextBackgroundHelper.GetDialogBackground(Context);
        }

        /// <summary>
        /// The context receives both this dialog and the activity, and the media id goes to the
        /// context and to both loaders, so every registered piece works on the same item.
        /// Registration must finish before Execute, since Execute is what starts the work.
        /// </summary>
        public void ShowInExecutionContext(long mediaId, DalvetraBaseActivity activity)
        {
            var context = new ActivityExecutionContext<Android.App.Dialog>(this, activity)
            {
                MediaId = mediaId
            };

            context.RegisterUiFlow(new CommentsUiFlow(activity));

            var commentsDataLoad = new CommentsDataLoad(activity, activity, mediaId);
            // The same CommentsDataLoad instance is registered twice, once as a data load and once
            // as the pager, so loading and paging share one loader.
            context.RegisterDataLoad(commentsDataLoad);
            context.RegisterPager(commentsDataLoad);

            context.RegisterDataLoad(new CommentsCountDataLoad(activity, activity, mediaId));

            // Removing the handler before adding it keeps exactly one subscription on this
            // context.
            context.UiBuildCompleted -= EContext_UiBuildCompleted;
            context.UiBuildCompleted += EContext_UiBuildCompleted;

            context.Execute();
        }

        /// <summary>
        /// Raised by the context after the UI build, this is the only place that shows the dialog.
        /// </summary>
        private void EContext_UiBuildCompleted()
        {
            Show();
        }
    }
}

/*
 * A Dialog with no title whose content area is the container RelativeLayout from the
 * FullScreenTransparentDialog layout. Subclasses call AddContent to put views into that container
 * and IsInitialized to check whether any view has been added yet. Both helpers look the container
 * up by id, so they only work after OnCreate has set the content view.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.SwipeRefreshLayout.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Views;
using App.Background.Work.Views.Base;
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Portals;
using Java.Lang;
using RelativeLayout = Android.Widget.RelativeLayout;

namespace App.Background.Work.Views.Controls.Dialogs
{
    public class FullScreenTransparent : Dialog
    {
        public FullScreenTransparent(Android.Content.Context context) : base(context)
        {
        }

        public FullScreenTransparent(Android.Content.Context context, int themeResId) : base(context, themeResId)
        {
        }

        /// <summary>
        /// The Xamarin.Android runtime uses this constructor when it wraps an existing Java
        /// instance through JNI.
        /// </summary>
        protected FullScreenTransparent(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected FullScreenTransparent(Android.Content.Context context, bool cancelable, Android.Content.IDialogInterfaceOnCancelListener cancelListener) : base(context, cancelable, cancelListener)
        {
        }

        protected FullScreenTransparent(Android.Content.Context context, bool cancelable, System.EventHandler cancelHandler) : base(context, cancelable, cancelHandler)
        {
        }
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Android requires window features to be requested before content is set, so this call
            // must stay ahead of SetContentView.
            RequestWindowFeature((int) WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.FullScreenTransparentDialog);
        }

        protected bool IsInitialized()
        {
            var group = FindViewById<RelativeLayout>(Resource.Id.container);
            // Returns true once the container has at least one child, for example after one
            // AddContent call; an empty container gives false.
            return group.ChildCount != 0;
        }

        protected void AddContent(View view)
        {   
            var group = FindViewById<RelativeLayout>(Resource.Id.container);
            // Each call appends another child, so calling it twice stacks two views in the
            // container.
            group.AddView(view);
        }
    }
}

/*
 * Shows a full-screen confirmation for a delete, with its layout built only on the first call.
 * Show stores the caller's action, then inflates and wires the layout once when the base class
 * reports it is not yet initialized. It sets the title text from the type id, shows the window and
 * stretches it to full width. The delete button runs the stored action, and cancel dismisses the
 * dialog.
 */
using System;
using Android.Content;
using Android.Runtime;
using App.Background.Work.Views.Base;
using App.Background.Work.Views.Controls;
using App.Background.Work.Views.Controls.Dialogs;
using Android.Views;
using Android.Widget;
using mindfullness;
using App.Background.Work.Helpers;
using Android.App;
using Android.Graphics.Drawables;
using Android.Graphics;
using Object = Java.Lang.Object;
using Exception = Java.Lang.Exception;

namespace mindfullness.src.Dialogs
{
    public class ConfirmDeleteDialog : FullScreenTransparent
    {
        /// <summary>
        /// Replaced on every Show call, so the delete button always runs the action from the most
        /// recent call, even though its click handler was wired only once.
        /// </summary>
        private System.Action Action { get; set; }
        public ConfirmDeleteDialog(Context context) : base(context)
        {
        }

        public ConfirmDeleteDialog(Context context, int themeResId) : base(context, themeResId)
        {
        }

        protected ConfirmDeleteDialog(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected ConfirmDeleteDialog(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener) : base(context, cancelable, cancelListener)
        {
        }

        protected ConfirmDeleteDialog(Context context, bool cancelable, EventHandler cancelHandler) : base(context, cancelable, cancelHandler)
        {
        }

        public void Show(LogicActivity ba, long typeId, System.Action action)
        {
            Action = action;
            // Everything inside this block runs only the first time. On later calls the existing
            // layout, the buttons and the title text stay as they were.
            if (!IsInitialized())
            {
                var inflatedLayout = (RelativeLayout)ba.LayoutInflater.Inflate(Resource.Layout.delete_confirmation_dialog, null);
                AddContent(inflatedLayout);

                var objTitle = inflatedLayout.FindViewById<AdjustableTextView>(Resource.Id.obj_title);
                var cancel = inflatedLayout.FindViewById<AdvButton>(Resource.Id.cancel);
                var delete = inflatedLayout.FindViewById<AdvButton>(Resource.Id.delete_button);

                // The delete button gets the dark button tint and a delete icon drawn in white.
                delete.BackgroundTintList = UiStyles.Instance.GetDarkButtonColorStateList(Context);
                ba.PrepareImage(Resource.Drawable.delete, (arg) => { delete.Icon = arg; }, Color.White);

                // Removing before adding keeps a single handler on each button.
                cancel.Click -= Cancel_Click;
                cancel.Click += Cancel_Click;

                delete.Click -= Delete_Click;
                delete.Click += Delete_Click;

                // The title layout text is used as a format string. A type of 1 puts the course
                // word into it, 2 the collection word, and 4 replaces the whole text with the
                // error message about deleting authors. Any other type leaves the layout text
                // unchanged.
                if (typeId == 1)
                {
                    objTitle.Text = string.Format(objTitle.Text, Context.Resources.GetString(Resource.String.delete_course_obj));
                }

                if (typeId == 2)
                {
                    objTitle.Text = string.Format(objTitle.Text, Context.Resources.GetString(Resource.String.delete_collection_obj));
                }

                if (typeId == 4)
                {
                    objTitle.Text = Context.Resources.GetString(Resource.String.err_deleting_authors);
                }
            }
            Show();
            // The window layout is set after Show, so it takes the full screen width and wraps its
            // content in height.
            Window.SetLayout(WindowManagerLayoutParams.MatchParent, WindowManagerLayoutParams.WrapContent);
        }

        /// <summary>
        /// Only invokes the stored action; nothing in this handler dismisses the dialog.
        /// </summary>
        private void Delete_Click(object sender, EventArgs e)
        {
            Action?.Invoke();
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            Dismiss();
        }
    }
}

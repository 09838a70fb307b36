/*
 * Collects an author name in a titleless dialog. Show wires the cancel label with a back icon and
 * configures the name field: four lines, a length limit, black text and a hint. It then styles the
 * save button and shows the dialog. Save passes the trimmed text to the caller's callback only if
 * the field validates, and cancel hides and disposes the dialog.
 */
using System;
using Android.App;
using Google.Android.Material.TextField;
using Google.Android.Material.Button;
using AndroidX.AppCompat.App;

using Android.Graphics;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Views;
using App.Background.Work.Views.Controls;
using mindfullness;
using App.Background.Work.Views.Base;
using Android.Graphics.Drawables;
using Object = Java.Lang.Object;
using Exception = Java.Lang.Exception;
using Android.Content.PM;
using AndroidX.Core.Content;
using App.Background.Work.Views.Controls.MenuViewObjects;
using Newtonsoft.Json;
using Android.OS;
using Google.Android.Material.Dialog;

namespace mindfullness.src.Dialogs
{
    public class NewAuthorDialog : Android.App.Dialog
    {
        public NewAuthorDialog(Context context) : base(context)
        {
        }

        public NewAuthorDialog(Context context, int themeResId) : base(context, themeResId)
        {
        }

        protected NewAuthorDialog(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected NewAuthorDialog(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener)
            : base(context, cancelable, cancelListener)
        {
        }

        protected NewAuthorDialog(Context context, bool cancelable, EventHandler cancelHandler) : base(context, cancelable,
            cancelHandler)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // NoTitle has to come before SetContentView.
            this.RequestWindowFeature((int)WindowFeatures.NoTitle);
            this.SetContentView(Resource.Layout.create_author);
        }


        /// <summary>
        /// Show must run after the content view exists, because every view here is looked up with
        /// FindViewById.
        /// </summary>
        public void Show(LogicActivity ba, System.Action<string> saveAuthor)
        {
            var cancel = FindViewById<AdjustableTextView>(Resource.Id.cancel);
            // Removing before adding keeps a single cancel handler across repeated Show calls.
            cancel.Click -= Cancel_Click;
            cancel.Click += Cancel_Click;

            // The back icon bitmap is wrapped in a drawable and placed at the start side of the
            // cancel label.
            var imageBitmap = IconCache.GetTextIcon(ba, Resource.Drawable.back);

            cancel.SetCompoundDrawablesRelativeWithIntrinsicBounds(
                new BitmapDrawable(ba.Resources, imageBitmap),
                null,
                null,
                null
            );

            var text = FindViewById<AdvEditText>(Resource.Id.author_name);
            // Setting both MinLines and MaxLines to 4 fixes the field at four lines. SetMaxLength
            // caps the input at 2040 characters.
            text.MinLines = 4;
            text.MaxLines = 4;
            text.SetMaxLength(2040);
            text.SetTextColor(Color.Black);
            text.Hint = Context.Resources.GetString(Resource.String.author_hint);

            var btn = FindViewById<AdvButton>(Resource.Id.save_author);
            btn.BackgroundTintList = UiStyles.Instance.GetPrimaryButtonColors(Context);
            ba.PrepareImage(Resource.Drawable.check, (arg) => { btn.Icon = arg; }, Color.White);

            btn.Click += (a, b) =>
            {
                // saveAuthor is called only when Validate returns true, with leading and trailing
                // whitespace removed. Saving does not hide the dialog in this handler.
                if (text.Validate())
                {
                    saveAuthor?.Invoke(text.Text.Trim());
                }
            };

            Show();
        }

        /// <summary>
        /// The dialog is hidden first, then disposed.
        /// </summary>
        private void Cancel_Click(object sender, EventArgs e)
        {
            Hide();
            Dispose();
        }
    }
}

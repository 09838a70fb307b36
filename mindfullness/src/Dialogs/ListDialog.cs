/*
 * Shows an action picker at construction and runs the action that matches the tapped item. The
 * options and actions arrays are paired by index, and the object itself serves as the item click
 * listener.
 */
using System;
using System.Text;
using Android.App;
using Android.Content;

using Java.Lang;
using App.Background.Work.Helpers;
using App.Background.Work.Views;
using AndroidX.AppCompat.App;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace mindfullness.src.Dialogs
{
    public class ListDialog : Java.Lang.Object, IDialogInterfaceOnClickListener
    {
        System.Action[] Actions { get; set; }
        AlertDialog Dialog { get; set; }

        public ListDialog(BaseActivity ba, string[] options, System.Action[] actions)
        {
            Actions = actions;

            var builder = new AlertDialog.Builder(ba);
            builder.SetTitle(ba.Resources.GetString(Resource.String.select_action));
            builder.SetItems(options, this);

            Dialog = builder.Create();
            Dialog.Show();
        }

        /// <summary>
        /// which is the tapped item's index into options and is used unchanged on actions. A
        /// shorter actions array throws, and a null entry does nothing.
        /// </summary>
        public void OnClick(IDialogInterface dialog, int which)
        {
            Dialog.Hide();
            Actions[which]?.Invoke();
        }
    }
}

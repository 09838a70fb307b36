/*
 * Static factories for simple alert dialogs: an info message, a text prompt and a two-choice
 * prompt. Each factory builds the dialog with its title and message, wires its buttons and returns
 * it unshown, so the caller must call Show. A button runs its callback first, then dismisses and
 * disposes the dialog. ShowFinalActionableMessage builds and shows a fixed success dialog in one
 * step.
 */
using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.Widget;
using App.Background.Work.Views;
using AlertDialog = Android.App.AlertDialog;

namespace mindfullness.src.Dialogs
{
    public class GeneralDialog
    {
        public GeneralDialog()
        {
        }

        public static Android.App.Dialog CreateInfoDialog(
            Context ba,
            string title,
            string message,
            System.Action onDismiss)
        {
            AlertDialog dialog = new AlertDialog.Builder(ba).Create();
            dialog.SetTitle(title);
            // The two-character sequence backslash-n in the message is turned into a real line
            // break. A null message throws here, because Replace is called on it.
            dialog.SetMessage(message.Replace("\\n", Environment.NewLine));
            // The callback runs before Dismiss and Dispose. A null onDismiss is skipped, and the
            // dialog still closes.
            dialog.SetButton("OK", (sender, arg) => {
                onDismiss?.Invoke();
                dialog.Dismiss();
                dialog.Dispose();
            });

            return dialog;
        }

        /// <summary>
        /// The entered text goes to onDismiss only on OK. Cancel closes the dialog without calling
        /// back.
        /// </summary>
        public static Android.App.Dialog CreateInputTextDialog(
            Context ba,
            string title,
            string message,
            System.Action<string> onDismiss)
        {

            EditText input = new EditText(ba);
            AlertDialog dialog = new AlertDialog.Builder(ba).Create();
            dialog.SetTitle(title);
            dialog.SetMessage(message.Replace("\\n", Environment.NewLine));
            dialog.SetView(input);
            dialog.SetButton("OK", (sender, arg) => {
                onDismiss?.Invoke(input.Text);
                dialog.Dismiss();
                dialog.Dispose();
            });
            dialog.SetButton2(ba.GetString(Resource.String.cancel), (a, b) => {
                dialog.Dismiss();
                dialog.Dispose();
            });

            return dialog;
        }

        /// <summary>
        /// Button labels come from the two string resource ids. Each button runs its own callback,
        /// then dismisses and disposes the dialog.
        /// </summary>
        public static Android.App.Dialog CreateDualOptionsInfoDialog(
            BaseActivity ba,
            string title,
            string message,
            int okResource,
            int canceResource,
            System.Action onOk,
            System.Action onCancel)
        {
            AlertDialog dialog = new AlertDialog.Builder(ba).Create();
            dialog.SetTitle(title);
            dialog.SetMessage(message.Replace("\\n", Environment.NewLine));
            dialog.SetButton(ba.GetString(okResource), (sender, arg) => {
                onOk?.Invoke();
                dialog.Dismiss();
                dialog.Dispose();
            });
            dialog.SetButton2(ba.GetString(canceResource), (sender, arg) => {
                onCancel?.Invoke();
                dialog.Dismiss();
                dialog.Dispose();
            });

            return dialog;
        }

        /// <summary>
        /// Title and message are fixed string resources. The dialog is shown here rather than
        /// returned, and OK runs the action if one was given.
        /// </summary>
        public static void ShowFinalActionableMessage(System.Action action, Context ctx)
        {
            var builder = new AlertDialog.Builder(ctx);
            builder.SetTitle(Resource.String.dlg_success_title);
            builder.SetMessage(Resource.String.message_sent);
            builder.SetPositiveButton("OK", delegate {
                action?.Invoke();
            });
            builder.Create().Show();
        }
    }
}

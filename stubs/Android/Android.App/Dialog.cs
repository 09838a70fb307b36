// Stand-in for Android.App.Dialog and AlertDialog (Mono.Android): a window shown over the activity until dismissed; AlertDialog's title, message and buttons are views a device can tap.
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidStandIn;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        bool _created;

        public Dialog(Context context) : this(context, 0) { }
        /// <summary>
        /// The themeResId argument is ignored here. Android wraps the dialog's context in that
        /// theme.
        /// </summary>
        public Dialog(Context context, int themeResId) { Context = context; Window = new Window(context); }
        /// <summary>
        /// The cancelable flag and the cancel listener are both dropped here. On Android they
        /// decide whether back or an outside touch cancels the dialog, and who hears the cancel.
        /// </summary>
        protected Dialog(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener) : this(context, 0) { }
        protected Dialog(Context context, bool cancelable, EventHandler cancelHandler) : this(context, 0) { }
        protected Dialog(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }
        public Window Window { get; }
        public bool IsShowing { get; private set; }
        internal string Title { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnStop() { }
        public virtual void OnWindowFocusChanged(bool hasFocus) { }

        public void Create() { if (_created) return; _created = true; OnCreate(null); }
        public void Show()
        {
            if (IsShowing) return;
            Create();
            OnStart();
            IsShowing = true;
            Device.Shown(this);
            OnWindowFocusChanged(true);
        }
        /// <summary>Hidden but not dismissed: off the screen until shown again.</summary>
        public void Hide() { if (!IsShowing) return; IsShowing = false; Device.Hidden(this); }
        public void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Device.Hidden(this);
            OnStop();
        }
        /// <summary>
        /// No cancel listener runs here; the dialog is only dismissed. Android notifies the cancel
        /// listener before it dismisses.
        /// </summary>
        public void Cancel() => Dismiss();

        public virtual void SetTitle(string title) => Title = title;
        public bool RequestWindowFeature(int featureId) => Window.ContentSet ? throw new Java.Lang.RuntimeException("requestFeature() must be called before adding content") : true;
        /// <summary>
        /// This adds the new view after any content already in the dialog. Android's setContentView
        /// replaces the window's content instead.
        /// </summary>
        public void SetContentView(int layoutResID) { Window.ContentSet = true; LayoutInflater.From(Context).Inflate(layoutResID, Window.Content, true); }
        public void SetContentView(View view) { Window.ContentSet = true; Window.Content.AddView(view); }
        public View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);
    }

    public class AlertDialog : Dialog
    {
        readonly LinearLayout _panel;
        readonly TextView _title, _message;

        protected AlertDialog(Context context) : base(context)
        {
            _panel = new LinearLayout(context) { Orientation = Orientation.Vertical };
            _panel.AddView(_title = new TextView(context) { Id = Android.Resource.Id.Title });
            _panel.AddView(_message = new TextView(context) { Id = Android.Resource.Id.Message });
            SetContentView(_panel);
        }

        public override void SetTitle(string title) { base.SetTitle(title); _title.Text = title; }
        public void SetMessage(string message) => _message.Text = message;
        public void SetView(View view) => _panel.AddView(view, 2);
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(Android.Resource.Id.Button1, -1, text, handler);
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(Android.Resource.Id.Button2, -2, text, handler);
        void AddButton(int id, int which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            var button = new Button(Context) { Id = id, Text = text };
            button.Click += (s, e) => { handler?.Invoke(this, new DialogClickEventArgs(which)); Dismiss(); };
            _panel.AddView(button);
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context _context;
            string _title, _message, _positive;
            EventHandler<DialogClickEventArgs> _onPositive;

            public Builder(Context context) { _context = context; }
            public Builder SetTitle(int titleId) { _title = _context.GetString(titleId); return this; }
            public Builder SetMessage(int messageId) { _message = _context.GetString(messageId); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _positive = text; _onPositive = handler; return this; }
            public AlertDialog Create()
            {
                var dialog = new AlertDialog(_context);
                if (_title != null) dialog.SetTitle(_title);
                if (_message != null) dialog.SetMessage(_message);
                if (_positive != null) dialog.SetButton(_positive, _onPositive);
                return dialog;
            }
        }
    }
}

/*
 * Extends the basic player so that the bookmark, comments and share buttons are shown, and turns
 * each action-button click into its own parameterless event. SetupControls runs the base setup
 * first, so the tinting and the info button still work, and then attaches the four click handlers.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using System;

namespace mindfullness.src.Controls.Player {
    public class PlayerFull : PlayerBasic {
        public PlayerFull(Context context) : base(context) { }
        public PlayerFull(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public PlayerFull(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public PlayerFull(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected PlayerFull(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event ButtonClicked CommentsByttonClicked;
        public event ButtonClicked ShareButtonClicked;
        public event ButtonClicked BookmarksButtonClicked;
        public event ButtonClicked DownloadButtonClicked;

        /// <summary>
        /// Each handler is removed before it is added, so calling setup again does not raise an
        /// event twice per click.
        /// </summary>
        protected override void SetupControls() {
            base.SetupControls();
            Comments.Click -= Comments_Click;
            Comments.Click += Comments_Click;
            Share.Click -= Share_Click;
            Share.Click += Share_Click;
            Bookmark.Click -= Bookmark_Click;
            Bookmark.Click += Bookmark_Click;
            Download.Click -= Download_Click;
            Download.Click += Download_Click;
        }

        private void Download_Click(object sender, System.EventArgs e) {
            DownloadButtonClicked?.Invoke();
        }

        /// <summary>
        /// Unlike the base method, this does not hide InfoButton or Download, so those keep
        /// whatever visibility the layout gives them.
        /// </summary>
        protected override void HandleButtonVisibility() {
            Bookmark.Visibility = ViewStates.Visible;
            Comments.Visibility = ViewStates.Visible;
            Share.Visibility = ViewStates.Visible;
        }

        private void Bookmark_Click(object sender, System.EventArgs e) {
            BookmarksButtonClicked?.Invoke();
        }

        private void Share_Click(object sender, System.EventArgs e) {
            ShareButtonClicked?.Invoke();
        }

        private void Comments_Click(object sender, System.EventArgs e) {
            CommentsByttonClicked?.Invoke();
        }
    }
}

/*
 * Extends the text header with a search layout. The base constructors call Setup, which here also
 * wires the search button and the keyboard's search key to Search; Search trims the phrase and
 * raises SearchRequested. The JNI handle constructor does not run Setup, so a header made that way
 * has no handlers.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views.InputMethods;
using Android.Widget;

namespace mindfullness.src.Activity.Header
{
    /// <summary>
    /// Header with a search field: the search button or the keyboard's search key raises
    /// SearchRequested with the typed phrase.
    /// </summary>
    public class SearchHeader : TextHeader
    {
        public SearchHeader(Context context) : base(context) { }
        public SearchHeader(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SearchHeader(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public SearchHeader(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected SearchHeader(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event Action<string> SearchRequested;

        protected override int LayoutResource => Resource.Layout.header_search;

        /// <summary>
        /// Looked up on every access rather than kept in a field.
        /// </summary>
        protected EditText Input => FindViewById<EditText>(Resource.Id.header_search_input);

        public string Phrase { get => Input.Text; set => Input.Text = value; }

        protected override void Setup()
        {
            base.Setup();
            FindViewById<ImageButton>(Resource.Id.header_search_button).Click += (sender, e) => Search();
            Input.EditorAction += (sender, e) =>
            {
                // Only the search key is marked handled; other editor actions fall through to
                // their default handling.
                e.Handled = e.ActionId == ImeAction.Search;
                if (e.Handled)
                    Search();
            };
        }

        /// <summary>
        /// A blank phrase is not searched.
        /// </summary>
        protected void Search()
        {
            // The raised phrase is trimmed, e.g. "  calm " is raised as "calm".
            if (!string.IsNullOrWhiteSpace(Phrase))
                SearchRequested?.Invoke(Phrase.Trim());
        }
    }
}

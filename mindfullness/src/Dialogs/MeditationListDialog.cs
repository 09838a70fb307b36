/*
 * Lists meditation cards for one date in a single-column recycler. OnCreate removes the title,
 * sets the layout and applies the shared dialog background. Show stores the cards and the
 * activity, wires the back button, sets the layout manager and the card margin decoration, and
 * fills the date header before showing. The recycler gets its adapter in OnWindowFocusChanged,
 * once the window has a measured width. There each card is sized as a square, and the premium
 * adapter is chosen when the device qualifies.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;

using Microcharts;
using App.Background.Work.Views;
using App.Background.Work.Views.Controls.MenuViewObjects;
using Java.Lang;

using mindfullness;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Base;
using AndroidX.RecyclerView.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Content.Res;
using mindfullness.src.Adapters.CardAdapters;
using App.Background.Work.Views.Controls.List;
using Exception = Java.Lang.Exception;
using App.Background.Work.Views.Controls.TextFields;
using System.Collections.Generic;
using Android.Views;
using mindfullness.src.Helpers;
using mindfullness.src.Permissions;

namespace mindfullness.src.Dialogs
{
    public class MeditationListDialog : Android.App.Dialog
    {
        public MeditationListDialog(Context context) : base(context)
        {
        }

        public MeditationListDialog(Context context, int themeResId) : base(context, themeResId)
        {
        }

        protected MeditationListDialog(nint javaReference, JniHandleOwnership transfer) : base(javaReference,
            transfer)
        {
        }

        protected MeditationListDialog(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener)
            : base(context, cancelable, cancelListener)
        {
        }

        protected MeditationListDialog(Context context, bool cancelable, EventHandler cancelHandler) : base(context,
            cancelable, cancelHandler)
        {
        }

        /// <summary>
        /// Cards and Activity are set by Show and read in OnWindowFocusChanged. SelectedDate should
        /// be set before Show, because the header reads it there.
        /// </summary>
        private List<MenueItem> Cards { get; set; }
        private LogicActivity Activity { get; set; }
        public DateTime SelectedDate { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature((int) WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.meditation_list_dialog);
            FindViewById<ViewGroup>(Resource.Id.dialog).Background = TextBackgroundHelper.GetDialogBackground(Context);
        }

        /// <summary>
        /// Runs whenever focus is gained or lost, so a new adapter replaces the old one each time.
        /// It depends on Activity and Cards having been set by Show.
        /// </summary>
        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);

            int screenWidth = Window.DecorView.MeasuredWidth;
            var recycler = FindViewById<RecyclerView>(Resource.Id.ncycler);
            // The card side is the decor width minus 40 dp. For example, with a width of 1080 px
            // and GetPxFromDP(40) returning 110, each card is 970 by 970 px.
            var cardSize = screenWidth - Activity.GetPxFromDP(40);

            SizableCardAdapter adapter;
            // When ActivityPicker reports premium eligibility, the premium adapter is used.
            // Otherwise the plain sizable adapter is used, with the same cards and activity either
            // way.
            if (ActivityPicker.ElidgebleForPremium(Context))
            {
                adapter = new PremiumSizableCardAdapter(Cards, this.Activity);
            }
            else
            {
                adapter = new SizableCardAdapter(Cards, this.Activity);
            }

            adapter.CustomSize = new App.Background.Work.Views.Controls.Size() { Width = cardSize, Height = cardSize };

            recycler.SetAdapter(adapter);
        }

        public void Show(List<MenueItem> cards, LogicActivity ba)
        {
            var back = FindViewById<ImageButton>(Resource.Id.back_btn);
            this.Activity = ba;
            Cards = cards;

            back.Click += delegate
            {
                Dismiss();
            };


            var cardList = FindViewById<RecyclerView>(Resource.Id.ncycler);
            // A span count of 1 makes the grid a single column.
            var lm = new GridLayoutManager(this.Activity, 1);
            cardList.SetLayoutManager(lm);

            RecyclerView.Adapter adapter;
            if (ActivityPicker.ElidgebleForPremium(Context))
            {
                adapter = new PremiumSizableCardAdapter(Cards, this.Activity);
            }
            else
            {
                adapter = new SizableCardAdapter(Cards, this.Activity);
            }

            var itemDecoration = new AllInOffsetDecoration((int)Activity.Resources.GetDimension(Resource.Dimension.card_margin));
            // The decoration is added on the first Show only, so the margins do not stack.
            if (cardList.ItemDecorationCount == 0)
                cardList.AddItemDecoration(itemDecoration);

            SetupHeader();

            Show();
        }

        protected void SetupHeader()
        {
            var pick_date = this.FindViewById<DayNightTextView>(Resource.Id.page_header);
            pick_date.Visibility = ViewStates.Visible;
            // The header shows the day as two digits, the full month name in the current culture,
            // and the four-digit year.
            pick_date.Text = SelectedDate.ToString("dd MMMM yyyy");

            var back = FindViewById<ImageButton>(Resource.Id.back_btn);
            // SrcIn keeps the icon's shape and alpha and swaps its colour for the helper's
            // day/night colour.
            ColorFilter filter = new PorterDuffColorFilter(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(Context), PorterDuff.Mode.SrcIn);
            back.SetColorFilter(filter);
        }
    }
}

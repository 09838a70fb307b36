/*
 * Renders wide 16:9 cards that carry a rank badge showing the item's 1-based position. RenderCell
 * draws the base card, enlarges the duration text, and adds a green rounded badge the first time a
 * cell is used. On a recycled cell it only rewrites the badge text. TriggerDownload shrinks any
 * downloaded image whose path lacks "long" to the card width, then decodes the result on the UI
 * thread into the card's image button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Helpers.Objects;
using App.Background.Work.Views;
using App.Background.Work.Views.Base;
using App.Background.Work.Views.Controls;
using App.Background.Work.Views.Controls.MenuViewObjects;
using App.Helpers.Entities;
using Google.Android.Material.Card;
using mindfullness;
using mindfullness.src.Controls;
using mindfullness.src.Helpers;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;

namespace mindfullness.src.Adapters.CardAdapters
{
    public class LargeCardAdapter : CardAdapter
    {
        /// <summary>
        /// Fixed id of the badge container, used to find it again on recycled cells;
        /// TopicLargeCardAdapter also uses it to hide the badge.
        /// </summary>
        public static int MedalId = 313378989;

        public LargeCardAdapter(List<MenueItem> items, LogicActivity activity) : base(items, activity)
        {

        }

        public LargeCardAdapter(IntPtr javaReference, JniHandleOwnership jho) : base(javaReference, jho)
        {
        }

        protected override string SizeIndicator => "long";

        public override Size Size()
        {
            var width = UiStyles.Instance.GetWindowWidth - Activity.GetPxFromDP(50);
            // Integer division comes first: a width of 1030 gives 1030 / 16 = 64, and 64 * 9 =
            // 576.
            var height = width / 16 * 9;
            return new Size { Width = width, Height = height };
        }

        protected override void RenderCell(int position)
        {
            base.RenderCell(position);

            ((TextView)Cell.FindViewById(Resource.Id.txv_card_duration)).SetTextSize(Android.Util.ComplexUnitType.Px, (int)Activity.Resources.GetDimension(Resource.Dimension.card_title_letter));
            var rrlMedal = Cell.FindViewById<RoundedRelativeLayout>(MedalId);

            // Only the first bind of a cell builds the badge; later binds of the same recycled
            // cell go to the else branch.
            if (rrlMedal == null)
            {
                var parms = new RelativeLayout.LayoutParams(Activity.GetPxFromDP(40), Activity.GetPxFromDP(40));
                parms.AddRule(LayoutRules.AlignParentTop);
                parms.AddRule(LayoutRules.AlignParentRight);
                parms.TopMargin = (int)Activity.Resources.GetDimension(Resource.Dimension.card_layout_side_margin);
                parms.RightMargin = (int)Activity.Resources.GetDimension(Resource.Dimension.card_layout_side_margin);

                rrlMedal = new RoundedRelativeLayout(Activity);
                rrlMedal.LayoutParameters = parms;
                rrlMedal.Id = MedalId;
                rrlMedal.SetBackgroundResource(Resource.Drawable.rounded_container);
                rrlMedal.Elevation = 10;
                rrlMedal.Alpha = 1;

                var greenColor = Activity.Resources.GetColor(Resource.Color.light_green_01, Activity.Resources.NewTheme());
                var whiteColor = Activity.Resources.GetColor(Resource.Color.white_01, Activity.Resources.NewTheme());
                // SrcAtop tints the rounded background green while keeping its shape.
                var filter = new PorterDuffColorFilter(greenColor, PorterDuff.Mode.SrcAtop);
                rrlMedal.Background.SetColorFilter(filter);

                var tv = new AdjustableTextView(Activity);
                tv.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                tv.Gravity = GravityFlags.Center;
                tv.SetTextColor(whiteColor);
                tv.TextSize = 22;
                tv.SetTypeface(tv.Typeface, TypefaceStyle.Bold);
                // Rank is position + 1, so the first item shows "#1".
                tv.Text = "#" + (position + 1).ToString();
                tv.TextAlignment = TextAlignment.Center;
                tv.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);


                rrlMedal.AddView(tv);
                Cell.AddView(rrlMedal);
            }
            else
                (rrlMedal.GetChildAt(0) as TextView).Text = "#" + (position + 1).ToString();
        }

        protected override void TriggerDownload(FullMediaMenuItem itemToPopulate, AdvImageButton imageView)
        {
            DownloadImage(itemToPopulate.Image, async (string bmp) =>
            {
                // A path without "long" is taken to be an image that has not yet been shrunk for
                // this card size, so it is shrunk to the card width and tagged "long" before
                // decoding.
                if (!bmp.Contains("long", StringComparison.OrdinalIgnoreCase))
                {
                    var shrinker = new BitmapShrinker();
                    var bitmap = await shrinker.Shrink(bmp, Size().Width, "long");

                    // Decoding runs in a UI-thread callback because Android allows views to be
                    // changed only on the UI thread.
                    Activity.ExecuteOnUIThread(async () =>
                    {
                        imageView.SetImageBitmap(await Android.Graphics.BitmapFactory.DecodeFileAsync(bitmap));
                    });
                }
                else
                    Activity.ExecuteOnUIThread(async () =>
                    {
                        imageView.SetImageBitmap(await Android.Graphics.BitmapFactory.DecodeFileAsync(bmp));
                    });
            });
        }
    }
}

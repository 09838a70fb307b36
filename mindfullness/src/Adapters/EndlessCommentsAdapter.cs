/*
 * Shows a list of meditation comments in a RecyclerView, one card per comment with the author's
 * picture, name and text, tinted for day or night mode. Edit and delete buttons appear only on
 * comments whose UserId matches the user passed to the constructor. Each button stores its
 * comment's Id in its Tag. The click handlers look that Id up in Items and pass the matching
 * comment to the Edit or Delete callback. Rows come from OnCreateViewHolder as MenueItemViewHolder
 * instances, which OnBindViewHolder expects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.CardView.Widget;
using AndroidX.RecyclerView.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Base;
using App.Background.Work.Views.Controls;
using App.Background.Work.Views.Controls.TextFields;
using App.Background.Work.Views.Controls.List;
using App.Helpers.Objects;
using mindfullness.src.Helpers;

namespace mindfullness.src.Adapters
{
    public class EndlessCommentsAdapter : EndlessBaseAdapter
    {

        /// <summary>
        /// Held by reference, so ItemCount and the click lookups always see the caller's current
        /// contents.
        /// </summary>
        public List<MeditationComments> Items;
        /// <summary>
        /// Compared with each comment's UserId on bind to decide whether that row gets the edit and
        /// delete menu.
        /// </summary>
        protected long UserId { get; set; }

        /// <summary>
        /// Invoked with the comment whose Id matches the clicked button; when unset, the click does
        /// nothing.
        /// </summary>
        public Action<MeditationComments> Edit { get; set; }
        public Action<MeditationComments> Delete { get; set; }
        protected LogicActivity Activity { get; set; }

        public EndlessCommentsAdapter(List<MeditationComments> items, LogicActivity activity, long userId)
        {
            UserId = userId;
            Items = items;
            Activity = activity;
        }

        public override int ItemCount => Items.Count;

        /// <summary>
        /// Overwritten on every bind, so it holds the comment most recently bound, not a selected
        /// one.
        /// </summary>
        protected MeditationComments CurrentComment { get; set; }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var row = holder as MenueItemViewHolder;
            CurrentComment = Items[position];
            AdvImageView imageProfile = row.Container.FindViewById<AdvImageView>(Resource.Id.image);
            DayNightTextView nameText = row.Container.FindViewById<DayNightTextView>(Resource.Id.nameText);
            DayNightTextView commentText = row.Container.FindViewById<DayNightTextView>(Resource.Id.commentText);
            CardView profileHolder = row.Container.FindViewById<CardView>(Resource.Id.profile_holder);
            RelativeLayout mainContainer = row.Container.FindViewById<RelativeLayout>(Resource.Id.mainContainer);
            Button btnDelete = row.Container.FindViewById<Button>(Resource.Id.btnDelete);
            Button btnEdit = row.Container.FindViewById<Button>(Resource.Id.btnEdit);
            RelativeLayout actionMenu = row.Container.FindViewById<RelativeLayout>(Resource.Id.actionMenu);
            // SrcIn keeps the background's shape and replaces its colour with the day/night colour
            // from the helper.
            var filter = new PorterDuffColorFilter(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(Activity), PorterDuff.Mode.SrcIn);
            mainContainer.Background.SetColorFilter(filter);

            nameText.ReverseColors();
            commentText.ReverseColors();

            // By day both buttons use def_front_4, at night def_front_3.
            if (!NightModeHelper.ShouldShowNightMode(Activity))
            {
                btnDelete.SetTextColor(Activity.Resources.GetColor(Resource.Color.def_front_4, Activity.Resources.NewTheme()));
                btnEdit.SetTextColor(Activity.Resources.GetColor(Resource.Color.def_front_4, Activity.Resources.NewTheme()));
            }
            else
            {
                btnDelete.SetTextColor(Activity.Resources.GetColor(Resource.Color.def_front_3, Activity.Resources.NewTheme()));
                btnEdit.SetTextColor(Activity.Resources.GetColor(Resource.Color.def_front_3, Activity.Resources.NewTheme()));
            }
            nameText.SetTextSize(ComplexUnitType.Px, Activity.Resources.GetDimension(Resource.Dimension.reg_size));
            nameText.SetTypeface(nameText.Typeface, Android.Graphics.TypefaceStyle.Bold);
            commentText.SetTextSize(ComplexUnitType.Px, Activity.Resources.GetDimension(Resource.Dimension.reg_size));
            imageProfile.DownloadImage(CurrentComment.AuthorPick, ImageMode.Brand);
            profileHolder.Radius = 15;
            // Rows are recycled, so both branches must set visibility. Otherwise a row reused from
            // the user's own comment would keep its menu on another person's comment.
            if (UserId != CurrentComment.UserId)
            {
                actionMenu.Visibility = Android.Views.ViewStates.Gone;
            }
            else
            {
                actionMenu.Visibility = Android.Views.ViewStates.Visible;
                btnEdit.SetTextSize(ComplexUnitType.Px, Activity.Resources.GetDimension(Resource.Dimension.sub_primary));
                btnDelete.SetTextSize(ComplexUnitType.Px, Activity.Resources.GetDimension(Resource.Dimension.sub_primary));
                btnEdit.BackgroundTintList = btnDelete.BackgroundTintList = UiStyles.Instance.GetTransparentColor;
                // The Id is stored instead of the position, so the handlers find the comment by Id
                // in Items when clicked.
                btnDelete.Tag = btnEdit.Tag = Items[position].Id;
                // Removing before adding keeps one handler per button when a recycled holder is
                // bound again; without it, one tap would fire Edit once per past bind.
                btnEdit.Click -= BtnEdit_Click;
                btnEdit.Click += BtnEdit_Click;
                btnDelete.Click -= BtnDelete_Click;
                btnDelete.Click += BtnDelete_Click;
            }

            nameText.Text = CurrentComment.AuthorFullName;
            commentText.Text = CurrentComment.Text;
        }

        private void BtnDelete_Click(object sender, EventArgs e)
        {
            var btnId = (int)(sender as Button).Tag;
            // If no comment in Items has that Id any more, item is null and no callback runs.
            var item = Items.Where(i => i.Id == btnId).FirstOrDefault();
            if(item != null)
            {
                Delete?.Invoke(item);
            }
        }

        private void BtnEdit_Click(object sender, EventArgs e)
        {
            var btnId = (int)(sender as Button).Tag;
            var item = Items.Where(i => i.Id == btnId).FirstOrDefault();
            if (item != null)
            {
                Edit?.Invoke(item);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {

            // Inflated without a parent, so the layout params are set here: full width, height
            // wrapped to content.
            View view = Activity.LayoutInflater.Inflate(Resource.Layout.comments_item_block_holder, null);
            view.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

            return new MenueItemViewHolder(view);
        }
    }
}

/*
 * Builds a picker of emotion labels from a list of titles, packing them as buttons into centred
 * horizontal rows that wrap to fit the window width. Setup is the entry point: it clears any
 * earlier rows and selection, calls BuildLabels to create buttons that are already measured, then
 * packs the buttons into rows widest first. Each full row is added to this RelativeLayout below
 * the previous row by its Id. B_Click keeps the SelectedButtons list, which holds at most three
 * buttons and drops the oldest, and SelectedItems reads that list.
 */
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Views;
using App.Background.Work.Views.Controls;
using mindfullness.src.Activity.Base;
using mindfullness.src.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mindfullness.src.Controls.MoodEmotions {
    /// <summary>
    /// Rows are LinearLayout children stacked with RelativeLayout Below rules, so each row needs an
    /// Id that differs from the row above it.
    /// </summary>
    public class EmotionPicker : RoundedRelativeLayout {
        public EmotionPicker(Context context) : base(context) { }
        public EmotionPicker(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public EmotionPicker(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public EmotionPicker(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }

        protected EmotionPicker(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Holds buttons in the order they were selected, oldest first; null until the first click.
        /// </summary>
        protected List<AdvButton> SelectedButtons { get; set; }
        /// <summary>
        /// The titles from the last Setup call, returned by SelectedItems when nothing is selected.
        /// </summary>
        protected List<string> Titles { get; set; }

        // Public methods

        public List<string> SelectedItems() {
            // With no selection this returns every title rather than an empty list; otherwise it
            // returns the selected button texts, oldest selection first.
            return SelectedButtons == null || SelectedButtons.Count == 0 ? Titles : SelectedButtons.Select(sb => sb.Text).ToList();
        }

        public void Setup(List<string> titles) {
            try {
                if (titles == null)
                    return;

                Titles = titles;
                // The count is read once because ChildCount falls as views are removed.
                var count = ChildCount;

                if (count > 0) {
                    for (int i = 0; i < count; i++) {
                        // Index 0 is always taken, since each removal shifts the remaining
                        // children down.
                        var view = GetChildAt(0);
                        RemoveView(view);
                        view.Dispose();
                    }
                }

                SelectedButtons?.Clear();

                // Sorting widest first makes the packing a first-fit-decreasing greedy, so wide
                // labels claim row space before narrow ones fill the gaps.
                var labels = BuildLabels(titles).OrderByDescending(b => b.MeasuredWidth).ToList();

                if (labels.Count > 0) {
                    var itemCount = labels.Count;
                    var margin = (int)Resources.GetDimension(Resource.Dimension.staging3);
                    // Row width is the window width less a margin on each side; each button then
                    // uses its own width plus a left margin.
                    var availableSpace = UiStyles.Instance.GetWindowWidth - margin * 2;
                    var linearLayout = new LinearLayout(Context);
                    linearLayout.Id = 998844001;
                    linearLayout.Orientation = Orientation.Horizontal;
                    linearLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    linearLayout.SetHorizontalGravity(GravityFlags.CenterHorizontal);

                    for (int j = 0; j < itemCount; j++) {
                        var button = labels.Take(1).FirstOrDefault();
                        var buttonLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                        buttonLayoutParams.LeftMargin = margin;
                        button.LayoutParameters = buttonLayoutParams;

                        if (button == null)
                            break;

                        // Example with window 1080 and margin 40, so 1000 available, and widths
                        // 500, 400, 300: 500 fits (1000 > 540), leaving 460; 400 fits (460 > 440),
                        // leaving 20; 300 does not fit.
                        if (availableSpace > button.MeasuredWidth + margin) {
                            linearLayout.AddView(button);
                            availableSpace = availableSpace - (button.MeasuredWidth + margin);
                            labels.Remove(button);
                        } else {
                            // When the widest remaining label does not fit, the first narrower
                            // label that does fit fills the gap in this row.
                            var aButton = labels.Where(b1 => b1.MeasuredWidth + margin <= availableSpace).Take(1).FirstOrDefault();

                            if (aButton != null) {
                                var aButtonLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                                aButtonLayoutParams.LeftMargin = margin;
                                aButton.LayoutParameters = aButtonLayoutParams;

                                linearLayout.AddView(aButton);
                                labels.Remove(aButton);

                                availableSpace = availableSpace - (aButton.MeasuredWidth + margin);
                            } else {
                                // Nothing else fits, so the current row is committed: the first
                                // row goes in plainly and later rows go below the last child's Id.
                                if (ChildCount == 0) {
                                    AddView(linearLayout);
                                } else {
                                    var prevId = GetChildAt(ChildCount - 1).Id;
                                    var relativeLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                                    relativeLayoutParams.AddRule(LayoutRules.Below, prevId);
                                    linearLayout.LayoutParameters = relativeLayoutParams;
                                    AddView(linearLayout);
                                }

                                linearLayout = new LinearLayout(Context);
                                linearLayout.Id = 998844001 + j;
                                linearLayout.Orientation = Orientation.Horizontal;
                                linearLayout.SetHorizontalGravity(GravityFlags.CenterHorizontal);
                                linearLayout.AddView(button);
                                labels.Remove(button);
                                // The new row starts with the label that did not fit; in the
                                // example that gives 1080 - 120 - 300 = 660.
                                availableSpace = UiStyles.Instance.GetWindowWidth - (margin * 3) - button.MeasuredWidth;
                            }
                        }
                    }

                    // The last row is still open after the loop and is committed here in the same
                    // way.
                    if (ChildCount == 0) {
                        AddView(linearLayout);
                    } else {
                        var prevId = GetChildAt(ChildCount - 1).Id;
                        var rLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                        rLayoutParams.AddRule(LayoutRules.Below, prevId);
                        linearLayout.LayoutParameters = rLayoutParams;
                        AddView(linearLayout);
                    }
                }
            } catch (Exception ex) {
                ex.HandleBaseError();
                throw ex;
            }
        }

        // Protected methods
        protected List<AdvButton> BuildLabels(List<string> titles) {
            List<AdvButton> buttons = new List<AdvButton>();
            foreach (var title in titles) {
                var button = new AdvButton(Context) {
                    Text = title
                };
                button.SetPadding(0, 0, 0, 0);
                button.SetTextSize(ComplexUnitType.Sp, 12F);
                button.SetMinimumWidth(0);
                button.SetMinWidth(0);
                // Context is expected to be a DalvetraBaseActivity, which supplies the dp-to-pixel
                // conversion.
                button.SetMinHeight((Context as DalvetraBaseActivity).GetPxFromDP(35));
                button.SetMinimumHeight((Context as DalvetraBaseActivity).GetPxFromDP(35));
                // Measuring with unspecified specs fills MeasuredWidth before the button is
                // attached, and Setup packs rows using that width.
                button.Measure(0, 0);

                if (NightModeHelper.ShouldShowNightMode(Context)) {
                    button.SetTextColor(UiStyles.Instance.GetSelectedTitlesLight(Context));
                } else {
                    button.SetTextColor(UiStyles.Instance.GetSelectedTitles(Context));
                }
                button.BackgroundTintList = UiStyles.Instance.GetSelectedBackgrounds(Context);
                button.StateListAnimator = null;

                // Removing the handler before adding it keeps each button to a single B_Click
                // subscription.
                button.Click -= B_Click;
                button.Click += B_Click;

                buttons.Add(button);
            }

            return buttons;
        }

        /// <summary>
        /// Toggles the clicked button and keeps at most three selected; e.g. with A, B, C selected,
        /// clicking D deselects A and leaves B, C, D.
        /// </summary>
        private void B_Click(object sender, EventArgs e) {
            if (SelectedButtons == null) {
                SelectedButtons = new List<AdvButton>();
            }

            if (sender is AdvButton b) {
                b.Selected = !b.Selected;

                if (b.Selected) {
                    if (SelectedButtons.Count == 3) {
                        var oldest = SelectedButtons.First();
                        SelectedButtons.RemoveAt(0);
                        oldest.Selected = false;
                    }
                    SelectedButtons.Add(b);
                } else {
                    // Clicking a selected button deselects it and removes it from the list.
                    SelectedButtons.Remove(b);
                }
            }
        }
    }
}

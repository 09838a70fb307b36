/*
 * Draws a month grid of day cells inside an inflated layout, marks the days that have a session
 * with an icon, and raises CalendarDaySelected with the date of a tapped marked day. Build must
 * run first: it adds the layout as child 0, which every cell lookup navigates, stores the session
 * dates and shows the current month. SetMonth relabels all cells, clears old marks, hides an empty
 * sixth row and calls MarkMonth, and the previous and next buttons re-run it one month away. Cells
 * are found by integer tags 1 to 42, seven per row, where tag 1 holds a Monday and tag 7 a Sunday.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using App.Background.Work.Views;
using App.Background.Work.Views.Base;
using Java.Lang;
using Microcharts.Droid;
using mindfullness.src.Helpers;
using System;

namespace mindfullness.src.Controls.Calendar
{
    public class CalendarView : RelativeLayout
    {
        /// <summary>
        /// Dates with sessions; only their year, month and day are used, and null means nothing is
        /// marked.
        /// </summary>
        private List<DateTime> SessionDates { get; set; }

        /// <summary>
        /// Always the first day of the month on show; the month buttons and Day_Click build dates
        /// from it.
        /// </summary>
        private DateTime SelectedDateMonth { get; set; }

        public event CalendarDayClicked CalendarDaySelected;

        public CalendarView(Android.Content.Context context)
          : base(context)
        {
        }

        public CalendarView(Android.Content.Context context, IAttributeSet attrs)
          : base(context, attrs)
        {
        }

        public CalendarView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr)
          : base(context, attrs, defStyleAttr)
        {
        }

        public CalendarView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
          : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected CalendarView(IntPtr javaReference, JniHandleOwnership transfer)
          : base(javaReference, transfer)
        {
        }

        public void Build(List<DateTime> media)
        {
            // Context must be a LogicActivity, or the cast gives null and this line throws.
            View inflate = (Context as LogicActivity).LayoutInflater.Inflate(mindfullness.Resource.Layout.calendar_view, null);
            inflate.LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            this.AddView(inflate);
            // Stored before SetMonth, because SetMonth ends by marking these dates.
            SessionDates = media;
            SetMonth(DateTime.Now);

            var prev = FindViewById<ImageView>(Resource.Id.PreviousButton);
            prev.SetTintForIcon(Context);
            // Removing before adding keeps one handler per button if Build runs again.
            prev.Click -= PrevMonthButton_Click;
            prev.Click += PrevMonthButton_Click;

            var next = FindViewById<ImageView>(Resource.Id.NextButton);
            next.SetTintForIcon(Context);
            next.Click -= NextMonthButton_Click;
            next.Click += NextMonthButton_Click;
        }

        private void NextMonthButton_Click(object sender, EventArgs e)
        {
            SetMonth(SelectedDateMonth.AddMonths(1));
        }

        private void PrevMonthButton_Click(object sender, EventArgs e)
        {
            SetMonth(SelectedDateMonth.AddMonths(-1));
        }

        public void SetMonth(DateTime dateTime)
        {
            FindViewById<App.Background.Work.Views.Controls.AdjustableTextView>(Resource.Id.MonthLabel).Text =
                string.Format("{0} {1}", GetMonthLabel(dateTime.Month), dateTime.Year);

            // Normalised to day 1 so AddMonths never clamps a day number and the cell maths starts
            // from the month's first weekday.
            SelectedDateMonth = new DateTime(dateTime.Year, dateTime.Month, 1);
            int daysInMonth = DateTime.DaysInMonth(SelectedDateMonth.Year, SelectedDateMonth.Month);
            // Tag of the first day: Monday gives 1, Saturday 6, and Sunday, whose DayOfWeek is 0,
            // is moved to 7. A 31-day month starting on a Friday puts day 1 in tag 5 and day 31 in
            // tag 35.
            int offsetFromFirst = SelectedDateMonth.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)SelectedDateMonth.DayOfWeek;

            // Fill days
            for (int d = 0; d < offsetFromFirst; d++)
            {
                // Clears tags 1 to offsetFromFirst; the last of these is then overwritten with day
                // 1 by the next loop.
                var cell = GetCellByTag(d + 1);
                GetTextFromContainer(cell).Text = string.Empty;
                ResetDayView(cell);
            }

            for (int d = 0; d < daysInMonth; d++)
            {
                var currentDate = new DateTime(SelectedDateMonth.Year, SelectedDateMonth.Month, d + 1);
                var cell = GetCellByTag(offsetFromFirst + d);
                GetTextFromContainer(cell).Text = currentDate.Day.ToString();
                ResetDayView(cell);
            }

            // Blanks every tag after the last day up to 42; in the Friday example that is 36 to
            // 42.
            for (int d = offsetFromFirst + daysInMonth; d < 43; d++)
            {
                var cell = GetCellByTag(d);
                GetTextFromContainer(cell).Text = string.Empty;
                ResetDayView(cell);
            }

            // Runs only after all texts are set, since it decides from them whether the sixth row
            // is empty.
            CheckLastRowForBeingFilled();
            MarkMonth();
        }

        private TextView GetTextFromContainer(RelativeLayout rl)
        {
            for (int i = 0; i < rl.ChildCount; i++)
            {
                if (rl.GetChildAt(i) is TextView)
                {
                    return rl.GetChildAt(i) as TextView;
                }
            }

            return null;
        }

        private void MarkMonth()
        {
            if (SessionDates != null)
            {
                // Dates from other months or years are skipped; the day of month picks the cell.
                var thisMonth = SessionDates.Where(sd => sd.Month == SelectedDateMonth.Month && sd.Year == SelectedDateMonth.Year).ToList();

                if (thisMonth != null && thisMonth.Count > 0)
                {
                    // One less than SetMonth's offset, so offset + day lands on the tag that day's
                    // number was written to: with a Friday start, day 1 gives 4 + 1 = 5.
                    int offset = (SelectedDateMonth.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)SelectedDateMonth.DayOfWeek) - 1;

                    foreach (var day in thisMonth)
                    {
                        var rl = GetCellByTag(offset + day.Day);
                        var imageView = new ImageView(Context);
                        imageView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                        imageView.SetScaleType(ImageView.ScaleType.FitCenter);
                        imageView.SetImageDrawable(AndroidX.AppCompat.Content.Res.AppCompatResources.GetDrawable(Context, Resource.Drawable.SessionCalendar));

                        var text = GetTextFromContainer(rl);

                        // The icon is added after the text, then the text is brought to front so
                        // the day number is drawn over the icon.
                        rl.AddView(imageView);
                        text.BringToFront();
                        // Only marked cells get the click handler; removing it first keeps a
                        // single handler when a date appears more than once.
                        rl.Click -= Day_Click;
                        rl.Click += Day_Click;
                    }
                }
            }
        }

        void ResetDayView(RelativeLayout view)
        {
            // Image views are collected first and removed afterwards, since removing inside the
            // loop would shift ChildCount and the indices and skip children.
            List<View> toRemove = new List<View>();

            for (int i = 0; i < view.ChildCount; i++)
            {
                if (view.GetChildAt(i) is ImageView)
                {
                    toRemove.Add(view.GetChildAt(i));
                }
            }

            foreach(var child in toRemove)
            {
                view.RemoveView(child);
                child.Dispose();
            }

            // Detaching here leaves the handler only on cells that MarkMonth marks again, each of
            // which holds a day number.
            view.Click -= Day_Click;
        }

        void Day_Click(object sender, EventArgs e)
        {
            if (CalendarDaySelected != null)
            {
                var container = GetTextFromContainer(sender as RelativeLayout);
                // The cell's text is parsed back as the day; marked cells hold a number from 1 to
                // the month's length.
                CalendarDaySelected.Invoke(new DateTime(SelectedDateMonth.Year, SelectedDateMonth.Month, int.Parse(container.Text)));
            }
        }

        private void CheckLastRowForBeingFilled()
        {
            // Child 7 of the inflated root is the row with tags 36 to 42, since GetCellByTag maps
            // a row to child index row + 2.
            var linLayout = (this.GetChildAt(0) as LinearLayout).GetChildAt(7) as LinearLayout;
            bool toMakeChildrenGone = true;

            for (int rlCount = 0; rlCount < linLayout.ChildCount; rlCount++)
            {
                var tv = (linLayout.GetChildAt(rlCount) as RelativeLayout).GetChildAt(0) as TextView;
                var value = tv.Text;

                // Stays true only if every cell's text is empty or whitespace; the row is then
                // hidden, and shown again otherwise.
                toMakeChildrenGone = toMakeChildrenGone && string.IsNullOrWhiteSpace(value);
            }

            if (toMakeChildrenGone)
            {
                linLayout.Visibility = ViewStates.Gone;
            }
            else
            {
                linLayout.Visibility = ViewStates.Visible;
            }
        }

        private RelativeLayout GetCellByTag(int tag)
        {
            // Integer division picks the row, and a multiple of 7 is moved back one because it
            // ends its row: tag 7 gives 0, tag 8 gives 1, tag 42 gives 5. The root's rows start at
            // child index 2.
            double value = tag / 7;
            if (tag % 7 == 0)
            {
                value--;
            }

            LinearLayout ll = (this.GetChildAt(0) as LinearLayout).GetChildAt((int)value + 2) as LinearLayout;
            for (int i = 0; i < ll.ChildCount; i++)
            {
                // Each cell's Tag must parse as an integer; a cell is matched by its tag rather
                // than its position, and null is returned if the row has no match.
                if (int.Parse(ll.GetChildAt(i).Tag.ToString()) == tag)
                {
                    return ll.GetChildAt(i) as RelativeLayout;
                }
            }

            return null;
        }

        private string GetMonthLabel(int month)
        {
            int resId = 0;
            switch (month)
            {
                case 1:
                    resId = Resource.String.January;
                    break;
                case 2:
                    resId = Resource.String.February;
                    break;
                case 3:
                    resId = Resource.String.March;
                    break;
                case 4:
                    resId = Resource.String.April;
                    break;
                case 5:
                    resId = Resource.String.May;
                    break;
                case 6:
                    resId = Resource.String.June;
                    break;
                case 7:
                    resId = Resource.String.July;
                    break;
                case 8:
                    resId = Resource.String.August;
                    break;
                case 9:
                    resId = Resource.String.September;
                    break;
                case 10:
                    resId = Resource.String.October;
                    break;
                case 11:
                    resId = Resource.String.November;
                    break;
                case 12:
                    resId = Resource.String.December;
                    break;
            }

            return Resources.GetString(resId);
        }
    }
}

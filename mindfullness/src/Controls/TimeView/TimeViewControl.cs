/*
 * Inflates a 24-hour TimePicker and, when the platform's internal minute spinner can be found by
 * its android id, narrows that spinner to four quarter-hour entries. The Time property converts
 * between the picker and a DateTime on today's date, rounding minutes to quarters in both
 * directions. Build must be called before Picker or Time is used, because Control is null until
 * then.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

using App.Background.Work.Views.Base;

using Java.Lang;

using System;

namespace mindfullness.src.Controls.TimeView
{
    public class TimeViewControl : RelativeLayout
    {
        protected View Control { get; set; }
        /// <summary>
        /// Whether the minute spinner shows quarter-hour indexes (0..3) rather than minutes.
        /// </summary>
        protected bool QuarterMinutes { get; set; }

        public TimeViewControl(Context context) : base(context)
        {
        }

        public TimeViewControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TimeViewControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public TimeViewControl(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(
            context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected TimeViewControl(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }

        /// <summary>
        /// It searches inside Control, so using it before Build throws a null reference exception.
        /// </summary>
        protected TimePicker Picker => Control.FindViewById<TimePicker>(Resource.Id.picker);

        public void Build()
        {
            // The cast assumes a LogicActivity context. Each call to Build inflates and adds a new
            // copy of the layout.
            Control = (this.Context as LogicActivity).LayoutInflater.Inflate(Resource.Layout.time_view_control, null);
            Control.LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

            Picker.SetIs24HourView(Java.Lang.Boolean.True);
            // The framework's "minute" id is looked up at runtime. If it cannot be found or is not
            // a NumberPicker, the spinner keeps its 0..59 minutes and QuarterMinutes stays false.
            var minutesPicker = Picker.FindViewById(Context.Resources.GetIdentifier("minute", "id", "android"));
            if (minutesPicker != null && minutesPicker is NumberPicker)
            {
                (minutesPicker as NumberPicker).MinValue = 0;
                (minutesPicker as NumberPicker).MaxValue = 3;
                string[] minutes = { "00", "15", "30", "45" };
                (minutesPicker as NumberPicker).SetDisplayedValues(minutes);
                QuarterMinutes = true;
            }

            AddView(Control);
        }

        public DateTime Time 
        { 
            get
            {
                // Index to minutes: 2 becomes 30; anything outside 0..3 becomes 0. Without the
                // quarter spinner the picker gives minutes, rounded down to their quarter.
                int hour = Picker.Hour;
                int minuteIndex = QuarterMinutes ? Picker.Minute : Picker.Minute / 15;
                int minute = 0;
                switch (minuteIndex)
                {
                    case 0:
                        minute = 0;
                        break;
                    case 1:
                        minute = 15;
                        break;
                    case 2:
                        minute = 30;
                        break;
                    case 3:
                        minute = 45;
                        break;
                    default:
                        minute = 0;
                        break;
                }

                // The picker supplies only hour and minute; the date comes from the current day
                // and seconds are always 0.
                return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                    hour, minute, 0);
            }
            set
            {
                Picker.Hour = value.Hour;
                // Minutes are rounded down to a quarter, e.g. 44 becomes index 2, shown as 30.
                Picker.Minute = QuarterMinutes ? value.Minute / 15 : value.Minute / 15 * 15;
            }
        }
    }
}

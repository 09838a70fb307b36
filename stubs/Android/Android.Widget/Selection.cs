// Stand-in for Android.Widget's selection widgets (Mono.Android): AdapterView/Spinner with ArrayAdapter (selection and ItemSelected, raised after layout as on a phone), NumberPicker, and a spinner-mode TimePicker made of two NumberPickers.
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public interface IAdapter { int Count { get; } Java.Lang.Object GetItem(int position); }
    public interface ISpinnerAdapter : IAdapter { }

    public class ArrayAdapter : Java.Lang.Object, ISpinnerAdapter
    {
        readonly IList _objects;
        /// <summary>
        /// The layout resource is ignored in this stub; Android inflates it to build each item's
        /// view.
        /// </summary>
        public ArrayAdapter(Context context, int resource, IList objects) { Context = context; _objects = objects; }
        public Context Context { get; }
        public int Count => _objects.Count;
        public Java.Lang.Object GetItem(int position) => _objects[position] is var o && o is Java.Lang.Object j ? j : o?.ToString();
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource, T[] objects) : base(context, resource, objects) { }
        public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource, (IList)objects) { }
    }

    public abstract class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;
        int _selected = InvalidPosition, _reported = InvalidPosition;

        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int SelectedItemPosition => _selected;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        internal abstract int ItemCount { get; }
        /// <summary>Selects the position; the next layout pass (a post on the main thread) raises ItemSelected if the selection changed.</summary>
        internal void Select(int position)
        {
            _selected = position >= 0 && position < ItemCount ? position : InvalidPosition;
            Post(() =>
            {
                if (_selected == _reported || _selected == InvalidPosition) return;
                _reported = _selected;
                // The item view is always null in this stub, while Android passes the selected
                // child view; the id equals the position, as ArrayAdapter gives on Android.
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, _selected, _selected));
            });
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public abstract class AbsSpinner : AdapterView
    {
        ISpinnerAdapter _adapter;
        protected AbsSpinner(Context context) : base(context) { }
        protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AbsSpinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AbsSpinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>A new adapter selects its first item, as a phone's spinner does.</summary>
        public ISpinnerAdapter Adapter { get => _adapter; set { _adapter = value; Select(ItemCount > 0 ? 0 : InvalidPosition); } }
        internal override int ItemCount => _adapter?.Count ?? 0;
        public void SetSelection(int position) => Select(position);
    }

    public class Spinner : AbsSpinner
    {
        public Spinner(Context context) : base(context) { }
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Spinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected Spinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Drawable PopupBackground { get; private set; }
        public void SetPopupBackgroundDrawable(Drawable background) => PopupBackground = background;
    }

    public class NumberPicker : LinearLayout
    {
        int _min, _max, _value;
        public NumberPicker(Context context) : base(context) { }
        public NumberPicker(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected NumberPicker(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// A negative minimum is accepted in this stub, and setting it also raises the maximum;
        /// Android throws for a negative value and leaves the other bound alone.
        /// </summary>
        public int MinValue { get => _min; set { _min = value; _max = Math.Max(_max, value); Value = _value; } }
        public int MaxValue { get => _max; set { _max = value; _min = Math.Min(_min, value); Value = _value; } }
        public int Value
        {
            get => _value;
            set
            {
                var old = _value;
                _value = Math.Max(_min, Math.Min(value, _max));
                // Raised for every change in this stub, including ones made from code; Android's
                // NumberPicker calls its value-change listener only for changes the user makes,
                // not for setValue.
                if (old != _value) ValueChanged?.Invoke(this, new ValueChangeEventArgs(this, old, _value));
            }
        }
        internal string[] DisplayedValues { get; private set; }
        public void SetDisplayedValues(string[] displayedValues) => DisplayedValues = displayedValues;
        public event EventHandler<ValueChangeEventArgs> ValueChanged;

        public class ValueChangeEventArgs : EventArgs
        {
            public ValueChangeEventArgs(NumberPicker picker, int oldVal, int newVal) { Picker = picker; OldVal = oldVal; NewVal = newVal; }
            public NumberPicker Picker { get; }
            public int OldVal { get; }
            public int NewVal { get; }
        }
    }

    /// <summary>Spinner mode: an hour and a minute NumberPicker (framework ids hour and minute), starting at the current time; Hour and Minute are their values.</summary>
    public class TimePicker : FrameLayout
    {
        readonly NumberPicker _hour, _minute;

        public TimePicker(Context context) : this(context, null) { }
        public TimePicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var now = DateTime.Now;
            _hour = new NumberPicker(context) { Id = Android.Resource.Id.Hour, MaxValue = 23, Value = now.Hour };
            _minute = new NumberPicker(context) { Id = Android.Resource.Id.Minute, MaxValue = 59, Value = now.Minute };
            _hour.ValueChanged += (s, e) => Changed();
            _minute.ValueChanged += (s, e) => Changed();
            var wheels = new LinearLayout(context);
            wheels.AddView(_hour);
            wheels.AddView(_minute);
            AddView(wheels);
        }
        protected TimePicker(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int Hour { get => _hour.Value; set => _hour.Value = value; }
        public int Minute { get => _minute.Value; set => _minute.Value = value; }
        internal bool Is24HourView { get; private set; }
        /// <summary>
        /// Only recorded in this stub, so the hour wheel keeps 0 to 23 either way; Android's
        /// spinner shows 1 to 12 with an AM/PM picker when not in 24-hour mode.
        /// </summary>
        public void SetIs24HourView(Java.Lang.Boolean is24HourView) => Is24HourView = (bool)is24HourView;
        public event EventHandler<TimeChangedEventArgs> TimeChanged;
        void Changed() => TimeChanged?.Invoke(this, new TimeChangedEventArgs(this, Hour, Minute));

        public class TimeChangedEventArgs : EventArgs
        {
            public TimeChangedEventArgs(TimePicker view, int hourOfDay, int minute) { View = view; HourOfDay = hourOfDay; Minute = minute; }
            public TimePicker View { get; }
            public int HourOfDay { get; }
            public int Minute { get; }
        }
    }
}

/*
 * Shows one demographic question and turns the user's answer into a UserDemographics record. Build
 * inflates the question layout and fills its title, description and dropdown from a
 * UserDemRequest, tinting the popup and arrow with helper colours. Tapping save reads the dropdown
 * position and records it for the local user, and the request's TypeOfRequest decides which field
 * is set. Build must run before any click, because the click handler reads Controll and Request,
 * which only Build assigns.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using App.Background.Work.Views.Base;
using App.Background.Work.Views.Controls;
using App.Background.Work.Views.Controls.TextFields;
using App.Helpers.Objects.UserDemographics;
using mindfullness.src.Helpers;
using Android.Views;
using System.Linq;
using App.Helpers.Objects;

namespace mindfullness.src.Controls.DemographicsDataCollector
{
    public class DemographicsDataCollectionControl : LinearLayout
    {
        /// <summary>
        /// The inflated question layout; SaveButton_Click finds the dropdown through it again
        /// instead of keeping a reference.
        /// </summary>
        protected View Controll { get; set; }
        protected UserDemRequest Request { get; set; }
        /// <summary>
        /// Callback that receives the built record; it may be left null, since it is invoked with a
        /// null check.
        /// </summary>
        protected Action<UserDemographics> ToSave { get; set; }


        /// <summary>
        /// None of the standard view constructors does any setup, so the control stays empty until
        /// Build is called.
        /// </summary>
        public DemographicsDataCollectionControl(Context context) : base(context)
        {
        }

        public DemographicsDataCollectionControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public DemographicsDataCollectionControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public DemographicsDataCollectionControl(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        /// <summary>
        /// Used by the Android runtime when it wraps an existing Java instance of this view.
        /// </summary>
        protected DemographicsDataCollectionControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public void Build(UserDemRequest request, Action<UserDemographics> toSave)
        {
            ToSave = toSave;
            Request = request;
            // The host context must be a LogicActivity; any other context makes the as-cast yield
            // null and this line throws.
            Controll = (Context as LogicActivity).LayoutInflater.Inflate(Resource.Layout.demo_data_collection_input, null);
            // Inflating with a null parent drops the root layout params from the XML, so they are
            // set here: full width, height of the content.
            var layoutParams = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            Controll.LayoutParameters = layoutParams;
            // Each call to Build inflates and adds another copy of the layout to this control.
            this.AddView(Controll);
            var textTitle = Controll.FindViewById<DayNightTextView>(Resource.Id.test);
            var textReqDescription = Controll.FindViewById<DayNightTextView>(Resource.Id.test2);
            var spinnerValues = Controll.FindViewById<AppCompatSpinner>(Resource.Id.test3);
            var arrowSpinner = Controll.FindViewById<ImageView>(Resource.Id.imageView1);
            var saveButton = Controll.FindViewById<MaterialButtonDayNight>(Resource.Id.test4);
            textTitle.Text = request.GeneralDescription;
            textReqDescription.Text = request.RequestDescription;
            // Dropdown entries are the RequestData values in list order, so the position read on
            // save is an index into RequestData.
            ArrayAdapter<string> spinnerAdapter = new ArrayAdapter<string>(Context, Resource.Layout.support_simple_spinner_dropdown_item, request.RequestData.Select(rd => rd.Value).ToArray());
            spinnerValues.Adapter = spinnerAdapter;
            // Preselects the first entry, so saving without touching the dropdown yields position
            // 0.
            spinnerValues.SetSelection(0);
            spinnerValues.SetBackgroundResource(Resource.Drawable.box);
            spinnerValues.SetPopupBackgroundDrawable(Context.Resources.GetDrawable(Resource.Drawable.spinner_main, Context.Resources.NewTheme()));
            // SrcIn keeps the popup drawable's shape but replaces its colours with the helper's
            // day/night colour.
            var popupBackgroundColor = new PorterDuffColorFilter(
                            TextBackgroundHelper.GetReverseDarkOnFrontDuringDayColors(this.Context), PorterDuff.Mode.SrcIn);
            spinnerValues.PopupBackground.SetColorFilter(popupBackgroundColor);

            arrowSpinner.SetColorFilter(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(Context));
            // Unsubscribing first leaves at most one handler on this button's Click, even if this
            // code runs again for it.
            saveButton.Click -= SaveButton_Click;
            saveButton.Click += SaveButton_Click;
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            // Position is read at click time; an empty RequestData list gives no valid position,
            // so none of the branches below sets a value.
            var requirementValue = Controll.FindViewById<AppCompatSpinner>(Resource.Id.test3).SelectedItemPosition;
            UserDemographics toSave = new UserDemographics();
            toSave.UserId = LocalUser.Get(this.Context).Id;
            // Type names match case-insensitively; a type matching none of the three branches
            // yields a record with only UserId set.
            if(Request.TypeOfRequest.Equals("age", StringComparison.OrdinalIgnoreCase))
            {
                // Each age position maps to a pair of birth years, start being the earlier one.
                // With current year Y, position 1 stores Y-25 to Y-20, so someone born in Y-22
                // falls inside it.
                switch (requirementValue)
                {
                    case 0:
                        {
                            toSave.AgeGroupStart = DateTime.Now.Year - 19;
                            toSave.AgeGroupEnd = DateTime.Now.Year;
                            break;
                        }
                    case 1:
                        {
                            toSave.AgeGroupStart = DateTime.Now.Year - 25;
                            toSave.AgeGroupEnd = DateTime.Now.Year - 20;
                            break;
                        }
                    case 2:
                        {
                            toSave.AgeGroupStart = DateTime.Now.Year - 29;
                            toSave.AgeGroupEnd = DateTime.Now.Year - 25;
                            break;
                        }
                    case 3:
                        {
                            toSave.AgeGroupStart = DateTime.Now.Year - 35;
                            toSave.AgeGroupEnd = DateTime.Now.Year - 30;
                            break;
                        }
                    case 4:
                        {
                            toSave.AgeGroupStart = DateTime.Now.Year - 39;
                            toSave.AgeGroupEnd = DateTime.Now.Year - 35;
                            break;
                        }
                    case 5:
                        {
                            toSave.AgeGroupStart = DateTime.Now.Year - 45;
                            toSave.AgeGroupEnd = DateTime.Now.Year - 40;
                            break;
                        }
                    case 6:
                        {
                            toSave.AgeGroupStart = DateTime.Now.Year - 49;
                            toSave.AgeGroupEnd = DateTime.Now.Year - 45;
                            break;
                        }
                    case 7:
                        {
                            toSave.AgeGroupStart = DateTime.Now.Year - 55;
                            toSave.AgeGroupEnd = DateTime.Now.Year - 50;
                            break;
                        }
                    case 8:
                        {
                            toSave.AgeGroupStart = DateTime.Now.Year - 59;
                            toSave.AgeGroupEnd = DateTime.Now.Year - 55;
                            break;
                        }
                    case 9:
                        {
                            // The last group spans Y-100 to Y-60; positions above 9 leave both age
                            // fields unset.
                            toSave.AgeGroupStart = DateTime.Now.Year - 100;
                            toSave.AgeGroupEnd = DateTime.Now.Year - 60;
                            break;
                        }
                }
            }
            if(Request.TypeOfRequest.Equals("education", StringComparison.OrdinalIgnoreCase))
            {
                // Education and travel store the raw position, so their meaning depends entirely
                // on the order of the RequestData entries.
                toSave.Education = requirementValue;
            }
            if(Request.TypeOfRequest.Equals("travel", StringComparison.OrdinalIgnoreCase))
            {
                toSave.Travel = requirementValue;
            }
            // The record is only handed to the callback; this control does not store or send it.
            ToSave?.Invoke(toSave);
        }
    }
}

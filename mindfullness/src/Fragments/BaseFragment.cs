/*
 * Gives fragments a shared base: OnCreateView inflates the layout id passed to the constructor
 * into RootView and caches the host activity as Ctx. Subclasses then use the helpers to restyle
 * text field containers and pick EditText colours by night mode.
 */
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using mindfullness.src.Activity.Base;
using mindfullness.src.Helpers;

namespace mindfullness.src.Fragments
{
    public class BaseFragment : AndroidX.Fragment.App.Fragment
    {
        protected ViewGroup RootView { get; set; }
        protected DalvetraBaseActivity Ctx { get; set; }
        protected int LayoutResource { get; set; }

        /// <summary>
        /// LayoutResource stays 0 here, so a subclass must set it before OnCreateView runs.
        /// </summary>
        public BaseFragment():base()
        {

        }
        public BaseFragment(int resource):base(resource)
        {
            this.LayoutResource = resource;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Ctx is null when the hosting activity is not a DalvetraBaseActivity, and
            // SetTextColor reads its Resources, so that call would then throw.
            this.Ctx = this.Activity as DalvetraBaseActivity;
            // The view is not attached here, because the fragment manager adds the returned view
            // to the container itself.
            RootView = (ViewGroup)inflater.Inflate(LayoutResource, container, false);
            return RootView;
        }

        public void SetProperBackgroundForTextFields(ViewGroup view, bool semitransparent = true, params int[] args)
        {
            foreach(var c in args)
            {
                // Each id must name a ViewGroup inside view, or the lookup gives null and setting
                // Background throws.
                view.FindViewById<ViewGroup>(c).Background = TextBackgroundHelper.GetTextBackground(this.Context, semitransparent, false);
            }
        }

        protected void SetTextColor(Android.Widget.EditText et, Android.Content.Context ctx)
        {
            // The ctx argument only decides the mode; the colour itself is read from Ctx's
            // resources.
            if (App.Background.Work.Helpers.NightModeHelper.ShouldShowNightMode(ctx))
            {
                et.SetTextColor(Ctx.Resources.GetColor(Resource.Color.edittext_color, Ctx.Resources.NewTheme()));
            }
            else
            {
                et.SetTextColor(Ctx.Resources.GetColor(Resource.Color.edittext_color_light, Ctx.Resources.NewTheme()));
            }
        }
    }
}

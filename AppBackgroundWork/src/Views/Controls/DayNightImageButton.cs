/*
 * An image button that stores two drawable resource ids and, when Init runs, shows one of them
 * depending on whether night mode is active. Callers set both ids first and then call Init.
 */
using Android.Util;
using App.Background.Work.Helpers;

namespace App.Background.Work.Views.Controls;

public class DayNightImageButton : AdvImageButton
{
    public DayNightImageButton(Android.Content.Context context) : base(context) { }
    public DayNightImageButton(Android.Content.Context context, IAttributeSet attrs) : base(context, attrs) { }
    public DayNightImageButton(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    public DayNightImageButton(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }

    protected DayNightImageButton(nint javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer){ }

    protected int DarkImageId { get; set; }
    protected int LightImageId { get; set; }
    
    /// <summary>
    /// Only stores the id, so the button's image changes only on the next call to Init.
    /// </summary>
    public void SetDarkImage(int resourceId)
    {
        DarkImageId = resourceId;
    }

    public void SetLightImage(int resourceId)
    {
        LightImageId = resourceId;
    }

    public void Init() {
        // Night mode shows the light image and day mode shows the dark one, which is the reverse
        // of the mode's name.
        if (NightModeHelper.ShouldShowNightMode(Context))
        {
            SetImageDrawable(AndroidX.AppCompat.Content.Res.AppCompatResources.GetDrawable(Context, LightImageId));
        }
        else
        {
            SetImageDrawable(AndroidX.AppCompat.Content.Res.AppCompatResources.GetDrawable(Context, DarkImageId));
        }
    }
}

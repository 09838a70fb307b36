/*
 * Declares a premium training-details screen as a subclass of TrainingDetailsActivity with an
 * empty body, so all its behavior comes unchanged from the base class.
 */
using Android.App;
using Android;
using Android.Content;
using Android.Graphics;
using AndroidX.ViewPager2.Widget;
using Google.Android.Material.Tabs;
using AndroidX.AppCompat.App;
using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using Android.Widget;
using Java.Lang;
using Android.Util;
using Android.Views;
using Android.Media;
using AndroidX.Core.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.Widget;
using Android.Views.InputMethods;
using App.Helpers.Objects;
using static mindfullness.src.Activity.Trainings.TrainingDetailsActivity;
using App.Helpers.Portals;
using mindfullness.src.Activity.Base;
using App.Helpers.Entities;
using Xamarin.Essentials;
using mindfullness.src.Helpers;
using System.Runtime.CompilerServices;
using System.Runtime;
using mindfullness.src.Permissions;


namespace mindfullness.src.Activity.Trainings
{
    /// <summary>
    /// The Activity attribute registers this class as its own Android activity with its own label,
    /// so it can be launched apart from the base screen.
    /// </summary>
    [Activity(Label = "PremiumTrainingDetailsActivity")]
    public class PremiumTrainingDetailsActivity : TrainingDetailsActivity
    {

    }
}

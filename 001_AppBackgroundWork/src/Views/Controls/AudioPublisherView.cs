using Android.Animation;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using static Android.Animation.Animator;
using App.Helpers;
using Android.Media;
using Android.App;
using Android.OS;
using Android.Graphics;

namespace App.Background.Work.Views.Controls
{
}

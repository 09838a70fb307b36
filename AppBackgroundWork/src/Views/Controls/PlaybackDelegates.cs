using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using static Android.Animation.Animator;

namespace App.Background.Work.Views.Controls
{
    /// <summary>
    /// Callback signatures for playback events. They take no arguments and return nothing.
    /// </summary>
    public delegate void Paused();
    public delegate void PlayStarted();
    public delegate void VideoViewed();
}

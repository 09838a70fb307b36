/*
 * Callback type that receives a page number as a long and returns nothing.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace App.Background.Work.Views.Controls.List
{
    public delegate void NeedNextPageDelegate(long page);
}

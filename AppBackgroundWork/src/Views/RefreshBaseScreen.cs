/*
 * Activity base that picks a random ActivityResultId per instance, from 0 to Int32.MaxValue minus
 * one, and runs RefreshData on every resume, including the first after creation.
 */
using System;
using Android.OS;
using Android.Views;
using Microsoft.AppCenter.Analytics;
using App.Background.Work.Views.Base;

namespace App.Background.Work.Views
{
    public class RefreshBaseScreen : LogicActivity
    {
        protected int ActivityResultId { get; set; }
        protected Action RefreshData { get; set; }
        public RefreshBaseScreen()
        {
            var random = new Random();
            ActivityResultId = random.Next(0, Int32.MaxValue);
        }

        protected override void OnResume()
        {
            base.OnResume();

            RefreshData?.Invoke();
        }
    }
}

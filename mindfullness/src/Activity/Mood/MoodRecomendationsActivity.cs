using System;
using Android.OS;
using Android.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Views.Controls;
using App.Helpers.Objects;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Landing;
using mindfullness.src.Activity.Search;
using Newtonsoft.Json;

namespace mindfullness.src.Activity.Mood
{
    /// <summary>
    /// Media that suit the user's mood: the emotions come space-separated in the "sc" extra (else
    /// from the saved mood in the "recomendations" pref) and are searched for; a button leads to
    /// the main menu.
    /// </summary>
    [Android.App.Activity(Label = "MoodRecomendationsActivity")]
    public class MoodRecomendationsActivity : DalvetraBaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.mood_recomendations);
            Initialize();

            var saved = PreferencesHelper.GetValue(this, "recomendations");
            var mood = string.IsNullOrWhiteSpace(saved) ? null : JsonConvert.DeserializeObject<MoodResponse>(saved);
            var criteria = Intent.GetStringExtra("sc");
            if (string.IsNullOrWhiteSpace(criteria))
            {
                criteria = mood?.Emotions?.Replace(",", " ") ?? string.Empty;
            }

            FindViewById<TextView>(Resource.Id.moodName).Text = mood?.Mood;
            FindViewById<TextView>(Resource.Id.moodEmotions).Text = string.Join(", ", criteria.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            var button = FindViewById<Button>(Resource.Id.btnMoodToMain);
            button.Click += (sender, e) => Navigation.GoToClearHistory(this, typeof(LandingMenuActivity), true);

            SearchAndPopulate.Search(criteria, this, FindViewById<HorizontalScrollMenu>(Resource.Id.moodRecomendations), null);
        }
    }
}

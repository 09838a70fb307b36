/*
 * Feeds a ViewPager2 with one LessonFragment per lesson. Each fragment builds a LessonDetailsView
 * from its lesson and the shared player receiver. It connects that view to player events in
 * OnResume and disconnects it in OnPause, so only a resumed page reacts. A build failure is caught
 * in the fragment and passed through the adapter's ReportError to the OnError subscribers.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.ViewPager2.Adapter;
using App.Helpers.Objects;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Trainings;
using mindfullness.src.Helpers;
using mindfullness.src.Helpers.IntentWork;

namespace mindfullness.src.Adapters
{
    /// <summary>
    /// One page per lesson of a training; a page that cannot be built reports through OnError.
    /// </summary>
    public class LessonFragmentAdapter : FragmentStateAdapter
    {
        public event Action<string> OnError;

        protected List<Lesson> Lessons { get; set; }
        protected PlayerIntentReceiver Receiver { get; set; }

        /// <summary>
        /// Pages are tied to the activity's lifecycle, not to a parent fragment's.
        /// </summary>
        public LessonFragmentAdapter(FragmentManager fragmentManager, List<Lesson> lessons, DalvetraBaseActivity activity, PlayerIntentReceiver receiver)
            : base(fragmentManager, activity.Lifecycle)
        {
            Lessons = lessons;
            Receiver = receiver;
        }

        public override int ItemCount => Lessons.Count;

        public override Fragment CreateFragment(int position)
        {
            // A new fragment is made each time the pager asks for one. All of them share the same
            // receiver, and this adapter handles their error reports.
            return new LessonFragment(Lessons[position], Receiver, this);
        }

        internal void ReportError(string error)
        {
            OnError?.Invoke(error);
        }
    }

    /// <summary>
    /// A lesson page: the lesson's texts and its two recordings in a LessonDetailsView, which
    /// follows the player only while the page is resumed.
    /// </summary>
    public class LessonFragment : Fragment
    {
        protected Lesson Lesson { get; set; }
        protected PlayerIntentReceiver Receiver { get; set; }
        protected LessonFragmentAdapter Adapter { get; set; }
        protected LessonDetailsView Details { get; set; }

        public LessonFragment(Lesson lesson, PlayerIntentReceiver receiver, LessonFragmentAdapter adapter)
        {
            Lesson = lesson;
            Receiver = receiver;
            Adapter = adapter;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                Details = new LessonDetailsView(Activity)
                {
                    LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
                };
                // Inflated with a null parent, so the layout root's layout parameters are not
                // applied; the wrapping view set just above fills the page instead.
                Details.Initialize(inflater.Inflate(Resource.Layout.lesson_page, null), Lesson, Receiver);
                Details.SetLessonName(Lesson.Name);
                Details.SetDescriptionText(Lesson.Description);
                Details.SetTaskText(Lesson.Task);
                Details.SetIntroName(Lesson.IntroName);
                Details.SetMediaName(Lesson.MediaName);
                // Durations are turned into display strings by DateTimeUtilities before they reach
                // the view.
                Details.SetIntroTime(DateTimeUtilities.GetTimeString(Lesson.IntroDuration));
                Details.SetMediaTime(DateTimeUtilities.GetTimeString(Lesson.MediaDuration));
                return Details;
            }
            catch (Exception e)
            {
                // Any exception during the build is reported by its message, and the page gets a
                // null view.
                Adapter.ReportError(e.Message);
                return null;
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            // When no view was built there is nothing to subscribe to, so resuming does nothing.
            if (Details == null)
                return;
            // Subscribes again on every resume and then corrects the play/pause image, because
            // events may have been missed while the page was paused.
            Details.SubScribeToEvents();
            Details.CorrectPlayPauseImage();
        }

        public override void OnPause()
        {
            base.OnPause();
            // Paired with OnResume, so a paused page stops reacting to player events.
            Details?.UnsubscribeToEvents();
        }
    }
}

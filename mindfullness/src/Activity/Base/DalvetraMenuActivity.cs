/*
 * Adds a media-player bar to the header of menu-style activities. ShowPlayerIfNecessary runs after
 * the base OnCreate and again after the base OnResume, showing the player when the playback
 * service is up and reports a playing media name, and hiding it when the service is down.
 * ShowPlayer and HidePlayer reach the control through Getheader, which picks the header type from
 * the concrete activity class. When the user closes the control, playback is stopped and the bar
 * is hidden. Initialize also applies the background image.
 */
using mindfullness.src.Controls;
using mindfullness.src.Services;
using Android.Views;
using Android.OS;
using mindfullness.src.Activity.Trainings;
using mindfullness.src.Permissions;
using mindfullness.src.Helpers.PlayerSimplified;

namespace mindfullness.src.Activity.Base
{
	[Android.App.Activity(Label = "DalvetraMenuActivity")]
	public class DalvetraMenuActivity : DalvetraBaseActivity
	{
		public DalvetraMenuActivity()
		{
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			ShowPlayerIfNecessary();
		}

        protected override void OnResume()
        {
            // The base OnResume is async void, so it returns at its first pending await; the
            // player check below can run before the subscription check and LoadAd have finished.
            base.OnResume();
			
			ShowPlayerIfNecessary();
		}

		protected void ShowPlayerIfNecessary()
		{
			// If the service is up but has no info or an empty media name, nothing changes: the
			// player is neither shown nor hidden.
			if (MediaPlaybackServicePicker.IsUp && MediaPlaybackServicePicker.GetServiceInfo != null)
			{
				if (!string.IsNullOrWhiteSpace(MediaPlaybackServicePicker.GetServiceInfo.PlayingMediaName))
				{
					ShowPlayer();
				}
			}
			if (!MediaPlaybackServicePicker.IsUp)
			{
				HidePlayer();
			}
		}

		protected void ShowPlayer()
		{
		    var headerLayout = Getheader();
			if (headerLayout != null)
			{
				var playerControl = headerLayout.FindViewById<PlayerControl>(Resource.Id.playerControl);
				
				// Removing before adding keeps a single handler even though ShowPlayer runs from
				// both OnCreate and OnResume.
				playerControl.PlayerClosedEvent -= PlayerControl_PlayerClosedEvent;
				playerControl.PlayerClosedEvent += PlayerControl_PlayerClosedEvent;
				// Users not eligible for Plus get a read-only control.
				playerControl.ReadOnly = !ActivityPicker.ElidgebleForPlus(this);

				// Init runs only while the control is hidden, so a player that is already visible
				// is not re-initialised on resume.
				if (playerControl.Visibility == ViewStates.Gone)
				{
					playerControl.Init();
					playerControl.Visibility = ViewStates.Visible;
				}
			}
		}

		/// <summary>
		/// Raised by the control when the user closes it: the service playback stops first, then
		/// the bar is hidden.
		/// </summary>
		private void PlayerControl_PlayerClosedEvent()
		{
			StopPlayback();
			HidePlayer();
		}

		protected void HidePlayer()
		{
			var headerLayout = Getheader();
			if (headerLayout != null)
			{
				var playerControl = headerLayout.FindViewById<PlayerControl>(Resource.Id.playerControl);

				if (playerControl.Visibility == ViewStates.Visible)
				{
					playerControl.Visibility = ViewStates.Gone;
				}
			}
		}

		protected void StopPlayback()
		{
			if (MediaPlaybackServicePicker.IsUp)
			{
				PlayerFacade.StopPlayBack(this);
			}
		}

		/// <summary>
		/// Every branch reads the same include1010 view and differs only in the header type.
		/// Activities matching none of the checks get null, and ShowPlayer and HidePlayer then do
		/// nothing.
		/// </summary>
		private ViewGroup Getheader()
		{
			ViewGroup headerLayout = null;

			if (this is MeditationDetails.SoundPlusActivity)
			{
				headerLayout = GetViewByIdAndType<Activity.Header.TextHeader>(Resource.Id.include1010, RootView);
			}
			if (this is Search.SearchActivity)
			{
				headerLayout = GetViewByIdAndType<Activity.Header.SearchHeader>(Resource.Id.include1010, RootView);
			}
			if (this is Topic.TopicDetailsActivity)
			{
				headerLayout = GetViewByIdAndType<Activity.Header.TextHeader>(Resource.Id.include1010, RootView);
			}
			if (this is Landing.BookmarkActivity)
			{
				headerLayout = GetViewByIdAndType<Activity.Header.TextHeader>(Resource.Id.include1010, RootView);
			}

			if (this is MeditationDetails.SoundActivity && !(this is MeditationDetails.SoundPlusActivity))
			{
				headerLayout = GetViewByIdAndType<Activity.Header.TextHeader>(Resource.Id.include1010, RootView);
			}
			if (this is TrainingDetailsActivity)
			{
				headerLayout = GetViewByIdAndType<Activity.Header.SlimHeadeerForMediaPlayerOnly>(Resource.Id.include1010, RootView);
			}
			if (this is Landing.LandingMenuActivity)
			{
				headerLayout = GetViewByIdAndType<Activity.Header.SlimHeadeerForMediaPlayerOnly>(Resource.Id.include1010, RootView);
			}
			
			return headerLayout;
		}

		protected override void Initialize(bool ensure = true)
		{
			base.Initialize(ensure);
			SetbackGround();
		}
	}
}

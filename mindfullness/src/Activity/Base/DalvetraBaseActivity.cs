using App.Background.Work.Views;
using System;
using Android.OS;
using App.Background.Work.Views.Base;
using App.Background.Work.Helpers;
using mindfullness.src.Controls.Loading;
using mindfullness.src.Helpers;
using mindfullness.src.Helpers.Billing;
using mindfullness.src.Helpers.SizedImage;
using mindfullness.src.Permissions;
using mindfullness.src.BroadcaseReceivers.NetworkChanges;
using mindfullness.src.Activity.Offilne;
using mindfullness.src.Activity.Ads;
using Android.Views;
using Android.Widget;
using System.Threading.Tasks;
using App.Helpers.Objects;
using App.Helpers.Entities;
using App.Helpers.Portals;
using App.Helpers.Worker;
using App.Helpers.Worker.HttpHandler;
using App.Helpers.Worker.DownloadQueue;
using Newtonsoft.Json;

namespace mindfullness.src.Activity.Base
{
    public class DalvetraBaseActivity : LogicActivity, IConnectionValidation
    {
		/// <summary>
		/// Fixed view id used to find, avoid duplicating and remove the offline notice.
		/// </summary>
		public const int NoInternetId = 99884477;

		public const int RetryItems = 3;

		protected View LoadingScreen { get; set; }

		protected bool ShouldCloseLoadingScreen { get; set; }

		protected mindfullness.src.BroadcaseReceivers.NetworkChanges.NetworkChangesReceiver NetworkChanges { get; set;}

		public bool BlockLoadingScreen { get; set; } = false;

		/// <summary>
		/// Call this in inherited OnCreate() after setContentView()
		/// </summary>
		protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

			// Check for deep link before proceeding
			if (Helpers.DeepLinkNavigationHelper.CheckForDeepLink(this))
			{
				// Store flag in intent for later processing
				Intent.PutExtra("deeplinkProcessed", true);
			}

			BaseActivity.AuthenticateActivity = typeof(AuthenticateActivity);

			// Unsubscribing first keeps one handler per event source when OnCreate runs again on
			// the shared singletons.
			HttpConductor.Instance.NetworkChanged -= Instance_NetworkChanged;
			DownloadQueue.Instance.NetworkChanged -= Instance_NetworkChanged;

			HttpConductor.Instance.NetworkChanged += Instance_NetworkChanged;
			DownloadQueue.Instance.NetworkChanged += Instance_NetworkChanged;

			NetworkChanges = new NetworkChangesReceiver();

			// The same receiver is registered for both connectivity and Wi-Fi state broadcasts,
			// and one UnregisterReceiver in OnDestroy removes both.
			RegisterReceiver(NetworkChanges, new Android.Content.IntentFilter("android.net.conn.CONNECTIVITY_CHANGE"));
			RegisterReceiver(NetworkChanges, new Android.Content.IntentFilter("android.net.wifi.WIFI_STATE_CHANGED"));

			NetworkChanges.NetworkChanged -= Instance_NetworkChanged;
			NetworkChanges.NetworkChanged += Instance_NetworkChanged;
		}

		protected void SetbackGround()
		{
			BackgroundImageAdapter.SetBackGround(this);
		}

		/// <summary>
		/// Sets proper background to text fields depending on the background image.
		/// Has to run only after the layout was inited.
		/// </summary>
		public void SetProperBackgroundForTextFields(bool semitransparent = true, params int[] args)
		{
			foreach (var arg in args)
			{
				var textView = GetViewByIdAndType<ViewGroup>(arg, RootView);
				textView.Background = TextBackgroundHelper.GetTextBackground(this, semitransparent);
			}
		}

		/// <summary>
		/// NoInternet shows the offline notice, Connected hides it; any other value is ignored.
		/// </summary>
		private void Instance_NetworkChanged(int state) 
		{
			if (state == InternetConnectionStatus.NoInternet)
			{
				RunOnUiThreadSafe(() => 
				{
					GenerateNoInternetMessage();
				});
			}
			else if (state == InternetConnectionStatus.Connected)
			{
				RunOnUiThreadSafe(() => 
				{
					HideNoInternetmessage();
				});
			}
		}

		protected override void Initialize(bool ensure = true)
		{
			base.Initialize(ensure);
			// The loading overlay is added to the root hidden, so Initialize must run after
			// SetContentView has created RootLayout.
			LoadingScreen = LoadingHelper.GetLoadingScreen(this);
			LoadingScreen.Visibility = ViewStates.Gone;
			RootView.AddView(LoadingScreen);

			if (ensure)
				EnsureSetup();
		}

		// this is a safety method, for some reason after network changed event the element is not disapearing, we kill if any
		public void HideNoInternetmessage()
		{
			RelativeLayout v = GetViewByIdAndType<RelativeLayout>(NoInternetId, RootView);
			if (v != null)
			{
				v.Visibility = ViewStates.Gone;
				(v.Parent as ViewGroup)?.RemoveView(v);
			}
		}

		public void GenerateNoInternetMessage()
		{

			try
			{
				//that would be very strange if the root view is NULL
				var ErrorView = LoadingHelper.GetBlockingScreenMessage(this, Resource.Drawable.LoaderIcon);

				ErrorView.Id = NoInternetId;

				var root = this.FindViewById<ViewGroup>(Resource.Id.RootLayout);

				// The notice view is added only once, yet the message, retry action and offline
				// button are added to the new ErrorView each call.
				if (GetViewByIdAndType<RelativeLayout>(NoInternetId, root) == null)
				{
					root.AddView(ErrorView);
				}

				LoadingHelper.AddMessageToView(ErrorView, Resource.String.PleaseEstablishInternetMessage);

				LoadingHelper.AddActionToView(ErrorView, Resource.String.retryLabel, () => 
				{
					// Retry hides the notice only if a connection is now available; otherwise it
					// stays up.
					if (ValidateInternetConnection())
						HideNoInternetmessage();
				});

				// Add offline mode button if user has plus
				if (ActivityPicker.ElidgebleForPlus(this))
				{
					LoadingHelper.AddOfflineModeToView(this, (ViewGroup)ErrorView, () => 
					{
						Navigation.GoTo(this, typeof(OfflineListActivity), true);
					});
				}
			}
			catch (Exception exc)
			{
				//most probably view is null
				string s = exc.Message;
			}
		}

		public override void ShowLoading()
		{
			if (!BlockLoadingScreen)
			{
				RunOnUiThreadSafe(() =>
				{

					LoadingHelper.RandomizeMessage(LoadingScreen);
					LoadingHelper.BringToFront(LoadingScreen);

					LoadingScreen.Visibility = ViewStates.Visible;
				});
				// Cleared so that a pending HideLoading does not close an overlay that was shown
				// again.
				ShouldCloseLoadingScreen = false;
			}
		}

		public override void HideLoading()
		{
			ShouldCloseLoadingScreen = true;
			// Closing waits one second; a ShowLoading during that second cancels it via
			// ShouldCloseLoadingScreen.
			WithDelay.Execute(1000, () =>
			{
				if (ShouldCloseLoadingScreen)
				{
					RunOnUiThreadSafe(() =>
					{
						if (LoadingScreen.Visibility != ViewStates.Gone)
						{
							LoadingScreen.Visibility = ViewStates.Gone;
							ShouldCloseLoadingScreen = false;
						}
					});
				}
			});
		}

		public void RunDelayed(Action action, int timedelay)
		{
			WithDelay.Execute(timedelay, action);
		}

        /// <summary>
        /// Call this at the end of inherited OnDestroy() like base.OnDestroy();
        /// </summary>
        protected override void OnDestroy()
        {
			// Unsubscribing and unregistering errors are swallowed so base.OnDestroy always runs.
			try
			{
				HttpConductor.Instance.NetworkChanged -= Instance_NetworkChanged;
				DownloadQueue.Instance.NetworkChanged -= Instance_NetworkChanged;

				if (NetworkChanges != null)
				{
					NetworkChanges.NetworkChanged -= Instance_NetworkChanged;
					UnregisterReceiver(NetworkChanges);
				}
			}
			catch
			{
			}
            base.OnDestroy();
        }
		
        /// <summary>
        /// Call this in the beginning of inherited OnResume() as base.OnResume()
        /// </summary>
        protected async override void OnResume()
        {
            base.OnResume();

			// The subscription check finishes before the ad is loaded, so ad eligibility sees the
			// refreshed subscription.
			await CheckSubscriptionStatus();

			LoadAd();

		}

		protected virtual void LoadAd()
		{
			if (ActivityPicker.ElidgebleForAd(this))
			{
				var interstitial = new InterstitialAdsHelper(this);
				interstitial.InitializeGoogleAds(this);
			}
		}

		/// <summary>
		/// Checks the user subscription status at the backend, Subscribed or not
		/// If expired, will re-try to request subscription. rare situation when Google is down and missed notification about renewal
		/// </summary>
		/// <returns></returns>
		private async Task CheckSubscriptionStatus()
		{
			SubscriptionInfo subscription;
			//no need, will go for default anyway
			if (!(this is AuthenticateActivity))
			{
				subscription = ContextPropertiesHelper.ActiveSubscription(this);

				if (subscription != null)
				{
					// A subscription expiring within the next minute is treated as expired and
					// refetched from Google Play.
					if (subscription.ValidUntil < DateTime.UtcNow.AddMinutes(1))
					{
						try
						{
							var purchaseHelper = new GooglePurchaseHelper();
							var info = await purchaseHelper.FetchPurchasesAsync(this, false, subscription);
							//if suscription is valid acctualize preference

							if (info != null)
							{
								PreferencesHelper.SaveValue(this, nameof(SubscriptionInfo), JsonConvert.SerializeObject(info));
							}
							else
							{
								// No purchase found clears the stored subscription.
								PreferencesHelper.SaveValue(this, nameof(SubscriptionInfo), null);
							}
						}
						catch (Exception exc)
						{
							HandleBaseError(exc);
						}
					}
				}
			}
		}

		public void EnsureSetup()
		{
			try
			{
				var token = AuthenticationHelper.CheckToken(this);
				// No token logs the user out and skips the notification hub setup below.
				if (token != null)
				{
					AuthenticationHelper.InitHttpConductor(token);
				}
				else
				{
					LogOut();
					return;
				}
			}
			catch (Exception exc)
			{
				HandleBaseError(exc);
				TriggerAnAuthorizedError();
			}

			// The hub helper is created once per process; later activities reuse it.
			if (AzureHelper.Instance == null)
			{
				// callback will be called after first token refresh
				AzureHelper.Instantiate((action) =>
				{
					UtilitiesPortal.RenewToken(action, this);
				});
			}
		}
        bool IConnectionValidation.ValidateInternetConnection()
        {
            return ValidateInternetConnection();
        }
    }
}

/*
 * Drives the login screen. It sizes and fills the layout, takes the preloaded image list and store
 * products, then runs a chain of queued loads that ends on the next screen. Sign-in starts either
 * from the Google button (Google load, then Authentication) or silently from a stored token in
 * ProcessAuthentication, and both paths feed AuthenticationCompleted. From there each step
 * enqueues the next through Instance: device registration, device authentication, subscription
 * lookup, an optional purchase fetch, then PurchasesObtained and NavigateToNextScreen. Container
 * must be set by PreliminarySetup before ApplyModel runs, since ApplyModel reads its intent.
 */
using mindfullness.src.Activity.Authentication;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.BillingClient.Api;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using App.Background.Work;
using App.Background.Work.Helpers;
using App.Helpers;
using App.Helpers.Entities;
using App.Helpers.Helper;
using App.Helpers.Objects;
using App.Helpers.Objects.Exceptions;
using App.Helpers.Portals;
using App.Helpers.Portals.AsyncQueueProcess;
using App.Helpers.Portals.UserAuthentication;
using App.Helpers.Worker;
using App.Helpers.Worker.DownloadQueue;
using App.Helpers.Worker.HttpHandler;
using mindfullness.src.Activity;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Chat;
using mindfullness.src.Activity.Landing;
using mindfullness.src.DataLoad.GoogleBilling;
using mindfullness.src.DataLoad.Interfaces;
using mindfullness.src.Dialogs;
using mindfullness.src.Helpers;
using mindfullness.src.Objects.Internal;
using Newtonsoft.Json;
using mindfullness.src.DataLoad.Subscription;
using App.Background.Work.Views;
using App.Background.Work.Views.Controls;
using App.Helpers.Settings;
using Xamarin.Facebook.Login.Widget;


namespace mindfullness.src.DataLoad.Authentication
{
	public class AuthenticationUIFlow : DataLoad.BaseUiFlow.BaseUiFlow<IDictionary<Type, object>, DalvetraBaseActivity>, DataLoad.Interfaces.IDataEnqueuer
	{
		public AuthenticationUIFlow(DalvetraBaseActivity context) : base(context)
		{

		}

		/// <summary>
		/// Every step of the chain enqueues into this queue. It is not assigned here, so it must be
		/// set before the button is clicked or ApplyModel runs.
		/// </summary>
		public IDataLoadEnqueue Instance { get; set; }

		/// <summary>
		/// Looked up on Container at each access, so it is only usable after PreliminarySetup has
		/// set Container.
		/// </summary>
		protected Button LoginGg => Container.FindViewById<Button>(Resource.Id.login_gg);
		protected LoginButton LoginFb => Container.FindViewById<LoginButton>(Resource.Id.login_fb);

		/// <summary>
		/// Holds the user id read by AuthenticationCompleted; Authentication fills it after Google
		/// sign-in, and ProcessAuthentication fills it for a silent re-sign-in.
		/// </summary>
		protected RawAuthenticationObject AuthenticationData { get; set; }

		protected DalvetraBaseActivity Container { get; set; }

		/// <summary>
		/// When false, SubscriptionObtained skips the purchase fetch; it starts true in
		/// PreliminarySetup, and ApplyModel may override it.
		/// </summary>
		protected bool CallGoogleForDetails { get; set; }

		/// <summary>
		/// Images not yet stored locally; a non-empty list sends NavigateToNextScreen to the setup
		/// screen.
		/// </summary>
		public List<FileDownloadTarget> FilesToDownload { get; set; }

		public override void PreliminarySetup(DalvetraBaseActivity container)
		{
			Container = container;

			this.CallGoogleForDetails = true;

			// Logo sizing calculations
			var logo = container.FindViewById<ImageView>(Resource.Id.logo);
			logo.SetScaleType(ImageView.ScaleType.FitCenter);

			var windowWidth = UiStyles.Instance.GetWindowWidth;
			var windowheight = (int)(windowWidth * 1.2);

			// Integer arithmetic: for a 1080 px window, windowheight is 1296, 265 * 1296 / 1800 =
			// 190, so both top margins become 70 - 190 = -120.
			int actualimageheight = (265 * windowheight) / 1800;
			logo.LayoutParameters.Width = UiStyles.Instance.GetWindowWidth;
			logo.LayoutParameters.Height = windowheight;
			(logo.LayoutParameters as RelativeLayout.LayoutParams).TopMargin = 70 - actualimageheight;

			var textView = container.FindViewById<LightTextView>(Resource.Id.login_sub_title);
			textView.SetTextSize(Android.Util.ComplexUnitType.Px, container.Resources.GetDimension(Resource.Dimension.UiFontSizeAppWidgetLoginSubTitle));

			(textView.LayoutParameters as RelativeLayout.LayoutParams).TopMargin = 70 - actualimageheight;

			textView.SetTypeface(textView.Typeface, TypefaceStyle.Bold);


			PackageInfo pInfo;

			// Android 13 and later take a PackageInfoFlags object; older versions use the obsolete
			// int overload, hence the suppressed warning 618.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
				pInfo = container.PackageManager.GetPackageInfo(container.PackageName, PackageManager.PackageInfoFlags.Of(0));
			else
#pragma warning disable 618
				pInfo = container.PackageManager.GetPackageInfo(container.PackageName, (PackageInfoFlags)0);
#pragma warning restore 618

			var versionName = pInfo.VersionName;

			container.FindViewById<LightTextView>(Resource.Id.app_version_name).Text = versionName;

			LoginGg.Visibility = ViewStates.Visible;
			var font = Typeface.CreateFromAsset(Ctx.Assets, "Roboto-Medium.ttf");
			LoginGg.SetTypeface(font, TypefaceStyle.Normal);

			LoginFb.Visibility = ViewStates.Visible;
			LoginGg.TextAlignment = TextAlignment.Center;
			LoginFb.SetLoginText(container.Resources.GetString(Resource.String.lbl_login_facebook));
			// Removing before adding keeps one handler if PreliminarySetup runs again.
			LoginGg.Click -= LoginGg_Click;
			LoginGg.Click += LoginGg_Click;
		}

		/// <summary>
		/// Clears the stored subscription once its ValidUntil is past; does nothing when none is
		/// stored.
		/// </summary>
		private void InvalidateSubscriptionIfNeeded()
		{
			var sub = ContextPropertiesHelper.ActiveSubscription(this.Ctx);

			if (sub != null)
			{
				if (sub.ValidUntil < DateTime.UtcNow)
				{
					ContextPropertiesHelper.ClearSubscription(this.Ctx);
				}
			}
		}

		private void LoginGg_Click(object sender, EventArgs e)
		{
			this.Ctx.ShowLoading();
			Instance.Enqueue(typeof(GoogleAuthenticationDataLoad), Authentication);
		}

		public override void ApplyModel(IDictionary<Type, object> m, DalvetraBaseActivity container)
		{
			// Both keys must be present in m, since the indexer throws on a missing key; the as
			// casts give null for a value of another type.
			var imagesToCache = m[typeof(GetAllImagesDataLoad)] as List<string>;
			var googleProductResult = m[typeof(GetProductsDataLoad)] as IList<ProductDetails>;

			GlobalSettings.Instance.AddStore("sku_list", googleProductResult);

			this.FilesToDownload = CheckWhetherFilesNeedTobeDownloaded(imagesToCache);

			bool foundGoogleCall;
			// Only an extra that parses as a bool, e.g. "false", overrides the setting; a missing
			// or other value keeps true.
			if (bool.TryParse(Container.Intent.GetStringExtra("pollGoogle"), out foundGoogleCall))
			{
				this.CallGoogleForDetails = foundGoogleCall;
			}

			ProcessAuthentication();
		}


		private void DownloadDialogDismissed(object sender, EventArgs e)
		{
			ProcessAuthentication();
		}

		/// <summary>
		/// Exchanges the Google token and provider for a JWT through AuthenticationDataLoad.
		/// </summary>
		public void Authentication(DataLoadResult result)
		{
			this.Ctx.ShowLoading();
			AuthenticationData = result.Value as RawAuthenticationObject;

			Instance.Enqueue(new AuthenticationDataLoad(this.Ctx, this.Ctx, AuthenticationData.Token, AuthenticationData.Provider), 
				AuthenticationCompleted);
		}

		protected void AuthenticationCompleted(DataLoadResult result)
		{
			// Shared by both sign-in paths, so AuthenticationData.UserId must already be set.
			var jwt = result.Value as JWTToken;

			AuthenticationHelper.InitHttpConductor(jwt);
			AuthenticationHelper.SaveToken(JsonConvert.SerializeObject(jwt), this.Ctx);

			var apuser = AuthenticationTokenHelper.GetUserFromToken(jwt, AuthenticationData.UserId); // load user using token.

			// Without a user the chain stops: no device registration and no navigation.
			if (apuser == null)
			{
				return;
			}

			AuthenticationTokenHelper.SaveUser(Ctx, apuser);

			// save device
			Instance.Enqueue(
				new RegisterDeviceDataLoad(Ctx, Ctx, apuser.Id), (DataLoadResult dl) => {
					SaveDevice(apuser.Id);
				});

			// Runs right after the registration is enqueued, without waiting for its callback.
			InvalidateSubscriptionIfNeeded();
		}

		protected void SaveDevice(long userId)
		{
			Instance.Enqueue(new DeviceAuthenticationDataLoad.SaveDeviceDataLoad(this.Ctx, this.Ctx, userId), new Action<DataLoadResult>(ObtainSubScription));
		}

		protected void ObtainSubScription(DataLoadResult result)
		{
			// Reads the user saved by AuthenticationCompleted, not the result passed in.
			var s = LocalUser.Get(Ctx);

			Instance.Enqueue(new SubscriptionEnqueryDataLoad(Ctx, Ctx, s.Id), SubscriptionObtained); // OBTAIN SUBSCRIPTION INFO
		}

		protected void SubscriptionObtained(DataLoadResult result)
		{
			var res = result.Single as App.Helpers.Objects.SubscriptionInfo;

			// Fetches purchases when no subscription came back or it expires within a minute; one
			// valid for 30 more seconds still counts as expiring.
			if (res == null || res.ValidUntil < DateTime.UtcNow.AddMinutes(1))
			{
				if (CallGoogleForDetails)
				{
					Instance.Enqueue(new FetchPurchasesDataLoad(Ctx, Ctx, res, Ctx), PurchasesObtained);
				}
				else
				{
					PurchasesObtained(null);
				}
			}
			else
			{
				PurchasesObtained(null);
			}
		}

		protected void PurchasesObtained(DataLoadResult result)
		{
			// A null result means no purchase fetch was made, so navigation follows directly on
			// the UI thread.
			if (result == null)
			{
				Ctx.RunOnUiThreadSafe(() =>
				{
					NavigateToNextScreen();
				});
			}
			else if (!result.IsError)
			{
				if (result.Single != null && result.Single is App.Helpers.Objects.SubscriptionInfo)
				{
					PreferencesHelper.SaveValue(Ctx, "SubscriptionInfo", JsonConvert.SerializeObject(result.Single as App.Helpers.Objects.SubscriptionInfo));
				}

				Ctx.RunOnUiThreadSafe(() =>
				{
					NavigateToNextScreen();
				});
			}
			else if (result.Error is SubscriptionAlreadyInUse)
			{
				// The subscription belongs to another account: cancel only hides the loading
				// indicator and keeps this screen, while transfer continues onward.
				GeneralDialog.CreateDualOptionsInfoDialog(Ctx, Ctx.GetString(Resource.String.lbl_subscription_transfer),
					Ctx.GetString(Resource.String.lbl_transfer_purchase_from_another_account),
					Resource.String.lbl_button_cancel, Resource.String.lbl_title_transfer, () =>
					{
						Container.HideLoading();
					}, () =>
					{
						NavigateToNextScreen();
					}).Show();
			}
		}

		protected void ProcessAuthentication()
		{
			Ctx.ShowLoading();

			// A silent re-sign-in needs both a stored token and the user id kept under ExProvId.
			var jwt = AuthenticationHelper.CheckToken(Container);
			string existingId = PreferencesHelper.GetValue(Ctx, "ExProvId");

			if (jwt != null && !string.IsNullOrWhiteSpace(existingId))
			{
				AuthenticationData = new RawAuthenticationObject();
				AuthenticationData.UserId = existingId;

				AuthenticationHelper.InitHttpConductor(jwt);

				Instance.Enqueue(new ReSignInDataLoad(Ctx, Ctx, jwt.value.access_token), AuthenticationCompleted);
			}
			else
			{
				// The loading indicator is hidden only while the InroVideoPlayed flag is not set.
				if (!PreferencesHelper.GetBool(Ctx, "InroVideoPlayed"))
				{
					Ctx.HideLoading();
				}
			}
		}

		private List<FileDownloadTarget> CheckWhetherFilesNeedTobeDownloaded(List<string> list)
		{
			List<FileDownloadTarget> filesToDownload = new List<FileDownloadTarget>();

			// list must not be null. A URL is added only if its local file is missing and it is
			// not already listed, so ["a/x.png", "a/x.png"] gives one target.
			foreach (var img in list)
			{
				var outpfile = FilePathsCollection.PathToLocalImageStorage(StringHelper.GetFileNameFromPath(img));
				var found = filesToDownload.Where(td => td.TargetUrl.Equals(img)).Count();

				if (!File.Exists(outpfile) && found == 0)
				{
					var target = new FileDownloadTarget() { TargetUrl = img, OutputFile = outpfile };

					filesToDownload.Add(target);
				}
			}

			return filesToDownload;
		}

		private void NavigateToNextScreen()
		{
			if (this.FilesToDownload != null && this.FilesToDownload.Count > 0)
			{
				Dictionary<string, string> p = new Dictionary<string, string>();
				p.Add("filesToDownload", JsonConvert.SerializeObject(this.FilesToDownload));
				Navigation.GoTo(this.Ctx, typeof(ApplicationSetupActivity), p, true);
				this.Ctx.Finish();
			}
			else
			{
				// ChatActivity is chosen only when both the Feedback and DeepLinkId preferences
				// are blank.
				if (String.IsNullOrWhiteSpace(PreferencesHelper.GetValue(this.Ctx, "com.full.mind.mindfullness.Feedback")) && String.IsNullOrWhiteSpace(PreferencesHelper.GetValue(this.Ctx, "DeepLinkId")))
				{
					Navigation.GoTo(this.Ctx, typeof(ChatActivity), true);
				}
				else
				{
					Navigation.GoTo(this.Ctx, typeof(LandingMenuActivity), true);
				}
				this.Ctx.Finish();
			}
		}
	}
}

/*
 * Holds three queued loads used during login: Google sign-in, push device registration and the
 * image list. Each reports through the base class Succeded or Failed, with any payload in
 * DataLoadResult. RegisterDeviceDataLoad leaves a registration queue id in GlobalSettings for the
 * device authentication load to check later.
 */
using Android.Content;
using App.Background.Work.Helpers;
using App.Helpers.Portals;
using App.Helpers.Settings;
using mindfullness.src.Activity.Authentication;
using mindfullness.src.Activity.Base;
using mindfullness.src.DataLoad.Interfaces;
using mindfullness.src.Objects.Internal;
using System;

namespace mindfullness.src.DataLoad.Authentication
{
	public class GoogleAuthenticationDataLoad : BaseLoadData, IEnqueryLoadData
	{
		private GoogleAuthenticationHelper Helper { get; set; }

		public Action<DataLoadResult> CallBack { get; set; }

		/// <summary>
		/// The constructor casts ctx to DalvetraBaseActivity, so the context must be that activity
		/// for Prepare to receive it.
		/// </summary>
		public GoogleAuthenticationDataLoad(Context ctx, DalvetraBaseActivity view) : base(ctx, view)
		{
			Helper = new GoogleAuthenticationHelper();
			Helper.Prepare(ctx as DalvetraBaseActivity);

			Helper.AuthenticationCompleted -= Helper_AuthenticationCompleted;
			Helper.AuthenticationCompleted += Helper_AuthenticationCompleted;
		}

		/// <summary>
		/// Raised by the helper once sign-in finishes; the token, user id and provider go out in
		/// Value as a RawAuthenticationObject, which the login flow reads in Authentication.
		/// </summary>
		private void Helper_AuthenticationCompleted(string token, string userid, string provider)
		{
			RawAuthenticationObject raw = new RawAuthenticationObject();
			raw.Token = token;
			raw.Provider = provider;
			raw.UserId = userid;

			Succeded(new DataLoadResult() { Value = raw });
		}

		/// <summary>
		/// Only starts sign-in; the outcome reaches the helper through OnResult, which the activity
		/// has to forward with the request code, result and intent.
		/// </summary>
		public override void LoadData()
		{

			Helper.SignIn(this.Ctx as DalvetraBaseActivity);
		}

		public void OnResult(int rc, Android.App.Result result, Intent data)
		{
			Helper.OnResult(rc, result, data);
		}
	}

	public class RegisterDeviceDataLoad : BaseLoadData, IEnqueryLoadData
	{
		private long UserId { get; set; }

		public Action<DataLoadResult> CallBack { get; set; }

		public RegisterDeviceDataLoad(Context ctx, DalvetraBaseActivity view, long userId) : base(ctx, view)
		{
			UserId = userId;
		}

		protected void SaveDevice(StoredRegistrationInfo info)
		{
			var pnHelper = new mindfullness.src.Helpers.PushNotificationHelper();

			// The registration pairs this user id with the device token stored under
			// ProviderDeviceToken.
			var regobj = pnHelper.GenerateObject(UserId, info.DeviceToken);
			pnHelper.RegisterDevice(regobj, this.Ctx);


			RegisteredDevicePortal.SaveV2(queueId =>
			{
				// The queue id kept under RegisterDeviceProcessToken is what SaveDeviceDataLoad
				// polls before authenticating the device.
				GlobalSettings.Instance.AddStore("RegisterDeviceProcessToken", queueId);

				Succeded(new DataLoadResult());

			}, regobj, null, (code, s) =>
			{
				// The failure is reported, and the load is still completed with an empty result.
				Failed(new Exception("RegisterDevice failed: StatusCode: " + code.ToString() + " Message: " + s ));
				Succeded(new DataLoadResult());
			});

			// save to local
			PreferencesHelper.SaveValue(this.Ctx, "FCNToken", info.ToString());
		}

		protected StoredRegistrationInfo GenerateNewRegistrationInfo()
		{
			return new StoredRegistrationInfo()
			{
				DeviceToken = PreferencesHelper.GetValue(this.View, "ProviderDeviceToken"),
				UserId = UserId
			};
		}

		public override void LoadData()
		{
			SaveDevice(GenerateNewRegistrationInfo());
		}
	}

	public class GetAllImagesDataLoad : BaseLoadData
	{
		public GetAllImagesDataLoad(Context context, DalvetraBaseActivity view) : base(context, view)
		{

		}

		public override void LoadData()
		{
			App.Helpers.Portals.v4.UtilitiesPortal.GetAllImages((res) =>
			{
				var result = new DataLoadResult();

				// Value carries the image URL list that the login flow reads as List<string> to
				// decide which files to download.
				result.Value = res;
				Succeded(result);

			}, View, (code, message) => Failed(new Exception("GetAllImages failed: " + code)));
		}
	}
}

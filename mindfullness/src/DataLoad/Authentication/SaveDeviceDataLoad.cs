/*
 * Authenticates the device with the server and stores the returned device token for later
 * requests. LoadData first polls a pending registration queue entry if one is recorded, then calls
 * AuthenticateDevice. A PartialContent reply starts a longer path: look up the device, link it,
 * poll the link request, fetch the link and authenticate again in DeviceLinked. Both
 * authentication paths end in DeviceAuthenticatedSuccessfully, and every error callback calls
 * Failed and then Succeded with an empty result.
 */
using Android.Content;
using App.Background.Work.Helpers;
using App.Background.Work.Views;
using App.Helpers.Objects;
using App.Helpers.Portals;
using App.Helpers.Portals.AsyncQueueProcess;
using App.Helpers.Portals.UserAuthentication;
using App.Helpers.Settings;
using App.Helpers.Worker.HttpHandler;
using mindfullness.src.Activity.Base;
using mindfullness.src.DataLoad.Interfaces;
using mindfullness.src.Helpers;
using mindfullness.src.Objects.Internal;
using System;
using System.Net;

namespace mindfullness.src.DataLoad.Authentication
{
	namespace DeviceAuthenticationDataLoad
	{

		public class SaveDeviceDataLoad : BaseLoadData, IEnqueryLoadData
		{
			private long UserId { get; set; }

			private String ProviderDeviceToken { get; set; }

			public Action<DataLoadResult> CallBack { get; set; }

			public SaveDeviceDataLoad(Context ctx, DalvetraBaseActivity view, long userId) : base(ctx, view)
			{
				UserId = userId;
				// The device token comes from the FCNToken preference written by
				// RegisterDeviceDataLoad.
				var storedRegistrationInfo = new StoredRegistrationInfo(PreferencesHelper.GetValue(Ctx, "FCNToken"));
				ProviderDeviceToken = storedRegistrationInfo.DeviceToken;
			}

			protected void AuthenticateDevice()
			{
				UserDevicePortal.AuthenticateDevice((arg) =>
				{
					DeviceAuthenticatedSuccessfully(arg);
					Succeded(new DataLoadResult() { Value = arg });
				}, ProviderDeviceToken, View, (code, str) =>
				{
					// PartialContent leads to linking the device instead of failing; the link
					// starts on the UI thread after the device lookup succeeds.
					if (code == System.Net.HttpStatusCode.PartialContent)
					{
						GetUserDevice(View, ProviderDeviceToken, () =>
						{
							View.ExecuteOnUIThread(() =>
							{
								CommenceLinkDevice(ProviderDeviceToken, View);
							});
						});

						return;
					}

					Failed(new Exception("RegisteredDevicePortal.GetByDeviceToken failed"));
					Succeded(new DataLoadResult());
				});
			}

			public override void LoadData()
			{
				View.ShowLoading();

				// The queue id left by RegisterDeviceDataLoad; its status is checked before the
				// device is authenticated.
				if (GlobalSettings.Instance.Store.ContainsKey("RegisterDeviceProcessToken"))
				{
					var queueId = (string)GlobalSettings.Instance.Store["RegisterDeviceProcessToken"];

					QueueProcessportal.GetEntityStatus((status) => {
						if (status != null)
						{
							// Only a status with a positive entity id forgets the queued registration;
							// the device is authenticated either way.
							if (status.EngityID > 0)
							{
								GlobalSettings.Instance.Store.Remove("RegisterDeviceProcessToken");
							}
							AuthenticateDevice();
						}
						else
						{
							AuthenticateDevice();
						}
					}, queueId, null, (c,s) =>
					{
						// Only an Accepted response with no device token forgets the queued
						// registration. Every failure ends the load.
						if (c == HttpStatusCode.Accepted && String.IsNullOrWhiteSpace(ProviderDeviceToken))
						{
							GlobalSettings.Instance.Store.Remove("RegisterDeviceProcessToken");
							Failed(new Exception("QueueProcessportal.GetEntityStatus: ProviderDeviceToken is null"));
							Succeded(new DataLoadResult());
						}
						else
						{
							Failed(new Exception("QueueProcessportal.GetEntityStatus failed with code " + c.ToString()));
							Succeded(new DataLoadResult());
						}
					});

					return;
				}

				AuthenticateDevice();
			}

			protected void GetUserDevice(DalvetraBaseActivity view, String deviceToken, Action toContinue)
			{
				// The looked-up device is not used; success only runs toContinue.
				RegisteredDevicePortal.GetByDeviceToken(res => {
					if (toContinue != null)
					{
						toContinue();
					}
				}, deviceToken, view, (c, s) =>
				{
					Failed(new Exception("RegisteredDevicePortal.GetByDeviceToken failed"));
					Succeded(new DataLoadResult());
				});
			}

			protected void CommenceLinkDevice(String deviceToken, DalvetraBaseActivity view)
			{
				UserDevicePortal.LinkDevice(requestId =>
				{
					QueueProcessportal.GetEntityStatus((status) =>
					{
						// Only a status with a positive entity id goes on to GetLink; any other
						// status ends this callback without further calls.
						if (status != null)
						{
							if (status.EngityID > 0)
							{
								UserDevicePortal.GetLink(s => {
									view.ExecuteOnUIThread(() =>
									{
										DeviceLinked(deviceToken, view);
									});
								}, deviceToken, view, (c, s) =>
								{
									Failed(new Exception("UserDevicePortal.GetLink failed with code " + c.ToString()));
									Succeded(new DataLoadResult());
								});
							}
						}
					}, requestId, null, (c,s) =>
					{
						Failed(new Exception("UserDevicePortal.LinkDevice check queue failed with code " + c.ToString()));
						Succeded(new DataLoadResult());
					});
				}, deviceToken, null, (c,s) =>
				{
					Failed(new Exception("UserDevicePortal.LinkDevice failed with code " + c.ToString()));
					Succeded(new DataLoadResult());
				});
			}

			protected void DeviceLinked(String deviceToken, DalvetraBaseActivity view)
			{
				UserDevicePortal.AuthenticateDevice((arg) =>
				{
					DeviceAuthenticatedSuccessfully(arg);
					Succeded(new DataLoadResult() { Value = arg });
				}, deviceToken, view, (code, str) =>
				{
					Failed(new Exception("UserDevicePortal.AuthenticateDevice failed"));
					Succeded(new DataLoadResult());
				});
			}

			protected void DeviceAuthenticatedSuccessfully(string authDevToken)
			{
				// Quotes are stripped, so a token returned as "abc" with its quotes is stored as
				// abc; it replaces the saved preference and is set on HttpConductor.
				authDevToken = authDevToken.Replace("\"", "");
				PreferencesHelper.RemoveValue(Ctx, "DeviceAuthenticationToken");
				PreferencesHelper.SaveValue(Ctx, "DeviceAuthenticationToken", authDevToken);

				HttpConductor.Instance.AuthenticatedDeviceToken = authDevToken;

				View.ExecuteOnUIThread(() =>
				{
					View.HideLoading();
				});
			}
		}
	}
}

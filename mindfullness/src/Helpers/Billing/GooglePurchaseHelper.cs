/*
 * Runs Google Play subscription purchase, upgrade and downgrade flows for an activity, and syncs
 * the resulting purchases and product details with the server and a shared cache. Each flow builds
 * a fresh GoogleBillinigHelper, registers two callbacks (the first leads to a success dialog, the
 * second to an error dialog), awaits the connection, and only then launches the billing screen.
 * Product details are cached in GlobalSettings under "sku_list", which both
 * GetSkuDetailsFromServer and GetPurchases can fill. PurchaseReponseListener adapts the Java
 * purchases callback to a C# delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.BillingClient.Api;
using App.Background.Work.Views.Base;
using App.Background.Work.Views;
using App.Background.Work.Helpers;
using App.Helpers.Objects;
using App.Helpers.Enums;
using App.Helpers.Settings;
using App.Helpers.Portals;
using App.Helpers.Portals.v2;
using App.Helpers.Entities;
using Xamarin.Essentials;
using mindfullness.src.Exceptions;
using mindfullness.src.Activity;
using mindfullness.src.Dialogs;

namespace mindfullness.src.Helpers.Billing
{
	public class GooglePurchaseHelper
	{
		public GooglePurchaseHelper()
		{
		}

		/// <summary>
		/// Loading is hidden both by the first callback and right after the billing screen is
		/// launched; the first callback then shows the success dialog through ReAuthenticate.
		/// </summary>
		public async Task RunPurchaseFlow(LogicActivity la, ProductDetails sku)
		{
			((BaseActivity)la).ShowLoading();
			var helper = new GoogleBillinigHelper();
			helper.CreateGoogleBilling(la, () => {
				la.ExecuteOnUIThread(() =>
				{
					((BaseActivity)la).HideLoading();
				});
				ReAuthenticate(la, sku);
			},
			() => {
				ShowUserErrorMessage(la);
			});
			await helper.ConnectGoogleBilling();
			helper.LaunchBillingFlow(la, sku);
			((BaseActivity)la).HideLoading();
		}


		/// <summary>
		/// Replaces the subscription identified by info.PurchaseToken. Passing info to
		/// ReAuthenticate makes its success path delete the old server record before navigating.
		/// </summary>
		public async Task RunUpgradeFlow(LogicActivity la, ProductDetails sku, SubscriptionInfo info)
		{
			((BaseActivity)la).ShowLoading();
			var helper = new GoogleBillinigHelper();
			helper.CreateGoogleBilling(la, () => {
				la.ExecuteOnUIThread(() =>
				{
					((BaseActivity)la).HideLoading();
				});
				ReAuthenticate(la, sku, info);
			},
			() => {
				ShowUserErrorMessage(la);
			});
			await helper.ConnectGoogleBilling();
			helper.LaunchSubscriptionChangeFlow(la, info.PurchaseToken, sku);
			((BaseActivity)la).HideLoading();
		}

		/// <summary>
		/// The first callback only shows DowngradeSuccessDialog, set up with 1 for "svitlobase" and
		/// 2 for any other product, and does not navigate.
		/// </summary>
		public async Task RunDegradeFlow(LogicActivity la, ProductDetails sku, SubscriptionInfo info)
		{
			((BaseActivity)la).ShowLoading();
			var helper = new GoogleBillinigHelper();
			helper.CreateGoogleBilling(la, () =>
			{
				la.ExecuteOnUIThread(() =>
				{
					((BaseActivity)la).HideLoading();
					var dialog = new DowngradeSuccessDialog(la);
					dialog.Create();
					dialog.Setup(sku.ProductId.Equals("svitlobase", StringComparison.OrdinalIgnoreCase) ? 1 : 2);
					dialog.Show();
				});
			},
			() =>
			{
				ShowUserErrorMessage(la);
			});
			await helper.ConnectGoogleBilling();
			helper.LaunchSubscriptionChangeFlow(la, info.PurchaseToken, sku);
			((BaseActivity)la).HideLoading();
		}

		private void ShowUserErrorMessage(LogicActivity la)
		{
			la.ExecuteOnUIThread(() =>
			{
				mindfullness.src.Dialogs.GeneralDialog.CreateInfoDialog(la, la.Resources.GetString(Resource.String.stove_login_register_fail_title), la.Resources.GetString(Resource.String.stove_login_register_fail_message), null).Show();
			});
		}

		/// <summary>
		/// The dialog is set up with 1 for "svitlobase" and 2 otherwise. With info, navigation to
		/// AuthenticateActivity waits until the old subscription record has been deleted; without
		/// info, history is cleared and "pollGoogle" is passed as "false".
		/// </summary>
		public void ReAuthenticate(LogicActivity la, ProductDetails sku, SubscriptionInfo info = null)
		{
			la.ExecuteOnUIThread(() =>
			{
				var dialog = new SubscriptionSuccessDialog(la);
				dialog.Create();

				dialog.Setup(sku.ProductId.Equals("svitlobase", StringComparison.OrdinalIgnoreCase) ? 1 : 2, () =>
				{
					if (info != null)
					{
						App.Helpers.Portals.SubscriptionPortal.Delete(_ =>
						{
							la.ExecuteOnUIThread(() =>
							{
								Navigation.GoTo(la, typeof(AuthenticateActivity), true);
							});
						}, la, info.Id);
					}
					else
					{
						la.ExecuteOnUIThread(() =>
						{
							var extras = new Dictionary<string, string>()
							{
								{"pollGoogle", "false"}
							};
							Navigation.GoToClearHistory(la, typeof(AuthenticateActivity), extras, true);
						});
						
					}
				});
				dialog.Show();
			});
		}


		/// <summary>
		/// Only the first purchase is examined. If info matches it by purchase time and token and
		/// it is in the Purchased state, info is returned unchanged and nothing is saved; otherwise
		/// a new record for the local user is saved and returned. No purchases gives null.
		/// </summary>
		public async Task<SubscriptionInfo> FetchPurchasesAsync(LogicActivity la, bool fetchProducts, SubscriptionInfo info)
		{
			var helper = new GoogleBillinigHelper();
			var purchased = await GetPurchases(helper, la, fetchProducts);
			if (purchased != null && purchased.Count > 0)
			{
				foreach (var purchase in purchased)
				{
					if (info != null && info.PurchasedDate == purchase.PurchaseTime && info.PurchaseToken.Equals(purchase.PurchaseToken) && purchase.PurchaseState == PurchaseState.Purchased) return info;
					// SkuType is 2 only for "svitlopremium" and 1 for any other id; only the
					// purchase's first product id is used.
					info = await App.Helpers.Portals.v2.SubscriptionPortal.SaveAsync(new SubscriptionInfo
					{
						OrderId = purchase.OrderId,
						PurchaseToken = purchase.PurchaseToken,
						SubscriptionDetails = purchase.Products[0],
						UserId = LocalUser.Get(la).Id,
						SkuType = purchase.Products[0].Equals("svitlopremium", StringComparison.OrdinalIgnoreCase) ? 2 : 1,
						PackageName = "com.full.mind.mindfullness",
						PurchasedDate = purchase.PurchaseTime
					});
					return info;
				}
			}
			return null;
		}

		/// <summary>
		/// Connects with no-op callbacks and can refresh the "sku_list" cache before the purchases
		/// are queried.
		/// </summary>
		private async Task<IList<Purchase>> GetPurchases(GoogleBillinigHelper helper, LogicActivity la, bool fetchProducts = false)
		{
			helper.CreateGoogleBilling(la, () => { }, () => { });
			await helper.ConnectGoogleBilling();
			if (fetchProducts)
			{
				await helper.GetProductsFromGoogle((res) => GlobalSettings.Instance.AddStore("sku_list", res));
			}
			var purchases = await helper.FetchBillingPurchases(la);
			return purchases.Purchases;
		}

		/// <summary>
		/// Loads the product list when the cache key is absent. Throws BillingUnAvailableException
		/// when the cached value is null, not a product list, or empty.
		/// </summary>
		public static async Task<ProductDetails> GetPlusProductListFromCache(LogicActivity la)
		{
			if (!GlobalSettings.Instance.Store.ContainsKey("sku_list"))
			{
				await GetSkuDetailsFromServer(la);
			}

			var details = GlobalSettings.Instance.Store["sku_list"] as IList<ProductDetails>;
			if (details != null && details.Count > 0)
			{
				var res = details.Where(d => d.ProductId.Equals("svitlobase", StringComparison.OrdinalIgnoreCase)).First();
				if (res == null)
				{
					await GetSkuDetailsFromServer(la);
					res = details.Where(d => d.ProductId.Equals("svitlobase", StringComparison.OrdinalIgnoreCase)).First();
				}
				return res;
			}
			throw new BillingUnAvailableException();
		}

        public static async Task<ProductDetails> GetPremiumProductListFromCache(LogicActivity la)
        {
			// Unlike the plus lookup, a cached null here also triggers a reload.
			if (!GlobalSettings.Instance.Store.ContainsKey("sku_list") || GlobalSettings.Instance.Store["sku_list"] == null)
			{
				await GetSkuDetailsFromServer(la);
			}

			var details = GlobalSettings.Instance.Store["sku_list"] as IList<ProductDetails>;
			if (details != null && details.Count > 0)
			{
				var res = details.Where(d => d.ProductId.Equals("svitlopremium", StringComparison.OrdinalIgnoreCase)).First();
				if (res == null)
				{
					res = (await GetSkuDetailsFromServer(la)).Where(d => d.ProductId.Equals("svitlopremium", StringComparison.OrdinalIgnoreCase)).First();
				}
				return res;
			}
			throw new BillingUnAvailableException();
		}

		/// <summary>
		/// Overwrites the "sku_list" cache with the queried products and returns the same list.
		/// </summary>
		public static async Task<IList<ProductDetails>> GetSkuDetailsFromServer(LogicActivity la)
		{
			var helper = new GoogleBillinigHelper();
			helper.CreateGoogleBilling(la, () => { }, () => { });
			await helper.ConnectGoogleBilling();
			var skus = await helper.QueryProductsFromoGoogle();
			GlobalSettings.Instance.AddStore("sku_list", skus);
			return skus;
		}
	}

	/// <summary>
	/// Derives from Java.Lang.Object so Xamarin.Android can pass the instance to the Java billing
	/// library as a listener.
	/// </summary>
	public class PurchaseReponseListener : Java.Lang.Object, IPurchasesResponseListener
	{
		Action<IList<Purchase>> ToExecute { get; set; }

		public PurchaseReponseListener(Action<IList<Purchase>> toExecute)
		{
			this.ToExecute = toExecute;
		}

        /// <summary>
        /// Forwards only the purchase list; the BillingResult is ignored.
        /// </summary>
        public void OnQueryPurchasesResponse(BillingResult p0, IList<Purchase> p1)
        {
			ToExecute(p1);
        }
    }
}

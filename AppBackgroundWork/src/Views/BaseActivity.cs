/*
 * Base AppCompat activity holding shared screen plumbing: connectivity checks, pull-to-refresh
 * forwarding into LoadData, snackbar errors, bitmap tinting, unit conversion, recursive view
 * lookup and logout. Media pickers start with request codes from ActivityResult. Their results
 * come back through OnActivityResult, which hands a file path to the MediaAdded or ImagePicked
 * callback set beforehand. Permission results are forwarded to PermissionHelper by request code.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.SwipeRefreshLayout.Widget;
using App.Helpers.Worker.HttpHandler;
using Xamarin.Facebook.Login;
using App.Background.Work.Helpers;
using App.Helpers.Worker.DownloadQueue;

namespace App.Background.Work.Views
{
    public partial class BaseActivity : AppCompatActivity, SwipeRefreshLayout.IOnRefreshListener
    {
		/// <summary>
		/// Target of the navigation in LogOut; it must be set before LogOut runs.
		/// </summary>
		public static Type AuthenticateActivity { get; set; }
		public Action<int, string> MediaAdded { get; set; }
		public Action<Intent> LocationSelected { get; set; }
		public Action<Intent> LocationPicked { get; set; }
		public Action<string> ImagePicked { get; set; }
		public SwipeRefreshLayout Swiper { get; set; }

		/// <summary>
		/// On Android M and later, a network counts only if it reports the Validated capability,
		/// and with no active network the result stays false. Older versions use
		/// NetworkInfo.IsConnected. Any exception yields false.
		/// </summary>
		public bool ValidateInternetConnection()
        {
			try
			{
				var cm = (ConnectivityManager)GetSystemService(ConnectivityService);
				bool bConnected = false;
				NetworkInfo ni = cm.ActiveNetworkInfo;


				if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
				{
					if (cm.ActiveNetwork != null)
					{
						if (cm.GetNetworkCapabilities(cm.ActiveNetwork).HasCapability(NetCapability.Validated))
						{
							bConnected = true;
						}
						else
						{
							bConnected = false;
						}
					}
				}
				else
				{
					if (ni == null || !ni.IsConnected)
					{
						bConnected = false;
					}
					else
					{
						bConnected = true;
					}
				}
				return bConnected;
			}
			catch { return false; }

		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			// Theme and the no-title flag are applied before base.OnCreate, since window features
			// must be requested before content is added.
			SetTheme(Resource.Style.Theme_AppCompat_NoActionBar);
			RequestWindowFeature(WindowFeatures.NoTitle);
			base.OnCreate(savedInstanceState);
        }

		protected virtual void LoadData()
		{

		}

		/// <summary>
		/// Pull-to-refresh calls the LoadData hook, which does nothing unless a subclass overrides
		/// it.
		/// </summary>
		void SwipeRefreshLayout.IOnRefreshListener.OnRefresh()
		{
			LoadData();
		}

		public void ShowLoadig(int message)
		{
		}

		public void ShowLoadig(string message)
		{
		}

		public virtual void HideLoading()
		{
		}

		public virtual void ShowLoading()
		{
			ShowLoadig(Resource.String.message_loading);
		}
		protected virtual void Initialize(bool ensure = true)
		{
			UiStyles.Initialize(this);
		}


		/// <summary>
		/// Null, empty or whitespace text shows the generic server error; any other text goes to
		/// ShowInfiniteMessage.
		/// </summary>
		protected void ShowErrorMessage(string message = null)
		{
			if (string.IsNullOrWhiteSpace(message))
				SnackBarMessages.ShowServerError(this);
			else
				SnackBarMessages.ShowInfiniteMessage(this, message);
		}

		/// <summary>
		/// Content views are removed before base.OnDestroy. Exceptions are swallowed, and a full
		/// garbage collection is forced either way.
		/// </summary>
		protected override void OnDestroy()
		{
			try
			{
				(FindViewById(Android.Resource.Id.Content) as ViewGroup).RemoveAllViews();
				base.OnDestroy();
			}
			catch { }
			GC.Collect();
		}

		/// <summary>
		/// SrcIn keeps each pixel's alpha from the source and takes the colour from color, so an
		/// icon keeps its shape in a single colour. The input is left unchanged; the result is a
		/// new ARGB_8888 bitmap of the same size.
		/// </summary>
		public Bitmap TintImage(Bitmap bitmap, Color color)
		{
			var paint = new Paint();
			paint.SetColorFilter(new PorterDuffColorFilter(color, PorterDuff.Mode.SrcIn));
			var bitmapResult = Bitmap.CreateBitmap(bitmap.Width, bitmap.Height, Bitmap.Config.Argb8888);
			var canvasResult = new Canvas(bitmapResult);
			canvasResult.DrawBitmap(bitmap, 0f, 0f, paint);

			return bitmapResult;
		}


		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

			// An empty result array means the request was interrupted, so a generic error is shown
			// and nothing is forwarded.
			if (grantResults.Length == 0)
			{
				SnackBarMessages.ShowGenericError(this);
				return;
			}


			// Only the first permission's outcome reaches PermissionHelper; unknown request codes
			// are ignored.
			switch (requestCode)
			{
				case (int)RequestCode.Library:
					PermissionHelper.TriggerLibraryPermissionChanged(grantResults[0]);
					break;
				case (int)RequestCode.NetworkState:
					PermissionHelper.AccessNetwrokStatePermissionChanged(grantResults[0]);
					break;
				case (int)RequestCode.Internet:
					PermissionHelper.TriggerInternetPermissionChanged(grantResults[0]);
					break;
			}
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			// Results are handled only when successful, and only if the matching callback is set.
			if (resultCode == Result.Ok)
			{
				if (requestCode == (int)ActivityResult.AudioChooser)
				{
					if (MediaAdded != null)
					{
						var filePath = string.Empty;
						// A plain media uri has no document id; its last segment is the row id.
						var docId = DocumentsContract.IsDocumentUri(this, data.Data) ? DocumentsContract.GetDocumentId(data.Data) : data.Data.LastPathSegment;
						var split = docId.Split(":");
						var cursor = ContentResolver.Query(MediaStore.Audio.Media.ExternalContentUri, null, "_id=?", new string[] { split[0] }, null);
						cursor.MoveToFirst();
						var columnIndex = cursor.GetColumnIndexOrThrow("_display_name");
						cursor.Close();
						// The path given to MediaAdded comes from AndroidContentHelper.GetPath on
						// the picked uri, separate from the cursor query above.
						filePath = AndroidContentHelper.GetPath(this, data.Data);
						MediaAdded?.Invoke(requestCode, filePath);
					}
				}
				else if (requestCode == (int)ActivityResult.ImagePicker)
				{
					if (ImagePicked != null)
					{
						var path = string.Empty;
						var largeProjection = new string[]
						{
							MediaStore.Images.Media.InterfaceConsts.Data
						};
						var projection = new string[]
						{
							MediaStore.Images.Media.InterfaceConsts.Data
						};


						if (data == null)
						{

							path = "test";
						}
						else
						{
							if (data.Data != null)
							{
								// Both projection arrays hold the same Data column, so the query
								// is the same on every version.
								var cursor = ContentResolver.Query(data.Data, Build.VERSION.SdkInt >= BuildVersionCodes.Q ? largeProjection : projection, null, null, null);
								// Without a row or a data column the path stays empty.
								if (cursor != null && cursor.MoveToFirst())
								{
									int columnIndex = cursor.GetColumnIndex(Build.VERSION.SdkInt >= BuildVersionCodes.Q ? largeProjection[0] : projection[0]);
									if (columnIndex >= 0)
										path = cursor.GetString(columnIndex);
								}
								cursor?.Close();
							}
						}

						// ImagePicked fires even when no row or column was found, with path still
						// empty in that case.
						ImagePicked.Invoke(path);
					}
				}
			}
		}


		public void OpenVideoAudioLibrary()
		{

			var mediaIntent = new Intent(Intent.ActionGetContent, MediaStore.Images.Media.ExternalContentUri);
			mediaIntent.AddCategory(Intent.CategoryOpenable);
			mediaIntent.SetType("*/*");
			var mimetypes = new string[] { "audio/*", "video/*" };
			mediaIntent.PutExtra(Intent.ExtraMimeTypes, mimetypes);
			StartActivityForResult(Intent.CreateChooser(mediaIntent, Resources.GetString(Resource.String.media_picker_choose_from_library)), (int)ActivityResult.AudioChooser);
		}

		public void OpenImageLibrary()
		{
			// The pick returns as ImagePicker and reaches ImagePicked through OnActivityResult.
			var mediaIntent = new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);
			mediaIntent.SetType("image/*");
			StartActivityForResult(Intent.CreateChooser(mediaIntent, Resources.GetString(Resource.String.media_picker_choose_from_library)), (int)ActivityResult.ImagePicker);
		}


		/// <summary>
		/// Scales by screen density and truncates: at density 2.0, 10.6 dp gives 21.2, returned as
		/// 21.
		/// </summary>
		public int GetPxFromDP(double dp)
		{
			DisplayMetrics displayMetrics = Resources.DisplayMetrics;
			return (int)(Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, (float)dp, displayMetrics));
		}

		/// <summary>
		/// Same as GetPxFromDP, but the scaling also follows the user's font size setting.
		/// </summary>
		public int GetPXfromSP(float sp)
		{
			DisplayMetrics displayMetrics = Resources.DisplayMetrics;
			return (int)(Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Sp, sp, displayMetrics));
		}

		/// <summary>
		/// Clears the Facebook login, the HTTP auth token and three stored preference values, then
		/// navigates to AuthenticateActivity through Navigation.GoToClearHistory.
		/// </summary>
		public void LogOut()
        {
			LoginManager.Instance.LogOut();
			HttpConductor.Instance.SetAuthenticationToken(null);
			Helpers.PreferencesHelper.RemoveValue(this, "LoginToken");
			Helpers.PreferencesHelper.RemoveValue(this, "ExProvId");
			Helpers.PreferencesHelper.RemoveValue(this, "UserObject");
			
			Navigation.GoToClearHistory(this, AuthenticateActivity, true);
		}

    
		/// <summary>
		/// Tries the activity-wide FindViewById first, then searches view depth-first and returns
		/// the first child of type T with the id. Returns null when nothing matches or view is
		/// null.
		/// </summary>
		public T GetViewByIdAndType<T>(int id, ViewGroup view) where T : View
        {
			var view_ = FindViewById<T>(id);
			if (view_ != null)
				return view_;

			if (view == null)
				return null;

			var childrenCount = view.ChildCount;
			if (childrenCount == 0)
				return null;

			for (var i = 0; i < childrenCount; i++)
			{
				if (view.GetChildAt(i) is T && view.GetChildAt(i).Id == id)
				{
					return view.GetChildAt(i) as T;
				}
				else
				{
					if (view.GetChildAt(i) is ViewGroup)
					{
						var view2 = GetViewByIdAndType<T>(id, view.GetChildAt(i) as ViewGroup);
						if (view2 != null)
							return view2;
					}
				}
			}
			return null;
		}


		/// <summary>
		/// Runs act and discards any exception it throws; a null act is ignored.
		/// </summary>
		public void ExecuteOrDie(Action act)
		{
			try
			{
				if (act != null)
					act();
			}
			catch { }
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}

using Android.Animation;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using App.Background.Work;
using App.Background.Work.Helpers;
using App.Background.Work.Views;
using App.Background.Work.Views.Controls;
using App.Background.Work.Views.Controls.MenuViewObjects;
using App.Background.Work.Views.Controls.TextFields;
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Objects.Organization;
using App.Helpers.Objects.Survey;
using App.Helpers.Portals;
using App.Helpers.Settings;
using App.Helpers.Worker;
using Google.Android.Material.Button;
using Microcharts;
using Microcharts.Droid;
using mindfullness.src.Activity.Authentication;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Offilne;
using mindfullness.src.Activity.Org;
using mindfullness.src.BroadcaseReceivers.Activity;
using mindfullness.src.Controls;
using mindfullness.src.Controls.Calendar;
using mindfullness.src.Dialogs;
using mindfullness.src.Exceptions;
using mindfullness.src.Helpers;
using mindfullness.src.Helpers.ActivityResultCallback;
using mindfullness.src.Helpers.Charts;
using mindfullness.src.Objects.Internal;
using mindfullness.src.Permissions;
using Newtonsoft.Json;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CalendarView = mindfullness.src.Controls.Calendar.CalendarView;

namespace mindfullness.src.Fragments.Landing
{
  public class ProfileFragment : BaseFragment
  {
    protected List<WatchedMediaExt> History { get; set; }
    private GoogleAuthenticationHelper GHelper { get; set; }
    private ActivityClosedReceiver AcitivityClosed { get; set; }
    protected const int LayoutView = Resource.Layout.profile_layout;
    private Android.Net.Uri SelectedImageUri { get; set; }
    private string FileExtension { get; set; }
    private ActivityResultLauncher Launcher { get; set; }
    private Organization Org { get; set; }

    /// <summary>
    /// The layout resource is passed to the base class and also stored in LayoutResource.
    /// </summary>
    public ProfileFragment()
      : base(LayoutView)
    {
      this.LayoutResource = LayoutView;
    }

    public override View OnCreateView(
      LayoutInflater inflater,
      ViewGroup container,
      Bundle savedInstanceState)
    {
      base.OnCreateView(inflater, container, savedInstanceState);
      this.SetProperBackgroundForTextFields(this.RootView, true, new int[7]
      {
        Resource.Id.profileCalendarContainer,
        Resource.Id.profilePromoContainer,
        Resource.Id.profileNameContainer,
        Resource.Id.profileOrganizationContainer,
        Resource.Id.profilePromoInputContainer,
        Resource.Id.profileButtonsContainer,
        Resource.Id.profileChartsContainer
      });
      TextBackgroundHelper.SetTintForIcon(this.RootView.FindViewById<ImageView>(Resource.Id.profileCalendarIcon), this.Ctx);
      TextBackgroundHelper.SetTintForIcon(this.RootView.FindViewById<ImageView>(Resource.Id.profileButtonsIcon), this.Ctx);
      TextBackgroundHelper.SetTintForIcon(this.RootView.FindViewById<ImageView>(Resource.Id.profilePromoInputIcon), this.Ctx);
      TextBackgroundHelper.SetTintForIcon(this.RootView.FindViewById<ImageView>(Resource.Id.profileNameIcon), this.Ctx);
      this.PopulateCharts();
      this.RetreivePromoCode(this.RootView);
      this.InitializeAuthenticationClient();
      this.SetupProfile(this.RootView);
      this.PopulateHistory(this.RootView);
      this.CheckPermissions(this.RootView);
      this.SetupButtons(this.RootView);
      this.SetupLogoutButton(this.RootView);
      this.SetupSeparator(this.RootView);
      this.SetupLogoutButton(this.RootView);
      this.SetupPromoCodeButton(this.RootView);
      this.SetupPromoEditText(this.RootView);
      return (View) this.RootView;
    }

    protected void RetreivePromoCode(ViewGroup root)
    {
      // The code card is made visible only when a code comes back. A null code leaves it as the
      // layout set it.
      CodesPortal.GetMyCode((Action<CodeRecord>) (code =>
      {
        this.Ctx.ExecuteOnUIThread((Action) (() =>
        {
          if (code == null)
            return;
          TextView textView = (TextView) ((View) root).FindViewById<DayNightTextView>(Resource.Id.promoCodeText);
          textView.SetTextSize(Android.Util.ComplexUnitType.Px, ((Context) this.Ctx).Resources.GetDimension(Resource.Dimension.profile_text_size));
          textView.Text = code.Code;
          View view = ((View) root).FindViewById<AdvButton>(Resource.Id.btnCopyCode);
          // The handler is removed before it is added, so repeated setup never stacks duplicate
          // click handlers. The same pattern is used for the other buttons.
          view.Click -= new EventHandler(this.BtnPromoCode_Click);
          view.Click += new EventHandler(this.BtnPromoCode_Click);
          ((View) ((View) root).FindViewById<RoundedRelativeLayout>(Resource.Id.profilePromoContainer)).Visibility = ViewStates.Visible;
        }));
      }), (IBaseView) this.Ctx, (Action<HttpStatusCode, string>) null);
    }

    private void BtnPromoCode_Click(object sender, EventArgs e)
    {
      // The text currently shown in the code field is copied, which is the code set by
      // RetreivePromoCode.
      ClipData clip = ClipData.NewPlainText("Промокод", ((TextView) ((View) this.RootView).FindViewById<DayNightTextView>(Resource.Id.promoCodeText)).Text);
      ((ClipboardManager) ((Context) this.Ctx).GetSystemService("clipboard")).PrimaryClip = clip;
      SnackBarMessages.ShowMessage((BaseActivity) this.Ctx, this.Resources.GetString(Resource.String.profile_code_copied));
    }

    protected void InitializeAuthenticationClient()
    {
      this.GHelper = new GoogleAuthenticationHelper();
      this.GHelper.Prepare(this.Ctx);
    }

    protected void SetupProfile(ViewGroup root)
    {
      RoundedRelativeLayout photoFrame = ((View) root).FindViewById<RoundedRelativeLayout>(Resource.Id.profilePhotoFrame);
      RelativeLayout.LayoutParams photoFrameParams = photoFrame.LayoutParameters as RelativeLayout.LayoutParams;
      int leftMargin = photoFrameParams.LeftMargin;
      int rightMargin = photoFrameParams.RightMargin;
      // The photo frame is made square, with its side equal to the window width minus the frame's
      // own side margins. For example, 1080 - 24 - 24 = 1032 px.
      int photoSide = UiStyles.Instance.GetWindowWidth - leftMargin - rightMargin;
      photoFrameParams.Width = photoSide;
      photoFrameParams.Height = photoSide;
      photoFrame.LayoutParameters = (ViewGroup.LayoutParams) photoFrameParams;
      AdvImageView advImageView = ((View) root).FindViewById<AdvImageView>(Resource.Id.profileImage);
      ((View) advImageView).LayoutParameters = (ViewGroup.LayoutParams) new RelativeLayout.LayoutParams(photoSide, photoSide);
      advImageView.DownloadImage(LocalUser.Get(this.Ctx).AuthorPick, ImageMode.Stretch);
      AppCompatEditText appCompatEditText = ((View) root).FindViewById<AppCompatEditText>(Resource.Id.profileName);
      ((TextView) appCompatEditText).Text = LocalUser.Get(this.Ctx).Name;
      PorterDuffColorFilter porterDuffColorFilter = new PorterDuffColorFilter(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(this.Ctx), PorterDuff.Mode.SrcIn);
      ((View) appCompatEditText).Background.SetColorFilter((ColorFilter) porterDuffColorFilter);
      this.SetTextColor(appCompatEditText, this.Ctx);
    }

    protected void SetupOrganizationButton(ViewGroup root)
    {
      // The organization is looked up first by the user. If there is none, it is looked up by
      // connection. The group card is hidden only when both lookups find nothing, or when either
      // request fails.
      OrganizationPortal.GetOrgByUser((Action<Organization>) (org => this.Ctx.ExecuteOnUIThread((Action) (() =>
      {
        // Org is set even when it is null, so later clicks serialize whatever the latest lookup
        // returned.
        this.Org = org;
        if (org == null)
        {
          OrganizationPortal.GetOrganizationByConnection((Action<Organization>) (connectedOrg =>
          {
            this.Org = connectedOrg;
            this.Ctx.ExecuteOnUIThread((Action) (() =>
            {
              if (connectedOrg == null)
              {
                ((View) ((View) root).FindViewById<RoundedRelativeLayout>(Resource.Id.profileOrganizationContainer)).Visibility = ViewStates.Gone;
              }
              else
              {
                // When the organization comes only through a connection, the same button offers
                // joining instead of opening the group.
                MaterialButtonReverseDayNight joinButton = ((View) root).FindViewById<MaterialButtonReverseDayNight>(Resource.Id.btnMyGroup);
                joinButton.Click -= new EventHandler(this.JoinGroup_Click);
                joinButton.Click += new EventHandler(this.JoinGroup_Click);
              }
            }));
          }), (IBaseView) this.Ctx, (Action<HttpStatusCode, string>) ((code, str) => this.Ctx.ExecuteOnUIThread((Action) (() => ((View) ((View) root).FindViewById<RoundedRelativeLayout>(Resource.Id.profileOrganizationContainer)).Visibility = ViewStates.Gone))));
        }
        else
        {
          MaterialButtonReverseDayNight myGroupButton = ((View) root).FindViewById<MaterialButtonReverseDayNight>(Resource.Id.btnMyGroup);
          myGroupButton.Click -= new EventHandler(this.ShowMyGroup);
          myGroupButton.Click += new EventHandler(this.ShowMyGroup);
        }
      }))), (IBaseView) this.Ctx, (Action<HttpStatusCode, string>) ((code, str) => this.Ctx.ExecuteOnUIThread((Action) (() => ((View) ((View) root).FindViewById<RoundedRelativeLayout>(Resource.Id.profileOrganizationContainer)).Visibility = ViewStates.Gone))));
    }

    private void ShowMyGroup(object sender, EventArgs e)
    {
      // The organization is passed to the group screen through the global store under
      // "userorganization", which must be written before navigating.
      GlobalSettings.Instance.AddStore("userorganization", (object) JsonConvert.SerializeObject((object) this.Org));
      Navigation.GoTo((Context) this.Ctx, typeof (MyGroupActivity), false);
    }

    protected void SetupButtons(ViewGroup root)
    {
      this.SetupOrganizationButton(root);
      AdvButton changePhotoButton = ((View) root).FindViewById<AdvButton>(Resource.Id.btnChangePhoto);
      ((View) changePhotoButton).StateListAnimator = (StateListAnimator) null;
      ((View) changePhotoButton).BackgroundTintList = UiStyles.Instance.GetTransparentColor;
      ((TextView) changePhotoButton).Text = ((Context) this.Ctx).Resources.GetString(Resource.String.profile_change_photo);
      ((View) changePhotoButton).Click -= new EventHandler(this.Change_Click);
      ((View) changePhotoButton).Click += new EventHandler(this.Change_Click);
      this.Launcher = this.RegisterForActivityResult((ActivityResultContract) new ActivityResultContracts.StartActivityForResult(), (IActivityResultCallback) new ImagePickedInGallery((Action<ActivityResult>) (ar =>
      {
        // A cancelled picker leaves the previous photo and URI untouched.
        if (ar.ResultCode != (int) Android.App.Result.Ok)
          return;
        Bitmap newImage = null;
        Bitmap bitmap = null;
        try
        {
          // Returning inside the try means an empty pick changes nothing and reports no error.
          if (ar.Data == null || ar.Data.Data == null)
            return;
          this.SelectedImageUri = ar.Data.Data;
          ((Context) this.Ctx).ContentResolver.GetType(this.SelectedImageUri);
          // For content URIs the resolver returns a MIME type. For file URIs an extension is taken
          // from the path. FileExtension can therefore hold either form; the save takes both.
          if (this.SelectedImageUri.Scheme.Equals("content", StringComparison.InvariantCultureIgnoreCase))
            this.FileExtension = ((Context) this.Ctx).ContentResolver.GetType(this.SelectedImageUri);
          else
            this.FileExtension = MimeTypeMap.GetFileExtensionFromUrl(Android.Net.Uri.FromFile(new Java.IO.File(this.SelectedImageUri.Path)).ToString());
          RoundedRelativeLayout relativeLayout = ((View) this.RootView).FindViewById<RoundedRelativeLayout>(Resource.Id.profilePhotoFrame);
          AdvImageView advImageView = ((View) this.RootView).FindViewById<AdvImageView>(Resource.Id.profileImage);
          using (Stream inputStream = ((Context) this.Ctx).ContentResolver.OpenInputStream(ar.Data.Data))
            bitmap = BitmapFactory.DecodeStream(inputStream);
          // The picked image is scaled to the frame width computed in SetupProfile, so
          // SetupProfile must run before any image is picked.
          newImage = ImageHelper.MatchImageToImageView(bitmap, ((View) relativeLayout).LayoutParameters.Width);
          advImageView.SetImageBitmap(newImage);
        }
        catch (Exception ex)
        {
          Dictionary<string, string> theAggregateInformation = new Dictionary<string, string>();
          theAggregateInformation.Add("newImage==null", (newImage == null).ToString());
          theAggregateInformation.Add("bitmap==null", (bitmap == null).ToString());
          theAggregateInformation.Add("SelectedImageUri", this.SelectedImageUri.ToString());
          ErrorHandler.HandleBaseError(ex, (IDictionary<string, string>) theAggregateInformation);
          Android.App.Dialog dialog1 = null;
          // The dismiss action reads dialog1 when it runs, not when the lambda is created. dialog1
          // is assigned on the next line, before the dialog is shown, so the reference is set by
          // then.
          Android.App.Dialog dialog2 = GeneralDialog.CreateInfoDialog(this.Ctx, this.Resources.GetString(Resource.String.profile_error_title), this.Resources.GetString(Resource.String.profile_photo_error), (Action) (() => dialog1.Dismiss()));
          dialog1 = dialog2;
          dialog2.Show();
        }
      })));
      ((View) ((View) root).FindViewById<AdvButton>(Resource.Id.btnLogout)).StateListAnimator = (StateListAnimator) null;
      View bookmarksButton = ((View) root).FindViewById<AdvButton>(Resource.Id.btnBookmarks);
      bookmarksButton.Click -= new EventHandler(this.BtnBookmarks_Click);
      bookmarksButton.Click += new EventHandler(this.BtnBookmarks_Click);
      View offlineButton = ((View) root).FindViewById<AdvButton>(Resource.Id.btnOffline);
      offlineButton.Click -= new EventHandler(this.BtnOffline_Click);
      offlineButton.Click += new EventHandler(this.BtnOffline_Click);
      View view3 = ((View) root).FindViewById<AdvButton>(Resource.Id.btnSubscription);
      view3.Click -= new EventHandler(this.Subs_Click);
      view3.Click += new EventHandler(this.Subs_Click);
      View saveButton = ((View) root).FindViewById<AdvButton>(Resource.Id.btnSaveProfile);
      saveButton.Click -= new EventHandler(this.BtnSave_Click);
      saveButton.Click += new EventHandler(this.BtnSave_Click);
      AdvButton deleteProfileButton = ((View) root).FindViewById<AdvButton>(Resource.Id.btnDeleteProfile);
      ((View) deleteProfileButton).SetBackgroundColor(((Context) this.Ctx).Resources.GetColor(Resource.Color.delete_button_background, ((Context) this.Ctx).Resources.NewTheme()));
      ((MaterialButton) deleteProfileButton).SetStrokeColorResource(Resource.Color.delete_button_background);
      ColorStateList colorStateList = UiStyles.Instance.GetColorStateList(((Context) this.Ctx).Resources.GetColor(Resource.Color.delete_button_text, ((Context) this.Ctx).Resources.NewTheme()), (Context) this.Ctx);
      ((TextView) deleteProfileButton).SetTextColor(colorStateList);
      ((View) deleteProfileButton).Click -= new EventHandler(this.BtnDeleteProfile_Click);
      ((View) deleteProfileButton).Click += new EventHandler(this.BtnDeleteProfile_Click);
    }

    private void JoinGroup_Click(object sender, EventArgs e)
    {
      GlobalSettings.Instance.AddStore("userorganization", (object) JsonConvert.SerializeObject((object) this.Org));
      // The join screen is opened with both the inherit-benefits flag and the owner flag set to
      // "0".
      GlobalSettings.Instance.AddStore("userorganizationinheritbenefits", (object) "0");
      GlobalSettings.Instance.AddStore("organizationOwner", (object) "0");
      Navigation.GoTo((Context) this.Ctx, typeof (JoinOrganizationActivity), false);
      // The receiver is registered at the moment of each join, so the fragment learns when the
      // join screen closes.
      this.AcitivityClosed = new ActivityClosedReceiver();
      this.AcitivityClosed.ActivitClosedEvent -= new ActivityClosedReceiver.ClosedActivity(this.Acr_ActivitClosedEvent);
      this.AcitivityClosed.ActivitClosedEvent += new ActivityClosedReceiver.ClosedActivity(this.Acr_ActivitClosedEvent);
      this.Activity.RegisterReceiver((BroadcastReceiver) this.AcitivityClosed, new IntentFilter("com.full.mind.mindfullness.ActivityClosedBroadcast"));
    }

    private void Acr_ActivitClosedEvent(string closedActivity, string action)
    {
      // An added field and a removed field both reload the organization button, because either can
      // change the membership.
      if (closedActivity.Equals("JoinOrganizationActivity", StringComparison.InvariantCultureIgnoreCase) && action.Equals("fieldremoved", StringComparison.InvariantCultureIgnoreCase))
        this.SetupOrganizationButton(this.RootView);
      if (closedActivity.Equals("JoinOrganizationActivity", StringComparison.InvariantCultureIgnoreCase) && action.Equals("fieldadded", StringComparison.InvariantCultureIgnoreCase))
        this.SetupOrganizationButton(this.RootView);
      // The receiver is unregistered after the first broadcast it gets, whatever the activity or
      // action. Each registration therefore serves one close.
      this.Activity.UnregisterReceiver((BroadcastReceiver) this.AcitivityClosed);
    }

    private void Subs_Click(object sender, EventArgs e) => SubscriptionActivityPicker.GetDialog(2, this.Ctx);

    private void BtnDeleteProfile_Click(object sender, EventArgs e)
    {
      // The confirm action deletes the profile on the server first. Google sign-out and the local
      // logout happen only after the server call succeeds. A failed call shows a server error and
      // keeps the user signed in.
      Android.App.Dialog dialog1 = null;
      Android.App.Dialog dialog2 = GeneralDialog.CreateDualOptionsInfoDialog(this.Ctx, this.Resources.GetString(Resource.String.profile_delete_title), this.Resources.GetString(Resource.String.profile_delete_message), Resource.String.profile_dialog_ok, Resource.String.profile_dialog_cancel, (Action) (() => App.Helpers.Portals.v2.UserPortal.DeleteLinkProfile((Action) (() => this.Ctx.ExecuteOnUIThread((Action) (() =>
      {
        this.GHelper.SignOut();
        this.Ctx.LogOut();
      }))), (IBaseView) this.Ctx, (Action<HttpStatusCode, string>) ((a,  b) => this.Ctx.ExecuteOnUIThread((Action) (() => SnackBarMessages.ShowServerError((BaseActivity) this.Ctx)))))), (Action) (() => dialog1.Dismiss()));
      dialog1 = dialog2;
      dialog2.Show();
    }

    private async void BtnSave_Click(object sender, EventArgs e)
    {
      await this.SaveUser();
      // The keyboard is hidden only after the save finishes.
      View focus = this.Ctx.CurrentFocus;
      if (focus == null)
        return;
      ((InputMethodManager) ((Context) this.Ctx).GetSystemService("input_method")).HideSoftInputFromWindow(focus.WindowToken, HideSoftInputFlags.None);
    }

    private void BtnOffline_Click(object sender, EventArgs e) => this.DownloadedClicked(this.Ctx, this.Ctx.ActiveSubscription());

    private void BtnBookmarks_Click(object sender, EventArgs e) => this.Bookmarkclicked(this.Ctx);

    private void Change_Click(object sender, EventArgs e)
    {
      Intent target = new Intent("android.intent.action.PICK", MediaStore.Images.Media.ExternalContentUri);
      target.SetType("image/*");
      this.Launcher.Launch((Java.Lang.Object) Intent.CreateChooser(target, ((Context) this.Ctx).Resources.GetString(Resource.String.profile_choose_photo)));
    }

    protected void PopulateHistory(ViewGroup root)
    {
      UserPortal.GetFullHistory(LocalUser.Get(this.Ctx).Id, (Action<List<WatchedMediaExt>>) (res => this.Ctx.ExecuteOnUIThread((Action) (() =>
      {
        this.History = res;
        // The calendar receives only the local dates of the sessions. The full records are kept in
        // History so a day tap can list them.
        this.SetupActivityCallendar(((IEnumerable<WatchedMediaExt>) this.History).Select<WatchedMediaExt, DateTime>((Func<WatchedMediaExt, DateTime>) (h => h.Created.ToLocalTime())).ToList<DateTime>(), root);
      }))), (IBaseView) this.Ctx);
    }

    protected CalendarView SetupActivityCallendar(List<DateTime> sessions, ViewGroup root)
    {
      CalendarView calendarView = ((View) root).FindViewById<CalendarView>(Resource.Id.profileCalendar);
      calendarView.Build(sessions);
      ((View) calendarView).Clickable = true;
      calendarView.CalendarDaySelected -= new CalendarDayClicked(this.Callendar_CalendarDaySelected);
      calendarView.CalendarDaySelected += new CalendarDayClicked(this.Callendar_CalendarDaySelected);
      return calendarView;
    }

    private async void Callendar_CalendarDaySelected(DateTime dt)
    {
      // The tapped day is matched against each record's creation time in local time, by year,
      // month and day. This is the same conversion used to build the calendar, so the marks and
      // the list agree across midnight in UTC.
      List<WatchedMediaExt> res = ((IEnumerable<WatchedMediaExt>) this.History).Where<WatchedMediaExt>((Func<WatchedMediaExt, bool>) (h =>
      {
        DateTime localTime = h.Created.ToLocalTime();
        if (localTime.Year == dt.Year)
        {
          localTime = h.Created.ToLocalTime();
          if (localTime.Month == dt.Month)
          {
            localTime = h.Created.ToLocalTime();
            int day = localTime.Day;
            return day == dt.Day;
          }
        }
        return false;
      })).ToList<WatchedMediaExt>();
      // The config is awaited before the empty check, so a tap on a day with no sessions still
      // waits for it and then shows nothing.
      string str = (await this.Ctx.GetConfig()).CdnUrl;
      if (res == null || res.Count <= 0)
        return;
      // The presenting view is taken from the first available media type for the CDN. At least one
      // media type must exist, or ElementAt(0) throws.
      List<MenueItem> items = MenueItem.FromWatchedMediaWithTrainings(res, (BaseActivity) this.Ctx, new Action<long>(this.HandleTrainingAsMenuItem), ((IEnumerable<MediaTypeDecoration>) MediaTypeGenerator.GetExistingMediaTypes(str)).ElementAt<MediaTypeDecoration>(0).GetPresentingViewByTypeId((Context) this.Ctx), this.GetType());
      MeditationListDialog meditationListDialog = new MeditationListDialog((Context) this.Ctx);
      meditationListDialog.SelectedDate = dt;
      meditationListDialog.Create();
      meditationListDialog.Show(items, this.Ctx);
    }

    protected void HandleTrainingAsMenuItem(long mediaId)
    {
      TrainingPortal.DetailsByMediaIntrolId((Action<Training>) (tr => this.Ctx.RunOnUiThreadSafe((Action) (() =>
      {
        // A null training is reported in a dialog rather than opening an empty details screen.
        if (tr != null)
        {
          Dictionary<string, string> parameters = new Dictionary<string, string>();
          parameters.Add("object", JsonConvert.SerializeObject((object) tr));
          parameters.Add("trainingid", tr.Id.ToString());
          Type type = ActivityPicker.TrainingDetailsPicker(this.Ctx);
          Navigation.GoTo((Context) this.Ctx, type, parameters);
        }
        else
          GeneralDialog.CreateInfoDialog(this.Ctx, ((Context) this.Ctx).Resources.GetString(Resource.String.training_not_found_title), ((Context) this.Ctx).Resources.GetString(Resource.String.training_not_found_message), (Action) (() => { })).Show();
      }))), (IBaseView) this.Ctx, mediaId, (Action<HttpStatusCode, string>) ((code, result) =>
      {
        // Only 403 is handled here, by offering a subscription. Other error codes show nothing.
        if (code != HttpStatusCode.Forbidden)
          return;
        this.Ctx.RunOnUiThreadSafe((Action) (() => SubscriptionActivityPicker.GetDialog(2, this.Ctx)));
      }));
    }

    protected void CheckPermissions(ViewGroup root)
    {
      AdvButton advButton = ((View) root).FindViewById<AdvButton>(Resource.Id.btnChangePhoto);
      if (ContextCompat.CheckSelfPermission((Context) this.Ctx, "android.permission.READ_EXTERNAL_STORAGE") != Android.Content.PM.Permission.Granted)
      {
        // The photo button is disabled until the permission prompt returns. It is then re-enabled
        // whatever the user chose.
        this.RegisterForActivityResult((ActivityResultContract) new ActivityResultContracts.RequestPermission(), (IActivityResultCallback) new PermissionRequestCallback((Action<bool>) (res => ((View) ((View) root).FindViewById<AdvButton>(Resource.Id.btnChangePhoto)).Enabled = true))).Launch((Java.Lang.Object) "android.permission.READ_EXTERNAL_STORAGE");
        ((View) advButton).Enabled = false;
      }
      else
        ((View) advButton).Enabled = true;
    }

    protected void SetupSeparator(ViewGroup root)
    {
      ((View) root).FindViewById<TextView>(Resource.Id.profileSeparator).SetTextSize(Android.Util.ComplexUnitType.Px, ((Context) this.Ctx).Resources.GetDimension(Resource.Dimension.profile_text_size));
    }

    protected void SetupLogoutButton(ViewGroup root)
    {
      View view = ((View) root).FindViewById<AdvButton>(Resource.Id.btnLogout);
      view.Click -= new EventHandler(this.LogOut_Click);
      view.Click += new EventHandler(this.LogOut_Click);
    }

    private void LogOut_Click(object sender, EventArgs e)
    {
      // Same deferred-capture pattern: dialog1 is filled in before Show, so the dismiss action can
      // reach it.
      Android.App.Dialog dialog1 = null;
      Android.App.Dialog dialog2 = GeneralDialog.CreateDualOptionsInfoDialog(this.Ctx, this.Resources.GetString(Resource.String.profile_logout_title), this.Resources.GetString(Resource.String.profile_logout_message), Resource.String.profile_dialog_ok, Resource.String.profile_dialog_cancel, (Action) (() =>
      {
        this.GHelper.SignOut();
        this.Ctx.LogOut();
      }), (Action) (() => dialog1.Dismiss()));
      dialog1 = dialog2;
      dialog2.Show();
    }

    protected void SetupPromoCodeButton(ViewGroup root)
    {
      View view = ((View) root).FindViewById<AdvButton>(Resource.Id.btnRedeemCode);
      view.Click -= new EventHandler(this.PromoCode_Click);
      view.Click += new EventHandler(this.PromoCode_Click);
    }

    private void PromoCode_Click(object sender, EventArgs e)
    {
      EditText editText = ((View) this.RootView).FindViewById<EditText>(Resource.Id.promoCodeInput);
      // Blank or whitespace-only input is not sent. The keyboard is hidden in both cases.
      if (!string.IsNullOrWhiteSpace(((TextView) editText).Text))
        CodesPortal.PutCode(((TextView) editText).Text, new Action<CodeRedeemResult>(this.HandleCodeSuccess), (IBaseView) this.Ctx, new Action<HttpStatusCode, string>(this.HandleError));
      View focus = this.Ctx.CurrentFocus;
      if (focus == null)
        return;
      ((InputMethodManager) ((Context) this.Ctx).GetSystemService("input_method")).HideSoftInputFromWindow(focus.WindowToken, HideSoftInputFlags.None);
    }

    /// <summary>
    /// Redeeming a code returns to the authentication screen with the back stack cleared once the
    /// dialog closes, so the session reloads with the new benefits.
    /// </summary>
    private void HandleCodeSuccess(CodeRedeemResult result) => this.Ctx.ExecuteOnUIThread((Action) (() => GeneralDialog.CreateInfoDialog(this.Ctx, "Промокод", result.Message, (Action) (() => Navigation.GoToClearHistory((Context) this.Ctx, typeof (mindfullness.src.Activity.AuthenticateActivity), true))).Show()));

    private void HandleError(HttpStatusCode sCode, string str) => this.Ctx.ExecuteOnUIThread((Action) (() =>
    {
      // Only 404, 406 and 409 show a message. Any other status is ignored silently.
      switch (sCode)
      {
        case HttpStatusCode.NotFound:
          GeneralDialog.CreateInfoDialog(this.Ctx, "Промокод", "Промокод не знайдений", (Action) (() => { })).Show();
          break;
        case HttpStatusCode.NotAcceptable:
          GeneralDialog.CreateInfoDialog(this.Ctx, "Промокод", "Ви не можете використати власний промокод", (Action) (() => { })).Show();
          break;
        case HttpStatusCode.Conflict:
          GeneralDialog.CreateInfoDialog(this.Ctx, "Промокод", "Промокод уже використаний", (Action) (() => { })).Show();
          break;
      }
    }));

    protected void SetupPromoEditText(ViewGroup root)
    {
      AppCompatEditText appCompatEditText = ((View) root).FindViewById<AppCompatEditText>(Resource.Id.promoCodeInput);
      PorterDuffColorFilter porterDuffColorFilter = new PorterDuffColorFilter(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(this.Ctx), PorterDuff.Mode.SrcIn);
      ((View) appCompatEditText).Background.SetColorFilter((ColorFilter) porterDuffColorFilter);
      ((TextView) appCompatEditText).SetHintTextColor(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(this.Ctx));
      this.SetTextColor(appCompatEditText, this.Ctx);
    }

    protected void Bookmarkclicked(DalvetraBaseActivity ba)
    {
      Type type;
      try
      {
        type = ActivityPicker.BookmarkPicker(ba);
      }
      catch (InvalidTokenException ex)
      {
        // An invalid token is logged and ends the session after the user acknowledges the message.
        ba.ShowFinalActionableMessage((Action) (() =>
        {
          ba.HandleBaseError((Exception) ex);
          ba.LogOut();
        }));
        return;
      }
      // A null type from the picker means there is nothing to open, so the tap is ignored.
      if (type == null)
        return;
      Navigation.GoTo((Context) ba, type, false);
    }

    public void DownloadedClicked(DalvetraBaseActivity ba, SubscriptionInfo info)
    {
      // Offline downloads open only for users eligible for the plus tier. Everyone else gets the
      // subscription dialog, variant 1.
      if (ActivityPicker.ElidgebleForPlus(ba))
      {
        Navigation.GoTo((Context) ba, typeof (OfflineListActivity), false);
        return;
      }
      SubscriptionActivityPicker.GetDialog(1, ba);
    }

    /// <summary>
    /// With a new photo, the photo is uploaded and then the user is saved with the returned URL.
    /// Without one, the user is saved only if the trimmed name is non-empty and differs from the
    /// stored name.
    /// </summary>
    protected async Task SaveUser()
    {
      try
      {
        if (this.SelectedImageUri != null)
          ErrorHandler.AddKey("SelectedImageUri", this.SelectedImageUri.ToString());
        ErrorHandler.AddKey("FileExtension", this.FileExtension);
        byte[] imageBytes = null;
        EditText txtAuthorName = ((View) this.RootView).FindViewById<EditText>(Resource.Id.profileName);
        if (this.SelectedImageUri != null)
        {
          this.Ctx.ShowLoading();
          // The local name is updated before the upload, so it already holds the new value even if
          // the upload fails.
          LocalUser.Get(this.Ctx).Name = ((TextView) txtAuthorName).Text.Trim();
          using (Stream inputStream = ((Context) this.Ctx).ContentResolver.OpenInputStream(this.SelectedImageUri))
          {
            ErrorHandler.AddKey("str: read image", (inputStream == null).ToString());
            // The uploaded image is cropped to 1024 x 1024 whatever the source size.
            using (Bitmap bmp = ImageHelper.CropImageToSize(BitmapFactory.DecodeStream(inputStream), 1024, 1024))
            {
              ErrorHandler.AddKey("toUploadd: read image", (bmp == null).ToString());
              imageBytes = ImageHelper.GetBytesFromBitmap(bmp, true);
              ErrorHandler.AddKey("image: read image", (imageBytes == null).ToString());
            }
          }
          string cdnUrl = (await this.Ctx.GetConfig()).CdnUrl;
          ErrorHandler.AddKey("cdnUrl: from config", cdnUrl);
          ErrorHandler.AddKey("LocalUser.Get(Ctx)", (LocalUser.Get(this.Ctx) == null).ToString());
          // The file name is random and keeps the extension derived from FileExtension. On failure
          // the loading indicator is hidden here, because Save is never reached.
          string extension = this.FileExtension != null && this.FileExtension.Contains('/') ? MediaFormats.GetExtensionForString(this.FileExtension) : this.FileExtension;
          await AzureHelper.Instance.CheckPermissionsAndUploadPicture(LocalUser.Get(this.Ctx).Email, imageBytes, StringHelper.GenerateRandomFileName(extension), (Action<string>) (url => this.Save(this.CloneUser(((TextView) txtAuthorName).Text.Trim(), url, LocalUser.Get(this.Ctx).Email))), (Action) (() =>
          {
            this.Ctx.HideLoading();
            SnackBarMessages.ShowGenericError((BaseActivity) this.Ctx);
          }), cdnUrl);
        }
        else
        {
          // An empty or unchanged name returns before ShowLoading, so no loading indicator is left
          // hanging.
          if (((TextView) txtAuthorName).Text.Trim().Length <= 0 || LocalUser.Get(this.Ctx).Name.Equals(((TextView) txtAuthorName).Text.Trim()))
            return;
          this.Ctx.ShowLoading();
          this.Save(this.CloneUser(((TextView) txtAuthorName).Text.Trim(), LocalUser.Get(this.Ctx).AuthorPick, LocalUser.Get(this.Ctx).Email));
        }
      }
      catch (Exception ex)
      {
        ErrorHandler.HandleBaseError(ex, (string) null);
        SnackBarMessages.ShowInfiniteMessage((BaseActivity) this.Ctx, ((Context) this.Ctx).Resources.GetString(Resource.String.profile_error_title));
      }
    }

    protected User CloneUser(string userName, string pickUrl, string email)
    {
      return new User()
      {
        Id = LocalUser.Get(this.Ctx).Id,
        Name = userName,
        AuthorPick = pickUrl,
        Email = email
      };
    }

    protected void Save(User u)
    {
      UserPortal.SaveUser(u, (Action<User>) (usr =>
      {
        // Only the name and picture returned by the server are copied onto the stored user object.
        // The other fields keep their local values.
        LoggedInUser o = new LoggedInUser(LocalUser.Get(this.Ctx));
        o.Name = usr.Name;
        o.AuthorPick = usr.AuthorPick;
        PreferencesHelper.SaveValue((Context) this.Ctx, "UserObject", JsonConvert.SerializeObject((object) o));
        // The save callback may run off the UI thread, so the snackbar is posted back to it.
        this.Ctx.RunOnUiThreadSafe((Action) (() => SnackBarMessages.ShowMessage((BaseActivity) this.Ctx, ((Context) this.Ctx).Resources.GetString(Resource.String.profile_saved))));
      }), (IBaseView) this.Ctx, (Action<HttpStatusCode, string>) ((httpStatus, err) => this.Ctx.RunOnUiThreadSafe((Action) (() => SnackBarMessages.ShowGenericError((BaseActivity) this.Ctx)))));
    }

    protected void PopulateCharts() => QuestionaryHistory.GetResults((Action<SurveyHistoryResult>) (res => this.Ctx.ExecuteOnUIThread((Action) (() =>
    {
      // A null result hides the chart section. It is shown only once the survey details load.
      if (res == null)
      {
        ((View) ((View) this.RootView).FindViewById<RelativeLayout>(Resource.Id.profileChartsContainer)).Visibility = ViewStates.Gone;
      }
      else
      {
        SurveyPortal.Details((Action<CompleteSurvey>) (cs => this.Ctx.ExecuteOnUIThread((Action) (() =>
        {
          RelativeLayout chartContainer = ((View) this.RootView).FindViewById<RelativeLayout>(Resource.Id.profileChartsContainer);
          ((View) chartContainer).Visibility = ViewStates.Visible;
          TextView chartTitle = (TextView) ((View) this.RootView).FindViewById<DayNightTextView>(Resource.Id.profileChartTitle);
          chartTitle.SetTypeface(chartTitle.Typeface, TypefaceStyle.Bold);
          List<ChartEntry> entries = this.PopulateChartData(res);
          // The radar chart's upper bound is the highest single answer score of the survey. For
          // answer scores 1, 3 and 2 it is 3. With no answers, FirstOrDefault gives 0.
          int maxValue = ((IEnumerable<Answer>) cs.Answers).Select<Answer, int>((Func<Answer, int>) (a => a.Score)).OrderByDescending<int, int>((Func<int, int>) (a => a)).Take<int>(1).FirstOrDefault<int>();
          Chart chart = this.GetChart(res, entries, maxValue);
          ChartView chartView = new ChartView((Context) this.Ctx);
          ((View) chartView).LayoutParameters = (ViewGroup.LayoutParams) new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ((BaseActivity) this.Ctx).GetPxFromDP(300.0));
          (((View) chartView).LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.Below, Resource.Id.profileChartHeader);
          chartView.Chart = chart;
          ((View) chartView).SetBackgroundColor(Color.Transparent);
          ((ViewGroup) chartContainer).AddView((View) chartView);
        }))), (IBaseView) this.Ctx, res.SurveyId, (Action<HttpStatusCode, string>) ((code, str) => this.Ctx.ExecuteOnUIThread((Action) (() =>
        {
          RelativeLayout chartContainer = ((View) this.RootView).FindViewById<RelativeLayout>(Resource.Id.profileChartsContainer);
          ((View) chartContainer).Visibility = ViewStates.Gone;
          ((Java.Lang.Object) chartContainer).Dispose();
        }))));
      }
    }))), (IBaseView) this.Ctx, (Action<HttpStatusCode, string>) ((code, res) => this.Ctx.ExecuteOnUIThread((Action) (() =>
    {
      RelativeLayout chartContainer = ((View) this.RootView).FindViewById<RelativeLayout>(Resource.Id.profileChartsContainer);
      ((View) chartContainer).Visibility = ViewStates.Gone;
      ((Java.Lang.Object) chartContainer).Dispose();
    }))));

    protected List<ChartEntry> PopulateChartData(SurveyHistoryResult shr)
    {
      List<ChartEntry> entries = new List<ChartEntry>();
      // History is sorted oldest to newest, then only the newest 10 passes are kept. For 15
      // passes, passes 6 to 15 remain, still in date order, so the line chart reads left to right
      // in time.
      List<SurveyHistoryResult.PastHistory> list = ((IEnumerable<SurveyHistoryResult.PastHistory>) shr.History.OrderBy<SurveyHistoryResult.PastHistory, DateTime>((Func<SurveyHistoryResult.PastHistory, DateTime>) (h => h.PassingTime)).TakeLast<SurveyHistoryResult.PastHistory>(10)).ToList<SurveyHistoryResult.PastHistory>();
      if (shr.SurveyType == 2)
      {
        foreach (SurveyHistoryResult.PastHistory pastHistory in list)
        {
          // A type 2 survey plots only the first score set of each pass, so every pass needs at
          // least one score set.
          ChartEntry chartEntry = new ChartEntry((float) pastHistory.Score[0].Score);
          chartEntry.Label = pastHistory.PassingTime.ToString("MMM dd");
          chartEntry.Color = SKColor.Parse(pastHistory.Score[0].Color);
          chartEntry.ValueLabel = pastHistory.Score[0].Score.ToString();
          entries.Add(chartEntry);
        }
      }
      if (shr.SurveyType == 1)
      {
        // The radar chart narrows the 10 kept passes again to the newest 6. Each pass adds one
        // entry per score set, so 6 passes with 4 scales each give 24 entries.
        foreach (SurveyHistoryResult.PastHistory pastHistory in ((IEnumerable<SurveyHistoryResult.PastHistory>) list).TakeLast<SurveyHistoryResult.PastHistory>(6).ToList<SurveyHistoryResult.PastHistory>())
        {
          foreach (SurveyHistoryResult.ScoreSet scoreSet in pastHistory.Score)
          {
            CustomChartEntry customChartEntry = new CustomChartEntry(scoreSet.Score);
            customChartEntry.Label = scoreSet.Name;
            // A blank colour is replaced with black before parsing, because SKColor.Parse cannot
            // read an empty string. The replacement is written back into the score set itself.
            if (string.IsNullOrWhiteSpace(scoreSet.Color))
              scoreSet.Color = "#000000";
            customChartEntry.Color = SKColor.Parse(scoreSet.Color);
            customChartEntry.ValueLabelColor = SKColor.Parse(TextBackgroundHelper.GetReverseDarkOnFrontDuringDayColorsAsString(this.Ctx));
            customChartEntry.ValueLabel = scoreSet.Score.ToString();
            // The pass time is stored on each radar entry, so entries from the same pass can be
            // grouped by date.
            customChartEntry.RecordCreated = pastHistory.PassingTime;
            entries.Add((ChartEntry) customChartEntry);
          }
        }
      }
      return entries;
    }

    protected Chart GetChart(SurveyHistoryResult shr, List<ChartEntry> l, int maxValue)
    {
      Chart chart = null;
      // Survey type 2 is drawn as a line chart and type 1 as a radar chart. Only these two type
      // values produce a chart object.
      if (shr.SurveyType == 2)
      {
        chart = (Chart) new LineChart()
        {
          Entries = (IEnumerable<ChartEntry>) l
        };
        ((LineChart) chart).LineSize = 5f;
        chart.LabelTextSize = (float) ((BaseActivity) this.Ctx).GetPxFromDP(10.0);
        chart.Margin = ((Context) this.Ctx).Resources.GetDimension(Resource.Dimension.chart_margin);
        ((LineChart) chart).PointSize = 8f;
        chart.LabelColor = SKColor.Parse(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColorsAsString(this.Ctx));
      }
      if (shr.SurveyType == 1)
      {
        chart = (Chart) new CustomRadarChart(NightModeHelper.ShouldShowNightMode((Context) this.Ctx), this.Ctx)
        {
          Entries = (IEnumerable<ChartEntry>) l
        };
        ((RadarChart) chart).LineSize = 5f;
        chart.LabelTextSize = 20f;
        chart.Margin = 80f;
        chart.MaxValue = (float) maxValue;
      }
      // The typeface is looked up by family name. SkiaSharp substitutes a default if the family is
      // not found.
      chart.Typeface = SKTypeface.FromFamilyName("Exo2-Bold", SKFontStyle.Bold);
      chart.BackgroundColor = SKColor.Empty;
      return chart;
    }
  }
}

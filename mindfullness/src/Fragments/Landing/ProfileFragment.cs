/*
 * Builds the signed-in user's profile screen. On view creation it styles the layout blocks, then
 * starts independent server requests for the promo code, organization, watched history and survey
 * results; each callback fills its section on the UI thread and hides that section when data is
 * missing or the request fails. Edits go the other way: a gallery pick stores the image URI and
 * its type, and the save button crops and uploads that image before sending the renamed user to
 * the server and writing the answer to preferences. Button handlers are detached before being
 * attached, so repeated setup leaves one handler per button.
 */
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
  /// <summary>
  /// Profile tab of the landing screen; Ctx, RootView and LayoutResource are inherited from
  /// BaseFragment, and every setup method reads its views from RootView.
  /// </summary>
  public class ProfileFragment : BaseFragment
  {
    /// <summary>
    /// Filled only by the callback in PopulateHistory. The calendar's day handler reads it, and
    /// that handler is attached only after this property is assigned, so a day tap works on loaded
    /// history.
    /// </summary>
    protected List<WatchedMediaExt> History { get; set; }
    /// <summary>
    /// Created in InitializeAuthenticationClient during view creation; the logout and
    /// delete-profile flows call SignOut on it before the app-level logout.
    /// </summary>
    private GoogleAuthenticationHelper GHelper { get; set; }
    /// <summary>
    /// A new receiver is created and registered on each join click; Acr_ActivitClosedEvent
    /// unregisters it after the first broadcast it receives.
    /// </summary>
    private ActivityClosedReceiver AcitivityClosed { get; set; }
    protected const int LayoutView = Resource.Layout.profile_layout;
    /// <summary>
    /// Set by the gallery result callback. A non-null value makes SaveUser take the upload path
    /// instead of the name-only path.
    /// </summary>
    private Android.Net.Uri SelectedImageUri { get; set; }
    /// <summary>
    /// Holds either a MIME type such as image/png or a bare extension such as jpg; SaveUser checks
    /// for a slash to tell the two apart.
    /// </summary>
    private string FileExtension { get; set; }
    /// <summary>
    /// Registered in SetupButtons and launched by Change_Click with the image chooser intent.
    /// </summary>
    private ActivityResultLauncher Launcher { get; set; }
    /// <summary>
    /// Last organization returned by either lookup in SetupOrganizationButton; serialized to JSON
    /// and placed in GlobalSettings before MyGroupActivity or JoinOrganizationActivity opens.
    /// </summary>
    private Organization Org { get; set; }

    /// <summary>
    /// The same layout id goes to the base constructor and to LayoutResource.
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
      // The result of the base call is discarded; RootView is returned at the end, and all the
      // setup calls below look up views in it.
      base.OnCreateView(inflater, container, savedInstanceState);
      // Gives these seven container blocks the shared text-field background; the true flag and the
      // ids are passed to the base helper as given.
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
      // The remote loads here (charts, promo code, history, and the organization lookup started
      // inside SetupButtons) are asynchronous, so their sections fill in whatever order the
      // answers arrive. SetupProfile must run before SetupButtons because the gallery callback
      // scales the picked image to the photo frame width that SetupProfile sets.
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
      return this.RootView;
    }

    /// <summary>
    /// Requests the user's own code. The promo container is made visible only when a code comes
    /// back; a null result leaves the container as the layout defines it.
    /// </summary>
    protected void RetreivePromoCode(ViewGroup root)
    {
      CodesPortal.GetMyCode(code =>
      {
        this.Ctx.ExecuteOnUIThread(() =>
        {
          if (code == null)
            return;
          TextView textView = root.FindViewById<DayNightTextView>(Resource.Id.promoCodeText);
          // The text size is read from a dimension resource in pixels and applied in pixel units,
          // so no further density scaling happens.
          textView.SetTextSize(Android.Util.ComplexUnitType.Px, this.Ctx.Resources.GetDimension(Resource.Dimension.profile_text_size));
          textView.Text = code.Code;
          View view = root.FindViewById<AdvButton>(Resource.Id.btnCopyCode);
          // Detaching first means a repeated call, or a second code callback, still leaves a
          // single copy handler on the button.
          view.Click -= new EventHandler(this.BtnPromoCode_Click);
          view.Click += new EventHandler(this.BtnPromoCode_Click);
          root.FindViewById<RoundedRelativeLayout>(Resource.Id.profilePromoContainer).Visibility = ViewStates.Visible;
        });
      }, this.Ctx, null);
    }

    /// <summary>
    /// Copies the code currently shown in the text view, not a stored value, so what lands in the
    /// clipboard is exactly what the user sees.
    /// </summary>
    private void BtnPromoCode_Click(object sender, EventArgs e)
    {
      ClipData clip = ClipData.NewPlainText("Промокод", this.RootView.FindViewById<DayNightTextView>(Resource.Id.promoCodeText).Text);
      ((ClipboardManager) this.Ctx.GetSystemService("clipboard")).PrimaryClip = clip;
      // Confirms the copy with a short snackbar.
      SnackBarMessages.ShowMessage(this.Ctx, this.Resources.GetString(Resource.String.profile_code_copied));
    }

    /// <summary>
    /// Must run before the logout or delete dialogs can be confirmed, since both call SignOut on
    /// GHelper.
    /// </summary>
    protected void InitializeAuthenticationClient()
    {
      this.GHelper = new GoogleAuthenticationHelper();
      this.GHelper.Prepare(this.Ctx);
    }

    /// <summary>
    /// Makes the photo frame a square as wide as the window minus its own horizontal margins. For
    /// example, a 1080 px window with 48 px margins on each side gives a 984 x 984 frame, and the
    /// image view inside gets the same size.
    /// </summary>
    protected void SetupProfile(ViewGroup root)
    {
      RoundedRelativeLayout photoFrame = root.FindViewById<RoundedRelativeLayout>(Resource.Id.profilePhotoFrame);
      RelativeLayout.LayoutParams photoFrameParams = photoFrame.LayoutParameters as RelativeLayout.LayoutParams;
      int leftMargin = photoFrameParams.LeftMargin;
      int rightMargin = photoFrameParams.RightMargin;
      int photoSide = UiStyles.Instance.GetWindowWidth - leftMargin - rightMargin;
      photoFrameParams.Width = photoSide;
      photoFrameParams.Height = photoSide;
      photoFrame.LayoutParameters = photoFrameParams;
      AdvImageView advImageView = root.FindViewById<AdvImageView>(Resource.Id.profileImage);
      advImageView.LayoutParameters = new RelativeLayout.LayoutParams(photoSide, photoSide);
      // Loads the stored author picture stretched to fill the square.
      advImageView.DownloadImage(LocalUser.Get(this.Ctx).AuthorPick, ImageMode.Stretch);
      AppCompatEditText appCompatEditText = root.FindViewById<AppCompatEditText>(Resource.Id.profileName);
      appCompatEditText.Text = LocalUser.Get(this.Ctx).Name;
      // The edit text underline is tinted with the day/night color so it stays visible on both
      // themes.
      PorterDuffColorFilter porterDuffColorFilter = new PorterDuffColorFilter(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(this.Ctx), PorterDuff.Mode.SrcIn);
      appCompatEditText.Background.SetColorFilter(porterDuffColorFilter);
      this.SetTextColor(appCompatEditText, this.Ctx);
    }

    /// <summary>
    /// Two-step lookup. First it asks for the organization the user belongs to; if that is null it
    /// asks for an organization reachable through a connection. A membership wires the button to
    /// ShowMyGroup, a connection wires it to JoinGroup_Click, and no organization or any request
    /// error hides the whole organization block.
    /// </summary>
    protected void SetupOrganizationButton(ViewGroup root)
    {
      OrganizationPortal.GetOrgByUser(org => this.Ctx.ExecuteOnUIThread(() =>
      {
        this.Org = org;
        if (org == null)
        {
          OrganizationPortal.GetOrganizationByConnection(connectedOrg =>
          {
            // Org is assigned on the callback thread here, before the UI hop, unlike the first
            // lookup, which assigns it inside the UI-thread action.
            this.Org = connectedOrg;
            this.Ctx.ExecuteOnUIThread(() =>
            {
              if (connectedOrg == null)
              {
                root.FindViewById<RoundedRelativeLayout>(Resource.Id.profileOrganizationContainer).Visibility = ViewStates.Gone;
              }
              else
              {
                MaterialButtonReverseDayNight joinButton = root.FindViewById<MaterialButtonReverseDayNight>(Resource.Id.btnMyGroup);
                // Both branches use the same button, and each removes only its own handler, so the
                // button keeps the handler added by every branch that has run.
                joinButton.Click -= new EventHandler(this.JoinGroup_Click);
                joinButton.Click += new EventHandler(this.JoinGroup_Click);
              }
            });
          }, this.Ctx, (code, str) => this.Ctx.ExecuteOnUIThread(() => root.FindViewById<RoundedRelativeLayout>(Resource.Id.profileOrganizationContainer).Visibility = ViewStates.Gone));
        }
        else
        {
          MaterialButtonReverseDayNight myGroupButton = root.FindViewById<MaterialButtonReverseDayNight>(Resource.Id.btnMyGroup);
          myGroupButton.Click -= new EventHandler(this.ShowMyGroup);
          myGroupButton.Click += new EventHandler(this.ShowMyGroup);
        }
      }), this.Ctx, (code, str) => this.Ctx.ExecuteOnUIThread(() => root.FindViewById<RoundedRelativeLayout>(Resource.Id.profileOrganizationContainer).Visibility = ViewStates.Gone));
    }

    /// <summary>
    /// Hands the current organization to MyGroupActivity as JSON under the userorganization store
    /// key.
    /// </summary>
    private void ShowMyGroup(object sender, EventArgs e)
    {
      GlobalSettings.Instance.AddStore("userorganization", JsonConvert.SerializeObject(this.Org));
      Navigation.GoTo(this.Ctx, typeof (MyGroupActivity), false);
    }

    /// <summary>
    /// Wires every profile button except logout and promo redeem, and registers the gallery result
    /// launcher.
    /// </summary>
    protected void SetupButtons(ViewGroup root)
    {
      this.SetupOrganizationButton(root);
      AdvButton changePhotoButton = root.FindViewById<AdvButton>(Resource.Id.btnChangePhoto);
      changePhotoButton.StateListAnimator = null;
      changePhotoButton.BackgroundTintList = UiStyles.Instance.GetTransparentColor;
      changePhotoButton.Text = this.Ctx.Resources.GetString(Resource.String.profile_change_photo);
      changePhotoButton.Click -= new EventHandler(this.Change_Click);
      changePhotoButton.Click += new EventHandler(this.Change_Click);
      // The launcher is registered during view creation, before the fragment starts, which
      // AndroidX requires for RegisterForActivityResult.
      this.Launcher = this.RegisterForActivityResult(new ActivityResultContracts.StartActivityForResult(), new ImagePickedInGallery(ar =>
      {
        // A cancelled picker leaves the previous photo and URI untouched.
        if (ar.ResultCode != (int) Android.App.Result.Ok)
          return;
        // Declared outside the try block so the catch can report which decode step had produced a
        // bitmap.
        Bitmap newImage = null;
        Bitmap bitmap = null;
        try
        {
          // A picker that returns OK without a data URI exits quietly and keeps the previous
          // selection.
          if (ar.Data == null || ar.Data.Data == null)
            return;
          this.SelectedImageUri = ar.Data.Data;
          this.Ctx.ContentResolver.GetType(this.SelectedImageUri);
          // For content URIs the resolver returns a MIME type. For file URIs an extension is taken
          // from the path. FileExtension can therefore hold either form; the save takes both.
          if (this.SelectedImageUri.Scheme.Equals("content", StringComparison.InvariantCultureIgnoreCase))
            this.FileExtension = this.Ctx.ContentResolver.GetType(this.SelectedImageUri);
          else
            this.FileExtension = MimeTypeMap.GetFileExtensionFromUrl(Android.Net.Uri.FromFile(new Java.IO.File(this.SelectedImageUri.Path)).ToString());
          // Only the preview changes here; nothing is uploaded until the save button runs SaveUser
          // with the stored URI.
          RoundedRelativeLayout relativeLayout = this.RootView.FindViewById<RoundedRelativeLayout>(Resource.Id.profilePhotoFrame);
          AdvImageView advImageView = this.RootView.FindViewById<AdvImageView>(Resource.Id.profileImage);
          using (Stream inputStream = this.Ctx.ContentResolver.OpenInputStream(ar.Data.Data))
            bitmap = BitmapFactory.DecodeStream(inputStream);
          // The decoded picture is matched to the frame width computed in SetupProfile.
          newImage = ImageHelper.MatchImageToImageView(bitmap, relativeLayout.LayoutParameters.Width);
          advImageView.SetImageBitmap(newImage);
        }
        catch (Exception ex)
        {
          // Diagnostic values are attached to the reported error so a failed decode can be traced
          // to the picked URI.
          Dictionary<string, string> theAggregateInformation = new Dictionary<string, string>();
          theAggregateInformation.Add("newImage==null", (newImage == null).ToString());
          theAggregateInformation.Add("bitmap==null", (bitmap == null).ToString());
          theAggregateInformation.Add("SelectedImageUri", this.SelectedImageUri.ToString());
          ErrorHandler.HandleBaseError(ex, (IDictionary<string, string>) theAggregateInformation);
          // The dismiss lambda captures dialog1, which is assigned before Show, so pressing the
          // button closes this same dialog.
          Android.App.Dialog dialog1 = null;
          Android.App.Dialog dialog2 = GeneralDialog.CreateInfoDialog(this.Ctx, this.Resources.GetString(Resource.String.profile_error_title), this.Resources.GetString(Resource.String.profile_photo_error), () => dialog1.Dismiss());
          dialog1 = dialog2;
          dialog2.Show();
        }
      }));
      // Removing the state list animator drops the default press elevation animation on the logout
      // button.
      root.FindViewById<AdvButton>(Resource.Id.btnLogout).StateListAnimator = null;
      View bookmarksButton = root.FindViewById<AdvButton>(Resource.Id.btnBookmarks);
      bookmarksButton.Click -= new EventHandler(this.BtnBookmarks_Click);
      bookmarksButton.Click += new EventHandler(this.BtnBookmarks_Click);
      View offlineButton = root.FindViewById<AdvButton>(Resource.Id.btnOffline);
      offlineButton.Click -= new EventHandler(this.BtnOffline_Click);
      offlineButton.Click += new EventHandler(this.BtnOffline_Click);
      View view3 = root.FindViewById<AdvButton>(Resource.Id.btnSubscription);
      view3.Click -= new EventHandler(this.Subs_Click);
      view3.Click += new EventHandler(this.Subs_Click);
      View saveButton = root.FindViewById<AdvButton>(Resource.Id.btnSaveProfile);
      saveButton.Click -= new EventHandler(this.BtnSave_Click);
      saveButton.Click += new EventHandler(this.BtnSave_Click);
      AdvButton deleteProfileButton = root.FindViewById<AdvButton>(Resource.Id.btnDeleteProfile);
      // The delete button gets a fill, stroke and text color from dedicated resources so it stands
      // apart from the other buttons.
      deleteProfileButton.SetBackgroundColor(this.Ctx.Resources.GetColor(Resource.Color.delete_button_background, this.Ctx.Resources.NewTheme()));
      ((MaterialButton) deleteProfileButton).SetStrokeColorResource(Resource.Color.delete_button_background);
      ColorStateList colorStateList = UiStyles.Instance.GetColorStateList(this.Ctx.Resources.GetColor(Resource.Color.delete_button_text, this.Ctx.Resources.NewTheme()), this.Ctx);
      ((TextView) deleteProfileButton).SetTextColor(colorStateList);
      deleteProfileButton.Click -= new EventHandler(this.BtnDeleteProfile_Click);
      deleteProfileButton.Click += new EventHandler(this.BtnDeleteProfile_Click);
    }

    /// <summary>
    /// Passes the organization to JoinOrganizationActivity with both flags set to 0, then listens
    /// for that activity's close broadcast so the organization block can be rebuilt.
    /// </summary>
    private void JoinGroup_Click(object sender, EventArgs e)
    {
      GlobalSettings.Instance.AddStore("userorganization", JsonConvert.SerializeObject(this.Org));
      GlobalSettings.Instance.AddStore("userorganizationinheritbenefits", "0");
      GlobalSettings.Instance.AddStore("organizationOwner", "0");
      Navigation.GoTo(this.Ctx, typeof (JoinOrganizationActivity), false);
      this.AcitivityClosed = new ActivityClosedReceiver();
      this.AcitivityClosed.ActivitClosedEvent -= new ActivityClosedReceiver.ClosedActivity(this.Acr_ActivitClosedEvent);
      this.AcitivityClosed.ActivitClosedEvent += new ActivityClosedReceiver.ClosedActivity(this.Acr_ActivitClosedEvent);
      // The receiver filters on this one custom action string, registered on the hosting activity.
      this.Activity.RegisterReceiver((BroadcastReceiver) this.AcitivityClosed, new IntentFilter("com.full.mind.mindfullness.ActivityClosedBroadcast"));
    }

    /// <summary>
    /// Rebuilds the organization block only when JoinOrganizationActivity reports that a field was
    /// added or removed; any other broadcast is ignored.
    /// </summary>
    private void Acr_ActivitClosedEvent(string closedActivity, string action)
    {
      if (closedActivity.Equals("JoinOrganizationActivity", StringComparison.InvariantCultureIgnoreCase) && action.Equals("fieldremoved", StringComparison.InvariantCultureIgnoreCase))
        this.SetupOrganizationButton(this.RootView);
      if (closedActivity.Equals("JoinOrganizationActivity", StringComparison.InvariantCultureIgnoreCase) && action.Equals("fieldadded", StringComparison.InvariantCultureIgnoreCase))
        this.SetupOrganizationButton(this.RootView);
      // Unregisters after the first broadcast whatever its content, so each join click handles one
      // close event.
      this.Activity.UnregisterReceiver((BroadcastReceiver) this.AcitivityClosed);
    }

    /// <summary>
    /// Opens the subscription dialog with mode 2; the download button uses mode 1.
    /// </summary>
    private void Subs_Click(object sender, EventArgs e) => SubscriptionActivityPicker.GetDialog(2, this.Ctx);

    /// <summary>
    /// Asks for confirmation first. On OK the profile link is deleted on the server; only after
    /// success is the Google account signed out and the app logged out, while a server error leaves
    /// the user signed in and shows an error snackbar.
    /// </summary>
    private void BtnDeleteProfile_Click(object sender, EventArgs e)
    {
      Android.App.Dialog dialog1 = null;
      Android.App.Dialog dialog2 = GeneralDialog.CreateDualOptionsInfoDialog(this.Ctx, this.Resources.GetString(Resource.String.profile_delete_title), this.Resources.GetString(Resource.String.profile_delete_message), Resource.String.profile_dialog_ok, Resource.String.profile_dialog_cancel, () => App.Helpers.Portals.v2.UserPortal.DeleteLinkProfile(() => this.Ctx.ExecuteOnUIThread(() =>
      {
        this.GHelper.SignOut();
        this.Ctx.LogOut();
      }), this.Ctx, (a,  b) => this.Ctx.ExecuteOnUIThread(() => SnackBarMessages.ShowServerError(this.Ctx))), () => dialog1.Dismiss());
      dialog1 = dialog2;
      dialog2.Show();
    }

    /// <summary>
    /// Awaits the whole save, including any upload, before hiding the soft keyboard from whichever
    /// view holds focus.
    /// </summary>
    private async void BtnSave_Click(object sender, EventArgs e)
    {
      await this.SaveUser();
      View focus = this.Ctx.CurrentFocus;
      if (focus == null)
        return;
      ((InputMethodManager) this.Ctx.GetSystemService("input_method")).HideSoftInputFromWindow(focus.WindowToken, HideSoftInputFlags.None);
    }

    /// <summary>
    /// The current subscription is passed along, though eligibility is decided inside
    /// DownloadedClicked.
    /// </summary>
    private void BtnOffline_Click(object sender, EventArgs e) => this.DownloadedClicked(this.Ctx, this.Ctx.ActiveSubscription());

    private void BtnBookmarks_Click(object sender, EventArgs e) => this.Bookmarkclicked(this.Ctx);

    /// <summary>
    /// Opens a chooser over the external image store limited to image types; the result comes back
    /// to the callback registered in SetupButtons.
    /// </summary>
    private void Change_Click(object sender, EventArgs e)
    {
      Intent target = new Intent("android.intent.action.PICK", MediaStore.Images.Media.ExternalContentUri);
      target.SetType("image/*");
      this.Launcher.Launch(Intent.CreateChooser(target, this.Ctx.Resources.GetString(Resource.String.profile_choose_photo)));
    }

    /// <summary>
    /// Loads the full watch history for the local user, stores it in History, and marks each
    /// session's local time on the activity calendar.
    /// </summary>
    protected void PopulateHistory(ViewGroup root)
    {
      UserPortal.GetFullHistory(LocalUser.Get(this.Ctx).Id, res => this.Ctx.ExecuteOnUIThread(() =>
      {
        this.History = res;
        this.SetupActivityCallendar(this.History.Select(h => h.Created.ToLocalTime()).ToList(), root);
      }), this.Ctx);
    }

    /// <summary>
    /// Builds the calendar from the session times and attaches the day handler; returns the view
    /// for callers that need it.
    /// </summary>
    protected CalendarView SetupActivityCallendar(List<DateTime> sessions, ViewGroup root)
    {
      CalendarView calendarView = root.FindViewById<CalendarView>(Resource.Id.profileCalendar);
      calendarView.Build(sessions);
      calendarView.Clickable = true;
      calendarView.CalendarDaySelected -= new CalendarDayClicked(this.Callendar_CalendarDaySelected);
      calendarView.CalendarDaySelected += new CalendarDayClicked(this.Callendar_CalendarDaySelected);
      return calendarView;
    }

    /// <summary>
    /// Picks the history entries whose local creation date matches the tapped day, then lists them
    /// in a dialog.
    /// </summary>
    private async void Callendar_CalendarDaySelected(DateTime dt)
    {
      List<WatchedMediaExt> res = this.History.Where(h =>
      {
        // Matching is on local year, month and day. For example, a record stored at 23:30 UTC
        // counts toward the next day for a user at UTC+2, just as it is marked on the calendar.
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
      }).ToList();
      // The config is fetched before the empty check, so a tap on an empty day still awaits it.
      string str = (await this.Ctx.GetConfig()).CdnUrl;
      if (res == null || res.Count <= 0)
        return;
      // Every item uses the presenting view of the first existing media type; a tapped training
      // entry is routed to HandleTrainingAsMenuItem with its media id.
      List<MenueItem> items = MenueItem.FromWatchedMediaWithTrainings(res, this.Ctx, new Action<long>(this.HandleTrainingAsMenuItem), MediaTypeGenerator.GetExistingMediaTypes(str).ElementAt(0).GetPresentingViewByTypeId(this.Ctx), this.GetType());
      MeditationListDialog meditationListDialog = new MeditationListDialog(this.Ctx);
      meditationListDialog.SelectedDate = dt;
      meditationListDialog.Create();
      meditationListDialog.Show(items, this.Ctx);
    }

    /// <summary>
    /// Resolves a training from a media id and opens its details screen with the training as JSON
    /// plus its id. A null training shows a not-found dialog; a Forbidden error opens the
    /// subscription dialog, and other errors show nothing.
    /// </summary>
    protected void HandleTrainingAsMenuItem(long mediaId)
    {
      TrainingPortal.DetailsByMediaIntrolId(tr => this.Ctx.RunOnUiThreadSafe(() =>
      {
        if (tr != null)
        {
          Dictionary<string, string> parameters = new Dictionary<string, string>();
          parameters.Add("object", JsonConvert.SerializeObject(tr));
          parameters.Add("trainingid", tr.Id.ToString());
          Type type = ActivityPicker.TrainingDetailsPicker(this.Ctx);
          Navigation.GoTo(this.Ctx, type, parameters);
        }
        else
          GeneralDialog.CreateInfoDialog(this.Ctx, this.Ctx.Resources.GetString(Resource.String.training_not_found_title), this.Ctx.Resources.GetString(Resource.String.training_not_found_message), () => { }).Show();
      }), this.Ctx, mediaId, (code, result) =>
      {
        if (code != HttpStatusCode.Forbidden)
          return;
        this.Ctx.RunOnUiThreadSafe(() => SubscriptionActivityPicker.GetDialog(2, this.Ctx));
      });
    }

    /// <summary>
    /// The change-photo button starts disabled when storage read permission is missing and is
    /// enabled once the permission request answers; if permission is already granted it is enabled
    /// at once.
    /// </summary>
    protected void CheckPermissions(ViewGroup root)
    {
      AdvButton advButton = root.FindViewById<AdvButton>(Resource.Id.btnChangePhoto);
      if (ContextCompat.CheckSelfPermission(this.Ctx, "android.permission.READ_EXTERNAL_STORAGE") != Android.Content.PM.Permission.Granted)
      {
        this.RegisterForActivityResult(new ActivityResultContracts.RequestPermission(), new PermissionRequestCallback(res => root.FindViewById<AdvButton>(Resource.Id.btnChangePhoto).Enabled = true)).Launch((Java.Lang.Object) "android.permission.READ_EXTERNAL_STORAGE");
        advButton.Enabled = false;
      }
      else
        advButton.Enabled = true;
    }

    /// <summary>
    /// Sets the separator to the same pixel size as the promo code text.
    /// </summary>
    protected void SetupSeparator(ViewGroup root)
    {
      root.FindViewById<TextView>(Resource.Id.profileSeparator).SetTextSize(Android.Util.ComplexUnitType.Px, this.Ctx.Resources.GetDimension(Resource.Dimension.profile_text_size));
    }

    /// <summary>
    /// Detaching first keeps exactly one logout handler even when this method runs more than once
    /// during view creation.
    /// </summary>
    protected void SetupLogoutButton(ViewGroup root)
    {
      View view = root.FindViewById<AdvButton>(Resource.Id.btnLogout);
      view.Click -= new EventHandler(this.LogOut_Click);
      view.Click += new EventHandler(this.LogOut_Click);
    }

    /// <summary>
    /// Signs out of Google and then logs out of the app only after the user confirms; cancel just
    /// closes the dialog.
    /// </summary>
    private void LogOut_Click(object sender, EventArgs e)
    {
      Android.App.Dialog dialog1 = null;
      Android.App.Dialog dialog2 = GeneralDialog.CreateDualOptionsInfoDialog(this.Ctx, this.Resources.GetString(Resource.String.profile_logout_title), this.Resources.GetString(Resource.String.profile_logout_message), Resource.String.profile_dialog_ok, Resource.String.profile_dialog_cancel, () =>
      {
        this.GHelper.SignOut();
        this.Ctx.LogOut();
      }, () => dialog1.Dismiss());
      dialog1 = dialog2;
      dialog2.Show();
    }

    /// <summary>
    /// Wires the redeem button to PromoCode_Click.
    /// </summary>
    protected void SetupPromoCodeButton(ViewGroup root)
    {
      View view = root.FindViewById<AdvButton>(Resource.Id.btnRedeemCode);
      view.Click -= new EventHandler(this.PromoCode_Click);
      view.Click += new EventHandler(this.PromoCode_Click);
    }

    /// <summary>
    /// Sends the typed code only when it contains non-whitespace; the keyboard is hidden either
    /// way.
    /// </summary>
    private void PromoCode_Click(object sender, EventArgs e)
    {
      EditText editText = this.RootView.FindViewById<EditText>(Resource.Id.promoCodeInput);
      if (!string.IsNullOrWhiteSpace(editText.Text))
        CodesPortal.PutCode(editText.Text, new Action<CodeRedeemResult>(this.HandleCodeSuccess), this.Ctx, new Action<HttpStatusCode, string>(this.HandleError));
      View focus = this.Ctx.CurrentFocus;
      if (focus == null)
        return;
      ((InputMethodManager) this.Ctx.GetSystemService("input_method")).HideSoftInputFromWindow(focus.WindowToken, HideSoftInputFlags.None);
    }

    /// <summary>
    /// After a successful redeem the server message is shown; closing it restarts at
    /// AuthenticateActivity with the back stack cleared.
    /// </summary>
    private void HandleCodeSuccess(CodeRedeemResult result) => this.Ctx.ExecuteOnUIThread(() => GeneralDialog.CreateInfoDialog(this.Ctx, "Промокод", result.Message, () => Navigation.GoToClearHistory(this.Ctx, typeof (mindfullness.src.Activity.AuthenticateActivity), true)).Show());

    /// <summary>
    /// Maps three statuses to fixed messages: not found, own code and already used. Any other
    /// status shows nothing.
    /// </summary>
    private void HandleError(HttpStatusCode sCode, string str) => this.Ctx.ExecuteOnUIThread(() =>
    {
      switch (sCode)
      {
        case HttpStatusCode.NotFound:
          GeneralDialog.CreateInfoDialog(this.Ctx, "Промокод", "Промокод не знайдений", () => { }).Show();
          break;
        case HttpStatusCode.NotAcceptable:
          GeneralDialog.CreateInfoDialog(this.Ctx, "Промокод", "Ви не можете використати власний промокод", () => { }).Show();
          break;
        case HttpStatusCode.Conflict:
          GeneralDialog.CreateInfoDialog(this.Ctx, "Промокод", "Промокод уже використаний", () => { }).Show();
          break;
      }
    });

    /// <summary>
    /// Tints the promo input underline and hint with the day/night color so both remain readable on
    /// either theme.
    /// </summary>
    protected void SetupPromoEditText(ViewGroup root)
    {
      AppCompatEditText appCompatEditText = root.FindViewById<AppCompatEditText>(Resource.Id.promoCodeInput);
      PorterDuffColorFilter porterDuffColorFilter = new PorterDuffColorFilter(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(this.Ctx), PorterDuff.Mode.SrcIn);
      appCompatEditText.Background.SetColorFilter(porterDuffColorFilter);
      ((TextView) appCompatEditText).SetHintTextColor(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(this.Ctx));
      this.SetTextColor(appCompatEditText, this.Ctx);
    }

    /// <summary>
    /// Opens the bookmarks screen chosen by ActivityPicker. An InvalidTokenException from the
    /// picker shows a final message whose action reports the error and logs out; a null type means
    /// there is nowhere to go and nothing happens.
    /// </summary>
    protected void Bookmarkclicked(DalvetraBaseActivity ba)
    {
      Type type;
      try
      {
        type = ActivityPicker.BookmarkPicker(ba);
      }
      catch (InvalidTokenException ex)
      {
        ba.ShowFinalActionableMessage(() =>
        {
          ba.HandleBaseError((Exception) ex);
          ba.LogOut();
        });
        return;
      }
      if (type == null)
        return;
      Navigation.GoTo((Context) ba, type, false);
    }

    /// <summary>
    /// Users who qualify for the plus tier go to the offline list; everyone else gets the
    /// subscription dialog in mode 1.
    /// </summary>
    public void DownloadedClicked(DalvetraBaseActivity ba, SubscriptionInfo info)
    {
      if (ActivityPicker.ElidgebleForPlus(ba))
      {
        Navigation.GoTo((Context) ba, typeof (OfflineListActivity), false);
        return;
      }
      SubscriptionActivityPicker.GetDialog(1, ba);
    }

    /// <summary>
    /// Two paths. With a picked image it decodes the image, crops it to 1024 x 1024, uploads it and
    /// then saves the user with the returned URL. Without one it saves only a non-empty name that
    /// differs from the stored one. The AddKey calls record context for any later error report.
    /// </summary>
    protected async Task SaveUser()
    {
      try
      {
        if (this.SelectedImageUri != null)
          ErrorHandler.AddKey("SelectedImageUri", this.SelectedImageUri.ToString());
        ErrorHandler.AddKey("FileExtension", this.FileExtension);
        byte[] imageBytes = null;
        EditText txtAuthorName = this.RootView.FindViewById<EditText>(Resource.Id.profileName);
        if (this.SelectedImageUri != null)
        {
          this.Ctx.ShowLoading();
          // The trimmed name is written to the local user before the upload starts.
          LocalUser.Get(this.Ctx).Name = txtAuthorName.Text.Trim();
          using (Stream inputStream = this.Ctx.ContentResolver.OpenInputStream(this.SelectedImageUri))
          {
            ErrorHandler.AddKey("str: read image", (inputStream == null).ToString());
            using (Bitmap bmp = ImageHelper.CropImageToSize(BitmapFactory.DecodeStream(inputStream), 1024, 1024))
            {
              ErrorHandler.AddKey("toUploadd: read image", (bmp == null).ToString());
              imageBytes = ImageHelper.GetBytesFromBitmap(bmp, true);
              ErrorHandler.AddKey("image: read image", (imageBytes == null).ToString());
            }
          }
          // The upload goes to the CDN address taken from the remote config.
          string cdnUrl = (await this.Ctx.GetConfig()).CdnUrl;
          ErrorHandler.AddKey("cdnUrl: from config", cdnUrl);
          ErrorHandler.AddKey("LocalUser.Get(Ctx)", (LocalUser.Get(this.Ctx) == null).ToString());
          // A value containing a slash is treated as a MIME type and mapped to an extension;
          // anything else is used as is. For example, image/png is mapped by MediaFormats, while
          // jpg passes straight through. The random file name gets that extension.
          string extension = this.FileExtension != null && this.FileExtension.Contains('/') ? MediaFormats.GetExtensionForString(this.FileExtension) : this.FileExtension;
          await AzureHelper.Instance.CheckPermissionsAndUploadPicture(LocalUser.Get(this.Ctx).Email, imageBytes, StringHelper.GenerateRandomFileName(extension), url => this.Save(this.CloneUser(txtAuthorName.Text.Trim(), url, LocalUser.Get(this.Ctx).Email)), () =>
          {
            this.Ctx.HideLoading();
            SnackBarMessages.ShowGenericError(this.Ctx);
          }, cdnUrl);
        }
        else
        {
          // Returns without a request when the name is blank or unchanged, so no loading indicator
          // appears in those cases.
          if (txtAuthorName.Text.Trim().Length <= 0 || LocalUser.Get(this.Ctx).Name.Equals(txtAuthorName.Text.Trim()))
            return;
          this.Ctx.ShowLoading();
          this.Save(this.CloneUser(txtAuthorName.Text.Trim(), LocalUser.Get(this.Ctx).AuthorPick, LocalUser.Get(this.Ctx).Email));
        }
      }
      catch (Exception ex)
      {
        // Any exception in either path is reported and shown as a persistent snackbar with the
        // error title.
        ErrorHandler.HandleBaseError(ex, (string) null);
        SnackBarMessages.ShowInfiniteMessage(this.Ctx, this.Ctx.Resources.GetString(Resource.String.profile_error_title));
      }
    }

    /// <summary>
    /// Builds the record sent to the server from the local user's id plus the given name, picture
    /// URL and email.
    /// </summary>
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

    /// <summary>
    /// On success it copies the server's name and picture into a LoggedInUser built from the local
    /// user and stores it as JSON under UserObject. The preference write runs on the callback
    /// thread; only the snackbar hops to the UI thread.
    /// </summary>
    protected void Save(User u)
    {
      UserPortal.SaveUser(u, usr =>
      {
        LoggedInUser o = new LoggedInUser(LocalUser.Get(this.Ctx));
        o.Name = usr.Name;
        o.AuthorPick = usr.AuthorPick;
        PreferencesHelper.SaveValue(this.Ctx, "UserObject", JsonConvert.SerializeObject(o));
        this.Ctx.RunOnUiThreadSafe(() => SnackBarMessages.ShowMessage(this.Ctx, this.Ctx.Resources.GetString(Resource.String.profile_saved)));
      }, this.Ctx, (httpStatus, err) => this.Ctx.RunOnUiThreadSafe(() => SnackBarMessages.ShowGenericError(this.Ctx)));
    }

    /// <summary>
    /// Two-step chart load. Questionnaire results come first; null results hide the chart block.
    /// Otherwise the survey details are fetched for its answer scale and the chart is added under
    /// the header. Failure of either request hides the block.
    /// </summary>
    protected void PopulateCharts() => QuestionaryHistory.GetResults(res => this.Ctx.ExecuteOnUIThread(() =>
    {
      if (res == null)
      {
        this.RootView.FindViewById<RelativeLayout>(Resource.Id.profileChartsContainer).Visibility = ViewStates.Gone;
      }
      else
      {
        SurveyPortal.Details(cs => this.Ctx.ExecuteOnUIThread(() =>
        {
          RelativeLayout chartContainer = this.RootView.FindViewById<RelativeLayout>(Resource.Id.profileChartsContainer);
          chartContainer.Visibility = ViewStates.Visible;
          TextView chartTitle = this.RootView.FindViewById<DayNightTextView>(Resource.Id.profileChartTitle);
          chartTitle.SetTypeface(chartTitle.Typeface, TypefaceStyle.Bold);
          List<ChartEntry> entries = this.PopulateChartData(res);
          // The highest answer score sets the radar scale. For example, answers scored 1, 3 and 5
          // give 5; a survey with no answers gives 0.
          int maxValue = cs.Answers.Select(a => a.Score).OrderByDescending(a => a).Take(1).FirstOrDefault();
          Chart chart = this.GetChart(res, entries, maxValue);
          ChartView chartView = new ChartView(this.Ctx);
          // The chart is 300 dp tall, converted to pixels, and placed below the chart header.
          chartView.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, this.Ctx.GetPxFromDP(300.0));
          (chartView.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.Below, Resource.Id.profileChartHeader);
          chartView.Chart = chart;
          chartView.SetBackgroundColor(Color.Transparent);
          chartContainer.AddView(chartView);
        }), this.Ctx, res.SurveyId, (code, str) => this.Ctx.ExecuteOnUIThread(() =>
        {
          RelativeLayout chartContainer = this.RootView.FindViewById<RelativeLayout>(Resource.Id.profileChartsContainer);
          chartContainer.Visibility = ViewStates.Gone;
          chartContainer.Dispose();
        }));
      }
    }), this.Ctx, (code, res) => this.Ctx.ExecuteOnUIThread(() =>
    {
      RelativeLayout chartContainer = this.RootView.FindViewById<RelativeLayout>(Resource.Id.profileChartsContainer);
      chartContainer.Visibility = ViewStates.Gone;
      chartContainer.Dispose();
    }));

    /// <summary>
    /// Keeps the 10 most recent results in time order. Survey type 2 gives one line point per
    /// result from its first score set, labelled with the month and day. Survey type 1 takes the
    /// last 6 of those 10 and adds one radar entry per score set. Any other type yields an empty
    /// list.
    /// </summary>
    protected List<ChartEntry> PopulateChartData(SurveyHistoryResult shr)
    {
      List<ChartEntry> entries = new List<ChartEntry>();
      // For example, 12 stored results keep the newest 10; for type 1 with three score sets each,
      // the last 6 produce 18 entries.
      List<SurveyHistoryResult.PastHistory> list = shr.History.OrderBy(h => h.PassingTime).TakeLast(10).ToList();
      if (shr.SurveyType == 2)
      {
        foreach (SurveyHistoryResult.PastHistory pastHistory in list)
        {
          // Type 2 reads only the first score set, so each result must carry at least one.
          ChartEntry chartEntry = new ChartEntry((float) pastHistory.Score[0].Score);
          chartEntry.Label = pastHistory.PassingTime.ToString("MMM dd");
          chartEntry.Color = SKColor.Parse(pastHistory.Score[0].Color);
          chartEntry.ValueLabel = pastHistory.Score[0].Score.ToString();
          entries.Add(chartEntry);
        }
      }
      if (shr.SurveyType == 1)
      {
        foreach (SurveyHistoryResult.PastHistory pastHistory in list.TakeLast(6).ToList())
        {
          foreach (SurveyHistoryResult.ScoreSet scoreSet in pastHistory.Score)
          {
            CustomChartEntry customChartEntry = new CustomChartEntry(scoreSet.Score);
            customChartEntry.Label = scoreSet.Name;
            // A missing color is replaced with black on the score set itself before parsing, so
            // SKColor.Parse always receives a value.
            if (string.IsNullOrWhiteSpace(scoreSet.Color))
              scoreSet.Color = "#000000";
            customChartEntry.Color = SKColor.Parse(scoreSet.Color);
            // Value labels use the reverse day/night color so they contrast with the colored radar
            // areas.
            customChartEntry.ValueLabelColor = SKColor.Parse(TextBackgroundHelper.GetReverseDarkOnFrontDuringDayColorsAsString(this.Ctx));
            customChartEntry.ValueLabel = scoreSet.Score.ToString();
            // The result time is kept on each radar entry, since its label holds the score set
            // name rather than a date.
            customChartEntry.RecordCreated = pastHistory.PassingTime;
            entries.Add(customChartEntry);
          }
        }
      }
      return entries;
    }

    /// <summary>
    /// Only survey types 1 and 2 produce a chart: type 2 a line chart with density-scaled label
    /// text, type 1 the app's radar chart with fixed sizes and a scale capped at the highest answer
    /// score.
    /// </summary>
    protected Chart GetChart(SurveyHistoryResult shr, List<ChartEntry> l, int maxValue)
    {
      Chart chart = null;
      if (shr.SurveyType == 2)
      {
        chart = new LineChart()
        {
          Entries = l
        };
        ((LineChart) chart).LineSize = 5f;
        chart.LabelTextSize = (float) this.Ctx.GetPxFromDP(10.0);
        chart.Margin = this.Ctx.Resources.GetDimension(Resource.Dimension.chart_margin);
        ((LineChart) chart).PointSize = 8f;
        chart.LabelColor = SKColor.Parse(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColorsAsString(this.Ctx));
      }
      if (shr.SurveyType == 1)
      {
        chart = new CustomRadarChart(NightModeHelper.ShouldShowNightMode(this.Ctx), this.Ctx)
        {
          Entries = l
        };
        ((RadarChart) chart).LineSize = 5f;
        chart.LabelTextSize = 20f;
        chart.Margin = 80f;
        // Without this cap the radar would scale to the largest value present instead of the
        // highest possible answer.
        chart.MaxValue = (float) maxValue;
      }
      // The bold font and the empty background are applied to both chart kinds; the empty
      // background lets the transparent chart view show the container behind it.
      chart.Typeface = SKTypeface.FromFamilyName("Exo2-Bold", SKFontStyle.Bold);
      chart.BackgroundColor = SKColor.Empty;
      return chart;
    }
  }
}

/*
 * Checks the AppBackgroundWork library's screens and helpers on the shared headless phone. The
 * tests cover configuration loading, field validation, endless-list paging, navigation from search
 * results, cleared history, density-scaled icons, pickers, image scaling and cropping, and
 * permission callbacks. Most tests start a LogicActivity subclass with Phone.Start and do view
 * work inside Device.RunOnMain. Before reading the back stack or top activity, they call
 * Device.WaitIdle so queued navigation has run. The helpers at the end walk view trees for buttons
 * and texts, draw striped PNGs with SkiaSharp and give the list an adapter with a fixed row count.
 */
using Android.Content.PM;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidStandIn;
using AndroidX.RecyclerView.Widget;
using App.Background.Work;
using App.Background.Work.Helpers;
using App.Background.Work.Views;
using App.Background.Work.Views.Controls;
using App.Background.Work.Views.Controls.List;
using App.Background.Work.Views.Controls.MenuViewObjects;
using App.Helpers.Objects;
using App.Helpers.Settings;
using Cdn = Mindfullness.Server.Cdn;
using LocalBackend = Mindfullness.Server.LocalBackend;
using Newtonsoft.Json;
using SkiaSharp;

namespace AppBackgroundWork.Tests;

public class ScreenJobTests
{
    /// <summary>
    /// Resolves a string resource through the booted application so texts can be compared with what
    /// the views show.
    /// </summary>
    static string Text(int id) => Device.Application.Resources.GetString(id);

    [Fact]
    public async Task ScreenReadsItsConfigurationFromTheServerThenFromItsPreferences()
    {
        // The local back end must be running, and the cached config is removed first, so this
        // GetConfig has to ask the server.
        LocalBackend.EnsureStarted();
        Device.RunOnMain(() => PreferencesHelper.RemoveValue(Device.Application, PreferencesHelper.ConfigObject));

        var screen = Phone.Start<ConfigScreen>();
        var config = await screen.Config;

        // The server's configuration carries Cdn.ContainerUrl and the local hub name. GetConfig
        // puts the same object into GlobalSettings and writes a JSON copy to preferences.
        Assert.Equal(Cdn.ContainerUrl, config.CdnUrl);
        Assert.Equal("mindfullness-local", config.NotificationHubName);
        Assert.Same(config, GlobalSettings.Instance.Store[GlobalSettings.Config]);
        var cached = JsonConvert.DeserializeObject<ApplicationConfiguration>(Device.RunOnMain(() => PreferencesHelper.GetValue(screen, PreferencesHelper.ConfigObject)));
        Assert.Equal(Cdn.ContainerUrl, cached.CdnUrl);

        // Editing the cached copy and calling GetConfig again returns the edited hub name. A
        // stored copy is therefore used before the server is asked.
        cached.NotificationHubName = "kept on the phone";
        Device.RunOnMain(() => PreferencesHelper.SaveValue(screen, PreferencesHelper.ConfigObject, JsonConvert.SerializeObject(cached)));
        var again = await Device.RunOnMain(() => screen.GetConfig());
        Assert.Equal("kept on the phone", again.NotificationHubName);
    }

    [Fact]
    public async Task UnreachableConfigurationOffersASignOutThatClearsTheHistory()
    {
        var host = Environment.GetEnvironmentVariable("MINDFULLNESS_API_HOST");
        // The API host is pointed at an address that does not answer, so the config request fails,
        // as the null Config below shows. The finally block restores the old host.
        Environment.SetEnvironmentVariable("MINDFULLNESS_API_HOST", "http://127.0.0.1:9/");
        try
        {
            // Sign-out leads to SignInScreen. A login token is saved so that its clearing can be
            // checked afterwards.
            BaseActivity.AuthenticateActivity = typeof(SignInScreen);
            Device.RunOnMain(() => PreferencesHelper.RemoveValue(Device.Application, PreferencesHelper.ConfigObject));
            Device.RunOnMain(() => PreferencesHelper.SaveValue(Device.Application, PreferencesHelper.LoginToken, "token"));
            var screen = Phone.Start<ConfigScreen>();

            Assert.Null(await screen.Config);
            // The failed load shows exactly one snackbar with the unauthorized message, and its
            // single button is the sign-out.
            var bar = Device.Snackbars.Single(s => Texts(s.View).Contains(Text(Resource.String.message_unauthorized)));
            Device.RunOnMain(() => Views<Button>(bar.View).Single().PerformClick());
            Device.WaitIdle();

            // After sign-out, SignInScreen is the only screen left, the config screen is destroyed
            // and the stored login token reads back as "".
            Assert.IsType<SignInScreen>(Assert.Single(Device.BackStack));
            Assert.True(screen.IsDestroyed);
            Assert.Equal("", Device.RunOnMain(() => PreferencesHelper.GetValue(Device.Application, PreferencesHelper.LoginToken)));
        }
        finally { Environment.SetEnvironmentVariable("MINDFULLNESS_API_HOST", host); }
    }

    [Fact]
    public void TextFieldValidationRejectsBlankTextAndTrimsFilledText()
    {
        var screen = Phone.Start<DetailsScreen>();
        Device.RunOnMain(() =>
        {
            var field = new AdvEditText(screen) { Text = "   " };
            // Spaces alone count as blank and give the required-field error. Filled text passes,
            // comes back trimmed and clears Error.
            Assert.False(field.Validate());
            Assert.Equal("Обов'язкове поле", field.Error);

            field.Text = "  Оксана ";
            Assert.True(field.Validate());
            Assert.Equal("Оксана", field.Text);
            Assert.Null(field.Error);

            field.SetMultiLine();
            // SetMultiLine sets the inner TextEdit's input type to text plus the multi-line flag.
            Assert.Equal(Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagMultiLine, field.TextEdit.InputType);
        });
    }

    [Fact]
    public void EndlessListAsksOnceForTheNextPageNearTheEnd()
    {
        var screen = Phone.Start<DetailsScreen>();
        var asked = new List<long>();
        Device.RunOnMain(() =>
        {
            // Init runs before the RequireNextPage handler is attached. RefreshData with a 20-row
            // adapter then lays out all 20 rows.
            var list = new EndlessList(screen);
            list.Init(screen);
            list.RequireNextPage += asked.Add;
            list.RefreshData(new Rows(20), 50);
            Assert.Equal(20, list.ChildCount);

            // Reaching row 19 twice raises a single request, passing 1. The repeat adds nothing
            // while IsPageLoading stays set, which is why it is cleared by hand before the next
            // refresh.
            list.ScrollToPosition(19);
            list.ScrollToPosition(19);
            Assert.Equal(1, Assert.Single(asked));

            list.IsPageLoading = false;
            // With a row count equal to RefreshData's second argument, 50 and 50, reaching the
            // last row raises no further request.
            list.RefreshData(new Rows(50), 50);
            list.ScrollToPosition(49);
            Assert.Single(asked);
        });
    }

    [Fact]
    public void TappingASearchResultOpensItsScreenWithItsIdAndType()
    {
        var list = Phone.Start<DetailsScreen>();
        var results = new List<SearchResult>
        {
            new() { EntityId = 11, EntityName = "Ранок", EntityType = 1, Duration = 150 },
            new() { EntityId = 12, EntityName = "Вечір", EntityType = 2, Duration = 600 }
        };
        // Each result becomes a FullMediaMenuItem that opens DetailsScreen. A Duration of 150 is
        // expected to read "2 хв".
        var items = Device.RunOnMain(() => MenueItem.FromSearchResults(results, list, typeof(DetailsScreen)));
        Assert.Equal("2 хв", ((FullMediaMenuItem)items[0]).Duration);

        var tapped = (FullMediaMenuItem)items[1];
        // The second item's action opens a new DetailsScreen above the list. Its intent carries
        // the id and type as the strings "12" and "2".
        Device.RunOnMain(() => tapped.ActionMethod(tapped.Id, tapped.TypeId));
        Device.WaitIdle();

        var opened = Device.TopActivity;
        Assert.NotSame(list, opened);
        Assert.Equal("12", opened.Intent.GetStringExtra("id"));
        Assert.Equal("2", opened.Intent.GetStringExtra("typeid"));
        Assert.Same(list, Device.BackStack[^2]);
    }

    [Fact]
    public void TappingAResultForTheScreenAlreadyShownReplacesIt()
    {
        var current = Phone.Start<DetailsScreen>();
        var depth = Device.BackStack.Count;
        // This overload takes a type selector. Because it returns DetailsScreen while
        // DetailsScreen is current, the new screen replaces the current one, keeping the depth and
        // destroying the old screen.
        var items = Device.RunOnMain(() => MenueItem.FromSearchResults(new List<SearchResult> { new() { EntityId = 5, EntityType = 1 } }, current, _ => typeof(DetailsScreen), typeof(DetailsScreen)));

        Device.RunOnMain(() => items[0].ActionMethod(5, 1));
        Device.WaitIdle();

        Assert.Equal(depth, Device.BackStack.Count);
        Assert.True(current.IsDestroyed);
        Assert.Equal("5", Device.TopActivity.Intent.GetStringExtra("id"));
    }

    [Fact]
    public void GoingOnWithAClearedHistoryLeavesNothingToGoBackTo()
    {
        var first = Phone.Start<DetailsScreen>();
        // With true, GoTo clears the history, so only the target remains. The overload with extras
        // does the same and passes "id" = "7".
        Device.RunOnMain(() => Navigation.GoTo(first, typeof(SignInScreen), true));
        Device.WaitIdle();
        Assert.IsType<SignInScreen>(Assert.Single(Device.BackStack));

        Device.RunOnMain(() => Navigation.GoTo(Device.TopActivity, typeof(DetailsScreen), new Dictionary<string, string> { ["id"] = "7" }, true));
        Device.WaitIdle();
        Assert.Equal("7", Assert.IsType<DetailsScreen>(Assert.Single(Device.BackStack)).Intent.GetStringExtra("id"));
    }

    [Fact]
    public void IconsAndSizesFollowTheScreenDensity()
    {
        var screen = Phone.Start<DetailsScreen>();
        UiStyles.Initialize(screen);
        // The phone reports density 2. At that density, the tinted text icon is expected to be 48
        // wide and the action icon 67 wide.
        Assert.Equal(2f, UiStyles.Instance.Density);

        var text = Device.RunOnMain(() => IconCache.GetTintIcon(screen, Resource.Drawable.box, Color.White));
        var action = Device.RunOnMain(() => IconCache.GetTintActionIcon(screen, Resource.Drawable.box, Color.White));
        Assert.Equal((48, 67), (text.Bitmap.Width, action.Bitmap.Width));
    }

    [Fact]
    public void PickedImageReachesItsHookAndAPickedDocumentItsSharedStoragePath()
    {
        var screen = Phone.Start<DetailsScreen>();
        var picked = new List<string>();
        screen.ImagePicked = picked.Add;
        // After the picker returns and the queue is idle, the ImagePicked hook has received
        // exactly one path.
        Device.RunOnMain(screen.OpenImageLibrary);
        Device.WaitIdle();
        Assert.Single(picked);

        var document = Android.Net.Uri.Parse("content://com.android.externalstorage.documents/document/primary%3Acalm.mp3");
        // An external-storage document URI for primary:calm.mp3 (the %3A is an encoded colon) maps
        // to calm.mp3 in the device's storage folder under DataDir.
        Assert.Equal(Path.Combine(Device.DataDir, "storage", "calm.mp3"), AndroidContentHelper.GetPath(screen, document));
    }

    [Fact]
    public void ImageHelperScalesAndCropsARealPng()
    {
        var file = Path.Combine(Path.GetTempPath(), "stripes-" + Guid.NewGuid() + ".png");
        File.WriteAllBytes(file, StripesPng(300, 200));

        // The 300x200 source has colour in rows 40 to 160. In the 60x60 result, row 30 is the
        // source's middle row, and its left, centre and right pixels keep red, green and blue.
        var square = ImageHelper.MatchImageToImageView(BitmapFactory.DecodeFile(file), 60);
        Assert.Equal((60, 60), (square.Width, square.Height));
        Assert.Equal((255, 0, 0), Rgb(square.GetPixel(5, 30)));
        Assert.Equal((0, 255, 0), Rgb(square.GetPixel(30, 30)));
        Assert.Equal((0, 0, 255), Rgb(square.GetPixel(55, 30)));

        // The 120x40 result is red near its top-left and blue near its bottom-right, with no
        // white. The cut therefore lies within the coloured rows. The bytes are decoded again with
        // SkiaSharp to check the PNG that GetBytesFromBitmap writes.
        var banner = ImageHelper.CropImageToSize(BitmapFactory.DecodeStream(File.OpenRead(file)), 120, 40);
        using var png = SKBitmap.Decode(ImageHelper.GetBytesFromBitmap(banner));
        Assert.Equal((120, 40), (png.Width, png.Height));
        Assert.Equal(SKColors.Red, png.GetPixel(10, 1));
        Assert.Equal(SKColors.Blue, png.GetPixel(110, 38));

        var tall = Path.ChangeExtension(file, ".tall.png");
        File.WriteAllBytes(tall, StripesPng(200, 300));
        // The path overload crops a 200x300 portrait image to exactly 100x150.
        var portrait = ImageHelper.CropImageToSize(tall, 100, 150);
        Assert.Equal((100, 150), (portrait.Width, portrait.Height));

        // A 300x100 image becomes 300x162, keeping its width.
        var wide = ImageHelper.MakeImageLandscape(BitmapFactory.DecodeStream(new MemoryStream(StripesPng(300, 100))));
        Assert.Equal((300, 162), (wide.Width, wide.Height));
    }

    [Fact]
    public void PermissionResultsReachTheHookOfTheirRequest()
    {
        var screen = Phone.Start<DetailsScreen>();
        var heard = new List<string>();
        // Each hook records its permission name and result. The camera hook is set but never
        // requested, so it must stay silent.
        PermissionHelper.LibraryPermissionChanged = p => heard.Add("library " + p);
        PermissionHelper.InternetPermissionChanged = p => heard.Add("internet " + p);
        PermissionHelper.CameraPermissionChanged = p => heard.Add("camera " + p);
        PermissionHelper.AccessNetwrokStatePermissionChanged = p => heard.Add("network " + p);

        Device.RunOnMain(() =>
        {
            PermissionHelper.RequestLibraryPermission(screen);
            PermissionHelper.RequestInternetPermission(screen);
            PermissionHelper.RequestAccessNetworkStatePermission(screen);
        });
        Device.WaitIdle();

        // The three requests reach their own hooks in request order, each Granted.
        // CheckLibraryPermission still answers false afterwards.
        Assert.Equal(new[] { "library Granted", "internet Granted", "network Granted" }, heard);
        Assert.False(PermissionHelper.CheckLibraryPermission(screen));
    }

    [Fact]
    public void AnEmptyPermissionResultShowsTheGenericError()
    {
        var screen = Phone.Start<DetailsScreen>();
        // An empty result for the library request falls back to the generic error snackbar.
        Device.RunOnMain(() => screen.OnRequestPermissionsResult(PermissionHelper.LibraryRequest, new string[0], new Permission[0]));

        Assert.Contains(Device.Snackbars, s => Texts(s.View).Contains(Text(Resource.String.generic_error_message)));
    }

    /// <summary>
    /// Splits a packed colour int into red, green and blue for tuple comparison.
    /// </summary>
    static (int, int, int) Rgb(int c) => (Color.GetRedComponent(c), Color.GetGreenComponent(c), Color.GetBlueComponent(c));

    /// <summary>Red, green and blue thirds side by side, with white bands above and below the middle 120 rows.</summary>
    static byte[] StripesPng(int width, int height)
    {
        using var bmp = new SKBitmap(width, height);
        using (var canvas = new SKCanvas(bmp))
        {
            canvas.Clear(SKColors.White);
            var colors = new[] { SKColors.Red, SKColors.Lime, SKColors.Blue };
            // Third i starts at x = i * width / 3, 40 rows down, and is height - 80 rows tall. For
            // 300x200 that gives 100-wide stripes over rows 40 to 160; for 200x300 it gives rows
            // 40 to 260.
            for (var i = 0; i < 3; i++) canvas.DrawRect(i * width / 3, 40, width / 3, height - 80, new SKPaint { Color = colors[i] });
        }
        // Encodes at quality 100 as PNG bytes so the image helpers decode a real file format.
        return bmp.Encode(SKEncodedImageFormat.Png, 100).ToArray();
    }

    /// <summary>
    /// Yields the view itself when it is a T, then searches its children depth first.
    /// </summary>
    static IEnumerable<T> Views<T>(View view) where T : View =>
        (view is T t ? new[] { t } : Enumerable.Empty<T>()).Concat(view is ViewGroup g ? Enumerable.Range(0, g.ChildCount).SelectMany(i => Views<T>(g.GetChildAt(i))) : Enumerable.Empty<T>());

    /// <summary>
    /// Reads every TextView's text on the main thread, since the views belong to it.
    /// </summary>
    static List<string> Texts(View view) => Device.RunOnMain(() => Views<TextView>(view).Select(v => v.Text).ToList());

    /// <summary>
    /// An adapter with a fixed row count, where each bound row's Tag is set to its position.
    /// </summary>
    sealed class Rows : EndlessBaseAdapter
    {
        readonly int _count;
        public Rows(int count) { _count = count; }
        public override int ItemCount => _count;
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) => new MenueItemViewHolder(new RelativeLayout(parent.Context));
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) => holder.ItemView.Tag = position;
    }
}

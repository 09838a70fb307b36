// The "phone" (no Android counterpart: it does the host's part). Starts Azurite and the server
// replacement unless they already answer, boots the Android stand-in with the app, launches the
// activity marked MainLauncher, then reads one command per line from standard input (typed, or a
// file piped in):
//   screen                 the top window: one line per shown view (type, #id, "text" or hint,
//                          state), list items under their list, then snackbars and toasts
//   tap ID | tap "text"    a tap on the view          type ID text   typing into a field
//   item LIST N [VIEW]     a tap on item N (from 0), or on the view inside it by id or type name
//   check ID               a tap on a switch/check box
//   pick SPINNER N         a pick in a drop-down,     back           the back key
//                          or a wheel's value
//   notifications          the shade                  open N [ACTION]  a tap on notification N (from 1),
//                                                      or on its action button (by its title)
//   pull ID                a pull-to-refresh on the list
//   push key=value ...     an FCM message (title=/body= make its notification part)
//   start ACTIVITY key=value ...   an intent to the activity with string extras
//   link URL               a link opened in the browser: to the activity whose filter takes it
//   offline | online       connectivity               wait SECONDS   time passes
//   quit
// --no-backend: Azurite and the server are not started (run them apart, or leave them off to
// see the app without its server).
// Settings: MINDFULLNESS_DATA_DIR (the phone's private data, default ~/.mindfullness-device),
// MINDFULLNESS_SERVER_PORT / MINDFULLNESS_BLOB_PORT, MINDFULLNESS_DEVICE_ACCOUNT.
using System.Reflection;
using System.Text;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Mindfullness.Server;
using Phone = AndroidStandIn.Device;

namespace Mindfullness.Device;

public static class Program
{
    static readonly Assembly App = typeof(mindfullness.Resource).Assembly;

    /// <summary>What the device shows; the app's own console output (its logs) goes to stderr.</summary>
    static TextWriter Out;

    public static void Main(string[] arguments)
    {
        var data = Environment.GetEnvironmentVariable("MINDFULLNESS_DATA_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".mindfullness-device");
        // The app keeps its caches in Documents (MyDocuments), which must exist: the phone's own.
        Directory.CreateDirectory(Path.Combine(data, "Documents"));
        Environment.SetEnvironmentVariable("HOME", data);
        Console.OutputEncoding = Encoding.UTF8;
        Out = Console.Out;
        Console.SetOut(Console.Error);

        Phone.ConnectNetwork();
        if (arguments.Contains("--no-backend"))
        {
            // The app still talks to this machine's ports, where nothing may answer.
            Environment.SetEnvironmentVariable("MINDFULLNESS_CDN_HOST", Cdn.ContainerUrl);
            Environment.SetEnvironmentVariable("MINDFULLNESS_API_HOST", LocalBackend.ApiUrl);
        }
        else LocalBackend.EnsureStarted();
        var types = App.GetTypes();
        Phone.Boot(types.FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null), dataDir: data);
        Phone.Launch(types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
        Settle();
        Out.WriteLine($"Device ready (data: {data}). Commands: screen, tap, type, item, check, pick, back, notifications, open, push, start, offline, online, wait, quit.");

        var crash = Phone.LastCrash;
        for (string line; (line = Console.ReadLine()) != null;)
        {
            var args = Split(line);
            if (args.Count == 0 || args[0].StartsWith('#')) continue;
            if (Console.IsInputRedirected) Out.WriteLine("> " + line.Trim());
            if (args[0] == "quit") break;
            try
            {
                Run(args, line);
            }
            catch (Exception e)
            {
                Out.WriteLine("error: " + (e is TargetInvocationException { InnerException: { } inner } ? inner.Message : e.Message));
            }
            if (Phone.LastCrash != crash) Out.WriteLine("crash: " + (crash = Phone.LastCrash).Message);
        }
        Environment.Exit(0);
    }

    static void Run(List<string> a, string line)
    {
        string Arg(int i) => a.Count > i ? a[i] : throw new ArgumentException($"{a[0]}: missing argument");
        int Number(int i) => int.TryParse(Arg(i), out var n) ? n : throw new ArgumentException($"{a[0]}: {a[i]} is not a number");
        switch (a[0])
        {
            case "screen":
                Out.Write(Phone.RunOnMain(Screen));
                return;
            case "tap":
                Do(() => { if (!Click(Find(Arg(1)))) Out.WriteLine($"(nothing happens on {a[1]})"); });
                return;
            case "type":
                var field = Phone.RunOnMain(() => Shown(Find(Arg(1))).OfType<EditText>().FirstOrDefault()) ?? throw new ArgumentException($"{a[1]} is not a text field");
                Phone.TypeText(field, line.Trim().Substring(4).Trim().Substring(a[1].Length).Trim().Trim('"'));
                return;
            case "item":
                Do(() =>
                {
                    var list = Find(Arg(1)) as ViewGroup ?? throw new ArgumentException($"{a[1]} is not a list");
                    var item = list.GetChildAt(Number(2)) ?? throw new ArgumentException($"{a[1]} has no item {a[2]}");
                    var inner = a.Count > 3 ? Shown(item).FirstOrDefault(v => IdName(v) == a[3] || v.GetType().Name == a[3]) ?? throw new ArgumentException($"item {a[2]} has no {a[3]}") : null;
                    if (!(inner != null ? Click(inner) : Tap(item))) Out.WriteLine("(nothing happens on the item)");
                });
                return;
            case "check":
                var box = Phone.RunOnMain(() => Find(Arg(1))) as CompoundButton ?? throw new ArgumentException($"{a[1]} is not a switch or check box");
                Phone.Check(box, !box.Checked);
                return;
            case "pick" when Phone.RunOnMain(() => Find(Arg(1))) is NumberPicker wheel:
                Do(() => wheel.Value = Number(2));
                return;
            case "pick":
                var spinner = Phone.RunOnMain(() => Find(Arg(1))) as AdapterView ?? throw new ArgumentException($"{a[1]} is not a drop-down or a wheel");
                Phone.SelectItem(spinner, Number(2));
                return;
            case "back":
                Do(() =>
                {
                    if (TopDialog() is { } dialog) dialog.Cancel();
                    else Phone.TopActivity?.OnBackPressed();
                });
                return;
            case "notifications":
                var shade = Phone.Notifications;
                for (var i = 0; i < shade.Count; i++)
                    Out.WriteLine($"{i + 1}. {shade[i].Title}: {shade[i].Text}" + (shade[i].Actions.Count > 0 ? $" [{string.Join("] [", shade[i].Actions)}]" : ""));
                if (shade.Count == 0) Out.WriteLine("(no notifications)");
                return;
            case "open":
                var n = Number(1);
                var shown = Phone.Notifications.ElementAtOrDefault(n - 1) ?? throw new ArgumentException($"no notification {n}");
                var button = string.Join(" ", a.Skip(2)).Trim('"');
                var action = button == "" ? -1 : shown.Actions.ToList().FindIndex(t => t.Equals(button, StringComparison.OrdinalIgnoreCase));
                Phone.OpenNotification(shown.Id, button == "" || action >= 0 ? action : throw new ArgumentException($"notification {n} has no action {button}"));
                Settle();
                return;
            case "pull":
                Phone.PullToRefresh(Phone.RunOnMain(() => Find(Arg(1))) as AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout ?? throw new ArgumentException($"{a[1]} can't be pulled to refresh"));
                return;
            case "push":
                var push = Pairs(a.Skip(1));
                push.Remove("title", out var title);
                push.Remove("body", out var body);
                Phone.Push(push, title, body);
                return;
            case "start":
                var name = Arg(1);
                var activity = App.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && (t.FullName == name || t.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                    ?? throw new ArgumentException($"no activity {name}");
                Phone.Launch(activity, Pairs(a.Skip(2)));
                Settle();
                return;
            case "link":
                var url = new Uri(Arg(1));
                var opens = App.GetTypes().FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(Android.Content.Intent.ActionView) && f.DataScheme == url.Scheme && f.DataHost == url.Host))
                    ?? throw new ArgumentException($"no activity opens {url}");
                Do(() => Phone.Application.StartActivity(new Android.Content.Intent(Phone.Application, opens).SetAction(Android.Content.Intent.ActionView)
                    .SetData(Android.Net.Uri.Parse(Arg(1))).SetFlags(Android.Content.ActivityFlags.NewTask)));
                Settle();
                return;
            case "offline":
            case "online":
                Phone.RunOnMain(() => Phone.Online = a[0] == "online");
                Phone.WaitIdle();
                return;
            case "wait":
                Thread.Sleep((int)(double.Parse(Arg(1), System.Globalization.CultureInfo.InvariantCulture) * 1000));
                Phone.WaitIdle();
                return;
            default:
                throw new ArgumentException($"unknown command {a[0]}");
        }
    }

    /// <summary>A user's action: on the main thread, then until the app is idle again.</summary>
    static void Do(Action action)
    {
        Phone.RunOnMain(action);
        Phone.WaitIdle();
    }

    /// <summary>Until the screen has not changed for 3.5 s (at most 20 s): what a user waits for
    /// after opening the app.</summary>
    static void Settle()
    {
        var (last, since, end) = (Phone.RunOnMain(Screen), DateTime.UtcNow, DateTime.UtcNow.AddSeconds(20));
        while (DateTime.UtcNow < end && DateTime.UtcNow - since < TimeSpan.FromSeconds(3.5))
        {
            Thread.Sleep(250);
            if (Phone.RunOnMain(Screen) is var now && now != last) (last, since) = (now, DateTime.UtcNow);
        }
    }

    /// <summary>A tap on a view that doesn't react goes to the nearest parent that does (a switch or check box reacts by toggling); a disabled view takes it and does nothing.</summary>
    static bool Click(View view) => view != null && view.Enabled && (view.PerformClick() || view is CompoundButton || Click(view.Parent as View));

    /// <summary>A tap lands on the innermost view that reacts to it.</summary>
    static bool Tap(View view) => view.Enabled && (
        view is ViewGroup g && Enumerable.Range(0, g.ChildCount).Select(g.GetChildAt).Any(c => c.Visibility == ViewStates.Visible && Tap(c)) || view.PerformClick());

    static Dialog TopDialog() => Phone.Dialogs.LastOrDefault(d => d.IsShowing && d.Context == Phone.TopActivity);

    /// <summary>Where taps land: the dialog over the activity, else the activity; then the snackbars.</summary>
    static IEnumerable<View> Roots()
    {
        var top = (Java.Lang.Object)TopDialog() ?? Phone.TopActivity;
        return new[] { Phone.ViewOf(top) }.Concat(Phone.Snackbars.Where(b => b.View.Context == Phone.TopActivity).Select(s => s.View)).Where(v => v != null);
    }

    /// <summary>A shown view by its id name, or by its text when quoted.</summary>
    static View Find(string target)
    {
        IEnumerable<View> shown = Roots().SelectMany(Shown);
        if (target.StartsWith('"') || !target.All(c => char.IsLetterOrDigit(c) || c == '_'))
        {
            var text = target.Trim('"');
            return shown.FirstOrDefault(v => (v as TextView)?.Text?.Equals(text, StringComparison.OrdinalIgnoreCase) == true)
                ?? shown.FirstOrDefault(v => (v as TextView)?.Text?.Contains(text, StringComparison.OrdinalIgnoreCase) == true)
                ?? shown.FirstOrDefault(v => (v as TextView)?.Hint?.Contains(text, StringComparison.OrdinalIgnoreCase) == true)
                ?? throw new ArgumentException($"no view with the text \"{text}\"");
        }
        return shown.FirstOrDefault(v => IdName(v) == target) ?? throw new ArgumentException($"no view {target} on the screen");
    }

    static IEnumerable<View> Shown(View view) =>
        view.Visibility != ViewStates.Visible ? Enumerable.Empty<View>()
        : new[] { view }.Concat(view is ViewGroup g ? Enumerable.Range(0, g.ChildCount).SelectMany(i => Shown(g.GetChildAt(i))) : Enumerable.Empty<View>());

    static string IdName(View view)
    {
        if (view.Id <= 0) return null;
        try { return view.Resources.GetResourceEntryName(view.Id); }
        catch (Exception) { return null; }
    }

    static string Screen()
    {
        var s = new StringBuilder();
        var activity = Phone.TopActivity;
        var dialog = TopDialog();
        s.AppendLine($"== {activity?.GetType().Name ?? "(no activity)"}{(dialog != null ? " > " + dialog.GetType().Name : "")}");
        if (activity != null) Describe(s, Phone.ViewOf((Java.Lang.Object)dialog ?? activity), 1);
        foreach (var bar in Phone.Snackbars.Where(b => b.View.Context == activity))
            s.AppendLine("snackbar: " + string.Join(" | ", Shown(bar.View).OfType<TextView>().Select(t => t is Button ? $"[{t.Text}]" : t.Text)));
        foreach (var toast in Phone.Toasts)
            s.AppendLine("toast: " + (toast.View as TextView)?.Text);
        return s.ToString();
    }

    /// <summary>One line per shown view; layouts without an id add no line of their own.</summary>
    static void Describe(StringBuilder s, View view, int depth, string prefix = "")
    {
        if (view.Visibility != ViewStates.Visible) return;
        var id = IdName(view);
        var line = view is ViewGroup && id == null && prefix == "" && view is not RecyclerView && view is not AdapterView ? null : prefix + view.GetType().Name;
        if (line != null)
        {
            if (id != null) line += " #" + id;
            if (view is TextView t)
                line += !string.IsNullOrEmpty(t.Text) ? $" \"{t.Text.ReplaceLineEndings(" / ")}\"" : !string.IsNullOrEmpty(t.Hint) ? $" hint \"{t.Hint}\"" : "";
            if (view is AdapterView a)
                line += a is AbsSpinner { Adapter: { } ad } && a.SelectedItemPosition >= 0 ? $" \"{ad.GetItem(a.SelectedItemPosition)}\" ({ad.Count} items)" : "";
            if (view is NumberPicker w) line += $" = {w.Value}";
            if (view is CompoundButton { Checked: true }) line += " checked";
            if (!view.Enabled) line += " disabled";
            s.AppendLine(new string(' ', depth * 2) + line);
        }
        if (view is not ViewGroup g) return;
        var depthBelow = line != null ? depth + 1 : depth;
        for (var i = 0; i < g.ChildCount; i++)
            Describe(s, g.GetChildAt(i), depthBelow, view is RecyclerView ? $"[{i}] " : "");
    }

    /// <summary>Words of a command line; "quoted text" is one word, quotes kept for tap's text.</summary>
    static List<string> Split(string line)
    {
        var words = new List<string>();
        var word = new StringBuilder();
        var quoted = false;
        foreach (var c in line.Trim() + " ")
        {
            if (c == '"') quoted = !quoted;
            if (char.IsWhiteSpace(c) && !quoted)
            {
                if (word.Length > 0) words.Add(word.ToString());
                word.Clear();
            }
            else word.Append(c);
        }
        return words;
    }

    static Dictionary<string, string> Pairs(IEnumerable<string> words) =>
        words.Select(w => w.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1].Trim('"') : "");
}

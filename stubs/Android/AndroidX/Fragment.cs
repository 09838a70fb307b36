// Stand-in for AndroidX Fragment, Activity (result API), Lifecycle and ViewPager2 (Xamarin.AndroidX.*): FragmentManager transactions move fragments through their lifecycle with the host activity and put their views into their containers; FragmentStateAdapter does the same for every page of a ViewPager2; launchers start intents or ask permissions and hand the answer to their callback.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using State = AndroidX.Lifecycle.Lifecycle.State;

namespace AndroidX.Lifecycle
{
    public class Lifecycle : Java.Lang.Object
    {
        internal Lifecycle() { }
        public enum State { Destroyed, Initialized, Created, Started, Resumed }
        public State CurrentState { get; internal set; } = State.Initialized;
    }
}

namespace AndroidX.Activity
{
    public class ComponentActivity : AndroidX.Core.App.ComponentActivity
    {
        public ComponentActivity() { }
        protected ComponentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public AndroidX.Lifecycle.Lifecycle Lifecycle { get; } = new AndroidX.Lifecycle.Lifecycle();
        internal override void MoveTo(State state) => Lifecycle.CurrentState = state;
        /// <summary>
        /// No state check is made here, so this can be called at any time; the real
        /// ComponentActivity throws an IllegalStateException when it registers once its lifecycle
        /// is at least Started.
        /// </summary>
        public ActivityResultLauncher RegisterForActivityResult(ActivityResultContract contract, IActivityResultCallback callback) => new Launcher(() => this, contract, callback);
    }
}

namespace AndroidX.Activity.Result
{
    public sealed class ActivityResult : Java.Lang.Object
    {
        public ActivityResult(int resultCode, Intent data) { ResultCode = resultCode; Data = data; }
        public int ResultCode { get; }
        public Intent Data { get; }
    }

    public interface IActivityResultCallback { void OnActivityResult(Java.Lang.Object result); }

    public abstract class ActivityResultLauncher : Java.Lang.Object
    {
        public abstract void Launch(Java.Lang.Object input);
    }

    /// <summary>Launches from the activity its owner is attached to at the time of the launch.</summary>
    internal sealed class Launcher : ActivityResultLauncher
    {
        readonly Func<Android.App.Activity> _host;
        readonly ActivityResultContract _contract;
        readonly IActivityResultCallback _callback;
        public Launcher(Func<Android.App.Activity> host, ActivityResultContract contract, IActivityResultCallback callback) { _host = host; _contract = contract; _callback = callback; }
        public override void Launch(Java.Lang.Object input) => _contract.Launch(_host() ?? throw new Java.Lang.IllegalStateException("Launcher's owner is not attached"), input, _callback);
    }
}

namespace AndroidX.Activity.Result.Contract
{
    public abstract class ActivityResultContract : Java.Lang.Object
    {
        internal abstract void Launch(Android.App.Activity host, Java.Lang.Object input, IActivityResultCallback callback);
    }

    public sealed class ActivityResultContracts : Java.Lang.Object
    {
        /// <summary>Input: the Intent; result: an ActivityResult.</summary>
        public sealed class StartActivityForResult : ActivityResultContract
        {
            internal override void Launch(Android.App.Activity host, Java.Lang.Object input, IActivityResultCallback callback) =>
                AndroidStandIn.ActivityManager.Start(host, (Intent)input, -1, (code, data) => callback.OnActivityResult(new ActivityResult((int)code, data)));
        }

        /// <summary>Input: the permission name; result: a Java.Lang.Boolean, granted or not.</summary>
        public sealed class RequestPermission : ActivityResultContract
        {
            internal override void Launch(Android.App.Activity host, Java.Lang.Object input, IActivityResultCallback callback) =>
                AndroidStandIn.Permissions.Ask((string)input, granted => callback.OnActivityResult((Java.Lang.Boolean)granted));
        }
    }
}

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : AndroidX.Activity.ComponentActivity
    {
        public FragmentActivity() { SupportFragmentManager = new FragmentManager(this); }
        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { SupportFragmentManager = new FragmentManager(this); }
        public FragmentManager SupportFragmentManager { get; }
        internal override void MoveTo(State state) { base.MoveTo(state); SupportFragmentManager.MoveAll(); }
    }

    public class Fragment : Java.Lang.Object
    {
        readonly int _layout;
        State _state = State.Initialized;

        public Fragment() { }
        public Fragment(int contentLayoutId) { _layout = contentLayoutId; }
        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        internal FragmentManager Manager { get; set; }
        internal ViewGroup Container { get; set; }
        internal int ContainerId { get; set; }
        public string Tag { get; internal set; }
        public FragmentActivity Activity => Manager?.Host;
        public Context Context => Activity;
        public Resources Resources => Context?.Resources ?? throw new Java.Lang.IllegalStateException($"Fragment {this} not attached to a context.");
        public View View { get; private set; }
        public bool IsAdded => Manager != null;
        public bool IsResumed => _state == State.Resumed;

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => _layout == 0 ? null : inflater.Inflate(_layout, container, false);
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }

        /// <summary>True once the user has refused the permission and it is still not granted.</summary>
        public bool ShouldShowRequestPermissionRationale(string permission) => AndroidStandIn.Permissions.Rationale(permission);
        /// <summary>
        /// No state check is made here either; the real Fragment throws an IllegalStateException
        /// when registration comes after its Created state.
        /// </summary>
        public ActivityResultLauncher RegisterForActivityResult(ActivityResultContract contract, IActivityResultCallback callback) => new Launcher(() => Activity, contract, callback);

        /// <summary>Steps through the lifecycle one state at a time, up (create, view, start, resume) or down (pause, stop, destroy view, destroy).</summary>
        internal void MoveTo(State target)
        {
            while (_state < target)
                switch (_state)
                {
                    case State.Initialized:
                        _state = State.Created;
                        OnCreate(null);
                        View = OnCreateView(Activity.LayoutInflater, Container, null);
                        if (View == null) break;
                        OnViewCreated(View, null);
                        Container?.AddView(View);
                        break;
                    case State.Created: _state = State.Started; OnStart(); break;
                    default: _state = State.Resumed; OnResume(); break;
                }
            while (_state > target && _state > State.Initialized)
                switch (_state)
                {
                    case State.Resumed: _state = State.Started; OnPause(); break;
                    case State.Started: _state = State.Created; OnStop(); break;
                    default:
                        _state = State.Destroyed;
                        if (View != null) { OnDestroyView(); (View.Parent as ViewGroup)?.RemoveView(View); View = null; }
                        OnDestroy();
                        break;
                }
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly List<Fragment> _fragments = new List<Fragment>();
        internal FragmentManager(FragmentActivity host) { Host = host; }
        internal FragmentActivity Host { get; }
        /// <summary>Fragments follow the host; while the host is in OnCreate they are created.</summary>
        State Target => Host.Lifecycle.CurrentState == State.Initialized ? State.Created : Host.Lifecycle.CurrentState;

        public IList<Fragment> Fragments => _fragments.ToList();
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public Fragment FindFragmentById(int id) => _fragments.LastOrDefault(f => f.ContainerId == id);
        public Fragment FindFragmentByTag(string tag) => _fragments.LastOrDefault(f => f.Tag == tag);

        internal void Add(Fragment fragment, int containerId, string tag)
        {
            var container = containerId == 0 ? null : Host.FindViewById(containerId) as ViewGroup
                ?? throw new Java.Lang.IllegalArgumentException($"No view found for id 0x{containerId:x} for fragment {fragment}");
            Attach(fragment, container, containerId, tag);
        }
        internal void Attach(Fragment fragment, ViewGroup container, int containerId, string tag)
        {
            if (fragment.Manager != null) throw new Java.Lang.IllegalStateException("Fragment already added: " + fragment);
            (fragment.Manager, fragment.Container, fragment.ContainerId, fragment.Tag) = (this, container, containerId, tag);
            _fragments.Add(fragment);
            fragment.MoveTo(Target);
        }
        internal void Remove(Fragment fragment)
        {
            if (!_fragments.Remove(fragment)) return;
            fragment.MoveTo(State.Destroyed);
            fragment.Manager = null;
        }
        internal void ReplaceIn(int containerId) { foreach (var f in _fragments.Where(f => f.ContainerId == containerId).ToList()) Remove(f); }
        internal void MoveAll() { foreach (var f in _fragments.ToList()) f.MoveTo(Target); }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager _manager;
        readonly List<Action> _ops = new List<Action>();
        bool _committed;
        internal FragmentTransaction(FragmentManager manager) { _manager = manager; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);
        public FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Op(() => _manager.Add(fragment, containerViewId, tag));
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Op(() => { _manager.ReplaceIn(containerViewId); _manager.Add(fragment, containerViewId, tag); });
        public FragmentTransaction Remove(Fragment fragment) => Op(() => _manager.Remove(fragment));
        FragmentTransaction Op(Action op) { _ops.Add(op); return this; }

        /// <summary>Runs on the main thread after the current work, as a phone's commit does.</summary>
        public int Commit() { Seal(); Looper.MainLooper.Post(Run); return -1; }
        /// <summary>
        /// This is the same as Commit in this stub. The real Commit throws once the host activity's
        /// state has been saved, and only this variant allows that.
        /// </summary>
        public int CommitAllowingStateLoss() => Commit();
        public void CommitNow() { Seal(); Run(); }
        public void CommitNowAllowingStateLoss() => CommitNow();
        void Seal() { if (_committed) throw new Java.Lang.IllegalStateException("commit already called"); _committed = true; }
        void Run() { foreach (var op in _ops) op(); }
    }
}

namespace AndroidX.ViewPager2.Adapter
{
    using Fragment = AndroidX.Fragment.App.Fragment;

    /// <summary>Each bound page gets a fresh container and the fragment CreateFragment gives for its position.</summary>
    public abstract class FragmentStateAdapter : RecyclerView.Widget.RecyclerView.Adapter
    {
        readonly FragmentManager _manager;
        readonly Dictionary<int, Fragment> _pages = new Dictionary<int, Fragment>();

        protected FragmentStateAdapter(FragmentActivity fragmentActivity) : this(fragmentActivity.SupportFragmentManager, fragmentActivity.Lifecycle) { }
        /// <summary>
        /// The lifecycle argument is ignored, unlike the real adapter, which observes it.
        /// </summary>
        protected FragmentStateAdapter(FragmentManager fragmentManager, AndroidX.Lifecycle.Lifecycle lifecycle) { _manager = fragmentManager; }

        public abstract Fragment CreateFragment(int position);

        public sealed override RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) =>
            new FragmentViewHolder(new FrameLayout(parent.Context) { Id = View.GenerateViewId(), LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) });

        public sealed override void OnBindViewHolder(RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
            // This stub builds a fresh fragment on every bind, and a rebind after
            // NotifyDataSetChanged removes the old one. The real adapter keeps the fragment it
            // already made for the same item id.
            if (_pages.TryGetValue(position, out var old)) _manager.Remove(old);
            var fragment = _pages[position] = CreateFragment(position);
            // Every page's fragment follows the host's state, so off-screen pages resume too. The
            // real adapter caps the pages that are not current at Started and resumes only the
            // current one.
            _manager.Attach(fragment, (ViewGroup)holder.ItemView, holder.ItemView.Id, "f" + position);
        }
    }

    public sealed class FragmentViewHolder : RecyclerView.Widget.RecyclerView.ViewHolder
    {
        internal FragmentViewHolder(FrameLayout container) : base(container) { }
    }
}

namespace AndroidX.ViewPager2.Widget
{
    /// <summary>Holds a RecyclerView that binds every page and shows the current one; CurrentItem changes raise OnPageSelected on the registered callbacks (the first page's once the pager is laid out).</summary>
    public sealed class ViewPager2 : ViewGroup
    {
        public const int ScrollStateIdle = 0, ScrollStateDragging = 1, ScrollStateSettling = 2;
        readonly RecyclerView.Widget.RecyclerView _list;
        readonly List<OnPageChangeCallback> _callbacks = new List<OnPageChangeCallback>();
        int _current;
        bool _laidOut;

        public ViewPager2(Context context) : this(context, null) { }
        public ViewPager2(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public ViewPager2(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            _list = new RecyclerView.Widget.RecyclerView(context) { LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent), Page = 0 };
            _list.SetLayoutManager(new RecyclerView.Widget.LinearLayoutManager(context, RecyclerView.Widget.LinearLayoutManager.Horizontal, false));
            AddView(_list);
        }

        public RecyclerView.Widget.RecyclerView.Adapter Adapter
        {
            get => _list.GetAdapter();
            set
            {
                (_current, _laidOut, _list.Page) = (0, false, 0);
                _list.SetAdapter(value);
                Post(() => { if (_laidOut || Adapter != value) return; _laidOut = true; if ((value?.ItemCount ?? 0) > 0) Selected(_current); });
            }
        }
        public int CurrentItem { get => _current; set => SetCurrentItem(value, true); }

        /// <summary>
        /// smoothScroll is ignored, and OnPageScrollStateChanged is never raised. The real
        /// ViewPager2 reports settling and then idle to its callbacks during a smooth scroll.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            var count = Adapter?.ItemCount ?? 0;
            if (count == 0) return;
            item = Math.Max(0, Math.Min(item, count - 1));
            if (item == _current) return;
            _current = item;
            _list.ShowPage(item);
            _list.ScrollToPosition(item);
            if (_laidOut) Selected(item);
        }
        void Selected(int position)
        {
            foreach (var c in _callbacks.ToArray()) c.OnPageSelected(position);
            foreach (var c in _callbacks.ToArray()) c.OnPageScrolled(position, 0, 0);
        }

        public void RegisterOnPageChangeCallback(OnPageChangeCallback callback) => _callbacks.Add(callback);
        public void UnregisterOnPageChangeCallback(OnPageChangeCallback callback) => _callbacks.Remove(callback);

        public abstract class OnPageChangeCallback : Java.Lang.Object
        {
            public virtual void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels) { }
            public virtual void OnPageSelected(int position) { }
            public virtual void OnPageScrollStateChanged(int state) { }
        }
    }
}

// Stand-in machinery behind StartService/StopService and SendBroadcast/RegisterReceiver: one instance per service type, its lifecycle run on the main thread; broadcasts delivered on the main thread by action to registered receivers, then to the app's manifest receivers ([BroadcastReceiver] with [IntentFilter]), a new instance each time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;

namespace AndroidStandIn
{
    internal static class Services
    {
        static readonly Dictionary<Type, Service> Running = new Dictionary<Type, Service>();
        static readonly List<(BroadcastReceiver Receiver, Context Context, IntentFilter Filter)> Receivers = new List<(BroadcastReceiver, Context, IntentFilter)>();
        static Type[] _appTypes = new Type[0];
        static int _assemblies, _startId;

        /// <summary>Creates the service once (OnCreate) and hands it each intent (OnStartCommand), on the main thread.</summary>
        public static ComponentName Start(Intent intent)
        {
            var type = intent.Target ?? throw new Java.Lang.IllegalArgumentException("Service Intent must be explicit: " + intent.Action);
            Looper.MainLooper.Post(() => Get(type).OnStartCommand(intent, 0, ++_startId));
            return new ComponentName(type);
        }

        /// <summary>Runs work on the service, creating it for the work and destroying it after when it was not running (as FCM does).</summary>
        public static void Run<T>(Type type, Action<T> work) where T : Service => Looper.MainLooper.Post(() =>
        {
            bool running;
            lock (Running) running = Running.ContainsKey(type);
            work((T)Get(type));
            if (!running) Stop(type);
        });

        public static bool Stop(Type type)
        {
            lock (Running) if (type == null || !Running.ContainsKey(type)) return false;
            Looper.MainLooper.Post(() =>
            {
                Service service;
                lock (Running) if (!Running.Remove(type, out service)) return;
                service.OnDestroy();
                if (service.ForegroundId is int id) NotificationManager.Instance.Cancel(id);
            });
            return true;
        }

        internal static Service Get(Type type)
        {
            Service service;
            lock (Running)
            {
                if (Running.TryGetValue(type, out service)) return service;
                Running[type] = service = (Service)Activator.CreateInstance(type, true);
            }
            service.OnCreate();
            return service;
        }

        public static Intent Register(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Receivers) Receivers.Add((receiver, context, filter));
            return null;
        }

        public static void Unregister(BroadcastReceiver receiver)
        {
            lock (Receivers) if (Receivers.RemoveAll(r => r.Receiver == receiver) == 0) throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
        }

        public static void Send(Intent intent) => Looper.MainLooper.Post(() =>
        {
            List<(BroadcastReceiver Receiver, Context Context, IntentFilter Filter)> targets;
            lock (Receivers) targets = Receivers.Where(r => r.Filter.HasAction(intent.Action)).GroupBy(r => r.Receiver).Select(g => g.First()).ToList();
            foreach (var t in targets)
            {
                lock (Receivers) if (!Receivers.Any(r => r.Receiver == t.Receiver)) continue;
                t.Receiver.OnReceive(t.Context, intent);
            }
            foreach (var type in Components<BroadcastReceiver, BroadcastReceiverAttribute>(intent.Action))
                if (type.GetConstructor(Type.EmptyTypes) != null) ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(Device.Application, intent);
        });

        /// <summary>The app's components of a kind that declare the attribute and an [IntentFilter] with the action: what its manifest would list.</summary>
        internal static IEnumerable<Type> Components<TBase, TAttribute>(string action) where TAttribute : Attribute =>
            AppTypes().Where(t => typeof(TBase).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<TAttribute>() != null
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));

        /// <summary>Types of the loaded assemblies that build on this stand-in.</summary>
        static Type[] AppTypes()
        {
            lock (Receivers)
            {
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                if (assemblies.Length == _assemblies) return _appTypes;
                _assemblies = assemblies.Length;
                var mine = typeof(Services).Assembly.GetName().Name;
                return _appTypes = assemblies.Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == mine))
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } }).ToArray();
            }
        }
    }
}

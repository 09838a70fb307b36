// Stand-in machinery behind CheckSelfPermission and RequestPermissions: install-time permissions are granted, the others when the device's user allows them.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace AndroidStandIn
{
    internal static class Permissions
    {
        static readonly HashSet<string> Granted = new HashSet<string> { Android.Manifest.Permission.Internet, Android.Manifest.Permission.AccessNetworkState };
        static readonly HashSet<string> Refused = new HashSet<string>();

        public static Permission Check(string permission) { lock (Granted) return Granted.Contains(permission) ? Permission.Granted : Permission.Denied; }
        public static bool Rationale(string permission) { lock (Granted) return Refused.Contains(permission) && !Granted.Contains(permission); }
        /// <summary>The user resets the permission in the system settings: not granted, asked as the first time.</summary>
        public static void Reset(string permission) { lock (Granted) { Granted.Remove(permission); Refused.Remove(permission); } }

        /// <summary>The answer to one runtime permission request, on the main thread.</summary>
        public static void Ask(string permission, System.Action<bool> answer) => Looper.MainLooper.Post(() =>
        {
            lock (Granted) if (Device.AllowPermissions) Granted.Add(permission);
            answer(Check(permission) == Permission.Granted);
        });

        public static void Request(Activity activity, string[] permissions, int requestCode) => Looper.MainLooper.Post(() =>
        {
            var results = permissions.Select(p =>
            {
                lock (Granted) if (Device.AllowPermissions) Granted.Add(p); else Refused.Add(p);
                return Check(p);
            }).ToArray();
            activity.OnRequestPermissionsResult(requestCode, permissions, results);
        });
    }
}

/*
 * Wraps Android runtime permission checks and requests for an activity, and holds static callbacks
 * that other code can raise when a permission result comes in. Each request sends one or more
 * manifest permissions with its own power-of-two request code, so the activity's result handling
 * can tell the requests apart. The check methods return true when the permission is not yet
 * granted, which means a request is still needed.
 */
using System;
using Android.Content.PM;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using App.Background.Work.Views;

namespace App.Background.Work.Helpers
{
    public class PermissionHelper
    {
        /// <summary>
        /// One static delegate for each permission kind is shared across the whole app. Assigning
        /// it replaces any earlier handler, and it stays set until cleared.
        /// </summary>
        public static Action<Permission> CameraPermissionChanged { get; set; }

        /// <summary>
        /// Request codes are distinct powers of two from 2 to 128, so each result can be matched to
        /// the request that produced it.
        /// </summary>
        public const int CameraRequest = 2;

        public static Action<Permission> LibraryPermissionChanged { get; set; }

        public const int LibraryRequest = 4;

        public static Action<Permission[]> LocationPermissionChanged { get; set; }

        public const int LocationRequest = 8;

        public static Action<Permission> InternetPermissionChanged { get; set; }

        public const int InternetRequest = 16;

        public static Action<Permission> AccessNetwrokStatePermissionChanged { get; set; }
        
        public const int AccessNetwrokState = 32;

        public const int WriteExternalStorage = 64;

        public const int ReadExternalStorage = 128;

        /// <summary>
        /// Does nothing when no handler is set, because of the null-conditional invoke.
        /// </summary>
        public static void TriggerInternetPermissionChanged(Permission pm)
        {
            InternetPermissionChanged?.Invoke(pm);
        }

        public static void TriggerLibraryPermissionChanged(Permission pm)
        {
            LibraryPermissionChanged?.Invoke(pm);
        }

        /// <summary>
        /// The sense is inverted: true means the permission is not granted.
        /// </summary>
        public static bool CheckInternetPermission(BaseActivity ctx)
        {
            return ContextCompat.CheckSelfPermission(ctx, Android.Manifest.Permission.Internet) !=
                   Permission.Granted;
        }

        public static bool CheckAccessNetworkStatePermission(BaseActivity ctx)
        {
            return ContextCompat.CheckSelfPermission(ctx, Android.Manifest.Permission.AccessNetworkState) !=
                   Permission.Granted;
        }

        public static bool CheckLibraryPermission(BaseActivity ctx)
        {
            return ContextCompat.CheckSelfPermission(ctx, Android.Manifest.Permission.ReadExternalStorage) !=
                   Permission.Granted;
        }

        public static bool CheckWritepermission(BaseActivity ctx)
        {
            return ContextCompat.CheckSelfPermission(ctx, Android.Manifest.Permission.WriteExternalStorage) !=
                   Permission.Granted;
        }

        /// <summary>
        /// The call returns before the user answers; the outcome arrives later in the activity's
        /// OnRequestPermissionsResult with this requestCode.
        /// </summary>
        public static void RequestPermission(BaseActivity ctx, string permission, int requestCode)
        {
            ActivityCompat.RequestPermissions(ctx, new string[] {permission}, requestCode);
        }

        public static void RequestPermission(BaseActivity ctx, string[] permission, int requestCode)
        {
            ActivityCompat.RequestPermissions(ctx, permission, requestCode);
        }

        public static void RequestCamerPermission(BaseActivity ctx)
        {
            RequestPermission(ctx, Android.Manifest.Permission.Camera, CameraRequest);
        }



        public static void RequestLibraryPermission(BaseActivity ctx)
        {
            // Read and write storage are requested together under one code, so the result carries
            // two grant entries in this order.
            RequestPermission(ctx,
                new[] {Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage}
                , LibraryRequest);
        }

        public static void RequestWritePermission(BaseActivity ctx)
        {
            // The WriteExternalStorage constant (64) serves as the request code, which is distinct
            // from LibraryRequest even though both ask for write access.
            RequestPermission(ctx, Android.Manifest.Permission.WriteExternalStorage, WriteExternalStorage);
        }

        public static void RequestInternetPermission(BaseActivity ctx)
        {
            RequestPermission(ctx, Android.Manifest.Permission.Internet, InternetRequest);
        }

        public static void RequestAccessNetworkStatePermission(BaseActivity ctx)
        {
            RequestPermission(ctx, Android.Manifest.Permission.AccessNetworkState, AccessNetwrokState);
        }
    }
}

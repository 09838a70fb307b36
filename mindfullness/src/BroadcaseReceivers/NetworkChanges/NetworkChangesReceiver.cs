/*
 * Reports whether the device has a usable internet connection, either on demand or when the system
 * announces a connectivity or Wi-Fi state change. The static check can be called directly. Once
 * the receiver is registered, it runs the same check on each matching broadcast and passes the
 * result to its event subscribers.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using App.Helpers.Worker.DownloadQueue;

namespace mindfullness.src.BroadcaseReceivers.NetworkChanges {
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new[] { "android.net.conn.CONNECTIVITY_CHANGE", "android.net.wifi.WIFI_STATE_CHANGED" })]
    public class NetworkChangesReceiver : BroadcastReceiver {

        public event InternetConnectionStateChanged NetworkChanged;

        public NetworkChangesReceiver() {

        }

        // Status is computed only when someone is subscribed; subscribers get Connected or
        // NoInternet.
        public override void OnReceive(Android.Content.Context context, Intent intent) {
            if (NetworkChanged != null) {
                var status = GetConnectivityStatus(context);
                NetworkChanged(status ? InternetConnectionStatus.Connected : InternetConnectionStatus.NoInternet);
            }
        }

        // Returns true only when an active network exists and, from Android 6.0 on, that network
        // advertises the internet capability.
        public static bool GetConnectivityStatus(Android.Content.Context context) {
            try {
                ConnectivityManager cm = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
                bool isConnected = false;

                if (Build.VERSION.SdkInt >= BuildVersionCodes.M) {
                    isConnected = cm.ActiveNetwork != null;
                    
                    if (isConnected) {
                        var caps = cm.GetNetworkCapabilities(cm.ActiveNetwork);
                        if (caps.HasCapability(NetCapability.Internet)) {
                            isConnected = true;
                        } else {
                            isConnected = false;
                        }
                    }

                } else {
                    // Older releases fall back to the connected flag of ActiveNetworkInfo.
                    if (cm.ActiveNetworkInfo == null || !cm.ActiveNetworkInfo.IsConnected) {
                        isConnected = false;
                    } else {
                        isConnected = true;
                    }
                }

                return isConnected;
            } catch {
                return false;
            }
        }
    }

}

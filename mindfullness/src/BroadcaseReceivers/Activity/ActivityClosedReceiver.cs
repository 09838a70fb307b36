/*
 * Relays a private broadcast to in-process listeners: when an intent with the filtered action
 * arrives, subscribers get its activityName and actionName string extras.
 */
using Android.App;
using Android.Content;
using Android.Runtime;

namespace mindfullness.src.BroadcaseReceivers.Activity
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new string[] { "com.full.mind.mindfullness.ActivityClosedBroadcast" })]
    public class ActivityClosedReceiver : BroadcastReceiver
    {
        public event ClosedActivity ActivitClosedEvent;

        public delegate void ClosedActivity(string closedActivity, string action);

        public override void OnReceive(Context context, Android.Content.Intent intent)
        {
            // With no subscriber the broadcast is dropped, and missing extras arrive as null.
            if (ActivitClosedEvent != null)
            {
                ActivitClosedEvent.Invoke(intent.GetStringExtra("activityName"), intent.GetStringExtra("actionName"));
            }
        }
    }
}

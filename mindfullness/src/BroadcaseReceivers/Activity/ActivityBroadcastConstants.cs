/*
 * Holds the string keys and action values that activity broadcasts use to name an activity and
 * report field changes.
 */
namespace mindfullness.src.BroadcaseReceivers.Activity {

    public class ActivityBroadcastConstants {
        public const string ActivityNameIntentExtra = "activityName";
        public const string ActionNameIntentExtra = "actionName";

        public const string FieldAddedAction = "fieldadded";
        public const string FieldRemovedAction = "fieldremoved";
    }

}

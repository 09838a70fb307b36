/*
 * Reads an organisation from the global settings store, shows whether the user is connected to it
 * and lets them join or leave. OnCreate closes at once when no organisation can be read. Otherwise
 * it asks the server for the user's current organisation and compares the ids. Join and Leave send
 * the change; on success Changed records it, flips the buttons and shows a message. OnDestroy
 * turns the last recorded change into the broadcast.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using App.Background.Work.Helpers;
using App.Helpers.Objects.Organization;
using App.Helpers.Portals;
using App.Helpers.Settings;
using mindfullness.src.Activity.Base;
using mindfullness.src.BroadcaseReceivers.Activity;
using mindfullness.src.Helpers;
using mindfullness.src.Services;
using Newtonsoft.Json;

namespace mindfullness.src.Activity.Org
{
    /// <summary>
    /// Joining or leaving the organisation in the store's "userorganization" (a link or the
    /// profile puts it there; "userorganizationinheritbenefits" = "1" joins with the organisation's
    /// subscription). A member of it may leave, anyone else may join. Once closed after a change,
    /// it broadcasts ActivityClosed with the change, so the profile reloads its organisation.
    /// </summary>
    [Android.App.Activity(Label = "JoinOrganizationActivity")]
    public class JoinOrganizationActivity : DalvetraBaseActivity
    {
        private Organization _organization;
        /// <summary>
        /// Null until a join or leave succeeds and then holds the latest change, so joining and
        /// then leaving broadcasts the removal.
        /// </summary>
        private string _change;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.join_organization);
            Initialize();
            var store = GlobalSettings.Instance.Store;
            // A missing key or a non-string value becomes "", which deserializes to null and
            // closes the screen.
            _organization = JsonConvert.DeserializeObject<Organization>(store.TryGetValue(GlobalSettings.Organization, out var org) ? org as string ?? "" : "");
            if (_organization == null)
            {
                Finish();
                return;
            }
            FindViewById<TextView>(Resource.Id.organizationName).Text = _organization.Name;
            FindViewById<Button>(Resource.Id.btnJoinOrganization).Click += (sender, e) => Join();
            FindViewById<Button>(Resource.Id.btnLeaveOrganization).Click += (sender, e) => Leave();
            // The user counts as a member when the connected organisation has the same Id; a
            // failed request shows the non-member state with Join offered.
            OrganizationPortal.GetOrganizationByConnection(connected => RunOnUiThreadSafe(() => ShowMembership(connected?.Id == _organization.Id)),
                this, (code, message) => RunOnUiThreadSafe(() => ShowMembership(false)));
        }

        protected void ShowMembership(bool member)
        {
            FindViewById<TextView>(Resource.Id.organizationStatus).SetText(member ? Resource.String.org_member : Resource.String.org_not_member);
            FindViewById<Button>(Resource.Id.btnJoinOrganization).Visibility = member ? ViewStates.Gone : ViewStates.Visible;
            FindViewById<Button>(Resource.Id.btnLeaveOrganization).Visibility = member ? ViewStates.Visible : ViewStates.Gone;
        }

        protected void Join()
        {
            // Only the exact string "1" turns InheritBenefits on; a missing key or any other value
            // sends false.
            var benefits = GlobalSettings.Instance.Store.TryGetValue(GlobalSettings.OrganizationBenefits, out var b) && (b as string) == "1";
            var connection = new OrganizationConnection { OrganizationId = _organization.Id, UserId = LocalUser.Get(this).Id, InheritBenefits = benefits };
            OrganizationPortal.SaveOrganizationConnection(() => RunOnUiThreadSafe(() => Changed(ActivityBroadcastConstants.FieldAddedAction, Resource.String.org_joined)),
                connection, this, (code, message) => RunOnUiThreadSafe(() => SnackBarMessages.ShowServerError(this)));
        }

        protected void Leave()
        {
            // The call carries no organisation id; it disables the user's current connection.
            OrganizationPortal.DisableOrganizationConnection(() => RunOnUiThreadSafe(() => Changed(ActivityBroadcastConstants.FieldRemovedAction, Resource.String.org_left)),
                this, (code, message) => RunOnUiThreadSafe(() => SnackBarMessages.ShowServerError(this)));
        }

        private void Changed(string change, int message)
        {
            _change = change;
            // The buttons follow the change directly, without asking the server again.
            ShowMembership(change == ActivityBroadcastConstants.FieldAddedAction);
            SnackBarMessages.ShowMessage(this, Resources.GetString(message));
        }

        protected override void OnDestroy()
        {
            // Nothing is broadcast when nothing changed; otherwise the activity name and the last
            // change travel as extras.
            if (_change != null)
            {
                var closed = new Intent(MediaServiceConstants.ActivityClosedBroadcast);
                closed.PutExtra(ActivityBroadcastConstants.ActivityNameIntentExtra, nameof(JoinOrganizationActivity));
                closed.PutExtra(ActivityBroadcastConstants.ActionNameIntentExtra, _change);
                SendBroadcast(closed);
            }
            base.OnDestroy();
        }
    }
}

using Android.Content;
using Android.OS;
using App.Helpers.Objects.Organization;
using App.Helpers.Portals;
using App.Helpers.Settings;
using mindfullness.src.Activity.Base;
using Newtonsoft.Json;

namespace mindfullness.src.Activity.Org
{
    /// <summary>
    /// The profile's "my group": opens GroupMembersActivity for the organisation in the store's
    /// "userorganization", with the id and the number of subscriptions it bought as the extras
    /// GroupMembersActivity reads, then closes.
    /// </summary>
    [Android.App.Activity(Label = "MyGroupActivity")]
    public class MyGroupActivity : DalvetraBaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // An empty screen with the loading overlay while the count is asked.
            SetContentView(Resource.Layout.my_group);
            Initialize();
            var organization = JsonConvert.DeserializeObject<Organization>(GlobalSettings.Instance.Store[GlobalSettings.Organization] as string);
            OrganizationPortal.GetAvailableSubscriptions(count => RunOnUiThreadSafe(() =>
            {
                StartActivity(new Intent(this, typeof(GroupMembersActivity))
                    .PutExtra(GlobalSettings.OrganizationId, organization.Id)
                    .PutExtra(GlobalSettings.AvailableSubscriptions, count));
                Finish();
            }), this, organization.Id);
        }
    }
}

/*
 * Lists an organization's members and lets the user grant or revoke each member's subscription
 * benefit with a per-row switch, limited to a cap passed in the launching intent. OnCreate reads
 * the organization id and that cap, shows a counter, and starts an asynchronous member fetch. The
 * result is keyed by a bool. A true entry builds the list with switch handling. A false entry
 * hides the subscription card and moves the list under the teams header. Each toggle calls the
 * portal, updates the shared _members flags only on success, and disables or re-enables the
 * switches around the cap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using App.Helpers.Entities;
using App.Helpers.Objects.Organization;
using App.Helpers.Portals;
using AndroidX.AppCompat.Widget;
using App.Background.Work.Views.Base;
using App.Background.Work.Views.Controls.List;
using mindfullness.src.Activity.Base;
using mindfullness.src.Adapters.Organization;
using mindfullness.src.Controls;
using mindfullness.src.Dialogs;
using mindfullness.src.Helpers;
using Object = Java.Lang.Object;

namespace mindfullness.src.Activity.Org;

[Activity(Label = "GroupMembersActivity")]
public class GroupMembersActivity: DalvetraMenuActivity
{
    /// <summary>
    /// Recreated on every BuildList call; ChangeSwitcherAvailability and the cap checks act on
    /// whichever adapter was built last.
    /// </summary>
    private MembersAdapter _userAdapter;
    
    /// <summary>
    /// Null until the portal callback fills it through TryGetValue's out parameter;
    /// SetAvailableSubscriptions counts null as zero.
    /// </summary>
    private List<OrganizationMember> _members;

    /// <summary>
    /// Cap on members with InheritBenefits, read from the intent with a default of 0.
    /// </summary>
    private int _availableSubscriptions;
    
    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        SetContentView(Resource.Layout.Organization_get_users);
        SetProperBackgroundForTextFields(true, new [] { Resource.Id.teams_holder, Resource.Id.available_subscription_holder });
        TextBackgroundHelper.SetTintForIcon(FindViewById<ImageView>(Resource.Id.ImageButton_for_chose_date_org_in), this);
        var organizationId = Intent.GetLongExtra("OrganizationId", 0);
        _availableSubscriptions = Intent.GetIntExtra("AvailableSubscriptions", 0);
        // Runs before any members arrive, so with 5 available the label first reads 0/5.
        SetAvailableSubscriptions();
        Initialize(true);
        RetrieveUsers(organizationId);
    }

    private void SetAvailableSubscriptions()
    {
        // Numerator of the counter: members currently holding the benefit.
        var inherited = _members == null
            ? 0
            : _members.Where(m => m.InheritBenefits)
                .Count();

        FindViewById<TextView>(Resource.Id.availableSubscriptions).Text = $"Доступні підписки {inherited}/{_availableSubscriptions}";
    }
    
    private void RetrieveUsers(long organizationId)
    {
        OrganizationPortal.GetOrganizationMembers(members =>
        {
            // The portal callback is not assumed to be on the UI thread, and every view change
            // below needs it.
            RunOnUiThreadSafe(() =>
            {
                // The return keeps the false entry from being read when a true entry exists.
                if (members.TryGetValue(true, out _members))
                {
                    BuildList(true);
                    return;
                }

                if (members.TryGetValue(false, out _members))
                {
                    var card = FindViewById<RoundedRelativeLayout>(Resource.Id.available_subscription_holder); 
                    var teamsTitle = FindViewById<RoundedRelativeLayout>(Resource.Id.teams_holder);
                    var usersHolker = (View)FindViewById<EndlessList>(Resource.Id.users_holder);
                    
                    // Invisible still takes layout space, so the list is re-anchored below the
                    // teams header rather than left under the empty card.
                    card.Visibility = ViewStates.Invisible;
                    
                    var existingLayoutParams = usersHolker.LayoutParameters as
                        RelativeLayout.LayoutParams;
                    existingLayoutParams.AddRule(LayoutRules.Below, teamsTitle.Id);
                    // Reassigning the modified parameters makes the view lay itself out again with
                    // the new rule.
                    usersHolker.LayoutParameters = existingLayoutParams;
                    BuildList(false);
                }
            });
        }, this, organizationId);
    }

    private void BuildList(bool hasSubscriptionsBenefit)
    {
        _userAdapter = new MembersAdapter(_members, this, hasSubscriptionsBenefit);
        if (hasSubscriptionsBenefit)
        {
            // Removing before adding keeps at most one handler attached. On a fresh adapter the
            // removal does nothing.
            _userAdapter.SwitchStateChanged -= UserAdapter_SwitchStateChanged;
            _userAdapter.SwitchStateChanged += UserAdapter_SwitchStateChanged;
        }

        var view = GetViewByIdAndType<EndlessList>(Resource.Id.users_holder, RootView);
        var decoration = new AllInOffsetDecoration((int)Resources.GetDimension(Resource.Dimension.organization_item_offset));
        // Prevents stacked offsets when BuildList runs again on the same list view.
        if (view.ItemDecorationCount == 0)
        {
            view.AddItemDecoration(decoration);
        }

        var layoutManager =
            new AndroidX.RecyclerView.Widget.GridLayoutManager(this, 1);
        view.SetLayoutManager(layoutManager);
        
        view.RefreshData(_userAdapter, _members.Count);
        if (hasSubscriptionsBenefit)
        {
            SetAvailableSubscriptions();
            // With 3 subscriptions and 3 members already holding one, the switches start disabled.
            if (_members.Where(m => m.InheritBenefits).Count() >= _availableSubscriptions)
            {
                _userAdapter.DisableSwitcher();
            }
        }
    }

    /// <summary>
    /// e.Item2 is the new switch state. sender is the switch view, whose Tag holds the member's
    /// LinkId as a long; Item1 is not read here.
    /// </summary>
    private void UserAdapter_SwitchStateChanged(object sender, (int, bool) e)
    {
        if (e.Item2)
        {
            // on
            OrganizationPortal.AddSubscriptionToUser((messageId) =>
            {
                RunOnUiThreadSafe(() =>
                {
                    // The local flag changes only after the server accepts, so the counter shows
                    // confirmed grants.
                    _members
                        .Find(m => m.LinkId == (long)((View)sender).Tag)
                        .InheritBenefits = true;
                    SetAvailableSubscriptions();

                    // With 2 available, the second successful grant makes the count 2, and 2 >= 2
                    // disables the switches.
                    if (_members.Where(m => m.InheritBenefits).Count() >= _availableSubscriptions)
                    {
                        ChangeSwitcherAvailability(false);
                    }
                });
            }, this, (long)((View)sender).Tag, (code, str) =>
            {
                RunOnUiThreadSafe(() =>
                {
                    // Conflict means no subscriptions remain, and a dialog asks the user to take
                    // one from another member. Other error codes show nothing.
                    if (code == HttpStatusCode.Conflict)
                    {
                        GeneralDialog.CreateInfoDialog(this, "Недостатньо підписок", "Ваші підписки закінчились, заберіть підписку у іншого користувача, щоб додати іншому.", () =>
                        {

                        }).Show();
                    }
                });
            });
            
            return;
        }

        if (!e.Item2)
        {
            OrganizationPortal.RemoveSubscriptionFromUser((messageId) =>
            {
                RunOnUiThreadSafe(() =>
                {
                    // Checked before the flag is cleared: equality means the switches were
                    // disabled, and this removal frees one. 2/2 re-enables the switches, then the
                    // counter becomes 1/2.
                    if (_members.Where(m => m.InheritBenefits).Count() == _availableSubscriptions)
                    {
                        ChangeSwitcherAvailability(true);
                    }
                    
                    _members
                        .Find(m => m.LinkId == (long)((View)sender).Tag)
                        .InheritBenefits = false;
                    SetAvailableSubscriptions();
                });
            }, this, (long)((View)sender).Tag);
            
            return;
        }
    }

    private void ChangeSwitcherAvailability(bool enable)
    {
        // Only members without the benefit are touched, so switches that are on stay usable for
        // revoking.
        if (enable)
            _userAdapter.EnableSwitcher();
        else
            _userAdapter.DisableSwitcher();
    }
}

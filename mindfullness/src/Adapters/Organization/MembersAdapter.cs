using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using App.Background.Work.Views.Base;
using App.Background.Work.Views.Controls;
using App.Helpers.Objects.Organization;

namespace mindfullness.src.Adapters.Organization
{
    /// <summary>
    /// Members of an organisation: name, email and, when the organisation shares subscriptions,
    /// a switch that grants or takes back a member's subscription. A switch change raises
    /// SwitchStateChanged with the switch as sender (its Tag holds the member's LinkId) and
    /// (position, new state).
    /// </summary>
    public class MembersAdapter : RecyclerView.Adapter
    {
        private readonly List<OrganizationMember> _members;
        private readonly LogicActivity _activity;
        private readonly bool _hasSubscriptionsBenefit;
        private bool _switchesDisabled;

        public MembersAdapter(List<OrganizationMember> members, LogicActivity activity, bool hasSubscriptionsBenefit)
        {
            _members = members;
            _activity = activity;
            _hasSubscriptionsBenefit = hasSubscriptionsBenefit;
            ViewHolders = new MenueItemViewHolder[members.Count];
        }

        public event EventHandler<(int, bool)> SwitchStateChanged;

        /// <summary>
        /// The bound rows, by member position.
        /// </summary>
        public MenueItemViewHolder[] ViewHolders { get; }

        public override int ItemCount => _members.Count;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) =>
            new MenueItemViewHolder(_activity.LayoutInflater.Inflate(Resource.Layout.member_item, parent, false));

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var member = _members[position];
            var row = holder as MenueItemViewHolder;
            ViewHolders[position] = row;
            row.Container.FindViewById<TextView>(Resource.Id.member_name).Text = member.Name;
            row.Container.FindViewById<TextView>(Resource.Id.member_email).Text = member.Email;
            var memberSwitch = row.Container.FindViewById<SwitchCompat>(Resource.Id.switch_country);
            memberSwitch.Visibility = _hasSubscriptionsBenefit ? ViewStates.Visible : ViewStates.Gone;
            memberSwitch.CheckedChange -= Switch_CheckedChange;
            memberSwitch.Checked = member.InheritBenefits;
            memberSwitch.Enabled = member.InheritBenefits || !_switchesDisabled;
            memberSwitch.Tag = member.LinkId;
            memberSwitch.CheckedChange += Switch_CheckedChange;
        }

        /// <summary>
        /// Locks the switches of members without a subscription: none is left to grant. A row
        /// bound later keeps the lock.
        /// </summary>
        public void DisableSwitcher() => LockSwitches(true);

        /// <summary>
        /// Unlocks them: a subscription is free to grant again.
        /// </summary>
        public void EnableSwitcher() => LockSwitches(false);

        private void LockSwitches(bool locked)
        {
            _switchesDisabled = locked;
            for (var i = 0; i < ViewHolders.Length; i++)
                if (ViewHolders[i] != null && !_members[i].InheritBenefits)
                    ViewHolders[i].Container.FindViewById<SwitchCompat>(Resource.Id.switch_country).Enabled = !locked;
        }

        private void Switch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            var linkId = (long)((View)sender).Tag;
            SwitchStateChanged?.Invoke(sender, (_members.FindIndex(m => m.LinkId == linkId), e.IsChecked));
        }
    }
}

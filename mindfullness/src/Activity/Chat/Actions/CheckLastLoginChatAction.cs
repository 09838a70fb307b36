/*
 * Chooses the next chat step from the stored last login date and from whether the local user has a
 * PublicSex value. A user without it goes to NeverLoggedInNext, and a user whose stored date is
 * today goes to TodayNext. Every other case goes to NotTodayNext. Failures are reported through
 * OnError and leave NextAction unchanged.
 */
using System;
using App.Background.Work.Helpers;
using App.Helpers.Objects;
using App.Helpers.Portals;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;
using mindfullness.src.Activity.Base;
using mindfullness.src.Helpers;
using Xamarin.Essentials;

namespace mindfullness.src.Activity.Chat.Actions
{
	public class CheckLastLoginChatAction:IChatAction
	{
		private CheckLoginDate Model { get; set; }

		private DalvetraBaseActivity Control { get; set; }


		public CheckLastLoginChatAction (DalvetraBaseActivity cntrl, BaseChatAction actionModel)
		{
			Model = actionModel as CheckLoginDate;
			Control = cntrl;
		}

		#region IChatAction

		public int Order => Model.Order;

		public int NextAction { get;set; }

		#endregion

		#region IAsyncChatAction

		public event ErrorOccured OnError;

		public void Execute (IChatContext chatContext)
		{
			try {
				DateTime lastLogin;

				// A missing or unparsable date is treated as DateTime.MinValue, and its key is
				// removed from preferences.
				if(!DateTime.TryParse(PreferencesHelper.GetValue(this.Control, "LstLogInDate"), out lastLogin)) {
					lastLogin = DateTime.MinValue;
					PreferencesHelper.RemoveValue(this.Control, "LstLogInDate");
				}

				if((LocalUser.Get(this.Control) as LoggedInUser).PublicSex!=null && lastLogin > DateTime.MinValue) {
					// Dates are compared as local calendar days, so a login at 23:59 yesterday
					// gives NotTodayNext.
					if(lastLogin.Date == DateTime.Now.Date) {
						this.NextAction = Model.TodayNext;
					} else {
						this.NextAction = Model.NotTodayNext;
					}
				} else if((LocalUser.Get(this.Control) as LoggedInUser).PublicSex!=null && lastLogin==DateTime.MinValue) {
					this.NextAction = Model.NotTodayNext;
				} else if((LocalUser.Get(this.Control) as LoggedInUser).PublicSex==null) {
					this.NextAction = Model.NeverLoggedInNext;
				}
					
			} catch(Exception e) {
				OnError?.Invoke(e, this);
			}
		}


		#endregion
	}
}

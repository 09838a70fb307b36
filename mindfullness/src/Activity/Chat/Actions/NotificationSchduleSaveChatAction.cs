/*
 * Saves a reminder schedule to the server after telling the user about it. The message is chosen
 * through ActionSay using the stored UserSex. The frequency comes from the chat context properties
 * and the reminder time from preferences. They are packed into a NotificationSchedule and sent
 * through NotoficationSchedulePortal. Success clears the two schedule preferences and raises
 * ActionExecuted with the model's NextItem; a portal error code or any exception raised here goes
 * to OnError.
 */
using System;
using System.Collections.Generic;
using App.Background.Work.Helpers;
using App.Helpers.Objects;
using App.Helpers.Portals;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;
using App.Helpers.SharedLogic.Chat.Objects.Base;

namespace mindfullness.src.Activity.Chat.Actions
{
	public class NotificationSchduleSaveChatAction: IChatAction, IAsyncChatAction
	{
		private ServerSaveChatAction Model { get; set; }

		private mindfullness.src.Activity.Base.DalvetraBaseActivity Controller { get; set; }

		public NotificationSchduleSaveChatAction (BaseChatAction baseChatAction, mindfullness.src.Activity.Base.DalvetraBaseActivity controller)
		{
			this.Model = baseChatAction as ServerSaveChatAction;
			this.Controller = controller;
		}

		#region IChatAction

		public int Order => this.Model.Order;

		public int NextAction { get => this.Model.NextItem;
			set => this.Model.NextItem = value; }

		#endregion

		#region IAsyncChatAction implementation

		public event ExecutionFinished ActionExecuted;
		public event ErrorOccured OnError;

		public void Execute (IChatContext chatContext)
		{
			try {
				var userSex = PreferencesHelper.GetValue (this.Controller, "UserSex");
				Dictionary<string, string> props = new Dictionary<string, string> ();

				props.Add ("{UserSex}", userSex);

				ActionSay.Say (chatContext, this.Model.MessageFemale, this.Model.MessageMale, this.Model.Name, props);

				var nsData = new NotificationSchedule ();
				var frequency = "";

				// A missing frequency leaves an empty string, which Int32.Parse rejects, so the
				// failure reaches OnError.
				if (chatContext.Properties.ContainsKey ("ScheduleFrequency")) {
					frequency = chatContext.Properties ["ScheduleFrequency"];
				}

				// The time is stored as hours and minutes separated by a colon, so "07:30" gives
				// Time = 7 * 60 + 30 = 450 minutes.
				var timeToRemind = PreferencesHelper.GetValue (this.Controller, "ScheduleTimeToRemind").Split(":", StringSplitOptions.None);

				var hours = Int32.Parse (timeToRemind [0]);
				var minutes = Int32.Parse (timeToRemind [1]);

				nsData.Cadence = Int32.Parse (frequency);
				nsData.Time = hours * 60 + minutes;
				// The local time zone id is sent along with the minute count, because Time holds a
				// local clock time.
				nsData.TimeZoneId = TimeZoneInfo.Local.Id;
				nsData.Active = true;

				NotoficationSchedulePortal.SaveNotificationSchedulle (nsData, () => {
					PreferencesHelper.RemoveValue (this.Controller, "ScheduleFrequency");
					PreferencesHelper.RemoveValue (this.Controller, "ScheduleTimeToRemind");

					ActionExecuted?.Invoke(this.Model.NextItem, this);
				}, null, (code, result) => {
					OnError?.Invoke(new Exception("NotoficationSchedulePortal.SaveNotificationSchedulle Error code "+code.ToString()), this);
				});
			} catch (Exception e) {
				OnError?.Invoke (e, this);
			}
		}

		#endregion
	}
}

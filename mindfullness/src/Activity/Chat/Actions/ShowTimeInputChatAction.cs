/*
 * Shows a time picker together with the model's buttons. Each button is wrapped in
 * CreateSignleButtonActionChatAction and passed to RenderTimeInputAction, and any exception goes
 * to OnError.
 */
using System;
using System.Collections.Generic;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Chat.Actions.ButtonAction;

namespace mindfullness.src.Activity.Chat.Actions
{
	public class ShowTimeInputChatAction:IChatAction, IUserChatAction
	{
		private ShowTimeInputActionType Model { get; set; }

		private DalvetraBaseActivity Controller { get; set; }

		public ShowTimeInputChatAction(BaseChatAction actionModel, DalvetraBaseActivity controller) {
			this.Model = actionModel as ShowTimeInputActionType;
			this.Controller = controller;
		}

		/// <summary>
		/// The getter always returns -1, whatever was last set; the setter only changes the model's
		/// NextItem.
		/// </summary>
		public int NextAction {
			get => -1;
			set => this.Model.NextItem = value;
		}

		public int Order => this.Model.Order;

		public event ErrorOccured OnError;

		public void Execute (IChatContext chatContext)
		{
			try {
				var l = new List<IAppChatAction> ();

				// The buttons are shown together with the time picker.
				foreach (var b in this.Model.Buttons) {
					l.Add (new CreateSignleButtonActionChatAction (b, this.Controller));
				}

				chatContext.RenderTimeInputAction (l);
			} catch (Exception e) {
				OnError?.Invoke (e, this);
			}
		}
	}
}

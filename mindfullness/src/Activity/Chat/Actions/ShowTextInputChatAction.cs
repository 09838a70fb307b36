/*
 * Shows a text input in the chat with one button action for each button in the model. Any
 * exception during setup or rendering goes to OnError instead of being thrown.
 */
using System;
using System.Collections.Generic;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Chat.Actions.ButtonAction;

namespace mindfullness.src.Activity.Chat.Actions
{
	public class ShowTextInputChatAction:IChatAction, IUserChatAction
	{
		private ShowTextInputActionType Model { get; set; }

		private DalvetraBaseActivity Controller { get; set; }

		public ShowTextInputChatAction(BaseChatAction actionModel, DalvetraBaseActivity controller) {
			// A model of another type casts to null. Order then throws, and Execute reports the
			// failure through OnError.
			this.Model = actionModel as ShowTextInputActionType;
			this.Controller = controller;
		}

		#region IChatAction

		/// <summary>
		/// The getter returns -1 so the flow waits here; the actual next step comes from the
		/// buttons the user taps.
		/// </summary>
		public int NextAction {
			get => -1;
			set => this.Model.NextItem = value;
		}

		public int Order => this.Model.Order;

		#endregion

		#region IAsyncChatAction

		public event ErrorOccured OnError;

		public void Execute (IChatContext chatContext)
		{
			try {
				var l = new List<IAppChatAction> ();

				foreach (var b in this.Model.Buttons) {
					// Each button is wrapped with the same controller, in model order.
					l.Add (new CreateSignleButtonActionChatAction (b, this.Controller));
				}

				chatContext.RenderTextInputAction (l);
			} catch (Exception e) {
				OnError?.Invoke (e, this);
			}
		}


		#endregion
	}
}

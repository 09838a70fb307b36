/*
 * Pushes a say button action into the chat as a message, after an optional condition check through
 * ConditionCommand. Placeholders in the text are filled from the chat input and from the shared
 * properties. The sender name then decides which side the message is shown on.
 */
using System;
using System.Collections.Generic;
using App.Helpers.Objects.ExecutionInterfaces;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Chat.Actions.Base;

namespace mindfullness.src.Activity.Chat.Actions.ButtonAction
{
	public class SayActionCommand:IExecutableResult
	{
		SayAction Action { get; set; }

		IChatContext Chat { get; set; }

		private IDictionary<string, string> Properties { get; set; }

		private DalvetraBaseActivity Controller { get; set; }

		public SayActionCommand(DalvetraBaseActivity controller, SayAction action, IChatContext chatContext, IDictionary<string, string> props) {
			Controller = controller;
			Action = action;
			Chat = chatContext;
			Properties = props;
		}

		#region IExecutableResult implementation

		public bool Execute ()
		{
			// A failing condition returns false and shows nothing, whatever StayAtAction says.
			if (Action.Condition != null) {
				var command = new ConditionCommand (Controller, Action, Chat, Properties);
				if (command.Execute ()) {
					PushMessage (Action, Chat);

					return Action.StayAtAction;
				}

				return false;
				
			} else {
				PushMessage (Action, Chat);

				return Action.StayAtAction;
			}
		}

		#endregion

		protected void PushMessage(SayAction a, IChatContext chatContext) {
			// Each known placeholder is filled in, and the text is pushed once.
			var text = a.Text;
			if (a.Text.Contains ("{") && a.Text.Contains ("}")) {
				if (a.Text.Contains ("{inputvalue}", StringComparison.CurrentCultureIgnoreCase)) {
					var input = chatContext.GetInputResult ();

					// A space is added after each comma of the input, so "a,b" becomes "a, b".
					text = text.Replace ("{inputvalue}", input.Replace (",", ", "));
				}

				if (a.Text.Contains ("{UserSelectedMood}", StringComparison.CurrentCultureIgnoreCase)) {
					// This key is filled by SaveActionCommand, for example with the mood saved by
					// the emotion buttons. When the key is absent, the placeholder becomes empty
					// text.
					var moodInput = this.Properties.ContainsKey ("{UserSelectedMood}") ? this.Properties ["{UserSelectedMood}"] : string.Empty;

					text = text.Replace ("{UserSelectedMood}", moodInput);
				}
			}
			PushMessagePrivate (a, chatContext, text);

		}

		private void PushMessagePrivate(SayAction a, IChatContext chatContext, string text) {
			// Only the sender "Ви" is pushed on the right side; every other name is pushed on the
			// left.
			if (a.Name.Equals ("Ви", StringComparison.CurrentCultureIgnoreCase)) {
				chatContext.PushRightMessage (text, a.Name);
			} else {
				chatContext.PushLeftMessage (text, a.Name);
			}
		}
	}
}

using System;
using System.Collections.Generic;
using App.Helpers.Objects.ExecutionInterfaces;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Chat.Actions.Base;

namespace mindfullness.src.Activity.Chat.Actions.ButtonAction
{
	/// <summary>
	/// Pushes a chat message when its condition holds; the return value tells the caller whether to
	/// stay on the current action.
	/// </summary>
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
			if (Action.Condition != null) {
				var command = new ConditionCommand (Controller, Action, Chat, Properties);
				if (command.Execute ()) {
					PushMessage (Action, Chat);

					return Action.StayAtAction;
				}

				// A failed condition sends nothing and never stays.
				return false;
				
			} else {
				PushMessage (Action, Chat);

				return Action.StayAtAction;
			}
		}

		#endregion

		protected void PushMessage(SayAction a, IChatContext chatContext) {
			// Text with braces but neither known placeholder is not pushed at all.
			if (a.Text.Contains ("{") && a.Text.Contains ("}")) {
				if (a.Text.Contains ("{inputvalue}", StringComparison.CurrentCultureIgnoreCase)) {
					var input = chatContext.GetInputResult ();

					// Adds a space after each comma of a list input, so "a,b" becomes "a, b".
					var text1 = a.Text.Replace ("{inputvalue}", input.Replace (",", ", "));

					PushMessagePrivate (a, chatContext, text1);
				}

				// If both placeholders appear, two messages are pushed, each with only one
				// placeholder filled in.
				if (a.Text.Contains ("{UserSelectedMood}", StringComparison.CurrentCultureIgnoreCase)) {
					var moodInput = this.Properties.ContainsKey ("{UserSelectedMood}") ? this.Properties ["{UserSelectedMood}"] : string.Empty;

					var text2 = a.Text.Replace ("{UserSelectedMood}", moodInput);

					PushMessagePrivate (a, chatContext, text2);
					return;
				}
			}
			else
			{
				PushMessagePrivate (a, chatContext, a.Text);
			}

		}

		private void PushMessagePrivate(SayAction a, IChatContext chatContext, string text) {
			// Messages from "Ви" appear on the right as the user's own; all others appear on the
			// left.
			if (a.Name.Equals ("Ви", StringComparison.CurrentCultureIgnoreCase)) {
				chatContext.PushRightMessage (text, a.Name);
			} else {
				chatContext.PushLeftMessage (text, a.Name);
			}
		}
	}
}

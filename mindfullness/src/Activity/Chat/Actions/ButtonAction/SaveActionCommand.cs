/*
 * Runs a save button action. If the action carries a condition, ConditionCommand checks it first.
 * On success, or when there is no condition, a value is written both to preferences and to the
 * shared properties dictionary that later actions read. Execute returns the action's StayAtAction
 * flag whether or not anything was saved.
 */
using System;
using System.Collections.Generic;
using App.Background.Work.Helpers;
using App.Helpers.Objects.ExecutionInterfaces;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Chat.Actions.Base;

namespace mindfullness.src.Activity.Chat.Actions.ButtonAction
{
	public class SaveActionCommand:IExecutableResult
	{
		private SaveAction Action { get; set; }

		private IDictionary<string, string> Properties { get; set; }

		private IChatContext Chat { get; set; }

		private DalvetraBaseActivity Controller { get; set; }

		public SaveActionCommand(DalvetraBaseActivity controller, SaveAction action, IChatContext chat, IDictionary<string, string> props) {
			Action = action;
			Properties = props;
			Chat = chat;
			Controller = controller;
		}

		#region IExecutableResult implementation

		public bool Execute ()
		{
			if (Action.Condition != null) {
				var command = new ConditionCommand (Controller, Action, Chat, Properties);

				if (command.Execute ()) {
					SaveProperty (Action, Properties);
				}
			} else {
				SaveProperty (Action, Properties);
			}

			return Action.StayAtAction;
		}

		#endregion

		protected void SaveProperty(SaveAction a, IDictionary<string, string> props) {
			// A value with braces is a placeholder. Only "{inputvalue}" is handled, which stores
			// the chat's current input; any other braced value saves nothing.
			if (a.SavePropertyValue.Contains ("{") && a.SavePropertyValue.Contains ("}")) {
				if (a.SavePropertyValue.Equals ("{inputvalue}", StringComparison.CurrentCultureIgnoreCase)) {
					var input = Chat.GetInputResult ();
					PreferencesHelper.SaveValue (Controller, a.SavePropertyKey, input);
					// The key is removed before Add because Dictionary.Add throws on an existing
					// key, so the newest value replaces the old one.
					if (props.ContainsKey (a.SavePropertyKey)) {
						props.Remove (a.SavePropertyKey);
					}
					props.Add (a.SavePropertyKey, input);
				}
			} else {
				PreferencesHelper.SaveValue (Controller, a.SavePropertyKey, a.SavePropertyValue);
				if (props.ContainsKey (a.SavePropertyKey)) {
					props.Remove (a.SavePropertyKey);
				}
				props.Add (a.SavePropertyKey, a.SavePropertyValue);
			}
		}
	}
}

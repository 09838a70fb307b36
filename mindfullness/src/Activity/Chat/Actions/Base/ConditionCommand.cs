/*
 * Evaluates a button action's condition and reports whether it holds, so that SaveActionCommand
 * and SayActionCommand run their action only on true. The condition type decides where the actual
 * value comes from. "input" reads the chat's current input result, and "saved" reads a stored
 * preference. Both then go through PerformComparison, and any other type yields false.
 */
using System;
using System.Collections.Generic;
using App.Background.Work.Helpers;
using App.Helpers.Objects.ExecutionInterfaces;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;
using mindfullness.src.Activity.Base;

namespace mindfullness.src.Activity.Chat.Actions.Base
{
	public class ConditionCommand:IExecutableResult
	{
		private IButtonAction Action { get; set; }

		private IDictionary<string, string> Properties { get; set; }

		private IChatContext Chat { get; set; }

		private DalvetraBaseActivity Controller { get; set; }

		public ConditionCommand(DalvetraBaseActivity controller, IButtonAction action, IChatContext chat, IDictionary<string, string> props) {
			Controller = controller;
			Action = action;
			Properties = props;
			Chat = chat;
		}

		#region IExecutableResult implementation

		public bool Execute ()
		{
			return ExecuteCondition (Action, Properties);
		}

		#endregion

		protected bool ExecuteCondition(IButtonAction a, IDictionary<string, string> props) {
			if(a.Condition.Type.Equals("input", StringComparison.CurrentCultureIgnoreCase)) {
				var inputValue = Chat.GetInputResult ();

				return PerformComparison (a.Condition.Value, inputValue);
			} else if(a.Condition.Type.Equals("saved", StringComparison.CurrentCultureIgnoreCase)) {
				// The condition is cast to SavedPropertyCondition to get its key, so a "saved"
				// condition of another class throws here.
				var valFromStorage = PreferencesHelper.GetValue (Controller, (this.Action.Condition as SavedPropertyCondition).SavePropertyKey);
				var valueToCompare = this.Action.Condition.Value;

				return PerformComparison (valueToCompare, valFromStorage);
			}

			return false;
		}

		/// <summary>
		/// Only the expected values "null" and "!null" are recognised; any other expected value
		/// gives false. Blank text and the literal "[]" both count as null, so "!null" against "a"
		/// gives true and "null" against "[]" gives true. An empty expected value throws on the
		/// first-character check.
		/// </summary>
		protected bool PerformComparison(string value, string actual) {
			if (value [0] == '!') {
				if (value.Equals ("!null") && !string.IsNullOrWhiteSpace (actual) && !actual.Equals ("[]", StringComparison.CurrentCultureIgnoreCase)) {
					return true;
				}
			} else {
				if (value.Equals ("null")) {
					if (string.IsNullOrWhiteSpace (actual) || actual.Equals ("[]", StringComparison.CurrentCultureIgnoreCase)) {
						return true;
					}
				}
			}

			return false;
		}
	}
}

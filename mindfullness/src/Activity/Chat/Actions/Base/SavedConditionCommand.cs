/*
 * Checks a saved-preference condition by comparing the stored value for the condition's key with
 * its expected value, ignoring case under the current culture.
 */
using System;
using App.Background.Work.Helpers;
using App.Helpers.Objects.ExecutionInterfaces;
using App.Helpers.SharedLogic.Chat.Objects;
using mindfullness.src.Activity.Base;

namespace mindfullness.src.Activity.Chat.Actions.Base
{
	public class SavedConditionCommand:IExecutableResult
	{
		private SavedPropertyCondition Condition { get; set; }

		private DalvetraBaseActivity Controller { get; set; }

		public SavedConditionCommand(DalvetraBaseActivity controller, SavedPropertyCondition spv) {
			Condition = spv;
			Controller = controller;
		}

		protected bool ExecuteCondition() {
			var storageValue = PreferencesHelper.GetValue (Controller, Condition.SavePropertyKey);
			// A leading '!' negates the test. Replace strips every '!', so "!yes" is true whenever
			// the stored value is not "yes". An empty expected value throws here.
			if (Condition.Value [0] == '!') {
				var value2Test = Condition.Value.Replace ("!", string.Empty);
				return !storageValue.Equals (value2Test, StringComparison.CurrentCultureIgnoreCase);
			} else {
				return storageValue.Equals (Condition.Value, StringComparison.CurrentCultureIgnoreCase);
			}
		}

		#region IExecutableResult implementation

		public bool Execute ()
		{
			return ExecuteCondition ();
		}

		#endregion
	}
}

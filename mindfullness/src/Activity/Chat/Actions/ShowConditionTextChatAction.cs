/*
 * Shows text messages whose saved-preference conditions all hold. Execute walks every conditional
 * entry of the model. For each eligible entry it says the entry's text, with the user's stored sex
 * and name available as placeholders, so several entries can be shown in one run.
 */
using System;
using System.Collections.Generic;
using App.Background.Work.Helpers;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;
using App.Helpers.SharedLogic.Chat.Objects.Base;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Chat.Actions.Base;

namespace mindfullness.src.Activity.Chat.Actions
{
	public class ShowConditionTextChatAction:PushTextAppChatAction
	{
		private ConditionTextActionType Model { get; set; }

		private DalvetraBaseActivity Controller { get; set; }

		public ShowConditionTextChatAction(DalvetraBaseActivity cntrl, BaseChatAction actionModel, int sex):base(actionModel, sex) {
			Model = actionModel as ConditionTextActionType;
			Controller = cntrl;
		}

		/// <summary>
		/// The base class's Execute is replaced, not called.
		/// </summary>
		public override void Execute (IChatContext chatContext)
		{
			BuildConditions (chatContext);
		}

		protected void BuildConditions(IChatContext chatContext) {
			foreach (var c in Model.Conditions) {
				AssembleTextShowConditions (c, chatContext);
			}
		}

		protected void AssembleTextShowConditions(ConditionalAction ca, IChatContext chatContext) {
			bool eligible = true;

			// Conditions of type "savedvalue" are combined with AND, and other types are ignored,
			// so an entry with no such conditions is always shown. Once one check fails, && skips
			// the remaining checks.
			foreach (var c in ca.Condition) {
				if (c.Type.Equals ("savedvalue", StringComparison.CurrentCultureIgnoreCase)) {
					var saved = new SavedConditionCommand (Controller, c as SavedPropertyCondition);
					eligible = eligible && saved.Execute();
				}
			}

			if (eligible) {
				Dictionary<string, string> props = new Dictionary<string, string> ();
				var usrSex = PreferencesHelper.GetValue(this.Controller, "UserSex");
				if(!string.IsNullOrWhiteSpace(usrSex)) {
					props.Add ("{UserSex}", usrSex);
				}

				var name = PreferencesHelper.GetValue(this.Controller, "UserInputName");
				if(!string.IsNullOrWhiteSpace(name)) {
					props.Add ("{UserInputName}", name);
				}


				// The same text is passed for both the female and the male variant.
				ActionSay.Say (chatContext, ca.Say.Text, ca.Say.Text, ca.Say.Name, props);
			}
		}
	}
}

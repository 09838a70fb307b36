/*
 * A chat script step that branches on a saved preference. The constructor presets NextAction to
 * NegativeNext, and Execute reads the value stored under ActionKeyToCheck and switches to
 * PositiveNext when that value has non-blank text.
 */
using System;
using App.Background.Work.Helpers;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;
using mindfullness.src.Activity.Base;

namespace mindfullness.src.Activity.Chat.Actions
{
    /// <summary>
    /// Goes on to PositiveNext when the stored value under the step's key is set, else to
    /// NegativeNext.
    /// </summary>
    public class CheckStoredValueChatAction : IChatAction
    {
        private CheckStoredActionType Model { get; set; }

        private DalvetraBaseActivity Controller { get; set; }

        public CheckStoredValueChatAction(BaseChatAction actionModel, DalvetraBaseActivity controller)
        {
            // The model must be a CheckStoredActionType; any other type makes this null, and the
            // next line throws.
            Model = actionModel as CheckStoredActionType;
            Controller = controller;
            // If Execute fails, the step is left on the negative branch.
            NextAction = Model.NegativeNext;
        }

        public int Order => Model.Order;

        public int NextAction { get; set; }

        public event ErrorOccured OnError;

        public void Execute(IChatContext chatContext)
        {
            try
            {
                var stored = PreferencesHelper.GetValue(Controller, Model.ActionKeyToCheck);
                // For example, a stored "yes" leads to PositiveNext, while a missing, empty or " "
                // value leads to NegativeNext.
                NextAction = string.IsNullOrWhiteSpace(stored) ? Model.NegativeNext : Model.PositiveNext;
            }
            catch (Exception e)
            {
                // The error goes to OnError instead of being thrown; with no subscriber it is
                // dropped.
                OnError?.Invoke(e, this);
            }
        }
    }
}

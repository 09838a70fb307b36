using System;
using System.Collections.Generic;
using System.Linq;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Chat.Actions.ButtonAction;

namespace mindfullness.src.Activity.Chat.Actions
{
    /// <summary>
    /// Shows the step's answer buttons; the chat waits here until one is tapped.
    /// </summary>
    public class ShowButtonsChatAction : IChatAction, IUserChatAction
    {
        private ShowButtonsActionType Model { get; set; }

        private DalvetraBaseActivity Controller { get; set; }

        public ShowButtonsChatAction(BaseChatAction actionModel, DalvetraBaseActivity controller)
        {
            Model = actionModel as ShowButtonsActionType;
            Controller = controller;
        }

        /// <summary>-1 keeps the flow on this step; the tapped button gives the next one.</summary>
        public int NextAction { get => -1; set => Model.NextItem = value; }

        public int Order => Model.Order;

        public event ErrorOccured OnError;

        public void Execute(IChatContext chatContext)
        {
            try
            {
                List<IAppChatAction> buttons = Model.Buttons.Select(b => (IAppChatAction)new CreateSignleButtonActionChatAction(b, Controller)).ToList();
                chatContext.RenderNextActions(buttons, Model.SkipAnimation);
            }
            catch (Exception e)
            {
                OnError?.Invoke(e, this);
            }
        }
    }
}

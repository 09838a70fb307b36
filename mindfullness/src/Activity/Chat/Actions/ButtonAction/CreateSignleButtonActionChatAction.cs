using System;
using System.Collections.Generic;
using App.Helpers.Objects.ExecutionInterfaces;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;
using mindfullness.src.Activity.Base;

namespace mindfullness.src.Activity.Chat.Actions.ButtonAction
{
    /// <summary>
    /// One answer button: a tap runs its actions in order (say, save, save for this chat, go to a
    /// screen, score a survey answer) and moves to the button's next step, unless an action asks
    /// to stay.
    /// </summary>
    public class CreateSignleButtonActionChatAction : IAppChatAction
    {
        protected DalvetraChatButton Button { get; set; }
        protected DalvetraBaseActivity Controller { get; set; }

        public CreateSignleButtonActionChatAction(DalvetraChatButton button, DalvetraBaseActivity controller)
        {
            Button = button;
            Controller = controller;
            NextAction = button.NextAction;
        }

        public string UserFacingName => Button.UserFacingName;

        /// <summary>A button is no step of the script, so no step leads to it.</summary>
        public int Order => -1;

        public int NextAction { get; set; }

        public event ErrorOccured OnError;

        public void Execute(IChatContext chatContext)
        {
            try
            {
                var stay = false;
                foreach (var action in Button.Action ?? new List<IButtonAction>())
                {
                    var command = GetCommand(action, chatContext);
                    if (command != null && command.Execute())
                        stay = true;
                }
                NextAction = stay ? -1 : Button.NextAction;
            }
            catch (Exception e)
            {
                OnError?.Invoke(e, this);
            }
        }

        protected IExecutableResult GetCommand(IButtonAction action, IChatContext chatContext)
        {
            switch (action)
            {
                case SayAction say:
                    return new SayActionCommand(Controller, say, chatContext, chatContext.Properties);
                case SaveAction save:
                    return new SaveActionCommand(Controller, save, chatContext, chatContext.Properties);
                case SaveTmpAction saveTmp:
                    return new SaveToLocalPropertiesCommand(saveTmp, chatContext);
                case GoToAppAction goTo:
                    return new GoToScreenAction(goTo, Controller, chatContext, chatContext.Properties);
                case ProcessSurveyAnswer answer:
                    return new ProcessSurveyCalculationCommand(answer, chatContext, chatContext.Properties);
                default:
                    return null;
            }
        }
    }
}

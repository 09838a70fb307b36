/*
 * Runs the base text step, then asks SurveyPortal for the questionnaires and builds their buttons
 * on the UI thread. Each pair gives one button: its second item is the title, echoed as the
 * guest's message, and its first item is the id stored as text under SurveyId, which the
 * preparation and processing steps later parse as a long. Every button leads to this step's own
 * next item. Failures of the request or of building the buttons go through the base class's
 * RaiseError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Helpers.Portals;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Dialog;
using App.Helpers.SharedLogic.Chat.Objects;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Chat.Actions.ButtonAction;

namespace mindfullness.src.Activity.Chat.Actions
{
    /// <summary>
    /// Says its text and offers the server's questionnaires as buttons; the picked one is kept
    /// under "SurveyId" for the next steps.
    /// </summary>
    public class SurveyChatAction : PushTextAppChatAction, IAsyncChatAction, IUserChatAction
    {
        public const string SurveyIdKey = "SurveyId";

        private DalvetraBaseActivity Controller { get; set; }

        /// <summary>
        /// The sex is read from the stored preferences once, when the step is built.
        /// </summary>
        public SurveyChatAction(BaseChatAction actionModel, DalvetraBaseActivity controller) : base(actionModel, StoredSex(controller))
        {
            Controller = controller;
        }

        public event ExecutionFinished ActionExecuted;

        public override void Execute(IChatContext chatContext)
        {
            base.Execute(chatContext);
            SurveyPortal.List(surveys => Controller.ExecuteOnUIThread(() =>
            {
                try
                {
                    var buttons = surveys.Select(s => (IAppChatAction)new CreateSignleButtonActionChatAction(new DalvetraChatButton
                    {
                        UserFacingName = s.Item2,
                        NextAction = TextModel.NextItem,
                        Action = new List<IButtonAction>
                        {
                            new SayAction { Name = StringConstants.Guest, Text = s.Item2 },
                            new SaveTmpAction { SavePropertyKey = SurveyIdKey, SavePropertyValue = s.Item1.ToString() }
                        }
                    }, Controller)).ToList();
                    // false lets the buttons appear with their animation.
                    chatContext.RenderNextActions(buttons, false);
                    // The chat waits for a tap, so no step follows from here.
                    ActionExecuted?.Invoke(-1, this);
                }
                catch (Exception e)
                {
                    RaiseError(e);
                }
            }), Controller, (code, res) => RaiseError(new Exception("SurveyPortal.List Error code " + code)));
        }
    }
}

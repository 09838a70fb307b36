/*
 * Reads the questionnaire id stored by the survey step, fetches that questionnaire and, on the UI
 * thread, appends it to the chat's script before anything else happens. Only after the append
 * finishes is the first question's step stored, the old answers dropped, the text said and the
 * buttons rendered, so a tap can never lead to a step that does not exist yet.
 * SurveyDetailsChatAction reads the stored step to jump into the questions. Errors before the
 * request, inside the callback and from the portal all end in OnError.
 */
using System;
using System.Linq;
using App.Helpers.Portals;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;
using App.Helpers.SharedLogic.Chat.Objects.Base;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Chat.Actions.ButtonAction;

namespace mindfullness.src.Activity.Chat.Actions
{
    /// <summary>
    /// Loads the picked questionnaire and adds its questions to the script (each question at its
    /// id plus the questionnaire's priority), keeps where the first question is under
    /// "SurveyFirstStep", drops earlier answers, then says its text and shows its buttons.
    /// </summary>
    public class SurveyDetailsPreparationChatAction : IChatAction, IAsyncChatAction, IUserChatAction
    {
        public const string SurveyFirstStepKey = "SurveyFirstStep";

        private SurveyDetailsActionType Model { get; set; }

        private DalvetraBaseActivity Controller { get; set; }

        public SurveyDetailsPreparationChatAction(BaseChatAction actionModel, DalvetraBaseActivity controller)
        {
            Model = actionModel as SurveyDetailsActionType;
            Controller = controller;
        }

        public int Order => Model.Order;

        public int NextAction { get => Model.NextItem; set => Model.NextItem = value; }

        public event ExecutionFinished ActionExecuted;
        public event ErrorOccured OnError;

        public void Execute(IChatContext chatContext)
        {
            try
            {
                // A missing or non-numeric SurveyId throws here, so no request is sent and the
                // outer catch reports it.
                var surveyId = long.Parse(chatContext.Properties[SurveyChatAction.SurveyIdKey]);
                SurveyPortal.Details(survey => Controller.ExecuteOnUIThread(async () =>
                {
                    try
                    {
                        // Awaited so the question steps exist before the first step is stored and
                        // the buttons are shown.
                        await chatContext.AppendChatActions(survey);
                        // Question ids are shifted by the priority, e.g. first question id 3 and
                        // priority 100 give step "103". A questionnaire without questions makes
                        // First throw, which goes to OnError.
                        chatContext.Properties[SurveyFirstStepKey] = (survey.Questions.First().Id + survey.Priority).ToString();
                        // Answers of an earlier run are dropped so this run starts with none.
                        chatContext.Properties.Remove("SurveyAnswers");

                        ActionSay.Say(chatContext, Model.MessageFemale, Model.MessageMale, Model.Name,
                            PushTextAppChatAction.SayOptions(chatContext, PushTextAppChatAction.StoredSex(Controller)));
                        chatContext.RenderNextActions(Model.Buttons.Select(b => (IAppChatAction)new CreateSignleButtonActionChatAction(b, Controller)).ToList(), Model.SkipAnimation);
                        // -1 because the chat waits for a button tap.
                        ActionExecuted?.Invoke(-1, this);
                    }
                    catch (Exception e)
                    {
                        OnError?.Invoke(e, this);
                    }
                }), Controller, surveyId, (code, res) => OnError?.Invoke(new Exception("SurveyPortal.Details Error code " + code), this));
            }
            catch (Exception e)
            {
                OnError?.Invoke(e, this);
            }
        }
    }
}

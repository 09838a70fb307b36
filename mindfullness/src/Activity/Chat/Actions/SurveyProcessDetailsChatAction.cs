/*
 * Reads the questionnaire id and the collected answers from the chat's properties, sends them with
 * SurveyPortal.Process, and on the UI thread pushes the questionnaire's name with one line per
 * scored area before going on to the step's next action. Parsing happens before the request, so
 * bad or missing values stop it and are reported through RaiseError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Helpers.Portals;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Dialog;
using App.Helpers.SharedLogic.Chat.Objects;
using mindfullness.src.Activity.Base;
using Newtonsoft.Json;

namespace mindfullness.src.Activity.Chat.Actions
{
    /// <summary>
    /// Says its text, sends the collected answers (question id to score) of the picked
    /// questionnaire to the server and says the score of each area it sends back.
    /// </summary>
    public class SurveyProcessDetailsChatAction : PushTextAppChatAction, IAsyncChatAction
    {
        private DalvetraBaseActivity Controller { get; set; }

        public SurveyProcessDetailsChatAction(BaseChatAction actionModel, DalvetraBaseActivity controller) : base(actionModel, StoredSex(controller))
        {
            Controller = controller;
        }

        public event ExecutionFinished ActionExecuted;

        public override void Execute(IChatContext chatContext)
        {
            base.Execute(chatContext);
            try
            {
                var surveyId = long.Parse(chatContext.Properties[SurveyChatAction.SurveyIdKey]);
                // The answers are JSON mapping question id to score, e.g. {"103": 4}; a missing
                // key throws into the catch below.
                var answers = JsonConvert.DeserializeObject<Dictionary<int, int>>(chatContext.Properties[StringConstants.SurveyAnswers]);
                SurveyPortal.Process(result => Controller.ExecuteOnUIThread(() =>
                {
                    // Cleared only after a successful send, so a failed send leaves the answers in
                    // place.
                    chatContext.Properties.Remove(StringConstants.SurveyAnswers);
                    // One line per area, e.g. "Stress: 7".
                    var scores = string.Join("\n", result.Results.Select(r => r.Key + ": " + r.Value));
                    chatContext.PushLeftMessage(result.SurveyName + "\n" + scores, TextModel.Name);
                    ActionExecuted?.Invoke(NextAction, this);
                }), Controller, answers, surveyId, (code, res) => RaiseError(new Exception("SurveyPortal.Process Error code " + code)));
            }
            catch (Exception e)
            {
                RaiseError(e);
            }
        }
    }
}

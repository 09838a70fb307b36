/*
 * Chains two server calls: first the user's questionnaire results, then the personal offer for
 * that result's survey id and its top area. Only the second callback runs on the UI thread, where
 * the message is pushed and the step goes on to its own next action. Errors of either call, or
 * while picking the area, go through RaiseError.
 */
using System;
using System.Linq;
using App.Helpers.Portals;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;
using mindfullness.src.Activity.Base;

namespace mindfullness.src.Activity.Chat.Actions
{
    /// <summary>
    /// Says its text, takes the area with the highest score of the user's last questionnaire
    /// result and says the personal offer for it: its header and the offered items.
    /// </summary>
    public class SurveyMeditationOfferChatAction : PushTextAppChatAction, IAsyncChatAction
    {
        private DalvetraBaseActivity Controller { get; set; }

        public SurveyMeditationOfferChatAction(BaseChatAction actionModel, DalvetraBaseActivity controller) : base(actionModel, StoredSex(controller))
        {
            Controller = controller;
        }

        public event ExecutionFinished ActionExecuted;

        public override void Execute(IChatContext chatContext)
        {
            base.Execute(chatContext);
            QuestionaryResponsePortal.GetResults(result =>
            {
                try
                {
                    // Highest score wins, e.g. {A: 2, B: 5} gives B; equal scores keep the earlier
                    // entry because the sort is stable. Empty results make First throw, caught
                    // below.
                    var area = result.Results.OrderByDescending(r => r.Value).First().Key;
                    SurveyPersonalizedOffer.Get(offer => Controller.ExecuteOnUIThread(() =>
                    {
                        // Each offered item goes on its own bulleted line under the header.
                        var items = string.Join("\n", offer.Results.Select(r => "• " + r.EntityName));
                        chatContext.PushLeftMessage(offer.OfferHeaderText + "\n" + items, TextModel.Name);
                        ActionExecuted?.Invoke(NextAction, this);
                    }), Controller, result.SurveyId, area, (code, res) => RaiseError(new Exception("SurveyPersonalizedOffer.Get Error code " + code)));
                }
                catch (Exception e)
                {
                    RaiseError(e);
                }
            }, Controller, (code, res) => RaiseError(new Exception("QuestionaryResponsePortal.GetResults Error code " + code)));
        }
    }
}

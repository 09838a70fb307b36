using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;
using mindfullness.src.Activity.Base;

namespace mindfullness.src.Activity.Chat.Actions
{
    /// <summary>
    /// Says its text and goes on to the first question of the prepared questionnaire (its own
    /// next step when none is prepared).
    /// </summary>
    public class SurveyDetailsChatAction : PushTextAppChatAction
    {
        public SurveyDetailsChatAction(BaseChatAction actionModel, DalvetraBaseActivity controller) : base(actionModel, StoredSex(controller))
        {
        }

        public override void Execute(IChatContext chatContext)
        {
            base.Execute(chatContext);
            if (chatContext.Properties.TryGetValue(SurveyDetailsPreparationChatAction.SurveyFirstStepKey, out var step) && int.TryParse(step, out var first))
            {
                NextAction = first;
            }
        }
    }
}

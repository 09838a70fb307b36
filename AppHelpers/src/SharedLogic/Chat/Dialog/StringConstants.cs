/*
 * Names shared by the chat code: the left-side speaker name, the guest label, placeholder tags
 * replaced inside messages, and keys for stored answers and schedule choices.
 */
namespace App.Helpers.SharedLogic.Chat.Dialog
{
    public class StringConstants
    {
        public const string Dalvetra = "Dalvetra";
        public const string Guest = "Ви";
        /// <summary>
        /// ActionSay looks up this exact text, braces included, both inside messages and as a key
        /// in its dynamic options.
        /// </summary>
        public const string SexTag = "{UserSex}";
        public const string UserInputNameTag = "{UserInputName}";
        public const string UserSelectedMood = "{UserSelectedMood}";
        public const string UserSelectedEmotions = "UserSelectedMoods";
        public const string SurveyAnswers = "SurveyAnswers";
        public const string UserSelectedNextSteps = "UserSelectedNextSteps";
        public const string ScheduleFrequency = "ScheduleFrequency";
        public const string ScheduleTimeToRemind = "ScheduleTimeToRemind";
        public const string InputValueTag = "{inputvalue}";
    }
}

/*
 * Turns chat scripts into ordered lists of IChatAction objects that a chat activity can run.
 * ParseChatSource reads a JSON array, picks a typed action description for each entry by its
 * actiontype, and wraps it in the matching runnable action. The activity and the sex code are
 * passed to each action that needs them. ParseSurveySource builds the same kind of list from a
 * CompleteSurvey: one text message and one answer-button step per question, linked through Order
 * and NextItem numbers offset by the survey's Priority. Both methods are static and keep no state
 * between calls.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Chat.Actions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace mindfullness.src.Activity.Chat.Engine
{
    public class ChatAssembler
    {
        public ChatAssembler()
        {
        }


        /// <summary>
        /// Returns actions in the same order as the entries of the JSON array. Entries whose
        /// actiontype matches none of the known names add nothing, so the result can be shorter
        /// than the array. Source must be a JSON array, or JArray.Parse throws.
        /// </summary>
        public static List<IChatAction> ParseChatSource(DalvetraBaseActivity cntrl, string source, int sex)
        {
            List<IChatAction> actionsList = new List<IChatAction>();
        
            JArray actions = JArray.Parse(source);

            for (int i = 0; i < actions.Count; i++)
            {
                // An object entry without an actiontype key makes the indexer return null, and the
                // ToString call then throws instead of skipping the entry.
                var type = actions[i]["actiontype"].ToString();

                // Each check is a separate if rather than else-if. Because the type names all
                // differ, an entry still matches at most one branch, and case is ignored, so
                // "text" and "TEXT" both match.
                if (type.Equals("Text", StringComparison.OrdinalIgnoreCase))
                {
                    ChatActionTypeText action = JsonConvert.DeserializeObject<ChatActionTypeText>(actions[i].ToString());
                    actionsList.Add(new PushTextAppChatAction(action, sex));
                    
                }

                if (type.Equals("CheckStored", StringComparison.OrdinalIgnoreCase))
                {
                    CheckStoredActionType action = JsonConvert.DeserializeObject<CheckStoredActionType>(actions[i].ToString());

                    actionsList.Add(new CheckStoredValueChatAction(action, cntrl));
                }

                if (type.Equals("ShowButtons", StringComparison.OrdinalIgnoreCase))
                {
                    ShowButtonsActionType action = JsonConvert.DeserializeObject<ShowButtonsActionType>(actions[i].ToString());
                    // The raw buttons token is handed to the deserialized object afterwards, so
                    // the object builds its button actions from the JSON itself. ShowTimeInput,
                    // ShowTextInput, ShowMoods and SurveyDetailsPreparation do the same.
                    action.PopulateButtonsActions(actions[i]["buttons"]);

                    actionsList.Add(new ShowButtonsChatAction(action, cntrl));
                }
                if (type.Equals("ShowTimeInput", StringComparison.OrdinalIgnoreCase))
                {
                    ShowTimeInputActionType action = JsonConvert.DeserializeObject<ShowTimeInputActionType>(actions[i].ToString());
                    action.PopulateButtonsActions(actions[i]["buttons"]);

                    actionsList.Add(new ShowTimeInputChatAction(action, cntrl));
                }
                if (type.Equals("ShowTextInput", StringComparison.OrdinalIgnoreCase))
                {
                    ShowTextInputActionType action = JsonConvert.DeserializeObject<ShowTextInputActionType>(actions[i].ToString());
                    action.PopulateButtonsActions(actions[i]["buttons"]);

                    actionsList.Add(new ShowTextInputChatAction(action, cntrl));
                }
                if (type.Equals("ConditionText", StringComparison.OrdinalIgnoreCase))
                {
                    ConditionTextActionType action = JsonConvert.DeserializeObject<ConditionTextActionType>(actions[i].ToString());
                    // Conditions are filled the same way from the raw conditions token. This
                    // action is the only one here that receives both the activity and the sex
                    // code.
                    action.PopulateConditions(actions[i]["conditions"]);


                    actionsList.Add(new ShowConditionTextChatAction(cntrl, action, sex));


                }

                if (type.Equals("CheckLastLogin", StringComparison.OrdinalIgnoreCase))
                {
                    CheckLoginDate action = JsonConvert.DeserializeObject<CheckLoginDate>(actions[i].ToString());

                    actionsList.Add(new CheckLastLoginChatAction(cntrl, action));
                }

                if (type.Equals("GetEmotions", StringComparison.OrdinalIgnoreCase))
                {
                    // GetEmotions, ProcessSurveyResults and GetMeditationOffer reuse the plain
                    // text description type. Only the wrapping action differs.
                    ChatActionTypeText action = JsonConvert.DeserializeObject<ChatActionTypeText>(actions[i].ToString());
                    actionsList.Add(new ShowEmotionButtonsChatAction(cntrl, action));

                }
                if (type.Equals("ShowMoods", StringComparison.OrdinalIgnoreCase))
                {
                    ShowMoodActionType action = JsonConvert.DeserializeObject<ShowMoodActionType>(actions[i].ToString());
                    action.PopulateButtonsActions(actions[i]["buttons"]);

                    actionsList.Add(new ShowMoodButtonsChatAction(action, cntrl));
                }

                if (type.Equals("Survey", StringComparison.OrdinalIgnoreCase))
                {
                    SurveyTextInputActionType action = JsonConvert.DeserializeObject<SurveyTextInputActionType>(actions[i].ToString());
                    actionsList.Add(new SurveyChatAction(action, cntrl));
                }
                if (type.Equals("SurveyDetailsPreparation", StringComparison.OrdinalIgnoreCase))
                {
                    SurveyDetailsActionType action = JsonConvert.DeserializeObject<SurveyDetailsActionType>(actions[i].ToString());

                    action.PopulateButtonsActions(actions[i]["buttons"]);

                    actionsList.Add(new SurveyDetailsPreparationChatAction(action, cntrl));
                }

                if (type.Equals("SurveyDetails", StringComparison.OrdinalIgnoreCase))
                {
                    SurveyTextInputActionType action = JsonConvert.DeserializeObject<SurveyTextInputActionType>(actions[i].ToString());
                    actionsList.Add(new SurveyDetailsChatAction(action, cntrl));
                }


                if (type.Equals("ProcessSurveyResults", StringComparison.OrdinalIgnoreCase))
                {
                    ChatActionTypeText action = JsonConvert.DeserializeObject<ChatActionTypeText>(actions[i].ToString());
                    actionsList.Add(new SurveyProcessDetailsChatAction(action, cntrl));
                }
                if (type.Equals("GetMeditationOffer", StringComparison.OrdinalIgnoreCase))
                {
                    ChatActionTypeText action = JsonConvert.DeserializeObject<ChatActionTypeText>(actions[i].ToString());
                    actionsList.Add(new SurveyMeditationOfferChatAction(action, cntrl));
                }

                if (type.Equals("ServerSave", StringComparison.OrdinalIgnoreCase))
                {
                    // ServerSave and SaveNotification share one description type. The first
                    // wrapper gets the sex code, the second gets the activity.
                    ServerSaveChatAction action = JsonConvert.DeserializeObject<ServerSaveChatAction>(actions[i].ToString());
                    actionsList.Add(new ServeSaveAppChatAction(action, sex));
                }
                if (type.Equals("SaveNotification", StringComparison.OrdinalIgnoreCase))
                {
                    ServerSaveChatAction action = JsonConvert.DeserializeObject<ServerSaveChatAction>(actions[i].ToString());
                    actionsList.Add(new NotificationSchduleSaveChatAction(action, cntrl));
                }

            }

            return actionsList;
        }


        /// <summary>
        /// Emits exactly two actions per question, a text message then a buttons step, so an empty
        /// Questions list yields an empty list.
        /// </summary>
        public static List<IChatAction> ParseSurveySource(DalvetraBaseActivity cntrl, App.Helpers.Objects.Survey.CompleteSurvey source, int sex)
        {
            List<IChatAction> actionsList = new List<IChatAction>();

            // Holds the 1-based position of the current question, used only in the message prefix.
            int cntr = 1;

            foreach (var e in source.Questions)
            {
                ChatActionTypeText action = new ChatActionTypeText();
                // The prefix shows position and total, for example 2 and 5 for the second of five
                // questions.
                string helpString = "Запитання " + cntr + " з " + source.Questions.Count + ": ";

                action.MessageFemale = helpString + e.TitleFemale;
                action.MessageMale = helpString + e.TitleMale;
                action.Name = "Dalvetra: " + source.Title;
                // With Priority 100, question Id 3 and Next 6, the text action gets Order 103 and
                // NextItem 104. The buttons step then takes Order 104 and NextItem 106.
                action.Order = (int)(e.Id + source.Priority);
                action.NextItem = (int)(e.Id + 1 + source.Priority);

                ++cntr;

                actionsList.Add(new PushTextAppChatAction(action, sex));

                ShowButtonsActionType actShowBtns = new ShowButtonsActionType();
                actShowBtns.Order = action.NextItem;
                // Next, not Id + 1, chooses where the survey goes after this question is answered.
                actShowBtns.NextItem = (int)(e.Next + source.Priority);
                actShowBtns.SkipAnimation = true;

                actShowBtns.Buttons = new System.Collections.Generic.List<DalvetraChatButton>();

                // Every question gets the same answer set from source.Answers, so each buttons
                // step shows identical choices.
                foreach (var t in source.Answers)
                {
                    DalvetraChatButton btn = new DalvetraChatButton();
                    // A sex code of 0 selects the female titles, and any other value selects the
                    // male ones. The same rule applies to the answer and say texts below.
                    btn.UserFacingName = (sex == 0) ? t.TitleFemale : t.TitleMale;
                    // When the question's Next is -1, every answer button points to action 992
                    // instead of Next + Priority.
                    btn.NextAction = (e.Next == -1)? 992 : actShowBtns.NextItem;

                    ProcessSurveyAnswer answer = new ProcessSurveyAnswer();
                    answer.Name = "Ви";
                    answer.Text = (sex == 0) ? t.TitleFemale : t.TitleMale;
                    answer.Score = t.Score;
                    answer.QuetionId = (int)e.Id;

                    SayAction say = new SayAction();
                    say.Name = "Ви";
                    say.Text = (sex == 0) ? t.TitleFemale : t.TitleMale;

                    // Each button carries two actions in this order: first echoing the chosen text
                    // under the name "Ви", then the answer record with its score and question Id.
                    btn.Action = new List<IButtonAction>() { say, answer};
                    actShowBtns.Buttons.Add(btn);
                }

                actionsList.Add(new ShowButtonsChatAction(actShowBtns, cntrl));
            }

            return actionsList;
        }

    }
}

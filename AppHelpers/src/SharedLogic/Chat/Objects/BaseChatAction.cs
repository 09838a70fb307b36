/*
 * Chat script model: BaseChatAction and its subclasses each describe one step with Order, an
 * ActionType string, a speaker Name and the number of the next item, while the button and
 * condition classes describe what a choice does. Plain properties are filled by JSON
 * deserialization; the lists marked JsonIgnore are skipped by the serializer and must be filled
 * afterwards by PopulateConditions or PopulateButtonsActions from the raw JToken, which pick a
 * concrete class for each entry by its type field.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace App.Helpers.SharedLogic.Chat.Objects
{
    public class BaseChatAction
    {
        public int Order { get; set; }
        public string ActionType { get; set; }
        public string Name { get; set; }

        public int NextItem { get; set; }
    }

    public class ChatActionTypeText : BaseChatAction
    {
        public string MessageMale { get; set; }
        public string MessageFemale { get; set; }
        /// <summary>
        /// True only when Name is "Dalvetra" ignoring case; a null Name throws here.
        /// </summary>
        public bool IsLeftPartText { get { return Name.Equals("Dalvetra", StringComparison.InvariantCultureIgnoreCase); } }
    }

    /// <summary>
    /// Adds the key of a stored value to check, on top of the positive and negative next-item
    /// numbers inherited from BaseStoredActionType.
    /// </summary>
    public class CheckStoredActionType : BaseStoredActionType
    {
        public string ActionKeyToCheck { get; set; }
    }
    public class BaseStoredActionType : BaseChatAction
    {
        public int PositiveNext { get; set; }
        public int NegativeNext { get; set; }
    }

    /// <summary>
    /// Three alternative next-item numbers, one per login case named by each property.
    /// </summary>
    public class CheckLoginDate : BaseChatAction
    {
        public int NeverLoggedInNext { get; set; }

        public int NotTodayNext { get; set; }

        public int TodayNext { get; set; }
    }

    public class ConditionTextActionType : ChatActionTypeText
    {
        /// <summary>
        /// Json.NET skips this property, so a plain deserialize leaves it null; PopulateConditions
        /// builds it from the raw token.
        /// </summary>
        [JsonIgnore]
        public List<ConditionalAction> Conditions { get; set; }
        /// <summary>
        /// Rebuilds Conditions from a JSON array: each element is deserialized as a
        /// ConditionalAction, then its condition array is walked by hand. Only entries whose type
        /// equals savedvalue, ignoring case, are kept as SavedPropertyCondition; any other type is
        /// dropped, so an action whose conditions are all of other types ends with an empty list.
        /// Each call replaces the list rather than appending.
        /// </summary>
        public void PopulateConditions(JToken conditions)
        {
            Conditions = new List<ConditionalAction>();
            // Parses the token's text again, so a token that is not an array throws here.
            var conditionalActionJ = JArray.Parse(conditions.ToString());
            foreach (JToken con in conditionalActionJ)
            {
                var c = JsonConvert.DeserializeObject<ConditionalAction>(con.ToString());
                c.Condition = new List<Condition>();
                var conditionTokens = con["condition"].AsJEnumerable();
                foreach (JToken cond in conditionTokens)
                {
                    // Each condition entry needs a type field, because ToString is called on
                    // whatever the indexer returns and throws when that is null.
                    if (cond["type"].ToString().Equals("savedvalue", StringComparison.InvariantCultureIgnoreCase))
                    {
                        c.Condition.Add(JsonConvert.DeserializeObject<SavedPropertyCondition>(cond.ToString()));
                    }
                }
                Conditions.Add(c);
            }
        }
    }

    public class ConditionalAction
    {
        [JsonIgnore]
        public List<Condition> Condition { get; set; }
        public SayAction Say { get; set; }
    }

    public class ServerSaveChatAction : BaseChatAction
    {
        public ServerSaveChatAction()
        {

        }
        public string SaveAction { get; set; }
        public string MessageMale { get; set; }
        public string MessageFemale { get; set; }
    }

    public class ShowButtonsActionType : BaseChatAction
    {
        public ShowButtonsActionType()
        {

        }
        public bool SkipAnimation { get; set; }
        /// <summary>
        /// Builds Buttons from the raw answers array: each element becomes a DalvetraChatButton
        /// from its plain fields, then its action array is mapped by the type field, compared
        /// ignoring case: say becomes SayAction, save becomes SaveAction, gotoscreen becomes
        /// GoToAppAction and savetmp becomes SaveTmpAction. Other types are skipped, and because
        /// the strings differ, at most one action is added per entry. Each call replaces the list.
        /// </summary>
        public void PopulateButtonsActions(JToken buttons)
        {
            Buttons = new List<DalvetraChatButton>();
            var buttonsArrayRaw = JArray.Parse(buttons.ToString());
            foreach (JToken bt in buttonsArrayRaw)
            {
                var button = JsonConvert.DeserializeObject<DalvetraChatButton>(bt.ToString());
                button.Action = new List<IButtonAction>();
                var btnActionsArrayRaw = bt["action"].AsJEnumerable();
                foreach (JToken btnAction in btnActionsArrayRaw)
                {

                    SavedPropertyCondition savedPropertyCondition = null;
                    // The null check comes first so that actions without a condition skip the
                    // nested type lookup; a condition is read only when its type is saved.
                    if (btnAction["condition"] != null && "saved".Equals(btnAction["condition"]["type"].ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        savedPropertyCondition = JsonConvert.DeserializeObject<SavedPropertyCondition>(btnAction["condition"].ToString());
                    }

                    if (btnAction["type"].ToString().Equals("say", StringComparison.InvariantCultureIgnoreCase))
                    {
                        var sayAction = JsonConvert.DeserializeObject<SayAction>(btnAction.ToString());
                        // For say actions, the deserialized Condition is replaced by this
                        // SavedPropertyCondition, which also keeps SavePropertyKey; the other
                        // action types keep whatever plain Condition Json.NET read from the entry.
                        if (savedPropertyCondition != null)
                        {
                            sayAction.Condition = savedPropertyCondition;
                        }
                        button.Action.Add(sayAction);
                    }

                    if (btnAction["type"].ToString().Equals("save", StringComparison.InvariantCultureIgnoreCase))
                    {
                        button.Action.Add(JsonConvert.DeserializeObject<SaveAction>(btnAction.ToString()));
                    }

                    if (btnAction["type"].ToString().Equals("gotoscreen", StringComparison.InvariantCultureIgnoreCase))
                    {
                        button.Action.Add(JsonConvert.DeserializeObject<GoToAppAction>(btnAction.ToString()));
                    }

                    if (btnAction["type"].ToString().Equals("savetmp", StringComparison.InvariantCultureIgnoreCase))
                    {
                        button.Action.Add(JsonConvert.DeserializeObject<SaveTmpAction>(btnAction.ToString()));
                    }

                }
                Buttons.Add(button);
            }

        }
        /// <summary>
        /// answers[].action[]
        /// </summary>
        [JsonIgnore]
        public List<DalvetraChatButton> Buttons { get; set; }
    }

    public class DalvetraChatButton
    {
        public string UserFacingName { get; set; }

        public int NextAction { get; set; }

        [JsonIgnore]
        public List<IButtonAction> Action { get; set; }
    }

    public class SayAction : IButtonAction
    {
        public string Name { get; set; }

        public string Text { get; set; }
        public bool StayAtAction { get; set; }
        public Condition Condition { get; set; }
    }

 

    public class ShowEmotions : IButtonAction
    {
        public string Name { get; set; }

        public string Text { get; set; }

        public List<string> Emotions { get; set; }
        public string EmotionsText { get; set; }
        public string Mood { get; set; }
        public Condition Condition { get; set; }
    }

    public class ProcessEmotions : IButtonAction
    {
        public string Name { get; set; }
        public string Text { get; set; }

        public List<string> Emotions { get; set; }
        public string Mood { get; set; }

        public Condition Condition { get; set; }
    }

    public class ProcessSurveyAnswer : IButtonAction
    {
        public string Name { get; set; }
        public string Text { get; set; }

        public int Score { get; set; }
        public int QuetionId { get; set; }

        public Condition Condition { get; set; }

    }

    public class GoToAppAction : IButtonAction
    {
        public Condition Condition { get; set; } 
        public string ScreenName { get; set; }
    }
    public class SaveAction : IButtonAction
    {
        public string SavePropertyKey { get; set; }
        public string SavePropertyValue { get; set; }

        public bool StayAtAction { get; set; }

        public Condition Condition { get; set; }
    }

    public class SaveTmpAction : IButtonAction
    {
        public string SavePropertyKey { get; set; }

        public string SavePropertyValue { get; set; }

        public bool StayAtAction { get; set; }

        public Condition Condition { get; set; }
    }

    public class Condition
    {
        public string Type { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Adds the key of the saved property to test; both populate methods build this class in place
    /// of a plain Condition.
    /// </summary>
    public class SavedPropertyCondition : Condition
    {
        public string SavePropertyKey { get; set; }
    }

    /// <summary>
    /// A button step that also carries mood and emotion text; its buttons come from the inherited
    /// PopulateButtonsActions.
    /// </summary>
    public class ShowMoodActionType : ShowButtonsActionType
    {
        public string EmotionsText { get; set; }
        public string Mood { get; set; }
    }

    public class ShowTextInputActionType : ShowButtonsActionType
    {
        public ShowTextInputActionType()
        {

        }
    }

    public class ShowTimeInputActionType : ShowButtonsActionType
    {
        public ShowTimeInputActionType()
        {

        }
    }

    public class SurveyTextInputActionType : ChatActionTypeText { public SurveyTextInputActionType() { } }
    public class SurveyDetailsActionType : ShowButtonsActionType {

        public SurveyDetailsActionType() { }
        public string MessageMale { get; set; }
        public string MessageFemale { get; set; }
        /// <summary>
        /// This is the same check as on ChatActionTypeText, which this class does not inherit from,
        /// so the Name test is repeated here with the same throw on a null Name.
        /// </summary>
        public bool IsLeftPartText { get { return Name.Equals("Dalvetra", StringComparison.InvariantCultureIgnoreCase); } }
    }
}

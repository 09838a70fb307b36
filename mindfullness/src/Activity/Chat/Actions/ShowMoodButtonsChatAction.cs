/*
 * Reads the emotion list the chat holds as JSON and the mood picked earlier, narrows the list to
 * that mood's emotions, and hands them with the step's buttons to the chat context's emotion
 * picker. Because the getter of NextAction gives -1, the flow stays on this step until a button is
 * tapped. Any failure while reading properties or building the picker goes to OnError instead of
 * leaving Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Helpers.Objects;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Dialog;
using App.Helpers.SharedLogic.Chat.Objects;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Chat.Actions.ButtonAction;
using Newtonsoft.Json;

namespace mindfullness.src.Activity.Chat.Actions
{
    /// <summary>
    /// Offers the emotions of the mood picked in the step before (from the chat's "EmotionList")
    /// in an emotion picker with the step's buttons. A tap first keeps the picked emotions under
    /// "UserSelectedMoods", where the mood suggestions read them.
    /// </summary>
    public class ShowMoodButtonsChatAction : IChatAction, IUserChatAction
    {
        private ShowMoodActionType Model { get; set; }

        private DalvetraBaseActivity Controller { get; set; }

        public ShowMoodButtonsChatAction(BaseChatAction actionModel, DalvetraBaseActivity controller)
        {
            Model = actionModel as ShowMoodActionType;
            Controller = controller;
        }

        /// <summary>
        /// The getter always gives -1, but the setter writes the model's next item, so a value set
        /// here is not read back through this property.
        /// </summary>
        public int NextAction { get => -1; set => Model.NextItem = value; }

        public int Order => Model.Order;

        public event ErrorOccured OnError;

        public void Execute(IChatContext chatContext)
        {
            try
            {
                // Throws when "EmotionList" was never stored; the catch below turns that into
                // OnError.
                var reactions = JsonConvert.DeserializeObject<EmotionRequestResult>(chatContext.Properties["EmotionList"]).Reactions;
                // Model.Mood names the chat property that holds the mood, "{UserSelectedMood}".
                chatContext.Properties.TryGetValue(Model.Mood ?? StringConstants.UserSelectedMood, out var mood);
                // The comparison ignores case; a mood that was never stored stays null and matches
                // no reaction.
                var reaction = reactions.FirstOrDefault(r => r.Uk.Equals(mood, StringComparison.InvariantCultureIgnoreCase));
                // With no match every emotion of every reaction is offered, e.g. reactions with
                // {x, y} and {z} give x, y, z.
                var emotions = (reaction == null ? reactions.SelectMany(r => r.Emotions) : reaction.Emotions).Select(e => e.EmotionName).ToList();

                var buttons = new List<IAppChatAction>();
                foreach (var button in Model.Buttons)
                {
                    // The model's action lists are changed in place, so this check keeps a second
                    // run of the step from adding the save again.
                    if (!button.Action.OfType<SaveAction>().Any(a => a.SavePropertyKey == StringConstants.UserSelectedEmotions))
                    {
                        // Inserted first so the picked emotions are stored before the button's
                        // other actions run.
                        button.Action.Insert(0, new SaveAction { SavePropertyKey = StringConstants.UserSelectedEmotions, SavePropertyValue = StringConstants.InputValueTag });
                    }
                    buttons.Add(new CreateSignleButtonActionChatAction(button, Controller));
                }

                if (!string.IsNullOrWhiteSpace(Model.EmotionsText))
                    chatContext.PushLeftMessage(Model.EmotionsText, Model.Name);
                chatContext.ShowEmotions(emotions, buttons);
            }
            catch (Exception e)
            {
                OnError?.Invoke(e, this);
            }
        }
    }
}

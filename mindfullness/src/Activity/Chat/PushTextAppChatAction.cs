using System;
using System.Collections.Generic;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Dialog;
using App.Helpers.SharedLogic.Chat.Objects;
using App.Helpers.SharedLogic.Chat.Objects.Base;

namespace mindfullness.src.Activity.Chat
{
    /// <summary>
    /// A text step: says the female or male wording of its message, with the user's form of
    /// address and name filled in, and goes on to its next step.
    /// </summary>
    public class PushTextAppChatAction : IChatAction
    {
        protected ChatActionTypeText TextModel { get; set; }

        /// <summary>The stored sex when the script was built: 0 female, 1 male, -1 unknown.</summary>
        protected int Sex { get; set; }

        public PushTextAppChatAction(BaseChatAction actionModel, int sex)
        {
            TextModel = actionModel as ChatActionTypeText;
            Sex = sex;
        }

        public int Order => TextModel.Order;

        public int NextAction { get => TextModel.NextItem; set => TextModel.NextItem = value; }

        public event ErrorOccured OnError;

        public virtual void Execute(IChatContext chatContext)
        {
            try
            {
                ActionSay.Say(chatContext, TextModel.MessageFemale, TextModel.MessageMale, TextModel.Name, SayOptions(chatContext, Sex));
            }
            catch (Exception e)
            {
                RaiseError(e);
            }
        }

        /// <summary>
        /// A sex or name given earlier in this chat wins over what was stored when the script was
        /// built.
        /// </summary>
        internal static Dictionary<string, string> SayOptions(IChatContext chatContext, int storedSex)
        {
            var options = new Dictionary<string, string>();
            options[StringConstants.SexTag] = chatContext.Properties.TryGetValue("UserSex", out var sex) && !string.IsNullOrWhiteSpace(sex) ? sex : storedSex.ToString();
            if (chatContext.Properties.TryGetValue("UserInputName", out var name))
                options[StringConstants.UserInputNameTag] = name;
            return options;
        }

        protected void RaiseError(Exception e)
        {
            OnError?.Invoke(e, this);
        }

        /// <summary>The sex stored by the chat's save step: 0 female, 1 male, else -1 (unknown).</summary>
        internal static int StoredSex(Android.Content.Context context)
        {
            var sex = App.Background.Work.Helpers.PreferencesHelper.GetValue(context, "UserSex");
            return sex == "0" ? 0 : sex == "1" ? 1 : -1;
        }
    }
}

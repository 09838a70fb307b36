using System;
using App.Helpers.Objects;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;
using App.Helpers.SharedLogic.Chat.Objects.Base;
using mindfullness.src.Helpers;

namespace mindfullness.src.Activity.Chat.Actions
{
    /// <summary>
    /// Says its text and saves on the server what the chat has collected; "PublicUser" saves the
    /// name and the sex the user gave (UserInputName, UserSex) as the public profile, also kept
    /// with the stored user. The chat goes on once the save succeeds.
    /// </summary>
    public class ServeSaveAppChatAction : IChatAction, IAsyncChatAction
    {
        private ServerSaveChatAction Model { get; set; }

        private int Sex { get; set; }

        public ServeSaveAppChatAction(BaseChatAction actionModel, int sex)
        {
            Model = actionModel as ServerSaveChatAction;
            Sex = sex;
        }

        public int Order => Model.Order;

        public int NextAction { get => Model.NextItem; set => Model.NextItem = value; }

        public event ExecutionFinished ActionExecuted;
        public event ErrorOccured OnError;

        public void Execute(IChatContext chatContext)
        {
            try
            {
                ActionSay.Say(chatContext, Model.MessageFemale, Model.MessageMale, Model.Name, PushTextAppChatAction.SayOptions(chatContext, Sex));
                if (!"PublicUser".Equals(Model.SaveAction, StringComparison.InvariantCultureIgnoreCase))
                {
                    ActionExecuted?.Invoke(NextAction, this);
                    return;
                }

                chatContext.Properties.TryGetValue("UserInputName", out var name);
                chatContext.Properties.TryGetValue("UserSex", out var sexValue);
                var user = new PublicUser { PublicName = name, PublicSex = int.TryParse(sexValue, out var sex) ? sex : (int?)null };
                App.Helpers.Portals.v2.UserPortal.SavePublicUser(user, () =>
                {
                    // The stored user learns its public profile too, so the next chat greets a
                    // returning user.
                    var context = Android.App.Application.Context;
                    var stored = new LoggedInUser(LocalUser.Get(context)) { PublicName = user.PublicName, PublicSex = user.PublicSex };
                    AuthenticationTokenHelper.SaveUser(context, stored);
                    ActionExecuted?.Invoke(NextAction, this);
                }, null,
                    (code, res) => OnError?.Invoke(new Exception("UserPortal.SavePublicUser Error code " + code), this));
            }
            catch (Exception e)
            {
                OnError?.Invoke(e, this);
            }
        }
    }
}

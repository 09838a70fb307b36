/*
 * Loads the ordered list of chat actions from the server's api/Chat/ endpoint and parses it with
 * ChatAssembler, which is given the user's stored sex code. Survey actions and single dynamic
 * actions can then be added to the end of the list. AppendSource starts a server load when nothing
 * is loaded yet, so survey actions follow the server's.
 */
using App.Helpers.Objects.Survey;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.Worker.HttpHandler;
using App.Helpers.Worker.TaskHandler;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;

using App.Background.Work.Helpers;

using mindfullness.src.Activity.Base;

using App.Helpers.SharedLogic.Chat.Objects;

namespace mindfullness.src.Activity.Chat.Engine
{
    /// <summary>
    /// Holds the ordered chat actions. Actions stays null until BuildSource succeeds or a survey is
    /// appended.
    /// </summary>
    public class ChatSource
    {
        public List<IChatAction> Actions { get; set; }

        public ChatSource()
        {
            
        }

        /// <summary>
        /// Runs RequestChat through a TaskExecuter whose error handler passes each exception to
        /// ErrorHandler.HandleBaseError.
        /// </summary>
        public async Task BuildSource(DalvetraBaseActivity controller)
        {
            var te = new TaskExecuter((ex, str) =>
            {
                ErrorHandler.HandleBaseError(ex);
            }, 1000);

            await te.ExecuteAsync(async () =>
            {
                await RequestChat(controller);
            });
        }

        protected async Task RequestChat(DalvetraBaseActivity controller)
        {
            var response = await new GetHttpHandler(HttpConductor.Instance.Token, HttpConductor.Instance.HandleError, HttpConductor.Instance.AuthenticatedDeviceToken).GetRequest(HttpConductor.Instance.Host, "api/Chat/");
            // In RequestChat only 200 OK replaces Actions with the parsed list; any other status
            // throws with the status name and leaves Actions as it was.
            if (response.Key == HttpStatusCode.OK)
            {
                Actions = ChatAssembler.ParseChatSource(controller, response.Value, GetSex(controller));
            }
            else
            {
                throw new TaskExecutionFailedException($"Response code {response.Key.ToString()}; Server URL api/Chat/");
            }
        }

        /// <summary>
        /// The survey is parsed before any server load; its actions then go after whatever that
        /// load produced.
        /// </summary>
        public async Task AppendSource(DalvetraBaseActivity controller, CompleteSurvey survey)
        {
            var result = ChatAssembler.ParseSurveySource(controller, survey, GetSex(controller));
            if (Actions == null)
            {
                await BuildSource(controller);
                // If the server load failed, the survey's actions are the whole source.
                (Actions ??= new List<IChatAction>()).AddRange(result);
            }
            else
            {
                Actions.AddRange(result);
            }
        }

        /// <summary>
        /// Builds a text action holding both the female and the male message and wraps it with the
        /// current sex code before adding it.
        /// </summary>
        public void AddDynamicTextItem(DalvetraBaseActivity controller, string ftext, string mtext, string name, int order, int nextItem)
        {
            ChatActionTypeText textAction = new ChatActionTypeText();
            textAction.MessageFemale = ftext;
            textAction.MessageMale = mtext;
            textAction.Name = name;
            textAction.Order = order;
            textAction.NextItem = nextItem;
            AddDynamicItem(new PushTextAppChatAction(textAction, GetSex(controller)));
        }
        /// <summary>
        /// Actions must already exist; the action is added to the end of the list.
        /// </summary>
        public void AddDynamicItem(IChatAction action)
        {            
          Actions.Add(action); 
        }
        /// <summary>
        /// Maps the stored UserSex preference to 0 or 1 only for the exact strings "0" and "1";
        /// null, blank or any other value, such as " 1", gives -1.
        /// </summary>
        protected int GetSex(DalvetraBaseActivity controller)
        {
            var sex = PreferencesHelper.GetValue(controller, "UserSex");
            var result = -1;
            if (string.IsNullOrWhiteSpace(sex))
            {
                result = -1;
            }
            else
            {
                if (sex.Equals("0"))
                {
                    result = 0;
                }
                if (sex.Equals("1"))
                {
                    result = 1;
                }
            }
            return result;
        }
    }
}

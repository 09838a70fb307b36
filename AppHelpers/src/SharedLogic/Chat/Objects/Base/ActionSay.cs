/*
 * Picks either a female or a male wording of a chat message and pushes it as a left-side message
 * under the given name. The address-form and user-name placeholders are first replaced from
 * dynamicOptions, and the value stored under the sex tag then chooses the wording; when that key
 * is absent, the choice is random.
 */
using App.Helpers.SharedLogic.Chat.Dialog;
using System;
using System.Collections.Generic;

namespace App.Helpers.SharedLogic.Chat.Objects.Base
{
    public class ActionSay
    {
        public static void Say(IChatContext chatContext, string msgF, string msgM, string name, Dictionary<string, string> dynamicOptions)
        {
            if (msgF.Contains(StringConstants.SexTag) || msgF.Contains(StringConstants.UserInputNameTag) ||
               msgM.Contains(StringConstants.SexTag) || msgM.Contains(StringConstants.UserInputNameTag))
            {

                if (dynamicOptions.ContainsKey(StringConstants.SexTag))
                {
                    // int.Parse throws if the stored value is not an integer; 0 gives the female
                    // form of address, and any other value, including -1, gives the male one.
                    var spesificToProcess = int.Parse(dynamicOptions[StringConstants.SexTag]);
                    msgF = msgF.Replace(StringConstants.SexTag, spesificToProcess == 0 ? "Пані" : "Пане");
                    msgM = msgM.Replace(StringConstants.SexTag, spesificToProcess == 0 ? "Пані" : "Пане");
                }

                if (dynamicOptions.ContainsKey(StringConstants.UserInputNameTag))
                {
                    var valueOfTag = dynamicOptions[StringConstants.UserInputNameTag];
                    msgF = msgF.Replace(StringConstants.UserInputNameTag, valueOfTag);
                    msgM = msgM.Replace(StringConstants.UserInputNameTag, valueOfTag);
                }
            }

            if (dynamicOptions.ContainsKey(StringConstants.SexTag))
            {
                var spesificToProcess = int.Parse(dynamicOptions[StringConstants.SexTag]);
                if (spesificToProcess == 0)
                {
                    chatContext.PushLeftMessage(msgF, name);
                }

                if (spesificToProcess == 1)
                {
                    chatContext.PushLeftMessage(msgM, name);
                }

                // For -1, Next(0, 100) yields 0 to 99 and only 51 to 99 pick msgF, so the female
                // wording comes 49 times in 100; a value other than 0, 1 or -1 pushes nothing.
                if (spesificToProcess == -1)
                {
                    var prob = new Random().Next(0, 100);
                    chatContext.PushLeftMessage(prob > 50 ? msgF : msgM, name);
                }
            }
            else
            {
                var prob = new Random().Next(0, 100);
                chatContext.PushLeftMessage(prob > 50 ? msgF : msgM, name);
            }
        }
    }
}

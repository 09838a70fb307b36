/*
 * Stores one key and value from a SaveTmpAction in the chat context's properties, overwriting any
 * earlier value for that key; Execute always returns false.
 */
using App.Helpers.Objects.ExecutionInterfaces;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;

namespace mindfullness.src.Activity.Chat.Actions.ButtonAction
{
    public class SaveToLocalPropertiesCommand : IExecutableResult
    {
        private SaveTmpAction TmpAction { get; set; }
        private IChatContext Chat { get; set; }

        public SaveToLocalPropertiesCommand(SaveTmpAction tmpAction, IChatContext context)
        {
            TmpAction = tmpAction;
            Chat = context;
        }

        public bool Execute()
        {
            // The existing entry is removed first because Add throws on a duplicate key, which
            // lets the same button overwrite its value when pressed again.
            if (Chat.Properties.ContainsKey(TmpAction.SavePropertyKey))
            {
                Chat.Properties.Remove(TmpAction.SavePropertyKey);
            }
            Chat.Properties.Add(TmpAction.SavePropertyKey, TmpAction.SavePropertyValue);
            return false;
        }
    }
}

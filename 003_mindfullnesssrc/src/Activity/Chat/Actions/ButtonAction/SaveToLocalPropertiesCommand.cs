using App.Helpers.Objects.ExecutionInterfaces;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;

namespace mindfullness.src.Activity.Chat.Actions.ButtonAction
{
    /// <summary>
    /// Stores one temporary key/value in the chat properties, replacing any earlier value under
    /// that key.
    /// </summary>
    public class SaveToLocalPropertiesCommand : IExecutableResult
    {
        private SaveTmpAction Condition { get; set; }
        private IChatContext Chat { get; set; }

        public SaveToLocalPropertiesCommand(SaveTmpAction spv, IChatContext context)
        {
            Condition = spv;
            Chat = context;
        }

        public bool Execute()
        {
            if (Chat.Properties.ContainsKey(Condition.SavePropertyKey))
            {
                // Removing first lets Add succeed, since Add throws on a duplicate key.
                Chat.Properties.Remove(Condition.SavePropertyKey);
            }
            Chat.Properties.Add(Condition.SavePropertyKey, Condition.SavePropertyValue);
            return false;
        }
    }
}

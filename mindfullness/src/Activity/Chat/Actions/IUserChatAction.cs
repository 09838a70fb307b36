namespace mindfullness.src.Activity.Chat.Actions
{
    /// <summary>
    /// A step that waits for the user's answer; the executer remembers it as the previous step.
    /// </summary>
    public interface IUserChatAction
    {
    }
}

/*
 * Extends IChatAction with a read-only typed value that the action exposes as its output.
 */
namespace App.Helpers.SharedLogic.Chat.Dialog;

public interface IAppAction<T> : IChatAction
{
    T OutputOfAction { get; }
}

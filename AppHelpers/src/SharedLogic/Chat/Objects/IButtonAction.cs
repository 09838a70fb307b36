/*
 * Requires every button action to expose a Condition that callers can both read and replace.
 */
namespace App.Helpers.SharedLogic.Chat.Objects;

public interface IButtonAction
{
    Condition Condition { get; set; }
}

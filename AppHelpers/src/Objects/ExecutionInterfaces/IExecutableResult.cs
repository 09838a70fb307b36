/*
 * Contract for an action that executes and reports a boolean result.
 */
namespace App.Helpers.Objects.ExecutionInterfaces
{
	public interface IExecutableResult
    {
        bool Execute();
    }
}

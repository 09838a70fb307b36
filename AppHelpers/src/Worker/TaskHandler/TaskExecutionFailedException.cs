/*
 * Exception that carries only a message, passed to the base Exception.
 */
using System;

namespace App.Helpers.Worker.TaskHandler
{
    public class TaskExecutionFailedException : Exception
    {
        public TaskExecutionFailedException(string messsage)
            : base(messsage)
        {
        }
    }
}

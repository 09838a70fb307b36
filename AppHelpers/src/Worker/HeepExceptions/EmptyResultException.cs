using System;

namespace App.Helpers.Worker.HeepExceptions
{
    /// <summary>
    /// The server answered 200 with an empty body; the request is retried.
    /// </summary>
    public class EmptyResultException : Exception
    {
        public EmptyResultException()
            : base()
        {

        }
    }
}

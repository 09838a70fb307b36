/*
 * Exception type with only a parameterless constructor and no message.
 */
using System;

namespace App.Helpers.Worker.HeepExceptions
{
    public class BadRequestException : Exception
    {
        public BadRequestException()
            : base()
        {

        }
    }
}

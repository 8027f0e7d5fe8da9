using System;

namespace Common.Core.Exceptions
{
    /// <summary>
    /// Base of the application's own exceptions. It declares no properties, so serializers that
    /// skip System.Exception's members write only what subclasses add.
    /// </summary>
    public class CommonException : Exception
    {
        public CommonException(string message) : base(message)
        {
        }

        public CommonException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

using System;

namespace UEAT
{
    /// <summary>
    /// Thrown when a property delegate has no usable target or accessor.
    /// </summary>
    public class InvalidPropertyException : Exception
    {
        public InvalidPropertyException(string message) : base(message) { }
    }
}

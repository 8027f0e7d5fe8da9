using System;

namespace JalleTro.Engine.Utils
{
    /// <summary>
    /// Marks a parameter that must not be null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}

using System;

namespace Android.Runtime
{
    /// <summary>
    /// Stands in for Android.Runtime.RegisterAttribute (Mono.Android): the Java name under which native
    /// code creates a managed class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

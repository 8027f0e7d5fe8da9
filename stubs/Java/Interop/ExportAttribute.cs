using System;

namespace Java.Interop
{
    /// <summary>
    /// Stands in for Java.Interop.ExportAttribute (Mono.Android.Export): the Java name of a method that
    /// native code calls.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = false)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

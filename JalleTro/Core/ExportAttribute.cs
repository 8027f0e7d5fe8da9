/*
 * Marks a method or constructor with an exported name; ModuleCaller keys each marked method by
 * that name and its parameter count.
 */
using System;

namespace JalleTro.Core
{
    [AttributeUsage(
        AttributeTargets.Method |
        AttributeTargets.Constructor,
        AllowMultiple = false,
        Inherited = false
    )]
    public class ExportAttribute : Attribute
    {
        public string Name { get; set; }

        public string SuperArgumentsString { get; set; }

        public ExportAttribute(string name)
        {
            Name = name;
        }
    }
}

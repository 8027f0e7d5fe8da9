using System;

namespace Common.Core.Repositories
{
    /// <summary>
    /// Marks a property that lookups search by, so the store keeps an index on it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IndexedAttribute : Attribute
    {
    }
}

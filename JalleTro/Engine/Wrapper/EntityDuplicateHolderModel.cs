/*
 * Groups the attribute copies of one repeating entity instance under its repeat index, which may
 * be null while unknown, together with the form locator recorded for it.
 */
using JalleTro.Engine;
using System.Collections.Generic;

namespace JalleTro.Engine.Wrapper
{
    public sealed class EntityDuplicateHolderModel
    {
        public int? RepeatableIndex { get; set; }
        public string EntityLocatorInForm { get; set; }
        public IList<AttributeDuplicateHolderModel> AttributeList { get; set; }

        public EntityDuplicateHolderModel(int? repeatableIndex, string locator = null)
        {
            RepeatableIndex = repeatableIndex;
            EntityLocatorInForm = locator;
            AttributeList = new List<AttributeDuplicateHolderModel>();
        }
    }
}

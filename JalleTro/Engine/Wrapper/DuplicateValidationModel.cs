/*
 * Result of one duplicate check: the valid and invalid tracked holders, the definition checked,
 * and whether the current index collides with another.
 */
using System.Collections.Generic;
using JalleTro.Engine;

namespace JalleTro.Engine.Wrapper
{
    public sealed class DuplicateValidationModel
    {
        public List<EntityDuplicateHolderModel> InvalidEntityTrackingList { get; set; }
        public List<EntityDuplicateHolderModel> ValidEntityTrackingList { get; set; }
        public EntityDefinitionModel EntityDefinition { get; set; }
        public bool IsDuplicate { get; set; }
    }
}

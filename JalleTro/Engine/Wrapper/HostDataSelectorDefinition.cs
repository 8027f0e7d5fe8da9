/*
 * A host element definition whose element type always reports DataSelector.
 */
namespace JalleTro.Engine.Wrapper
{
    public class HostDataSelectorDefinition : HostBaseElementDefinition
    {
        public override HostElementDefinitionType ElementType => HostElementDefinitionType.DataSelector;
    }
}

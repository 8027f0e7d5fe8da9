/*
 * Lets code read and replace a ConditionalObjectModel through one shared interface, without
 * knowing the concrete type.
 */
namespace JalleTro.Engine
{
    public interface HasConditionalObject
    {
        ConditionalObjectModel ConditionalObject
        {
            get;
            set;
        }
    }
}

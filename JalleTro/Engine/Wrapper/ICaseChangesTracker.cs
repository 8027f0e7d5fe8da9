/*
 * Both methods take no arguments, so any state they share is held by the implementing object.
 */
namespace JalleTro.Engine.Wrapper
{
    public interface ICaseChangesTracker
    {
        void SaveInitialState();
        void WriteChangesForEndState();
    }
}

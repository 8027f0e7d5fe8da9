/*
 * Contract for a processor that handles answers in one parameterless call.
 */
namespace JalleTro.Engine.Wrapper
{
    public interface IDataReuseProcessor
    {
        void ProcessAnswers();
    }
}

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Contract with a single parameterless method, so its inputs come from the implementing
    /// object's own state.
    /// </summary>
    public interface IFormModelProcessor
    {
        void ProcessAnswers();
    }
}

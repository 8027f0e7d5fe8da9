namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Contract for a single validator that checks one question model, taking messages from the
    /// resolver passed in.
    /// </summary>
    public interface IWidgetValidator
    {
        void Validate(ProcessQuestionModel model, IUserMessagesResolver messageResolver);
    }
}

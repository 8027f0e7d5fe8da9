/*
 * Contract for a model that carries an error flag and message.
 */
namespace JalleTro.Engine.Wrapper
{
    public interface IAnswerValidationModel
    {
        bool HasError { get; set; }

        string ErrorText { get; set; }
    }
}

/*
 * Contract with a single method that takes a data model processor and a form builder and returns a
 * bool.
 */
namespace JalleTro.Engine.Wrapper
{
    public interface IConditionProcessor
    {
        bool EvaluateConditionsForQuestions(IDataModelProcessor dmProcessor, IApplicationFormBuilder formBuilder);
    }
}

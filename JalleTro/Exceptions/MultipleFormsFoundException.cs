/*
 * Reports several matching forms under the code "M02013"; the form names arrive as one string,
 * which is also the single Parameters entry.
 */
namespace JalleTro.Exceptions
{
    public class MultipleFormsFoundException : MagnumException
    {
        public MultipleFormsFoundException(string formNames) : base(ExceptionGroup.M02 + "013", $"Multiple forms found: {formNames}")
        {
            Parameters = new[]{formNames};
        }
    }
}

/*
 * Abstract base that fixes the M04 prefix, so subclasses pass only a suffix; both constructors
 * prepend it the same way.
 */
namespace JalleTro.Exceptions
{
    public abstract class MagnumRuleBaseException : MagnumException
    {
        protected MagnumRuleBaseException(string code, string error) : base(ExceptionGroup.M04 + code, error) { }

        protected MagnumRuleBaseException(string code, string error, System.Exception innerException) : base(ExceptionGroup.M04 + code, error, innerException) { }

    }

}

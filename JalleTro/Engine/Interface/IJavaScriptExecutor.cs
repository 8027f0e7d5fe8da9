/*
 * Runs a script string and returns its result as an object.
 */
namespace JalleTro.Engine.Interface
{
    public interface IJavaScriptExecutor
    {
        object ExecuteAndGetResult(string script);
    }
}

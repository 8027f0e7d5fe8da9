/*
 * Contract with a single method that validates a case model against a concrete SyncResult
 * rulebase.
 */
using JalleTro.Engine;

namespace JalleTro.Engine.Wrapper
{
    public interface IBootstrapProductValidator
    {
        void Validate(CaseModel caseModel, SyncResult rulebase);
    }
}

/*
 * Contract for validating a case model against a rulebase, and for checking locator indexes
 * against a dictionary that the caller supplies.
 */
using JalleTro.Engine;
using System.Collections.Generic;

namespace JalleTro.Engine.Wrapper
{
    public interface IBootstrapFormValidator
    {
        void Validate(CaseModel caseModel, SyncResult rulebase);
        void ValidateLocatorIndex(string[] locatorList, int entityIndex, int repeatingIndex, IDictionary<string, int> locatorIndexWatcher);
    }
}

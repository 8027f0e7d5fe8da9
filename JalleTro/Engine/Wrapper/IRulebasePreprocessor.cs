using JalleTro.Engine;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Contract for checking and preprocessing a rulebase sync result before sync, each with a
    /// serializer passed in, and for adding bootstrap forms to it.
    /// </summary>
    public interface IRulebasePreprocessor
    {
        void CheckRulebaseBeforeSync(Interface.IRulebaseSyncResult syncResult, IEngineSerializationService serializer);
        void PreprocessRulebaseBeforeSync(Interface.IRulebaseSyncResult syncResult, IEngineSerializationService serializer);
        void AddBootstrapForms(Interface.IRulebaseSyncResult syncResult);
    }
}

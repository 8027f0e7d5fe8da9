/*
 * Contract for loading the latest rulebase asynchronously, with a loading check and a reset.
 */
using JalleTro.Engine.Interface;
using System.Threading.Tasks;

namespace JalleTro.Engine.Wrapper
{
    public interface IConcurrentRulebaseLoader
    {
        Task<IRulebaseSyncResult> GetLatestRulebaseTask();
        Task InitLatestRulebaseLoading();
        bool IsLoading();
        void Reset();
    }
}

/*
 * Contract that turns a case model and a rulebase sync result into a string package.
 */
namespace JalleTro.Engine.Wrapper
{
    public interface IDataModelPackageBuilder
    {
        string GetDataModelPackageForCase(CaseModel caseModel, Interface.IRulebaseSyncResult syncResult);
    }
}

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Contract that renders a case as a string submission, in a plain or composite form. Both
    /// methods include uuids unless shouldIncludeUuid is passed as false.
    /// </summary>
    public interface ISubmissionPackageBuilder
    {
        string GetSubmissionForCaseModel(CaseModel caseModel, Interface.IRulebaseSyncResult syncResult, bool shouldIncludeUuid = true);
        string GetCompositeSubmissionForCaseModel(CaseModel caseModel, Interface.IRulebaseSyncResult syncResult, bool shouldIncludeUuid = true);
    }
}

/*
 * The identity, language and rulebase version of one case.
 */
namespace JalleTro.Engine.Interface
{
    public interface ICaseModel
    {
        string Uuid { get; set; }

        string Language { get; set; }

        string RulebaseVersion { get; set; }
    }
}

/*
 * Case identity contract: a uuid, a language and a rulebase version, all settable.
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

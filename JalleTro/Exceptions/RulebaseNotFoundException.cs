/*
 * Reports a rulebase uuid that is not synchronized, under the code "M02015", keeping the uuid in
 * both RulebaseUuid and Parameters.
 */
namespace JalleTro.Exceptions
{
    public class RulebaseNotFoundException : MagnumException
    {
        public string RulebaseUuid { get; private set; }

        public RulebaseNotFoundException(string rulebaseUuid) : base(ExceptionGroup.M02 + "015", $"Rulebase with uuid='{rulebaseUuid}' not synchronized")
        {
            RulebaseUuid = rulebaseUuid;
            Parameters = new[] { rulebaseUuid };
        }
    }

}

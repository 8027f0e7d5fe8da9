/*
 * Runs the sample rulebase through the engine's serialization service. The first test reads the
 * JSON, checks it as done before a sync, and serializes the stored form object from GetFormObject.
 * It then reads that back with DeserializeSyncResult and asserts languages, form types, question
 * conditions, property types, calculation scripts and reference data. The second test checks that
 * enum values are written with the rulebase's own strings.
 */
using System.IO;
using System.Linq;
using JalleTro.Engine;
using JalleTro.Engine.Wrapper;
using Xunit;

namespace JalleTro.Tests
{
    public class RulebaseTests
    {
        readonly EngineSerializationService serializer = new EngineSerializationService();

        /// <summary>The rulebase as it is stored (GetFormObject) reads back into SyncResult, elements typed by their JSON.</summary>
        [Fact]
        public void RulebaseIsCheckedAndReadBackIntoSyncResult()
        {
            var json = serializer.Deserialize<RulebaseSyncJsonModel>(new StringReader(ModuleFixture.Data("rulebase.json")));
            // Any failure in the pre-sync check would throw here and fail the test before the
            // read-back.
            new RulebasePreprocessorBuilder().CheckRulebaseBeforeSync(json, serializer);

            // Serializing and reading back in one step means the asserts below test what a stored
            // rulebase becomes, not the model just parsed.
            var rulebase = (SyncResult)serializer.DeserializeSyncResult(new StringReader(serializer.Serialize(json.GetFormObject())));

            Assert.Equal(new[] { "en", "de" }, rulebase.Languages.Select(l => l.Code));
            var health = rulebase.BaseForms.Single(f => f.Uuid == "form-health");
            Assert.Equal(FormDefinitionType.BaseForm, health.Type);
            var questions = health.MainSection.ChildDefinitions.OfType<QuestionDefinitionModel>().ToList();
            Assert.Contains(questions, q => q.Uuid == "q-cigarettes" && q.ConditionalObject.hasConditions());
            // The occupation question must have exactly one property, and its runtime type, chosen
            // from the JSON, must be the absolute property model.
            Assert.IsType<FormElementAbsolutePropertyModel>(questions.Single(q => q.Uuid == "q-occupation").Properties.Single());
            Assert.Contains(rulebase.GetRootDataModel().EntityDefinitions.SelectMany(e => e.AttributeDefinitions), a => a.CalculationRule?.Script != null);
            Assert.Contains(rulebase.ReferenceData, r => r.ReferenceData.Count > 0);
        }

        /// <summary>Enum members the engine names differently are written with the rulebase's wire strings.</summary>
        [Fact]
        public void EnumAliasesAreWrittenAsTheirWireStrings()
        {
            // FromObject gives a JSON object, so the enum values can be read as the strings that
            // were actually written.
            var form = serializer.FromObject(new FormDefinitionModel { Type = FormDefinitionType.Bootstrap, MainSection = new SectionDefinitionModel { ElementType = FormElementDefinitionType.Section } });

            Assert.Equal("BOOTSTRAP_FORM", (string)form["Type"]);
            Assert.Equal("SECTION", (string)form["MainSection"]["ElementType"]);
        }
    }
}

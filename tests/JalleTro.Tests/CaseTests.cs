/*
 * Checks the case calls of the module through m.Call. They cover starting a case from bootstrap
 * JSON, refusing bad bootstraps, and applying, updating, resuming, deleting and listing cases.
 * They also read navigation, forms, reference data and translations in the case language. A failed
 * call carries Success false and an error code that the tests compare with an exception class name
 * through nameof. Helpers build bootstraps with several lives, start a case under a fresh GUID and
 * read error codes. One test runs a second Module through its own ModuleCaller, and one calls
 * ReferenceDataBuilder directly on a deserialized rulebase.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using JalleTro.Core;
using JalleTro.Engine;
using JalleTro.Engine.Wrapper;
using JalleTro.Exceptions;
using Module = JalleTro.Forms.Android.Module;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalleTro.Tests
{
    [Collection("module")]
    public class CaseTests
    {
        readonly ModuleFixture m;

        public CaseTests(ModuleFixture m)
        {
            this.m = m;
        }

        /// <summary>
        /// The test bootstrap with its life given by the external id L1, and a copy of that life for
        /// each further id (L2, L3...).
        /// </summary>
        static string Bootstrap(int lives)
        {
            // Only the attributes array of bootstrap.json is kept. For lives = 2, an attribute
            // case.life[0].x appears twice, as case.life[lifeId=L1].x and as
            // case.life[lifeId=L2].x.
            var life = JObject.Parse(ModuleFixture.Data("bootstrap.json"))["attributes"];
            var attributes = new JArray();
            for (var i = 1; i <= lives; i++)
            {
                foreach (var attribute in life)
                {
                    var copy = (JObject)attribute.DeepClone();
                    copy["attribute"] = ((string)copy["attribute"]).Replace("life[0]", $"life[lifeId=L{i}]");
                    attributes.Add(copy);
                }
            }
            return new JObject { ["attributes"] = attributes }.ToString();
        }

        /// <summary>
        /// Asserts that the call failed and returns the code from ApiErrorObject.ErrorObject.
        /// </summary>
        static string ErrorCode(JObject result)
        {
            Assert.False((bool)result["Success"]);
            return (string)result["ApiErrorObject"]["ErrorObject"]["Code"];
        }

        /// <summary>
        /// Starts the module with the unchanged rulebase, then a case under a fresh GUID, and
        /// requires the start to succeed.
        /// </summary>
        string StartCase(string bootstrap, string language)
        {
            m.StartWithRulebase();
            var caseId = Guid.NewGuid().ToString();
            Assert.True((bool)m.Call("startCase", bootstrap, caseId, language)["Success"]);
            return caseId;
        }

        /// <summary>
        /// True when getCases lists a case whose Uuid is caseId.
        /// </summary>
        bool IsListed(string caseId) => m.Call("getCases")["Data"].Any(c => (string)c["Uuid"] == caseId);

        [Fact]
        public void StartCaseAnswersNavigationOfEveryLifeInCaseLanguage()
        {
            // The bootstrap form asks for at least two lives, and the case has two.
            m.StartWithRulebase(rulebase => rulebase.SelectToken("$..childDefinitions[?(@.uuid=='bf-life-lives')]")["properties"] =
                new JArray(new JObject { ["name"] = "MIN_VALUE", ["type"] = "ABSOLUTE", ["value"] = 2 }));
            var caseId = Guid.NewGuid().ToString();

            // The Data of startCase holds the navigation of each life, here lives 0 and 1, and the
            // case id.
            var form = m.Call("startCase", Bootstrap(2), caseId, "de")["Data"];

            Assert.Equal(caseId, (string)form["CaseId"]);
            Assert.Equal(new[] { 0, 1 }, form["LifeList"].Select(l => (int)l["LifeIndex"]));
            // The title comes in the case language, de, and not in English.
            Assert.Equal("Gesundheit und Lebensstil", (string)form["LifeList"][1]["NavigationModel"]["NavigationList"][0]["Title"]);
            // The language given at the start is stored with the case and listed by getCases.
            Assert.Equal("de", (string)m.Call("getCases")["Data"].Single(c => (string)c["Uuid"] == caseId)["Language"]);
        }

        [Fact]
        public void StartCaseReadsDecimalsWithAPointInAnyCulture()
        {
            // Two DECIMAL attributes are added to the life entity so that the bootstrap below can
            // set them, one as text and one as a JSON number.
            m.StartWithRulebase(rulebase =>
            {
                var attributes = (JArray)rulebase.SelectToken("$..entityDefinitions[?(@.uuid=='ent-life')].attributeDefinitions");
                attributes.Add(new JObject { ["uuid"] = "attr-life-height", ["name"] = "height", ["attributeType"] = "DECIMAL" });
                attributes.Add(new JObject { ["uuid"] = "attr-life-weight", ["name"] = "weight", ["attributeType"] = "DECIMAL" });
            });
            var bootstrap = JObject.Parse(ModuleFixture.Data("bootstrap.json"));
            ((JArray)bootstrap["attributes"]).Add(new JObject { ["attribute"] = "case.life[0].height", ["valueAsString"] = "1.5" });
            ((JArray)bootstrap["attributes"]).Add(new JObject { ["attribute"] = "case.life[0].weight", ["value"] = new JObject { ["decimalValue"] = 72.5 } });
            var caseId = Guid.NewGuid().ToString();

            // The start runs inside ModuleFixture.InCommaCulture, and it must still read 1.5 and
            // 72.5 as written.
            Assert.True((bool)ModuleFixture.InCommaCulture(() => m.Call("startCase", bootstrap.ToString(), caseId, "en"))["Success"]);

            // The first instance of the first child entity is life 0, whose attributes carry name
            // and value.
            var life = JObject.Parse((string)m.Call("getCaseDataModel", caseId)["Data"])["childEntities"][0]["repeatingInstances"][0];
            decimal Value(string name) => (decimal)life["attributes"].Single(a => (string)a["name"] == name)["value"];
            Assert.Equal(1.5m, Value("height"));
            Assert.Equal(72.5m, Value("weight"));
        }

        [Fact]
        public void BootstrapThatFailsValidationGivesItsErrorAndStoresNoCase()
        {
            m.StartWithRulebase();
            var bootstrap = ModuleFixture.Data("bootstrap.json");
            var withoutBirthDate = JObject.Parse(bootstrap);
            // Removing the date-of-birth attribute leaves a mandatory bootstrap question
            // unanswered.
            withoutBirthDate["attributes"].Single(a => ((string)a["attribute"]).EndsWith("dateOfBirth")).Remove();

            // Each refusal must give the expected code and leave no case behind in getCases.
            void Refused(string json, string language, string code)
            {
                var caseId = Guid.NewGuid().ToString();
                Assert.Equal(code, ErrorCode(m.Call("startCase", json, caseId, language)));
                Assert.False(IsListed(caseId));
            }

            // A mandatory question of a bootstrap form without its attribute.
            Refused(withoutBirthDate.ToString(), "en", nameof(MalformedBootstrapException));
            // Repeating instances must be numbered from 0 without gaps.
            Refused(bootstrap.Replace("life[0]", "life[1]"), "en", nameof(MalformedBootstrapException));
            // A reference value the rulebase does not know.
            Refused(bootstrap.Replace("rd-role-insured", "rd-role-payer"), "en", nameof(MalformedBootstrapException));
            // Text that is not JSON.
            Refused("attributes: none", "en", nameof(MalformedBootstrapException));
            // The unchanged bootstrap is refused only because of the language fr.
            Refused(bootstrap, "fr", nameof(LanguageNotFoundException));
        }

        [Fact]
        public void StartCaseWithTakenIdIsRefused()
        {
            var caseId = StartCase(ModuleFixture.Data("bootstrap.json"), "en");

            // Starting again under the same id is refused, and so is an empty id.
            Assert.Equal(nameof(DuplicateCaseIdException), ErrorCode(m.Call("startCase", ModuleFixture.Data("bootstrap.json"), caseId, "en")));
            Assert.Equal(nameof(EmptyCaseIdException), ErrorCode(m.Call("startCase", ModuleFixture.Data("bootstrap.json"), "", "en")));
        }

        [Fact]
        public void ApplyCaseBuildsTheFormsOfANewCase()
        {
            var caseId = StartCase(Bootstrap(2), "en");
            // With status NEW, resumeCase opens the case on the bootstrap forms.
            Assert.True((bool)m.Call("setCaseStatus", caseId, "NEW", null)["Success"]);

            // A new case opens on the bootstrap forms, held under life index -1.
            var bootstrapForms = m.Call("resumeCase", caseId)["Data"]["LifeList"].Single();
            Assert.Equal(-1, (int)bootstrapForms["LifeIndex"]);
            Assert.Equal("Bootstrap_Form", (string)bootstrapForms["NavigationModel"]["ApplicationFormUuid"]);

            // applyCase builds both lives from the bootstrap; after IN_PROGRESS, resumeCase lists
            // them and life 1 opens on the health form.
            Assert.True((bool)m.Call("applyCase", caseId)["Success"]);
            Assert.True((bool)m.Call("setCaseStatus", caseId, "IN_PROGRESS", null)["Success"]);

            var lives = m.Call("resumeCase", caseId)["Data"]["LifeList"];
            Assert.Equal(2, lives.Count());
            Assert.Equal("form-health", (string)m.Call("getNavigationForLife", caseId, 1)["Data"]["NavigationList"][0]["Uuid"]);
        }

        [Fact]
        public void UpdateCaseBootstrapAddsALifeAndKeepsTheAnswers()
        {
            var caseId = StartCase(Bootstrap(2), "en");
            // An answer for life 0 is processed and saved, so the update has an answer to carry
            // over.
            m.Call("getFormForNavigation", "form-health", "", caseId, 0);
            m.Call("processQuestions", "[{\"locator\":\"q-occupation\",\"navigationLocator\":\"form-health\",\"answer\":\"Teacher\"}]", caseId, 0, "form-health");
            Assert.True((bool)m.Call("saveForm", "{\"Uuid\":\"form-health\",\"Type\":\"Base\"}", caseId, 0)["Success"]);

            // Bootstrap(3) keeps L1 and L2 and adds L3; the two existing lives are transferred
            // with their answers, none become invalid, and the total is 3.
            var changes = m.Call("updateCaseBootstrap", caseId, Bootstrap(3))["Data"];

            Assert.Equal(3, (int)changes["TotalLifeCount"]);
            Assert.Equal(2, (int)changes["TransferredLifeCount"]);
            Assert.True((int)changes["TransferredQuestionCount"] > 0);
            Assert.Equal(0, (int)changes["InvalidQuestionCount"]);
            var lives = m.Call("getCaseAnswers", caseId)["Data"]["LifeList"];
            Assert.Equal(new[] { "L1", "L2", "L3" }, lives.Select(l => (string)l["ExternalId"]));
            // The answer saved before the update is still on L1.
            Assert.Equal("Teacher", (string)lives[0]["Forms"][0]["ChildElements"].Single(q => (string)q["Uuid"] == "q-occupation")["Answer"]);
        }

        [Fact]
        public void UpdateCaseBootstrapNeedsLivesWithExternalIdsAndLeavesTheCaseOnFailure()
        {
            var caseId = StartCase(Bootstrap(1), "en");

            // bootstrap.json names its life as life[0], with no external id, so the update is
            // refused and the case keeps its one life L1.
            Assert.Equal(nameof(MagnumCopyCaseException), ErrorCode(m.Call("updateCaseBootstrap", caseId, ModuleFixture.Data("bootstrap.json"))));
            Assert.Equal("L1", (string)m.Call("getCaseAnswers", caseId)["Data"]["LifeList"].Single()["ExternalId"]);
            // An unknown case id gives CaseNotFoundException.
            Assert.Equal(nameof(CaseNotFoundException), ErrorCode(m.Call("updateCaseBootstrap", Guid.NewGuid().ToString(), Bootstrap(1))));
        }

        [Fact]
        public void ResumeCaseAfterNewStartupAnswersItsNavigation()
        {
            var caseId = StartCase(Bootstrap(2), "de");

            // A new startup registers new services, so nothing of the case is left in memory.
            var module = new Module();
            // The caller is built over the public instance methods of the new Module, inherited
            // ones included.
            var caller = new ModuleCaller(module.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy), module);
            // startup takes the fixture's startup JSON as its one argument and returns a JSON
            // string, which must report success.
            Assert.True((bool)JObject.Parse((string)caller.Call("startup", new JArray(ModuleFixture.StartupJson)))["Success"]);

            // The case started before the second startup still resumes with its language and both
            // lives.
            var form = m.Call("resumeCase", caseId)["Data"];
            Assert.Equal("de", (string)form["Language"]);
            Assert.Equal(2, form["LifeList"].Count());
            Assert.Equal(nameof(CaseNotFoundException), ErrorCode(m.Call("resumeCase", Guid.NewGuid().ToString())));
        }

        [Fact]
        public void DeletedCaseIsNotListedAndCannotBeResumed()
        {
            var caseId = StartCase(ModuleFixture.Data("bootstrap.json"), "en");
            // The case is listed before it is deleted, so the later absence from the list shows
            // the deletion.
            Assert.True(IsListed(caseId));

            Assert.True((bool)m.Call("deleteCase", caseId)["Success"]);

            Assert.False(IsListed(caseId));
            Assert.Equal(nameof(CaseNotFoundException), ErrorCode(m.Call("resumeCase", caseId)));
        }

        [Fact]
        public void NavigationForLifeFramesActivatedDrilldownsWithTheThemeOfTheirClassifier()
        {
            var caseId = StartCase(Bootstrap(2), "de");
            m.Call("getFormForNavigation", "form-health", "", caseId, 0);
            // Answering asthma to q-conditions for life 0 activates that life's drilldown.
            m.Call("processQuestions", "[{\"locator\":\"q-conditions\",\"navigationLocator\":\"form-health\",\"answer\":\"rd-cond-asthma\"}]", caseId, 0, "form-health");

            var navigation = m.Call("getNavigationForLife", caseId, 0)["Data"]["NavigationList"];

            // After the base form, the drilldown is framed by a header and a footer, and the
            // header carries the German title of the theme.
            Assert.Equal(new[] { "Base", "DrilldownHeader", "Drilldown", "DrilldownFooter" }, navigation.Select(n => (string)n["Type"]));
            Assert.Equal("Angaben zu Erkrankungen", (string)navigation[1]["Title"]);
            Assert.Equal("ddf-asthma", (string)navigation[2]["Uuid"]);
            // The other life has no drilldown, so its navigation is left as it is.
            Assert.Single(m.Call("getNavigationForLife", caseId, 1)["Data"]["NavigationList"]);
            // An unknown case id gives CaseNotFoundException here too.
            Assert.Equal(nameof(CaseNotFoundException), ErrorCode(m.Call("getNavigationForLife", Guid.NewGuid().ToString(), 0)));
        }

        [Fact]
        public void FormForNavigationHasTextsInCaseLanguagePropertiesAndVisibility()
        {
            var caseId = StartCase(Bootstrap(2), "de");

            // The navigation index is null here, and the base form still opens for life 1.
            var navigation = m.Call("getFormForNavigation", "form-health", null, caseId, 1)["Data"];

            var questions = navigation["FormDefinition"]["ChildElements"];
            Assert.Equal("Bitte für die versicherte Person beantworten.", (string)navigation["FormDefinition"]["Preamble"]);
            Assert.Equal("Rauchen Sie?", (string)questions.Single(q => (string)q["Uuid"] == "q-smoker")["Title"]);
            // Properties come with their values; MAX_LENGTH of q-occupation is 50.
            Assert.Equal(50, (int)questions.Single(q => (string)q["Uuid"] == "q-occupation")["Properties"].Single(p => (string)p["Name"] == "MAX_LENGTH")["Value"]);
            var elements = navigation["FormModel"]["FormElements"];
            // The number of cigarettes is shown only once the person says they smoke.
            Assert.False((bool)elements.Single(e => (string)e["Uuid"] == "q-cigarettes")["IsVisible"]);
            Assert.True((bool)elements.Single(e => (string)e["Uuid"] == "q-smoker")["IsVisible"]);
            // An unknown form uuid gives NoFormAvailableException.
            Assert.Equal(nameof(NoFormAvailableException), ErrorCode(m.Call("getFormForNavigation", "form-unknown", null, caseId, 1)));
        }

        [Fact]
        public void ReferenceDataOfAQuestionInCaseLanguage()
        {
            var caseId = StartCase(Bootstrap(2), "de");

            // The options of q-smoker are requested for life 1 of a case in de.
            var options = m.Call("getReferenceData", "q-smoker", "form-health", caseId, 1)["Data"];

            Assert.Equal("q-smoker", (string)options["Uuid"]);
            // The titles come in the case language and in this order.
            Assert.Equal(new[] { "Ja", "Nein" }, options["ReferenceData"].Select(r => (string)r["Title"]));
        }

        [Fact]
        public void ReferenceDataIsLimitedToTheSubsetOfTheQuestion()
        {
            // The rulebase is deserialized directly from rulebase.json, without the module, so
            // that the question definition can be changed in place.
            var rulebase = (SyncResult)new EngineSerializationService().DeserializeSyncResult(new StringReader(ModuleFixture.Data("rulebase.json")));
            var question = (QuestionDefinitionModel)rulebase.GetElementDefinitionByElementUuid("q-conditions");
            // Only the language of the case model is set, and the builder is called for life index
            // 0.
            var caseModel = new CaseModel { Language = "en" };

            // Without a subset, q-conditions offers two options.
            Assert.Equal(2, ReferenceDataBuilder.GatherReferenceData(question, rulebase, caseModel, 0).Count);

            // A subset naming only rd-cond-diabetes narrows the options to that one.
            question.ReferenceDataSubset = new[] { new ReferenceDataSubsetModel { Uuids = new[] { "rd-cond-diabetes" } } };
            var options = ReferenceDataBuilder.GatherReferenceData(question, rulebase, caseModel, 0);

            Assert.Equal("Diabetes", options.Single().Title);
        }

        [Fact]
        public void TranslationsInCaseLanguage()
        {
            var caseId = StartCase(ModuleFixture.Data("bootstrap.json"), "de");

            var translations = m.Call("getTranslations", caseId)["Data"];

            // Codes come with their label in the case language.
            Assert.Equal("Hinzufügen", (string)translations.Single(t => (string)t["Code"] == "REPEATING_SECTION_ADD")["Translation"]);
            // A code the rulebase has no label for comes without a translation.
            Assert.Null(translations.Single(t => (string)t["Code"] == "SPINNER_DONE")["Translation"]);
        }
    }
}

/*
 * Tests that drive cases through a shared module fixture by naming its API calls as strings and
 * reading the JSON results. Most tests first load a rule set, sometimes after editing its JSON in
 * a callback. They then start a case and open its health form, post answers through
 * processQuestions, and check the returned visibility, error, completeness and navigation updates.
 * Later reads of the case come back as answer lists, a data model or a status. The last few tests
 * build validators, the message resolver and the status builder directly and do not use the
 * fixture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalleTro.Engine;
using JalleTro.Engine.Wrapper;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalleTro.Tests
{
    /// <summary>
    /// Answering questions on a started case (conditions, calculations, validation, drill-downs)
    /// and reading the case back.
    /// </summary>
    [Collection("module")]
    public class AnswerTests
    {
        readonly ModuleFixture m;

        /// <summary>
        /// xUnit passes in the collection fixture, and every class in the "module" collection
        /// shares that one instance. That is why each test starts its own case under a new id
        /// instead of reusing another test's case.
        /// </summary>
        public AnswerTests(ModuleFixture m)
        {
            this.m = m;
        }

        /// <summary>
        /// Builds a one-element request array. For example, Answer("q-smoker", "rd-no") gives
        /// [{"locator":"q-smoker","navigationLocator":"form-health","answer":"rd-no"}]. The
        /// navigation locator defaults to the health form, so drill-down answers must pass their
        /// own locator.
        /// </summary>
        static string Answer(string locator, string answer, string navigationLocator = "form-health") =>
            new JArray(new JObject { ["locator"] = locator, ["navigationLocator"] = navigationLocator, ["answer"] = answer }).ToString();

        /// <summary>
        /// Reads the error code from the nested error object, so it is only used on calls that are
        /// expected to fail.
        /// </summary>
        static string ErrorCode(JObject result) => (string)result["ApiErrorObject"]["ErrorObject"]["Code"];

        /// <summary>Starts a case from the test bootstrap and opens its health form, as the UI does before answering.</summary>
        string StartCase(string language = "en", string lifeLocator = "life[0]")
        {
            // A fresh Guid per call keeps cases from different tests apart on the shared fixture.
            var caseId = Guid.NewGuid().ToString();
            // Text replacement on the raw bootstrap lets copy tests address the life as
            // "life[lifeId=P-1]" instead of by position.
            var bootstrap = ModuleFixture.Data("bootstrap.json").Replace("life[0]", lifeLocator);
            Assert.True((bool)m.Call("startCase", bootstrap, caseId, language)["Success"]);
            // Answers are processed against an opened form, so this must succeed before any
            // Process call on the case.
            Assert.True((bool)m.Call("getFormForNavigation", "form-health", "", caseId, 0)["Success"]);
            return caseId;
        }

        JObject Process(string caseId, string request, string navigationUuid = "form-health")
        {
            // Success is asserted here so that a failing request stops the test at the step that
            // failed, not at a later lookup into missing data.
            var result = m.Call("processQuestions", request, caseId, 0, navigationUuid);
            Assert.True((bool)result["Success"]);
            return result;
        }

        /// <summary>Posts every request of answers.json and returns the answers of each.</summary>
        List<JArray> PostTestAnswers(string caseId) =>
            JArray.Parse(ModuleFixture.Data("answers.json")).Select(r => (JArray)Process(caseId, r.ToString())["Data"]).ToList();

        /// <summary>
        /// Flattens the child elements of every form of the first life. Single fails the test if
        /// the uuid is missing or appears in more than one form.
        /// </summary>
        static JToken Question(JObject caseAnswers, string uuid) =>
            caseAnswers["Data"]["LifeList"][0]["Forms"].SelectMany(f => f["ChildElements"]).Single(q => (string)q["Uuid"] == uuid);

        [Fact]
        public void ProcessQuestionsShowsValidatesCompletesAndOpensDrilldown()
        {
            m.StartWithRulebase();
            var caseId = StartCase();

            // The requests in answers.json are expected in this order: show cigarettes, then one
            // invalid and one valid answer, then case completion, then opening the asthma
            // drill-down.
            var results = PostTestAnswers(caseId);

            // Single also asserts that the first answer changes the visibility of exactly one
            // question.
            var shown = results[0][0]["VisibilityChanges"].Single();
            Assert.Equal("q-cigarettes", (string)shown["Locator"]);
            Assert.True((bool)shown["Visibility"]);
            var invalid = results[1].Single(a => (string)a["Locator"] == "q-cigarettes");
            Assert.True((bool)invalid["HasError"]);
            Assert.Equal("Only whole numbers are allowed, e.g. 123", (string)invalid["ErrorText"]);
            Assert.False((bool)results[1].Single(a => (string)a["Locator"] == "q-last-checkup")["HasError"]);
            Assert.Equal("COMPLETE", (string)results[2][0]["CompletenessUpdates"]["CaseCompletenessNew"]);
            // Exactly one navigation update is expected: the drill-down being activated.
            var opened = results[3][0]["NavigationUpdates"].Single();
            Assert.Equal("ddf-asthma", (string)opened["FormUuid"]);
            Assert.True((bool)opened["IsActivated"]);
            // The opened drill-down form is still unanswered, so the life is incomplete again.
            Assert.Equal("INCOMPLETE", (string)results[3][0]["CompletenessUpdates"]["CurrentLifeCompletenessNew"]);
        }

        [Fact]
        public void ConditionHidesQuestionWhenAnswerDoesNotMatch()
        {
            m.StartWithRulebase();
            var caseId = StartCase();

            // The "no" answer does not match the condition on q-cigarettes, so the only visibility
            // change hides it.
            var visibility = Process(caseId, Answer("q-smoker", "rd-no"))["Data"][0]["VisibilityChanges"].Single();

            Assert.Equal("q-cigarettes", (string)visibility["Locator"]);
            Assert.False((bool)visibility["Visibility"]);
        }

        [Fact]
        public void ConditionShowsABaseFormWhileTheNextOneStaysHidden()
        {
            // Two base forms after the health form: one for smokers, then one for non-smokers.
            m.StartWithRulebase(rulebase =>
            {
                // The existing condition of q-cigarettes serves as a template, so both new forms
                // depend on the smoker answer in the same way.
                var condition = rulebase.SelectToken("$..childDefinitions[?(@.uuid=='q-cigarettes')].formConditionalObject");
                // The condition maps are kept per main section uuid, also across a new sync.
                rulebase["baseForms"][0]["mainSection"]["uuid"] = "form-health-main-with-forms";
                // The smoker form sits at index 2 and the non-smoker form at index 3. Each is
                // shown only when q-smoker has the matching answer.
                foreach (var (uuid, index, smoker) in new[] { ("form-smoker", 2, "rd-yes"), ("form-non-smoker", 3, "rd-no") })
                {
                    var shownWhen = condition.DeepClone();
                    // Only the first "value" token of the cloned condition is replaced with the
                    // answer each form needs.
                    shownWhen.SelectToken("$..value").Replace(smoker);
                    ((JArray)rulebase["baseForms"]).Add(new JObject
                    {
                        ["uuid"] = uuid, ["name"] = uuid, ["type"] = "BASE_FORM", ["index"] = index, ["title"] = rulebase["baseForms"][0]["title"],
                        ["mainSection"] = new JObject { ["uuid"] = uuid + "-main", ["elementType"] = "SECTION", ["childDefinitions"] = new JArray() }
                    });
                    ((JArray)rulebase["applicationForms"][0]["elements"]).Add(new JObject
                    {
                        ["uuid"] = "afe-" + uuid, ["type"] = "FORM", ["index"] = index, ["formDefinition"] = new JObject { ["uuid"] = uuid }, ["formConditionalObject"] = shownWhen
                    });
                }
            });
            var caseId = StartCase();

            Process(caseId, Answer("q-smoker", "rd-yes"));

            // After "rd-yes" the navigation holds the health form and the smoker form. The
            // non-smoker form stays out of the list because its condition does not match.
            var navigation = m.Call("getNavigationForLife", caseId, 0)["Data"]["NavigationList"].Select(n => (string)n["Uuid"]);
            Assert.Equal(new[] { "form-health", "form-smoker" }, navigation);
        }

        [Fact]
        public void ValidationMessagesFollowTheCaseLanguage()
        {
            m.StartWithRulebase();
            // The case language is "de", so messages that the rule set translates come back in
            // German.
            var caseId = StartCase("de");
            Process(caseId, Answer("q-smoker", "rd-yes"));

            // 500 lies outside the question's 1 to 100 range.
            var outOfRange = Process(caseId, Answer("q-cigarettes", "500"))["Data"][0];
            // An ISO-style date does not match the expected dd/MM/yyyy format.
            var wrongDate = Process(caseId, Answer("q-last-checkup", "2024-03-05"))["Data"][0];
            var unknownReference = Process(caseId, Answer("q-smoker", "rd-maybe"))["Data"][0];
            // Two references joined by ';' are sent to a single-choice question.
            var twoReferences = Process(caseId, Answer("q-smoker", "rd-yes;rd-no"))["Data"][0];

            Assert.Equal("Der Wert muss zwischen 1 und 100 liegen.", (string)outOfRange["ErrorText"]);
            Assert.Equal("Bitte ein gültiges Datum im Format dd/MM/yyyy eingeben", (string)wrongDate["ErrorText"]);
            // No user message of the rulebase has these codes, so the built-in texts are given.
            Assert.Equal("The value entered is not in the list of allowed values. Please select a value from the list.", (string)unknownReference["ErrorText"]);
            Assert.Equal("Multiple values are not allowed in this question.", (string)twoReferences["ErrorText"]);
        }

        [Fact]
        public void DrilldownAnswerCompletesTheLifeAndDeselectingClosesIt()
        {
            m.StartWithRulebase();
            var caseId = StartCase();
            PostTestAnswers(caseId);
            // The drill-down form must be opened before its question can be answered, just as
            // StartCase opens the health form.
            Assert.True((bool)m.Call("getFormForNavigation", "ddf-asthma", "0", caseId, 0)["Success"]);

            // The answer's navigation locator carries the drill-down instance index, and the
            // request is processed under the drill-down's uuid.
            var answered = Process(caseId, Answer("q-asthma-year", "2015", "ddf-asthma[0]"), "ddf-asthma")["Data"][0];
            Assert.True((bool)m.Call("getFormForNavigation", "form-health", "", caseId, 0)["Success"]);
            // The posted answers had chosen asthma and diabetes. Sending only diabetes deselects
            // asthma, so its drill-down is closed.
            var deselected = Process(caseId, Answer("q-conditions", "rd-cond-diabetes"))["Data"][0];

            Assert.False((bool)answered["HasError"]);
            Assert.Equal("COMPLETE", (string)answered["CompletenessUpdates"]["CaseCompletenessNew"]);
            var closed = deselected["NavigationUpdates"].Single();
            Assert.Equal("ddf-asthma", (string)closed["FormUuid"]);
            Assert.False((bool)closed["IsActivated"]);
        }

        [Fact]
        public void GetCaseDataModelHoldsAnswersAndCalculatedValues()
        {
            // The life also reads the check-up date through its lifestyle, whose name begins with
            // "life" (in a rulebase of its own, as calculation dependencies are kept per rulebase uuid).
            m.StartWithRulebase(rulebase =>
            {
                // A separate rule-set uuid keeps this changed calculation from sharing dependency
                // data with the unchanged rule set used by other tests.
                rulebase["rulebaseUuid"] = "rb-life-reads-lifestyle";
                ((JArray)rulebase.SelectToken("dataModels[0].entityDefinitions[?(@.uuid=='ent-life')].attributeDefinitions")).Add(JObject.Parse(
                    "{\"uuid\":\"attr-life-checkup-months\",\"name\":\"checkupMonths\",\"attributeType\":\"INTEGER\",\"calculationRule\":{\"type\":\"CALCULATION\"," +
                    "\"script\":\"context.timeBetween('case.life.lifestyle.lastMedicalCheckup', 'case.sessionDate', 'MONTHS')\",\"attributeDependencies\":[\"attr-lifestyle-last-checkup\"]}}"));
            });
            var caseId = StartCase();
            // Only the check-up date is answered, and both calculated month counts are derived
            // from it.
            Process(caseId, Answer("q-last-checkup", "05/03/2024"));

            // The data model comes back as a JSON string inside Data and must be parsed before the
            // first life can be read.
            var life = JObject.Parse((string)m.Call("getCaseDataModel", caseId)["Data"])["childEntities"][0]["repeatingInstances"][0];
            int Value(JToken entity, string name) => (int)entity["attributes"].Single(a => (string)a["name"] == name)["value"];

            var today = DateTime.Today;
            // Whole months since 5 March 2024, less one while the current day is before the 5th.
            // For example, on 10 June 2025: 12 + 6 - 3 - 0 = 15. On 4 June 2025 the result is 14.
            var months = (today.Year - 2024) * 12 + today.Month - 3 - (today.Day < 5 ? 1 : 0);
            // Age in whole years from 20 May 1990. For example, on 1 March 2025: 35 - 1 = 34,
            // because the birthday has not yet come.
            var years = today.Year - 1990 - (today < new DateTime(today.Year, 5, 20) ? 1 : 0);
            Assert.Equal(years, Value(life, "AgeAttained"));
            Assert.Equal(months, Value(life["childEntities"].Single(e => (string)e["name"] == "lifestyle"), "monthsSinceCheckup"));
            Assert.Equal(months, Value(life, "checkupMonths"));
        }

        [Fact]
        public void SaveFormKeepsTheAnswersWhenTheCaseIsLoadedAgain()
        {
            m.StartWithRulebase();
            var caseId = StartCase();
            PostTestAnswers(caseId);

            // The health form is saved, then the case is saved and closed, so the answers are in
            // storage before the cache is replaced.
            Assert.True((bool)m.Call("saveForm", "{\"Uuid\":\"form-health\",\"Type\":\"Base\"}", caseId, 0)["Success"]);
            Assert.True((bool)m.Call("saveClosedCase", caseId, 0)["Success"]);
            // Another case takes the place of this one in the cache, so the next read loads it from the database.
            StartCase();

            // The answer is read back after the cache was taken by another case, which shows the
            // saved value survived.
            Assert.Equal("Teacher", (string)Question(m.Call("getCaseAnswers", caseId), "q-occupation")["Answer"]);
            Assert.Equal(0, (int)m.Call("resumeCase", caseId)["Data"]["LastLifeIndex"]);
        }

        [Fact]
        public void GetCaseAnswersGivesDisplayValues()
        {
            m.StartWithRulebase();
            var caseId = StartCase();
            PostTestAnswers(caseId);

            var answers = m.Call("getCaseAnswers", caseId);

            // The reference answer is given as its label, not as its id.
            Assert.Equal("Yes", (string)Question(answers, "q-smoker")["Answer"]);
            Assert.Equal("05/03/2024", (string)Question(answers, "q-last-checkup")["Answer"]);
            // The answers of a multi-select question are joined with "; ".
            Assert.Equal("Asthma; Diabetes", (string)Question(answers, "q-conditions")["Answer"]);
            Assert.Equal("Year of diagnosis", (string)Question(answers, "q-asthma-year")["Title"]);
            // The asthma drill-down opened by the posted answers is still unanswered, so the case
            // stays incomplete.
            Assert.Equal("INCOMPLETE", (string)answers["Data"]["CaseCompleteness"]);
        }

        [Fact]
        public void GetCaseAnswersMultilangGivesEveryLanguage()
        {
            m.StartWithRulebase();
            var caseId = StartCase();
            Process(caseId, Answer("q-smoker", "rd-yes"));

            var smoker = Question(m.Call("getCaseAnswersMultilang", caseId), "q-smoker");

            // Every language entry carries its own translated answer and title text.
            Assert.Equal("Ja", (string)smoker["Answer"].Single(t => (string)t["Lang"] == "de")["Text"]);
            Assert.Equal("Rauchen Sie?", (string)smoker["Title"].Single(t => (string)t["Lang"] == "de")["Text"]);
            Assert.Equal("Yes", (string)smoker["Answer"].Single(t => (string)t["Lang"] == "en")["Text"]);
        }

        [Fact]
        public void SetCaseStatusChangesStatusAndKeepsUserDataWhenNoneIsGiven()
        {
            m.StartWithRulebase();
            var caseId = StartCase();

            Assert.True((bool)m.Call("setCaseStatus", caseId, "SUBMITTED", "{\"agent\":\"A-7\"}")["Success"]);
            // A null user-data argument changes only the status and keeps the earlier user data.
            Assert.True((bool)m.Call("setCaseStatus", caseId, "REVIEWED", null)["Success"]);

            var status = m.Call("getCaseStatus", caseId)["Data"];
            Assert.Equal("REVIEWED", (string)status["CaseStatus"]);
            Assert.Equal("INCOMPLETE", (string)status["LifeList"][0]["LifeStatus"]);
            Assert.Equal("{\"agent\":\"A-7\"}", (string)m.Call("getUserData", caseId)["Data"]);
            // A 101-character status is rejected with the input-limitation error code.
            Assert.Equal("MagnumInputLimitationException", ErrorCode(m.Call("setCaseStatus", caseId, new string('S', 101), null)));
        }

        [Fact]
        public void SetUserDataReplacesTheUserData()
        {
            m.StartWithRulebase();
            var caseId = StartCase();

            Assert.True((bool)m.Call("setUserData", caseId, "{\"note\":\"first\"}")["Success"]);
            // The second call replaces the first value; it does not merge with it.
            Assert.True((bool)m.Call("setUserData", caseId, "{\"note\":\"second\"}")["Success"]);

            Assert.Equal("{\"note\":\"second\"}", (string)m.Call("getUserData", caseId)["Data"]);
        }

        [Fact]
        public void CopyLifeAnswersCopiesTheAnswersOfOneLife()
        {
            m.StartWithRulebase();
            var source = StartCase(lifeLocator: "life[lifeId=P-1]");
            Process(source, Answer("q-smoker", "rd-yes"));
            Process(source, Answer("q-occupation", "Teacher"));
            // The source form is saved before copying, so the answers are stored when they are
            // read for the copy.
            Assert.True((bool)m.Call("saveForm", "{\"Uuid\":\"form-health\",\"Type\":\"Base\"}", source, 0)["Success"]);
            var target = StartCase(lifeLocator: "life[lifeId=P-1]");

            var copied = m.Call("copyLifeAnswers", "P-1", source, target)["Data"];

            Assert.Equal(0, (int)copied["InvalidQuestionCount"]);
            // Zero invalid answers and equal totals mean that every question was transferred.
            Assert.Equal((int)copied["TotalQuestionCount"], (int)copied["TransferredQuestionCount"]);
            var answers = m.Call("getCaseAnswers", target);
            Assert.Equal("Teacher", (string)Question(answers, "q-occupation")["Answer"]);
            Assert.Equal("Yes", (string)Question(answers, "q-smoker")["Answer"]);
        }

        [Fact]
        public void CopyLifeAnswersRefusesAnotherLanguageAnUnknownLifeAndTheSameCase()
        {
            m.StartWithRulebase();
            var english = StartCase(lifeLocator: "life[lifeId=P-1]");
            var german = StartCase("de", "life[lifeId=P-1]");
            var other = StartCase(lifeLocator: "life[lifeId=P-1]");

            // Copying between cases in different languages is refused.
            Assert.Contains("Languages are different", (string)m.Call("copyLifeAnswers", "P-1", english, german)["ApiErrorObject"]["ErrorObject"]["Message"]);
            // A life id that is missing on the source case is refused, and the message names that
            // id.
            Assert.Contains("'P-9' not found on source", (string)m.Call("copyLifeAnswers", "P-9", english, other)["ApiErrorObject"]["ErrorObject"]["Message"]);
            // The target is the source id in upper case. Since it is refused as the same case, the
            // ids are compared without regard to letter case.
            Assert.Equal("MagnumCopyCaseException", ErrorCode(m.Call("copyLifeAnswers", "P-1", english, english.ToUpperInvariant())));
        }

        [Fact]
        public void NumberRangeValidatorHasInclusiveBoundsAndOneSidedMessages()
        {
            var messages = new UserMessagesResolver();
            ProcessQuestionModel Validate(WidgetValidatorNumberRange validator, string answer)
            {
                var model = new ProcessQuestionModel { Answer = answer };
                validator.Validate(model, messages);
                return model;
            }

            // Both bounds are inclusive, so 1 and 100 pass and 101 fails.
            var range = new WidgetValidatorNumberRange(1, 100);
            Assert.False(Validate(range, "1").HasError);
            Assert.False(Validate(range, "100").HasError);
            Assert.Equal("The value must be within the range 1 - 100.", Validate(range, "101").ErrorText);
            // A decimal value fails the integer check before the range is tested.
            Assert.Equal("Incorrect data type - only integer numbers are allowed, e.g. 123", Validate(range, "1.5").ErrorText);
            // With one bound null, the message names only the bound that is set.
            Assert.Equal("The value must not be less than 1.", Validate(new WidgetValidatorNumberRange(1, null), "0").ErrorText);
            Assert.Equal("The value must not be greater than 100.", Validate(new WidgetValidatorNumberRange(null, 100), "101").ErrorText);
        }

        [Fact]
        public void TypeAndLengthValidatorsCheckDateFormatCalculatedAttributesAndLength()
        {
            var messages = new UserMessagesResolver();
            var question = new QuestionDefinitionModel { DataType = FormElementDataType.Date };
            var date = new WidgetValidatorType(new AttributeDefinitionModel { AttributeType = AttributeType.DATE }, question, null);
            var partialDate = new WidgetValidatorType(new AttributeDefinitionModel { AttributeType = AttributeType.PARTIAL_DATE }, question, null);
            var calculated = new WidgetValidatorType(new AttributeDefinitionModel { AttributeType = AttributeType.INTEGER, CalculationRule = new CalculationRuleModel() }, question, null);
            ProcessQuestionModel Validate(WidgetValidatorBase validator, string answer)
            {
                var model = new ProcessQuestionModel { Answer = answer };
                validator.Validate(model, messages);
                return model;
            }

            Assert.False(Validate(date, "05/03/2024").HasError);
            Assert.Equal("Please enter a valid date in the following format: dd/MM/yyyy", Validate(date, "5.3.2024").ErrorText);
            // The format is right, but 31 February is not a real date, so it still fails.
            Assert.True(Validate(date, "31/02/2024").HasError);
            Assert.True(Validate(partialDate, "31/02/2024").HasError);
            // A partial date accepts a single-digit day and month.
            Assert.False(ModuleFixture.InCommaCulture(() => Validate(partialDate, "5/3/2024")).HasError);
            // An attribute that has a calculation rule rejects any answer typed into the form.
            Assert.StartsWith("This value cannot be submitted from this Form.", Validate(calculated, "12").ErrorText);
            Assert.False(Validate(new WidgetValidatorLength(3), "abc").HasError);
            // The maximum length is inclusive: three characters pass and four fail.
            Assert.Equal("The value exceeds maximum allowed length", Validate(new WidgetValidatorLength(3), "abcd").ErrorText);
        }

        [Fact]
        public void UserMessagesAreTranslatedWithTheDefaultLanguageAsFallback()
        {
            var messages = new UserMessagesResolver();
            var rangeMessage = new ReferenceDataModel
            {
                Code = "4025",
                Label = new TextResourceModel { Translations = new List<TranslationModel> { new TranslationModel { LanguageCode = "en", Text = "Between {{minValue}} and {{maxValue}}" } } }
            };
            // For language "de" only an "en" text exists for code 4025, so the default-language
            // text is used. Its {{minValue}} and {{maxValue}} placeholders are filled in.
            messages.SetUserMessagesForLanguage(new List<ReferenceDataModel> { rangeMessage }, "de", "en");

            Assert.Equal("Between 1 and 9", messages.GetFullRangeError("1", "9"));
            // No user message covers the minimum-only case, so the built-in text is returned.
            Assert.Equal("The value must not be less than 1.", messages.GetMinRangeError("1"));
        }

        [Fact]
        public void CaseIsCompleteOnlyWhenEveryLifeIs()
        {
            // A single incomplete life makes the whole case incomplete.
            Assert.Equal(CaseStatusType.Incomplete, CaseStatusBuilder.GetStatusForCase(new List<LifeStatusType> { LifeStatusType.Complete, LifeStatusType.Incomplete }));
            Assert.Equal(CaseStatusType.Complete, CaseStatusBuilder.GetStatusForCase(new List<LifeStatusType> { LifeStatusType.Complete, LifeStatusType.Complete }));
        }
    }
}

/*
 * Drives the module through m.Call from a case answered with the bootstrap and answers test data,
 * then checks what leaves it: the submit package with and without the rulebase uuid, the composite
 * package with its device data, and case export and import. Each test builds its own case under a
 * fresh Guid through AnsweredCase, which first reloads the example rulebase. Every call returns a
 * JSON object with a Success flag and then either Data or an ApiErrorObject, whose Code the tests
 * compare by exception name.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalleTro.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another and share the one ModuleFixture, so no
    /// two tests touch the module at once.
    /// </summary>
    [Collection("module")]
    public class SubmissionTests
    {
        readonly ModuleFixture m;

        public SubmissionTests(ModuleFixture m)
        {
            this.m = m;
        }

        /// <summary>Starts a case from the test bootstrap, posts the test answers and saves the form.</summary>
        private string AnsweredCase()
        {
            m.StartWithRulebase();
            var caseId = Guid.NewGuid().ToString();
            Assert.True((bool)m.Call("startCase", ModuleFixture.Data("bootstrap.json"), caseId, "en")["Success"]);
            // The order is start case, open the form, answer it, save it; answers are posted to
            // the form opened here.
            Assert.True((bool)m.Call("getFormForNavigation", "form-health", "", caseId, 0)["Success"]);
            // Each element of answers.json is one processQuestions request, written back as
            // compact JSON text because the call takes a string.
            foreach (var request in JArray.Parse(ModuleFixture.Data("answers.json")))
            {
                Assert.True((bool)m.Call("processQuestions", request.ToString(Formatting.None), caseId, 0, "form-health")["Success"]);
            }
            Assert.True((bool)m.Call("saveForm", "{\"Uuid\":\"form-health\",\"Type\":\"Base\"}", caseId, 0)["Success"]);
            return caseId;
        }

        /// <summary>
        /// The package comes back as a JSON string inside Data, so it is parsed into an object to
        /// compare its fields.
        /// </summary>
        private JObject Package(string name, string caseId)
        {
            var result = m.Call(name, caseId);
            Assert.True((bool)result["Success"]);
            return JObject.Parse((string)result["Data"]);
        }

        /// <summary>
        /// Asserts the failure first, so a call that unexpectedly succeeds fails the test here, not
        /// with a null reference on the missing error object.
        /// </summary>
        private static string ErrorCode(JObject result)
        {
            Assert.False((bool)result["Success"]);
            return (string)result["ApiErrorObject"]["ErrorObject"]["Code"];
        }

        [Fact]
        public void SubmitPackagesCarryAnswersWithAndWithoutUuidAndHashTheDeviceSoftware()
        {
            var caseId = AnsweredCase();

            var package = Package("getSubmitPackage", caseId);
            var attributes = package["dataPackages"][0]["attributes"];
            Assert.Equal(caseId, (string)package["externalCaseUuid"]);
            Assert.Equal("rb-example", (string)package["rulebaseUuid"]);
            Assert.Equal("Teacher", (string)attributes.Single(a => (string)a["attribute"] == "case.life[0].lifestyle.occupation")["value"]["stringValue"]);
            // The reference data values of the two conditions are compared in order, by the uuid
            // of their first value.
            Assert.Equal(new[] { "rd-cond-asthma", "rd-cond-diabetes" },
                attributes.Where(a => (string)a["attributeDefinitionUuid"] == "attr-condition-type").Select(a => (string)a["value"]["referenceDataValues"][0]["uuid"]));
            // The calculated age is in the case's data model but never submitted.
            Assert.Contains("AgeAttained", (string)m.Call("getCaseDataModel", caseId)["Data"]);
            // EndsWith catches the age under any attribute path, not only a path known in advance.
            Assert.DoesNotContain(attributes, a => ((string)a["attribute"]).EndsWith("AgeAttained"));

            var withoutUuid = Package("getSubmitPackageWithoutUuid", caseId);
            Assert.Null(withoutUuid["rulebaseUuid"]);
            package.Remove("rulebaseUuid");
            // With rulebaseUuid removed from the full package, deep equality shows that field is
            // the only difference between the two calls.
            Assert.True(JToken.DeepEquals(package, withoutUuid));

            var composite = Package("getCompositeSubmitPackage", caseId);
            var deviceData = composite["deviceData"];
            var software = deviceData["deviceSoftware"].ToString(Formatting.None);
            // The expected hash is lowercase hex SHA-1 over the UTF-8 bytes of deviceSoftware
            // serialized without indentation.
            Assert.Equal(Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(software))).ToLowerInvariant(), (string)deviceData["deviceSoftwareHash"]);
            Assert.Equal("ApiVersion,UiVersion,RulebaseName,RulebaseVersion,RulebaseUuid,OsVersion", (string)deviceData["deviceSoftwareAttributes"]);
            Assert.Equal(caseId, (string)deviceData["externalCaseId"]);
            Assert.Equal("rb-example", (string)composite["submissionData"]["rulebaseUuid"]);

            var compositeWithoutUuid = Package("getCompositeSubmitPackageWithoutUuid", caseId);
            Assert.Null(compositeWithoutUuid["submissionData"]["rulebaseUuid"]);
            // The composite package's submissionData must equal the plain package without uuid
            // exactly.
            Assert.True(JToken.DeepEquals(withoutUuid, compositeWithoutUuid["submissionData"]));
        }

        [Fact]
        public void ExportedCaseImportsIntoEmptyDatabaseOnceItsRulebaseIsSynced()
        {
            var caseId = AnsweredCase();
            var answers = m.Call("getCaseAnswers", caseId)["Data"];
            var export = m.Call("exportCase", caseId)["Data"].ToString(Formatting.None);

            // After eraseData the case lookup fails with CaseNotFoundException, so the import
            // below works on an empty database.
            Assert.True((bool)m.Call("eraseData")["Success"]);
            Assert.Equal("CaseNotFoundException", ErrorCode(m.Call("getCaseAnswers", caseId)));
            // The case cannot be opened without its rulebase, so the import waits for the sync.
            Assert.Equal("RulebaseNotFoundException", ErrorCode(m.Call("importCase", export, false)));

            m.StartWithRulebase();
            // The same export, refused before the rulebase was loaded, now imports without
            // overwrite.
            Assert.True((bool)m.Call("importCase", export, false)["Success"]);
            // The answers read before the erase must come back unchanged after the import.
            Assert.True(JToken.DeepEquals(answers, m.Call("getCaseAnswers", caseId)["Data"]));
        }

        [Fact]
        public void ImportOverExistingCaseOnlyWithOverwrite()
        {
            var caseId = AnsweredCase();
            var export = m.Call("exportCase", caseId)["Data"].ToString(Formatting.None);
            // The status is changed after exporting so that a refused import can be seen to leave
            // the case alone and an overwrite to replace it.
            Assert.True((bool)m.Call("setCaseStatus", caseId, "CHANGED", null)["Success"]);

            Assert.Equal("DuplicateCaseIdException", ErrorCode(m.Call("importCase", export, false)));
            Assert.Equal("CHANGED", (string)m.Call("getCaseStatus", caseId)["Data"]["CaseStatus"]);

            Assert.True((bool)m.Call("importCase", export, true)["Success"]);
            // IN_PROGRESS is the status the case had when it was exported.
            Assert.Equal("IN_PROGRESS", (string)m.Call("getCaseStatus", caseId)["Data"]["CaseStatus"]);
            // Overwriting replaces the case instead of adding a second entry with the same uuid.
            Assert.Single(m.Call("getCases")["Data"], c => (string)c["Uuid"] == caseId);
        }

        [Fact]
        public void ImportRefusesExportWhoseCaseIdDoesNotMatchItsCase()
        {
            var caseId = AnsweredCase();
            var export = (JObject)m.Call("exportCase", caseId)["Data"];
            // Only the top-level CaseId changes; the case inside the export keeps the old id.
            export["CaseId"] = Guid.NewGuid().ToString();

            // Overwrite is true so the refusal cannot come from the duplicate check.
            var result = m.Call("importCase", export.ToString(Formatting.None), true);

            Assert.Equal("CaseImportIdMismatchException", ErrorCode(result));
            Assert.Equal("M02016", (string)result["ApiErrorObject"]["ErrorObject"]["MessageCode"]);
            // Nothing was stored under the new id either.
            Assert.DoesNotContain(m.Call("getCases")["Data"], c => (string)c["Uuid"] == (string)export["CaseId"]);
        }

        [Fact]
        public void ExportNeedsAnExistingCase()
        {
            m.StartWithRulebase();

            // An empty id and an unknown id fail with different codes.
            Assert.Equal("EmptyCaseIdException", ErrorCode(m.Call("exportCase", "")));
            Assert.Equal("CaseNotFoundException", ErrorCode(m.Call("exportCase", Guid.NewGuid().ToString())));
        }
    }
}

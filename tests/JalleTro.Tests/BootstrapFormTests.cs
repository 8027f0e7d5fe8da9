/*
 * Drives the bootstrap forms end to end through m.Call, whose JSON results the tests read for
 * Success and Data. A case is started from bootstrap.json and set to NEW, so resumeCase shows only
 * the bootstrap forms. Those forms are answered with getFormForNavigation, processQuestions and
 * saveForm. The case is then applied with applyCase and moved to IN_PROGRESS, after which
 * resumeCase lists the real lives. One test renames the life; the other adds a product row on the
 * generated products form and checks where the saved rows land in the case data model.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalleTro.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, not in parallel with each other.
    /// </summary>
    [Collection("module")]
    public class BootstrapFormTests
    {
        readonly ModuleFixture m;

        public BootstrapFormTests(ModuleFixture m)
        {
            this.m = m;
        }

        [Fact]
        public void ANewCaseIsEditedOnTheBootstrapFormsAndApplied()
        {
            m.StartWithRulebase();
            // A fresh GUID gives each case its own id, since startCase refuses an id that is
            // already taken.
            var caseId = Guid.NewGuid().ToString();
            Assert.True((bool)m.Call("startCase", ModuleFixture.Data("bootstrap.json"), caseId, "en")["Success"]);
            // Status NEW makes resumeCase answer a single entry holding the bootstrap forms
            // instead of the lives.
            Assert.True((bool)m.Call("setCaseStatus", caseId, "NEW", null)["Success"]);
            var bootstrapForms = m.Call("resumeCase", caseId)["Data"]["LifeList"].Single()["NavigationModel"]["NavigationList"];
            Assert.Equal(new[] { "bf-case", "bf-life", "products_and_lives" }, bootstrapForms.Select(f => (string)f["Uuid"]));

            // The generated products form pairs each product with a role and a chosen life.
            var products = m.Call("getFormForNavigation", "products_and_lives", "", caseId, -1)["Data"]["FormDefinition"];
            // The products form has one top-level element; inside it, the repeating section lives
            // pairs a role question with the life chooser.
            var lives = products["ChildElements"].Single()["ChildElements"].Single(e => (string)e["Uuid"] == "lives");
            Assert.Equal(new[] { "bq-product-role", "lifeSelection" }, lives["ChildElements"].Select(e => (string)e["Uuid"]));

            // The locator addresses the name question in row 0 of the section bf-life-lives, the
            // one life of bootstrap.json.
            var answer = new JArray(new JObject { ["locator"] = "bf-life-lives[0].bq-life-name", ["navigationLocator"] = "bf-life", ["answer"] = "Anna Renamed" });
            // The form is opened before its answers are processed, as in every answering step of
            // these tests.
            m.Call("getFormForNavigation", "bf-life", "", caseId, -1);
            // Data holds one result per answer; HasError false means the new name was accepted.
            Assert.False((bool)m.Call("processQuestions", answer.ToString(), caseId, -1, "bf-life")["Data"][0]["HasError"]);
            // saveForm takes the navigation entry of the form as JSON: its Uuid and its Type.
            Assert.True((bool)m.Call("saveForm", "{\"Uuid\":\"bf-life\",\"Type\":\"Base\"}", caseId, -1)["Success"]);

            // applyCase turns the bootstrap answers into lives; after IN_PROGRESS, resumeCase
            // lists those lives and no longer the bootstrap forms.
            Assert.True((bool)m.Call("applyCase", caseId)["Success"]);
            Assert.True((bool)m.Call("setCaseStatus", caseId, "IN_PROGRESS", null)["Success"]);

            var life = m.Call("resumeCase", caseId)["Data"]["LifeList"].Single();
            Assert.Equal(0, (int)life["LifeIndex"]);
            Assert.Equal("Anna Renamed", (string)life["FullName"]);
            Assert.Equal("form-health", (string)m.Call("getNavigationForLife", caseId, 0)["Data"]["NavigationList"][0]["Uuid"]);
        }

        [Fact]
        public void TheProductsFormPutsARowOnTheChosenLifeWhenSaved()
        {
            m.StartWithRulebase();
            // Every attribute of the one life is copied as life[1] with Anna replaced by Bert,
            // giving a bootstrap with two lives.
            var attributes = (JArray)JObject.Parse(ModuleFixture.Data("bootstrap.json"))["attributes"];
            foreach (var attribute in attributes.ToList())
            {
                var copy = (JObject)attribute.DeepClone();
                copy["attribute"] = ((string)copy["attribute"]).Replace("life[0]", "life[1]");
                copy["valueAsString"] = ((string)copy["valueAsString"]).Replace("Anna", "Bert");
                attributes.Add(copy);
            }
            var caseId = Guid.NewGuid().ToString();
            Assert.True((bool)m.Call("startCase", new JObject { ["attributes"] = attributes }.ToString(), caseId, "en")["Success"]);
            Assert.True((bool)m.Call("setCaseStatus", caseId, "NEW", null)["Success"]);
            m.Call("resumeCase", caseId);

            Assert.True((bool)m.Call("getFormForNavigation", "products_and_lives", "", caseId, -1)["Success"]);
            // The life chooser offers each life with its index as Uuid and its name as Title, e.g.
            // 0:Anna Example.
            var lives = m.Call("getReferenceData", "lifeSelection", "products_and_lives", caseId, -1)["Data"]["ReferenceData"];
            Assert.Equal(new[] { "0:Anna Example", "1:Bert Example" }, lives.Select(l => l["Uuid"] + ":" + l["Title"]));

            JObject Answer(string locator, string answer) => new JObject { ["locator"] = locator, ["navigationLocator"] = "products_and_lives", ["answer"] = answer };
            // Answering the repeating section itself with ADD adds a product row, and the answer
            // that comes back is that row's index, which is used in the locators below.
            var row = (string)m.Call("processQuestions", new JArray(Answer("products_and_lives", "ADD")).ToString(), caseId, -1, "products_and_lives")["Data"][0]["Answer"];
            var form = m.Call("getFormForNavigation", "products_and_lives", "", caseId, -1)["Data"]["FormModel"];
            // In the new product row, the second child is the lives section, and its first
            // instance is the life row the product starts with.
            var lifeRow = form["FormElements"][0]["RepeatingInstances"].Single(r => (string)r["RepeatingIndex"] == row)["ChildElements"][1]["RepeatingInstances"][0]["RepeatingIndex"];
            var prefix = $"products_and_lives[{row}]";
            // Locators index both repeating levels, e.g.
            // products_and_lives[1].lives[0].lifeSelection when row is 1 and lifeRow is 0.
            var answers = new JArray(Answer(prefix + ".bq-product-type", "rd-product-term"),
                Answer($"{prefix}.lives[{lifeRow}].lifeSelection", "0"), Answer($"{prefix}.lives[{lifeRow}].bq-product-role", "rd-role-insured"));
            var processed = m.Call("processQuestions", answers.ToString(), caseId, -1, "products_and_lives");
            Assert.All(processed["Data"], a => Assert.False((bool)a["HasError"]));
            Assert.True((bool)m.Call("saveForm", "{\"Uuid\":\"products_and_lives\",\"Type\":\"Base\"}", caseId, -1)["Success"]);

            // After the save, each pairing of a product with a life appears as a product_for_life
            // drilldown titled product - life - role.
            var details = m.Call("resumeCase", caseId)["Data"]["LifeList"].Single()["NavigationModel"]["NavigationList"].Where(n => (string)n["Uuid"] == "product_for_life").ToList();
            // Anna has two pairings, the bootstrap product and the new row, and Bert has one from
            // the copied attributes; the titles are sorted because their order is not asserted.
            Assert.Equal(new[] { "Term life - Anna Example - Insured person", "Term life - Anna Example - Insured person", "Term life - Bert Example - Insured person" }, details.Select(d => (string)d["Title"]).OrderBy(t => t));
            foreach (var detail in details)
            {
                Assert.True((bool)m.Call("getFormForNavigation", "product_for_life", (string)detail["Index"], caseId, -1)["Success"]);
            }
            var bert = (string)details.Single(d => ((string)d["Title"]).Contains("Bert"))["Index"];
            // The navigation locator carries the index of Bert's drilldown, so the answer lands in
            // row 1 of that drilldown's benefit section.
            JObject Benefit(string answer) => new JObject { ["locator"] = "bf-product-benefit[1].bq-benefit-type", ["navigationLocator"] = $"product_for_life[{bert}]", ["answer"] = answer };
            // An empty answer is processed before the real one, and each call must succeed.
            foreach (var answer in new[] { "", "rd-benefit-death" })
            {
                Assert.True((bool)m.Call("processQuestions", new JArray(Benefit(answer)).ToString(), caseId, -1, "product_for_life")["Success"]);
            }
            // A drilldown is saved with Type Drilldown and its own Index.
            Assert.True((bool)m.Call("saveForm", $"{{\"Uuid\":\"product_for_life\",\"Type\":\"Drilldown\",\"Index\":{bert}}}", caseId, -1)["Success"]);

            Assert.True((bool)m.Call("applyCase", caseId)["Success"]);
            Assert.True((bool)m.Call("setCaseStatus", caseId, "IN_PROGRESS", null)["Success"]);
            Assert.Equal(2, m.Call("resumeCase", caseId)["Data"]["LifeList"].Count());
            // The case data model comes as a JSON string; its first child entity holds the lives
            // as repeating instances.
            var lifeEntities = JObject.Parse((string)m.Call("getCaseDataModel", caseId)["Data"])["childEntities"][0]["repeatingInstances"];
            JToken Products(int life) => lifeEntities[life]["childEntities"].Single(e => (string)e["name"] == "product")["repeatingInstances"];
            int Benefits(JToken product) => product["childEntities"].Single(e => (string)e["name"] == "benefit")["repeatingInstances"].Count();
            // Anna's products keep index 0 and the index of the added row.
            Assert.Equal(new[] { 0, int.Parse(row) }, Products(0).Select(p => (int)p["repeatableIndex"]));
            // Anna's first product has one benefit; Bert's product has two, counting the benefit
            // answered at row 1 above.
            Assert.Equal(new[] { 1, 2 }, new[] { Benefits(Products(0)[0]), Benefits(Products(1)[0]) });
        }
    }
}

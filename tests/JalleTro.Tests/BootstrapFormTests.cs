using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalleTro.Tests
{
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
            var caseId = Guid.NewGuid().ToString();
            Assert.True((bool)m.Call("startCase", ModuleFixture.Data("bootstrap.json"), caseId, "en")["Success"]);
            Assert.True((bool)m.Call("setCaseStatus", caseId, "NEW", null)["Success"]);
            var bootstrapForms = m.Call("resumeCase", caseId)["Data"]["LifeList"].Single()["NavigationModel"]["NavigationList"];
            Assert.Equal(new[] { "bf-case", "bf-life", "products_and_lives" }, bootstrapForms.Select(f => (string)f["Uuid"]));

            // The generated products form pairs each product with a role and a chosen life.
            var products = m.Call("getFormForNavigation", "products_and_lives", "", caseId, -1)["Data"]["FormDefinition"];
            var lives = products["ChildElements"].Single()["ChildElements"].Single(e => (string)e["Uuid"] == "lives");
            Assert.Equal(new[] { "bq-product-role", "lifeSelection" }, lives["ChildElements"].Select(e => (string)e["Uuid"]));

            var answer = new JArray(new JObject { ["locator"] = "bf-life-lives[0].bq-life-name", ["navigationLocator"] = "bf-life", ["answer"] = "Anna Renamed" });
            m.Call("getFormForNavigation", "bf-life", "", caseId, -1);
            Assert.False((bool)m.Call("processQuestions", answer.ToString(), caseId, -1, "bf-life")["Data"][0]["HasError"]);
            Assert.True((bool)m.Call("saveForm", "{\"Uuid\":\"bf-life\",\"Type\":\"Base\"}", caseId, -1)["Success"]);

            Assert.True((bool)m.Call("applyCase", caseId)["Success"]);
            Assert.True((bool)m.Call("setCaseStatus", caseId, "IN_PROGRESS", null)["Success"]);

            var life = m.Call("resumeCase", caseId)["Data"]["LifeList"].Single();
            Assert.Equal(0, (int)life["LifeIndex"]);
            Assert.Equal("Anna Renamed", (string)life["FullName"]);
            Assert.Equal("form-health", (string)m.Call("getNavigationForLife", caseId, 0)["Data"]["NavigationList"][0]["Uuid"]);
        }
    }
}

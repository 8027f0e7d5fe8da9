/*
 * Tests how the Android module starts up and how its calls are dispatched, mostly through the
 * shared ModuleFixture. Tests that need a module that has never been started build a new Module
 * and wrap its public methods in a ModuleCaller. Results are parsed as JSON, and a failure is
 * identified by the exception name the result carries. Because the fixture's module and database
 * are shared, tests that break the shared state end with a good startup or a new rulebase sync, so
 * that later tests find it as before. Background rulebase loading is detected by counting one log
 * message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using JalleTro.Core;
using JalleTro.Exceptions;
using JalleTro.Forms.Android;
using Module = JalleTro.Forms.Android.Module;
using Newtonsoft.Json.Linq;
using SQLite;
using Xunit;

namespace JalleTro.Tests
{
    /// <summary>
    /// Joining the "module" collection gives this class the one shared ModuleFixture.
    /// </summary>
    [Collection("module")]
    public class StartupTests
    {
        readonly ModuleFixture m;

        public StartupTests(ModuleFixture m)
        {
            this.m = m;
        }

        /// <summary>A module as DirectModuleCaller joins it, but one that was never started.</summary>
        static ModuleCaller NewModule(Module module = null)
        {
            module = module ?? new Module();
            // Takes every public instance method, inherited ones included, so a subclass such as
            // RootedModule still offers all of the module's calls.
            var methods = module.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            return new ModuleCaller(methods, module);
        }

        /// <summary>
        /// The arguments go to ModuleCaller as a JArray directly, not in the {"args":[...]} wrapper
        /// that the fixture builds for DirectModuleCaller.
        /// </summary>
        static JObject Call(ModuleCaller caller, string name, params object[] args) =>
            JObject.Parse((string)caller.Call(name, JArray.FromObject(args)));

        /// <summary>
        /// Failed results carry the exception type name at this path, which the tests compare with
        /// nameof of the expected exception.
        /// </summary>
        static string ErrorCode(JObject result) => (string)result["ApiErrorObject"]["ErrorObject"]["Code"];

        /// <summary>
        /// Each background rulebase load logs this message once, so comparing the count before and
        /// after a startup shows whether a load began.
        /// </summary>
        static int LoadingRecords(JObject logs) =>
            logs["Data"]["MagnumErrorList"].Count(e => (string)e["FullText"] == "Started loading rulebase...");

        class RootedModule : Module
        {
            /// <summary>
            /// Reporting a rooted device every time lets the refusal path run on any test machine.
            /// </summary>
            protected override bool IsJailbroken() => true;
        }

        [Fact]
        public void SecondStartupChangesNothing()
        {
            m.StartWithRulebase();

            // The second startup asks for UiVersion 9.9, yet getVersion below still reports 1.0,
            // which shows the repeated startup left the state as it was.
            Assert.True((bool)m.Call("startup", "{\"DbEncryptionKey\":\"k1\",\"UiVersion\":\"9.9\"}")["Success"]);
            Assert.Equal("1.0", (string)m.Call("getVersion")["Data"]["UiVersion"]);
        }

        [Fact]
        public void CallsBeforeStartupAndStartupWithoutKeyAreRefused()
        {
            var module = NewModule();

            Assert.Equal(nameof(MagnumNotInitializedException), ErrorCode(Call(module, "getVersion")));
            // Both an empty string and JSON without DbEncryptionKey give MissingDbKeyException,
            // and after them the module is still not initialized.
            Assert.Equal(nameof(MissingDbKeyException), ErrorCode(Call(module, "startup", "")));
            Assert.Equal(nameof(MissingDbKeyException), ErrorCode(Call(module, "startup", "{\"UiVersion\":\"1.0\"}")));
            Assert.Equal(nameof(MagnumNotInitializedException), ErrorCode(Call(module, "getLogRecords")));
        }

        [Fact]
        public void WrongKeyForExistingDatabaseIsRefused()
        {
            // This makes sure the database already exists under key k1, so the startup below tests
            // a wrong key against an existing file.
            m.StartWithRulebase();
            var module = NewModule();
            try
            {
                var result = Call(module, "startup", "{\"DbEncryptionKey\":\"another-key\",\"UiVersion\":\"1.0\"}");

                Assert.Equal(nameof(InvalidDbKeyException), ErrorCode(result));
                Assert.Equal(nameof(MagnumNotInitializedException), ErrorCode(Call(module, "getVersion")));
            }
            finally
            {
                // The failed startup replaced the container's connection info: a good startup restores it.
                Assert.True((bool)Call(NewModule(), "startup", ModuleFixture.StartupJson)["Success"]);
            }
        }

        [Fact]
        public void RootedDeviceIsRefusedAndStaysUninitialized()
        {
            m.StartWithRulebase();
            // RootedModule's override reports the device as rooted, so this startup must be
            // refused.
            var module = NewModule(new RootedModule());

            Assert.Equal(nameof(JailbrokenDeviceException), ErrorCode(Call(module, "startup", ModuleFixture.StartupJson)));
            Assert.Equal(nameof(MagnumNotInitializedException), ErrorCode(Call(module, "getVersion")));
        }

        [Fact]
        public void VersionAndLanguagesOfSyncedRulebase()
        {
            m.StartWithRulebase();

            var version = m.Call("getVersion")["Data"];
            Assert.Equal("rb-example", (string)version["RulebaseUuid"]);
            Assert.Equal("1.0.0", (string)version["ApiVersion"]);
            Assert.Equal("1.0", (string)version["UiVersion"]);
            Assert.Equal(new[] { "en", "de" }, m.Call("getLanguages")["Data"].ToObject<string[]>());
        }

        [Fact]
        public void SavedRecordAndFailedCallsAreInLogRecords()
        {
            m.StartWithRulebase();
            var message = "ui failed " + Guid.NewGuid();
            var missingCase = Guid.NewGuid().ToString();

            var saved = m.Call("saveLogRecord", message, "UI042", "at Page.Render");
            Assert.True((bool)saved["Success"]);
            Assert.Equal("UI042", (string)saved["Data"]["ErrorObject"]["MessageCode"]);
            // The five-minute window leaves slack for clock differences while still requiring a
            // fresh timestamp.
            Assert.True((DateTime)saved["Data"]["ErrorObject"]["Timestamp"] > DateTime.Now.AddMinutes(-5));
            Assert.NotNull(saved["Data"]["DeviceInfo"]);
            Assert.Equal("rb-example", (string)saved["Data"]["VersionInfo"]["RulebaseUuid"]);
            // This call on an unknown case is expected to fail and to be logged together with its
            // arguments, as checked further down.
            Assert.False((bool)m.Call("getCaseStatus", missingCase)["Success"]);

            var logs = m.Call("getLogRecords")["Data"];
            var errors = logs["MagnumErrorList"];
            // The Guid in the message keeps records saved by earlier runs in the shared database
            // from matching here.
            var record = errors.Single(e => (string)e["Message"] == message);
            Assert.Equal("at Page.Render", (string)record["FullText"]);
            Assert.Equal("saveLogRecord", (string)record["ApiMethod"]);
            Assert.Contains(errors, e => (string)e["ApiMethod"] == "getCaseStatus" && ((string)e["MethodArguments"]).Contains(missingCase));
            Assert.NotNull(logs["DeviceInfo"]["UniqueId"]);
            Assert.NotEmpty(logs["VersionInfoLog"]);
        }

        [Fact]
        public void EraseDataWipesRulebasesAndCasesAndStartupThenLoadsNothing()
        {
            m.StartWithRulebase();
            var caseId = Guid.NewGuid().ToString();
            Assert.True((bool)m.Call("startCase", ModuleFixture.Data("bootstrap.json"), caseId, "en")["Success"]);

            try
            {
                Assert.True((bool)m.Call("eraseData")["Success"]);

                Assert.DoesNotContain(m.Call("getCases")["Data"], c => (string)c["Uuid"] == caseId);
                // After erasing, getVersion reports the "Not synced" placeholder in place of a
                // rulebase id.
                Assert.Equal("Not synced", (string)m.Call("getVersion")["Data"]["RulebaseUuid"]);
                Assert.Equal(nameof(MagnumSyncNeededException), ErrorCode(m.Call("getLanguages")));

                // With nothing synced a startup starts no background rulebase load.
                var before = LoadingRecords(m.Call("getLogRecords"));
                // A new Module runs startup again in full, because the fixture's module has
                // already been started.
                Assert.True((bool)Call(NewModule(), "startup", ModuleFixture.StartupJson)["Success"]);
                // The half-second wait gives any background load time to write its log record
                // before the counts are compared.
                Thread.Sleep(500);
                Assert.Equal(before, LoadingRecords(m.Call("getLogRecords")));
            }
            finally
            {
                // Syncing again restores the rulebase for the following steps and for later tests
                // that share the fixture.
                m.StartWithRulebase();
            }

            // Once a rulebase was synced, startup starts loading it in the background.
            var synced = LoadingRecords(m.Call("getLogRecords"));
            Assert.True((bool)Call(NewModule(), "startup", ModuleFixture.StartupJson)["Success"]);
            // Polls up to 50 times, 100 ms apart (about five seconds), until a new loading record
            // appears.
            for (var i = 0; i < 50 && LoadingRecords(m.Call("getLogRecords")) == synced; i++)
            {
                Thread.Sleep(100);
            }
            // Exactly one new record is expected, meaning this startup began exactly one load.
            Assert.Equal(synced + 1, LoadingRecords(m.Call("getLogRecords")));
        }

        [Fact]
        public void CallDispatchesByNameAndArgumentCount()
        {
            m.StartWithRulebase();

            Assert.Throws<KeyNotFoundException>(() => m.Caller.Call("noSuchCall", "{\"args\":[]}"));
            // A known name called with one extra argument throws like an unknown name, so calls
            // are looked up by name together with the argument count.
            Assert.Throws<KeyNotFoundException>(() => m.Caller.Call("getVersion", "{\"args\":[\"extra\"]}"));
            Assert.True((bool)m.Call("getVersion")["Success"]);
        }

        [Fact]
        public void ModuleCallerConvertsArgumentsAndReadsPlainStringArguments()
        {
            m.StartWithRulebase();
            // The wrapper goes around Module.Instance() and not a new Module, so these calls get
            // past the started check; getLanguages succeeding below depends on this.
            var caller = NewModule(Module.Instance());
            var missingCase = Guid.NewGuid().ToString();

            // An integer argument is converted to the method's int parameter (lifeIndex).
            var navigation = JObject.Parse((string)caller.Call("getNavigationForLife", new JArray(missingCase, 0)));
            Assert.Equal(nameof(CaseNotFoundException), ErrorCode(navigation));
            // "(null)" is a call without arguments, any other text a single string argument.
            Assert.True((bool)JObject.Parse((string)caller.Call("getLanguages", "(null)"))["Success"]);
            // The plain GUID text reaches getCaseStatus as its single argument, which is why it
            // reports the case as not found.
            Assert.Equal(nameof(CaseNotFoundException), ErrorCode(JObject.Parse((string)caller.Call("getCaseStatus", missingCase))));
        }

        [Fact]
        public void StartupCreatesEncryptedDatabase()
        {
            Assert.True((bool)m.Call("startup", ModuleFixture.StartupJson)["Success"]);
            // The database file is looked up at the path the bootstrapper uses inside the
            // fixture's databases folder.
            var path = Path.Combine(m.DataFolder, "databases", Bootstraper.DbName);

            // The file is opened read-only and with no key at all.
            using (var unkeyed = new SQLiteConnection(path, SQLiteOpenFlags.ReadOnly))
            {
                var ex = Assert.Throws<SQLiteException>(() => unkeyed.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master"));
                // Without the key SQLite cannot read the file's header and reports that it is not
                // a database, which shows the file is encrypted.
                Assert.Equal(SQLite3.Result.NonDBFile, ex.Result);
            }
        }
    }
}

/*
 * Each test reloads the module with the example rulebase, version 1.0.0 with languages en and de,
 * then sends a rulebase through one route: syncStart, syncPush and syncEnd sharing an id, syncJson
 * with the whole text, or syncRulebaseFromPath. Tests of refused input check that version 1.0.0
 * and its languages stay in use afterwards. The last two tests skip m.Call and use
 * InputLimitValidator, DbDataSource and DbStream directly; the sync id parses as a Guid that names
 * the stored parts.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using JalleTro.Core;
using JalleTro.Exceptions;
using JalleTro.Forms.Android;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalleTro.Tests
{
    /// <summary>
    /// The three ways a rulebase reaches the module (chunks, one JSON text, a path) and the checks
    /// they rest on: the size limit, the malformed rulebase and the reassembly of stored chunks.
    /// </summary>
    [Collection("module")]
    public class SyncTests
    {
        readonly ModuleFixture m;

        public SyncTests(ModuleFixture m) { this.m = m; }

        [Fact]
        public void SyncInChunks()
        {
            m.StartWithRulebase();
            var rulebase = ModuleFixture.Data("rulebase.json");
            var id = (string)m.Call("syncStart")["Data"];
            // The last piece takes the rest, so nothing is lost to integer division: a length of
            // 10 gives pieces 0–3, 3–6 and 6–10.
            var third = rulebase.Length / 3;
            foreach (var chunk in new[] { rulebase.Substring(0, third), rulebase.Substring(third, third), rulebase.Substring(2 * third) })
            {
                Assert.True((bool)m.Call("syncPush", id, chunk)["Success"]);
            }

            // syncEnd with the same id assembles the pushed pieces and returns the loaded
            // rulebase's version.
            var version = m.Call("syncEnd", id);
            Assert.Equal("rb-example", (string)version["Data"]["RulebaseUuid"]);
            Assert.Equal(new[] { "en", "de" }, m.Call("getLanguages")["Data"].ToObject<string[]>());

            Assert.True((bool)m.Call("syncCleanup")["Success"]);
            // After syncCleanup no data is left stored under the sync id.
            Assert.Equal(0, new DbDataSource(new Identifier(Guid.Parse(id))).GetLength());
        }

        [Fact]
        public void SyncJson()
        {
            m.StartWithRulebase();
            var version = m.Call("syncJson", ModuleFixture.Data("rulebase.json"))["Data"];
            Assert.Equal("Example underwriting", (string)version["RulebaseName"]);
            Assert.Equal("1.0.0", (string)version["RulebaseVersion"]);
        }

        [Theory]
        [InlineData("file")]
        [InlineData("external")]
        [InlineData("asset")]
        [InlineData("file-uri")]
        [InlineData("content-uri")]
        public void SyncRulebaseFromPath(string way)
        {
            m.StartWithRulebase();
            var name = "rulebase-" + Guid.NewGuid().ToString("N") + ".json";
            // external and asset files go under a Rulebases folder of their own root, every other
            // way under files.
            var folder = way == "external" ? Path.Combine(m.DataFolder, "external", "Rulebases")
                : way == "asset" ? Path.Combine(m.DataFolder, "assets", "Rulebases")
                : Path.Combine(m.DataFolder, "files");
            var file = Path.Combine(folder, name);
            Directory.CreateDirectory(folder);
            File.WriteAllText(file, ModuleFixture.Data("rulebase.json"));
            // external takes a path relative to its root, asset one with a leading //, file-uri
            // the file's absolute URI, content-uri the absolute path behind a provider authority,
            // and file the plain path.
            var path = way == "external" ? "Rulebases/" + name
                : way == "asset" ? "//Rulebases/" + name
                : way == "file-uri" ? new Uri(file).AbsoluteUri
                : way == "content-uri" ? "content://files.provider" + file
                : file;

            var result = m.Call("syncRulebaseFromPath", path);

            Assert.True((bool)result["Success"], result.ToString());
            // RulebaseHash is lowercase hex MD5 over the file's bytes as written.
            Assert.Equal(Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(file))), (string)result["Data"]["RulebaseHash"]);
        }

        [Fact]
        public void SyncRulebaseFromPathReplacesTheCachedRulebaseOfTheSameVersion()
        {
            m.StartWithRulebase();
            var file = Path.Combine(m.DataFolder, "files", "resync-" + Guid.NewGuid().ToString("N") + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, ModuleFixture.Data("rulebase.json"));
            Assert.True((bool)m.Call("syncRulebaseFromPath", file)["Success"]);
            Assert.True((bool)m.Call("startCase", ModuleFixture.Data("bootstrap.json"), Guid.NewGuid().ToString(), "en")["Success"]);

            // The corrected text adds Italian but keeps rulebaseVersion, so only replacing the
            // cached rulebase of that version lets a case start in it.
            var corrected = JObject.Parse(ModuleFixture.Data("rulebase.json"));
            ((JArray)corrected["languages"]).Add(JObject.Parse("{\"uuid\":\"lang-it\",\"code\":\"it\",\"enabled\":true,\"isDefault\":false}"));
            File.WriteAllText(file, corrected.ToString());
            Assert.True((bool)m.Call("syncRulebaseFromPath", file)["Success"]);

            var result = m.Call("startCase", ModuleFixture.Data("bootstrap.json"), Guid.NewGuid().ToString(), "it");
            Assert.True((bool)result["Success"], result.ToString());
        }

        [Fact]
        public void MalformedRulebaseIsRejectedAndThePreviousStaysInUse()
        {
            m.StartWithRulebase();
            var malformed = JObject.Parse(ModuleFixture.Data("rulebase.json"));
            // The version is raised so that an accepted rulebase would show in getVersion, and an
            // enabled value that is not a boolean makes it malformed.
            malformed["rulebaseVersion"] = "2.0.0";
            malformed["languages"] = JArray.Parse("[{\"uuid\":\"lang-en\",\"code\":\"en\",\"enabled\":\"perhaps\"}]");

            var error = m.Call("syncJson", malformed.ToString())["ApiErrorObject"]["ErrorObject"];

            Assert.Equal(nameof(MalformedRulebaseException), (string)error["Code"]);
            Assert.Equal("M04020", (string)error["MessageCode"]);
            Assert.Equal("1.0.0", (string)m.Call("getVersion")["Data"]["RulebaseVersion"]);
            Assert.Equal(new[] { "en", "de" }, m.Call("getLanguages")["Data"].ToObject<string[]>());
        }

        [Fact]
        public void SizeLimit()
        {
            m.StartWithRulebase();
            // The text is one character longer than 104857600 (100 × 1024 × 1024).
            var error = JObject.Parse(Module.Instance().SyncJson(new string(' ', 104857601)))["ApiErrorObject"]["ErrorObject"];
            Assert.Equal(nameof(MagnumInputLimitationException), (string)error["Code"]);
            Assert.Equal("1.0.0", (string)m.Call("getVersion")["Data"]["RulebaseVersion"]);

            // A stream that knows its length is held to the limit; one that cannot tell it is let through.
            Assert.Throws<MagnumInputLimitationException>(() => InputLimitValidator.CheckInputLength(new StreamReader(new MemoryStream(new byte[11])), 10, "Rulebase"));
            // The same 11 bytes and limit of 10 as above, but behind a DeflateStream, and the call
            // returns without throwing.
            InputLimitValidator.CheckInputLength(new StreamReader(new DeflateStream(new MemoryStream(new byte[11]), CompressionMode.Decompress)), 10, "Rulebase");
        }

        [Fact]
        public void StoredChunksAreReassembledAcrossTheirBorders()
        {
            m.StartWithRulebase();
            // Parts of 50, 300 and 1000 bytes with a non-ASCII character on the border of the first two,
            // read back with the smallest reader buffer, so reads begin within parts and span them.
            var text = new string('a', 49) + "ä" + new string('b', 299) + new string('c', 1000);
            var id = Guid.NewGuid();
            // In UTF-8 "ä" takes two bytes, so the 49 a's and it fill bytes 0–50: the first write
            // of 50 bytes ends inside the character, and the second part is its last byte and 299
            // b's.
            var bytes = Encoding.UTF8.GetBytes(text);
            var source = new DbDataSource(new Identifier(id));
            // The stream is disposed before it is read back.
            using (var stream = DbStream.Open(source))
            {
                stream.Write(bytes, 0, 50);
                stream.Write(bytes, 50, 300);
                stream.Write(bytes, 350, bytes.Length - 350);
            }

            // A new data source on the same id finds the parts written through the first.
            using (var reader = DbStream.Open(new DbDataSource(new Identifier(id))).ToStreamReader(128))
            {
                Assert.Equal(text, reader.ReadToEnd());
            }
            // The parts are removed by Guid so they do not remain in the store.
            DbStream.RemoveAllFormPartsByGuid(id);
        }
    }
}

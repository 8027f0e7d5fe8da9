/*
 * Saves and loads synced rulebases. Each rulebase has a metadata row in IRulebaseSyncRepository,
 * and its form content is stored as JSON in a DbStream named by the Guid in the row's Uuid.
 * Loading uses the Forms column when it is set and otherwise reads the content back from that
 * stream. Either way, the name, uuid and version from the row are copied onto the result. The
 * latest rulebase is the row with the newest CreateDate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Core.Logging;
using JalleTro.Engine.Interface;
using JalleTro.Engine.Wrapper;
using JalleTro.Exceptions;
using Newtonsoft.Json;

namespace JalleTro.Core
{
    public class RulebasePersistedService : IRulebasePersistedService
    {
        private static readonly ILogger Logger = LogManager.GetLogger<RulebasePersistedService>();
        private readonly IRulebaseSyncRepository rulebaseRepository;
        private readonly IEngineSerializationService serializer;

        public RulebasePersistedService(IRulebaseSyncRepository repository, IEngineSerializationService serializer)
        {
            this.serializer = serializer;
            this.rulebaseRepository = repository;
        }

        public IRulebaseSyncResult GetLatestRulebaseSync()
        {
            using (new TimeTracker(Logger, "GetLatestRulebaseSync"))
            {
                var rulebaseEntity = this.rulebaseRepository
                    .GetFirstOrDefaultOrderDesc<DateTime>(x => x.CreateDate);

                return this.DeserializeRulebase(rulebaseEntity);
            }
        }

        /// <summary>
        /// Unlike the sync getters, this throws MagnumSyncNeededException instead of returning null
        /// when no rulebase is stored.
        /// </summary>
        public IList<string> GetLatestRulebaseLanguages()
        {
            var latestRulebase = this.rulebaseRepository
                .GetFirstOrDefaultOrderDesc<DateTime>(x => x.CreateDate);

            if (latestRulebase == null) throw new MagnumSyncNeededException();

            return this.serializer.Deserialize<IList<string>>(new StringReader(latestRulebase.Languages));
        }

        /// <summary>
        /// Must match both version and rulebase uuid; takes the first match, or null when none.
        /// </summary>
        public IRulebaseSyncResult GetRulebaseSyncByVersion(string version, string uuid)
        {
            using (new TimeTracker(Logger, "GetRulebaseSyncByVersion"))
            {
                var rulebaseEntity = this.rulebaseRepository
                    .GetFiltered(r => r.RulebaseVersion == version && r.RulebaseUuid == uuid)
                    .FirstOrDefault();

                return this.DeserializeRulebase(rulebaseEntity);
            }
        }

        /// <summary>
        /// Saving an already known rulebase uuid updates that row in place. The old internal Guid
        /// is passed to DbStream.RemoveAllFormPartsByGuid before new content is written under a
        /// fresh Guid.
        /// </summary>
        public IRulebaseSyncResult SaveRulebaseJson(RulebaseSyncJsonModel jsonEntity)
        {
            // The languages are serialized, passed through
            // RulebaseExtensions.GetLanguageListCommon, and the result is stored as serialized
            // text.
            var langs = RulebaseExtensions.GetLanguageListCommon(JsonConvert.SerializeObject(jsonEntity.Languages));

            // Every save makes a new Guid, which names the stream holding this save's forms.
            var internalUuid = Guid.NewGuid();

            var rulebaseEntity = new RulebaseSyncEntity()
            {
                Id = rulebaseRepository.GetIdByUuid(jsonEntity.RulebaseUuid),
                RulebaseName = jsonEntity.RulebaseName,
                RulebaseVersion = jsonEntity.RulebaseVersion,
                RulebaseUuid = jsonEntity.RulebaseUuid,
                CreateDate = DateTime.Now,
                Languages = serializer.Serialize(langs),
                Uuid = internalUuid
            };

            // GetIdByUuid gives -1 for an unknown rulebase uuid, so a positive Id means the row
            // already exists.
            if (rulebaseEntity.Id > 0)
            {
                var oldUuid = rulebaseRepository.GetInternalUuidById(rulebaseEntity.Id);
                if (oldUuid.HasValue) DbStream.RemoveAllFormPartsByGuid(oldUuid.Value);
                this.rulebaseRepository.Update(rulebaseEntity);
            }
            else
            {
                this.rulebaseRepository.Add(rulebaseEntity);
            }

            // Keep = true is copied onto every stream part written for this rulebase.
            var dataSource = new DbDataSource(new Identifier(internalUuid)) {Keep = true};

            // The writer must be disposed before returning, because disposing flushes the buffered
            // text into the stream.
            using (var writer = DbStream.Open(dataSource).ToStreamWriter())
            {
                this.serializer.Serialize(jsonEntity.GetFormObject(), writer);
            }

            // The returned entity has no Forms set; its content lives only in the stream.
            return rulebaseEntity;
        }

        /// <summary>
        /// Null in, null out. Forms is checked first; a row without Forms, as SaveRulebaseJson
        /// writes it, reads its content from the stream named by entity.Uuid.
        /// </summary>
        private IRulebaseSyncResult DeserializeRulebase(RulebaseSyncEntity entity)
        {
            if (entity == null) return null;

            if (entity.Forms != null)
            {
                var result = this.serializer.DeserializeSyncResult(new StringReader(entity.Forms));
                result.RulebaseName = entity.RulebaseName;
                result.RulebaseUuid = entity.RulebaseUuid;
                result.RulebaseVersion = entity.RulebaseVersion;

                return result;
            }

            var dataSource = new DbDataSource(new Identifier(entity.Uuid));
            using (var reader = DbStream.Open(dataSource).ToStreamReader())
            {
                var result = this.serializer.DeserializeSyncResult(reader);
                result.RulebaseName = entity.RulebaseName;
                result.RulebaseUuid = entity.RulebaseUuid;
                result.RulebaseVersion = entity.RulebaseVersion;

                return result;
            }
        }

        public IRulebaseSyncResult GetVersion()
        {
            return this.rulebaseRepository.GetVersion();
        }

        public int GetRulebaseCount()
        {
            return this.rulebaseRepository.GetRulebaseCount();
        }

        /// <summary>
        /// True when the repository finds an Id for the rulebase uuid; a missing uuid gives -1.
        /// </summary>
        public bool CheckRulebaseExists(string rulebaseUuid)
        {
            return this.rulebaseRepository.GetIdByUuid(rulebaseUuid) > 0;
        }
    }
}

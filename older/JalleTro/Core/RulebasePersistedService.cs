/*
 * Stores and loads synced rulebases. A rulebase row holds its name, version, external
 * RulebaseUuid, serialized language list and an internal Guid, and the form content is written to
 * a DbStream keyed by that Guid. Reading takes either the newest row by CreateDate or the row for
 * a given version. It then rebuilds the sync result from the row's Forms text when present, or
 * from the stream otherwise, and copies the row's name, uuid and version onto it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Core.Logging;
using JalleTro.Exceptions;
using JalleTro.Engine.Interface;
using JalleTro.Engine.Wrapper;
using Newtonsoft.Json;

namespace JalleTro.Core
{
    public class RulebasePersistedService : IRulebasePersistedService
    {
        private readonly IRulebaseSyncRepository rulebaseRepository;
        private readonly IEngineSerializationService serializer;
        private readonly IRulebasePreprocessor preprocessor;

        public RulebasePersistedService(IRulebaseSyncRepository repository, 
            IEngineSerializationService serializer,
            IRulebasePreprocessor preprocessor)
        {
            this.preprocessor = preprocessor;
            this.serializer = serializer;
            rulebaseRepository = repository;
        }

        private static readonly ILogger Logger = LogManager.GetLogger<RulebasePersistedService>();

        public IRulebaseSyncResult GetLatestRulebaseSync()
        {
            using (new TimeTracker(Logger, "GetLatestRulebaseSync"))
            {
                // Picks the newest rulebase by CreateDate; the result is null when none is stored,
                // because DeserializeRulebase passes null through.
                var entity = rulebaseRepository.GetFirstOrDefaultOrderDesc(e => e.CreateDate);
                return DeserializeRulebase(entity);
            }
        }

        public IList<string> GetLatestRulebaseLanguages()
        {
            var entity = rulebaseRepository.GetFirstOrDefaultOrderDesc(e => e.CreateDate);
            // Unlike GetLatestRulebaseSync, an empty store is an error here, signalling that a
            // sync is needed.
            if (entity == null)
            {
                throw new MagnumSyncNeededException();
            }

            return serializer.Deserialize<IList<string>>(new StringReader(entity.Languages));
        }

        public IRulebaseSyncResult GetRulebaseSyncByVersion(string version)
        {
            using (new TimeTracker(Logger, "GetRulebaseSyncByVersion"))
            {
                var entity = rulebaseRepository.GetFirstOrDefault(r => r.RulebaseVersion == version);
                return DeserializeRulebase(entity);
            }
        }

        public IRulebaseSyncResult SaveRulebaseJson(RulebaseSyncJsonModel jsonEntity)
        {
            // The language list is handed to GetLanguageListCommon as JSON text.
            var languageList = RulebaseExtensions.GetLanguageListCommon(JsonConvert.SerializeObject(jsonEntity.Languages));

            // A new internal Guid is made on every save, even when an existing row is updated, so
            // each save writes its form to a fresh stream.
            var uuid = Guid.NewGuid();
            var entity = new RulebaseSyncEntity
            {
                Id = rulebaseRepository.GetIdByUuid(jsonEntity.RulebaseUuid),
                RulebaseName = jsonEntity.RulebaseName,
                RulebaseVersion = jsonEntity.RulebaseVersion,
                RulebaseUuid = jsonEntity.RulebaseUuid,
                CreateDate = System.DateTime.Now,
                Languages = serializer.Serialize(languageList),
                Uuid = uuid
            };

            // A positive id means a rulebase with this RulebaseUuid already exists. The form parts
            // under its previous internal Guid are removed before the row is updated to carry the
            // new Guid.
            if (entity.Id > 0)
            {
                var old = rulebaseRepository.GetInternalUuidById(entity.Id);

                if (old != null)
                    DbStream.RemoveAllFormPartsByGuid(old.Value);

                rulebaseRepository.Update(entity);
            }
            else
                rulebaseRepository.Add(entity);

            // The form is written after the row is saved, under the same Guid the row now holds,
            // which is the key DeserializeRulebase later opens.
            var fileDataSource = new DbDataSource(new Identifier(uuid));
            fileDataSource.Keep = true;
            //save form to file
	        using (var sw = DbStream.Open(fileDataSource).ToStreamWriter(519168))
            {
                var formObject = jsonEntity.GetFormObject();
                serializer.Serialize(formObject, sw);
            }

            return entity;
        }

        private IRulebaseSyncResult DeserializeRulebase(RulebaseSyncEntity entity)
        {
            if (entity == null)
            {
                return null;
            }

            // Rows with Forms text are read from that column; otherwise the form is read from the
            // stream named by the row's internal Uuid.
            if (entity.Forms != null)
            {
                var rulebase = serializer.DeserializeSyncResult(new StringReader(entity.Forms));
                // In both branches the name, uuid and version come from the row, replacing
                // whatever the deserialized form held.
                rulebase.RulebaseName = entity.RulebaseName;
                rulebase.RulebaseUuid = entity.RulebaseUuid;
                rulebase.RulebaseVersion = entity.RulebaseVersion;

                return rulebase;
            }

            //read form from file
            var dataSource = new DbDataSource(new Identifier(entity.Uuid));
            using (var sr = DbStream.Open(dataSource).ToStreamReader(519168))
            {
                var rulebase = serializer.DeserializeSyncResult(sr);
                rulebase.RulebaseName = entity.RulebaseName;
                rulebase.RulebaseUuid = entity.RulebaseUuid;
                rulebase.RulebaseVersion = entity.RulebaseVersion;

                return rulebase;
            }
        }

        public IRulebaseSyncResult GetVersion()
        {
            return rulebaseRepository.GetVersion();
        }

        public int GetRulebaseCount()
        {
            return rulebaseRepository.GetRulebaseCount();
        }

        public bool CheckRulebaseExists(string rulebaseUuid)
        {
            // GetIdByUuid returns -1 for an unknown RulebaseUuid, so only a positive id counts as
            // existing.
            return rulebaseRepository.GetIdByUuid(rulebaseUuid) > 0;
        }
    }
}

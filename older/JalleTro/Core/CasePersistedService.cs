/*
 * Maps stored case rows to CaseModel objects and back. The complex parts of a case (data model,
 * forms, navigation and repeating indexes) are kept as JSON text columns on the entity. They are
 * written with JsonConvert and read back through the engine serializer, while simple fields are
 * copied one to one. Saving and importing both build a new CaseModelEntity: saving looks up the
 * existing id and create date by Uuid, and importing takes its dates from a CaseHeader and can
 * replace an existing row. The other methods pass straight through to the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalleTro.Engine.Wrapper;
using Newtonsoft.Json;

namespace JalleTro.Core
{
    public class CasePersistedService : ICasePersistedService
    {
        private readonly ICaseRepository caseRepository;
        private readonly IEngineSerializationService serializer;

        public CasePersistedService(ICaseRepository caseRepository,
            IEngineSerializationService serializer)
        {
            this.serializer = serializer;
            this.caseRepository = caseRepository;
        }


        public CaseModel GetCaseByUuid(string uuid)
        {
            // SingleOrDefault gives null when no row has this Uuid and throws if more than one
            // does, so Uuids are expected to be unique.
            var entity = caseRepository.GetFiltered(e => e.Uuid == uuid).SingleOrDefault();
            if (entity == null)
                return null;

            // Each JSON column is deserialized only when it holds text; a null column leaves the
            // matching model property null without calling the serializer.
            return new CaseModel
            {
                Uuid = entity.Uuid,
                RulebaseVersion = entity.RulebaseVersion,
                RulebaseUuid = entity.RulebaseUuid,
                CaseStatus = entity.CaseStatus,
                UserData = entity.UserData,
                Language = entity.Language,
                LastLifeIndex = entity.LastLifeIndex,
                DataModel = entity.DataModel == null ? null :
                    serializer.DeserializeDataEntities<DataEntity>(entity.DataModel),
                FormModels = entity.Forms == null ? null : 
                    serializer.DeserializeFormModel<IList<FormNavigationModel>>(entity.Forms),
                NavigationModels = entity.Navigation == null ? null :
                    serializer.DeserializeFormModel<IList<LifeNavigationModel>>(entity.Navigation),
                IndexModels = entity.Indexes == null ? null :
                    serializer.Deserialize<IList<RepeatingIndexSequenceModel>>(entity.Indexes)
            };
        }

        public void SaveCase(CaseModel caseModel)
        {
            // The form definition and form model are cleared from each navigation entry before
            // serializing, so they are not stored with the case; this changes the caller's own
            // objects.
            if (caseModel.NavigationModels != null)
            {
                foreach (var model in caseModel.NavigationModels)
                {
                    model.NavigationModel.FormDefinition = null;
                    model.NavigationModel.FormModel = null;
                }
            }

            // GetIdByUuid returns -1 when no case has this Uuid, which lets the id tell an
            // existing case from a new one. UpdateDate is set to the time of this call.
            var entity = new CaseModelEntity
            {
                Id = caseRepository.GetIdByUuid(caseModel.Uuid),
                Uuid = caseModel.Uuid,
                CaseStatus = caseModel.CaseStatus,
                UserData = caseModel.UserData,
                Language = caseModel.Language,
                LastLifeIndex = caseModel.LastLifeIndex,
                RulebaseVersion = caseModel.RulebaseVersion,
                RulebaseUuid = caseModel.RulebaseUuid,
                UpdateDate = DateTime.Now,
                DataModel = JsonConvert.SerializeObject(caseModel.DataModel),
                Forms = JsonConvert.SerializeObject(caseModel.FormModels),
                Navigation = JsonConvert.SerializeObject(caseModel.NavigationModels),
                Indexes = JsonConvert.SerializeObject(caseModel.IndexModels)
            };

            if (entity.IsNew())
            {
                entity.CreateDate = DateTime.Now;
            }
            else
            {
                // For an existing case the original create date is read back so a save does not
                // reset it; if none is found, the current time is used.
                var createDate = caseRepository.GetCreateDateByUuid(caseModel.Uuid);
                entity.CreateDate = createDate != null ? createDate.Value : DateTime.Now;
            }

            caseRepository.Add(entity);
        }

        public void ImportCase(CaseHeader caseHeader, CaseModel caseModel, bool overwrite)
        {
            // Unlike SaveCase, no id is looked up and navigation models are stored as given.
            // Create and update dates come from the imported header.
            var entity = new CaseModelEntity
            {
                Uuid = caseModel.Uuid,
                CaseStatus = caseModel.CaseStatus,
                UserData = caseModel.UserData,
                Language = caseModel.Language,
                LastLifeIndex = caseModel.LastLifeIndex,
                RulebaseVersion = caseModel.RulebaseVersion,
                RulebaseUuid = caseModel.RulebaseUuid,
                CreateDate = caseHeader.CreateDate,
                UpdateDate = caseHeader.UpdateDate,
                DataModel = JsonConvert.SerializeObject(caseModel.DataModel),
                Forms = JsonConvert.SerializeObject(caseModel.FormModels),
                Navigation = JsonConvert.SerializeObject(caseModel.NavigationModels),
                Indexes = JsonConvert.SerializeObject(caseModel.IndexModels)
            };

            // With overwrite, any case with the same Uuid is removed and this one added through
            // CaseRepository.Replace; otherwise Add is called directly.
            if (overwrite)
                caseRepository.Replace(entity);
            else
                caseRepository.Add(entity);
        }

        public bool CaseWithUuidExists(string uuid)
        {
            // Loads the whole matching entity only to test for presence; as in GetCaseByUuid,
            // duplicate Uuids make SingleOrDefault throw.
            var entity = caseRepository.GetFiltered(e => e.Uuid == uuid).SingleOrDefault();
            return entity != null;
        }

        public void DeleteCase(string uuid)
        {
            caseRepository.RemoveByUuid(uuid);
        }

        public IList<CaseHeader> GetCaseHeaders()
        {
            return caseRepository.GetCaseHeaders();
        }

        public CaseHeader GetCaseHeader(string uuid)
        {
            return caseRepository.GetCaseHeader(uuid);
        }

        public void UpdateCaseLifeIndex(string uuid, int index)
        {
            caseRepository.UpdateCaseLifeIndex(uuid, index);
        }

        public int GetCaseCount()
        {
            return caseRepository.GetCaseCount();
        }
    }
}

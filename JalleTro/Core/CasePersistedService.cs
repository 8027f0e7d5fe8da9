/*
 * Converts cases between the in-memory CaseModel and the stored CaseModelEntity row, and passes
 * the remaining lookups straight to ICaseRepository. Saving turns the four nested models into JSON
 * with Json.NET, while loading reads them back through IEngineSerializationService, so the stored
 * text has to be readable by that serializer. Cases are addressed by Uuid, not by Id: SaveCase
 * asks the repository for the row Id that belongs to the Uuid and sets it on the entity before
 * calling Add.
 */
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

        public CasePersistedService(ICaseRepository caseRepository, IEngineSerializationService serializer)
        {
            this.serializer = serializer;
            this.caseRepository = caseRepository;
        }

        /// <summary>
        /// Returns null when no row has the Uuid; SingleOrDefault throws if more than one row
        /// matches.
        /// </summary>
        public CaseModel GetCaseByUuid(string uuid)
        {
            var caseEntity = this.caseRepository.GetFiltered(e => e.Uuid == uuid).SingleOrDefault();

            if (caseEntity == null) return null;

            // Only a column that is null in the database maps straight to a null property. A
            // column saved from a null model holds the text null and still goes through the
            // serializer.
            var caseModel = new CaseModel
            {
                Uuid = caseEntity.Uuid,
                RulebaseVersion = caseEntity.RulebaseVersion,
                RulebaseUuid = caseEntity.RulebaseUuid,
                CaseStatus = caseEntity.CaseStatus,
                UserData = caseEntity.UserData,
                Language = caseEntity.Language,
                LastLifeIndex = caseEntity.LastLifeIndex,
                DataModel = caseEntity.DataModel == null
                    ? null
                    : this.serializer.DeserializeDataEntities<DataEntity>(caseEntity.DataModel),
                FormModels = caseEntity.Forms == null
                    ? null
                    : this.serializer.DeserializeFormModel<IList<FormNavigationModel>>(caseEntity.Forms),
                NavigationModels = caseEntity.Navigation == null
                    ? null
                    : this.serializer.DeserializeFormModel<IList<LifeNavigationModel>>(caseEntity.Navigation),
                IndexModels = caseEntity.Indexes == null
                    ? null
                    : this.serializer.Deserialize<IList<RepeatingIndexSequenceModel>>(caseEntity.Indexes)
            };

            return caseModel;
        }

        /// <summary>
        /// Clears the form definition and form model on every navigation entry before serializing,
        /// so they are not stored in the Navigation column. This changes the caller's CaseModel, so
        /// those values are also gone from it after the call.
        /// </summary>
        public void SaveCase(CaseModel caseModel)
        {
            if (caseModel.NavigationModels != null)
            {
                foreach (var lifeNavigation in caseModel.NavigationModels)
                {
                    lifeNavigation.NavigationModel.FormDefinition = null;
                    lifeNavigation.NavigationModel.FormModel = null;
                }
            }

            // The Id is that of the existing row with the same Uuid, or -1 as returned by
            // CaseRepository.GetIdByUuid.
            var caseEntity = new CaseModelEntity
            {
                Id = this.caseRepository.GetIdByUuid(caseModel.Uuid),
                Uuid = caseModel.Uuid,
                CaseStatus = caseModel.CaseStatus,
                UserData = caseModel.UserData,
                Language = caseModel.Language,
                LastLifeIndex = caseModel.LastLifeIndex,
                RulebaseVersion = caseModel.RulebaseVersion,
                RulebaseUuid = caseModel.RulebaseUuid,
                UpdateDate = System.DateTime.Now,
                DataModel = JsonConvert.SerializeObject(caseModel.DataModel),
                Forms = JsonConvert.SerializeObject(caseModel.FormModels),
                Navigation = JsonConvert.SerializeObject(caseModel.NavigationModels),
                Indexes = JsonConvert.SerializeObject(caseModel.IndexModels)
            };

            // A new case gets the current time as its create date. Otherwise the stored create
            // date is read back, so a re-save only moves UpdateDate. If that lookup finds nothing,
            // the current time is used instead.
            if (caseEntity.IsNew())
            {
                caseEntity.CreateDate = System.DateTime.Now;
            }
            else
            {
                var createDate = this.caseRepository.GetCreateDateByUuid(caseModel.Uuid);
                caseEntity.CreateDate = createDate.HasValue ? createDate.Value : System.DateTime.Now;
            }

            this.caseRepository.Add(caseEntity);
        }

        /// <summary>
        /// Unlike SaveCase, this keeps the dates from the imported header, sets no Id and leaves
        /// the navigation forms in place. With overwrite, Replace first deletes any row with the
        /// same Uuid; without it, the entity goes to Add as it is.
        /// </summary>
        public void ImportCase(CaseHeader caseHeader, CaseModel caseModel, bool overwrite)
        {
            var caseEntity = new CaseModelEntity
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

            if (overwrite)
            {
                this.caseRepository.Replace(caseEntity);
                return;
            }

            this.caseRepository.Add(caseEntity);
        }

        /// <summary>
        /// True only when exactly one row has the Uuid; more than one matching row makes
        /// SingleOrDefault throw.
        /// </summary>
        public bool CaseWithUuidExists(string uuid)
        {
            var fileNames = this.caseRepository.GetFiltered(e => e.Uuid == uuid);

            return fileNames.SingleOrDefault() != null;
        }

        public void DeleteCase(string uuid)
        {
            this.caseRepository.RemoveByUuid(uuid);
        }

        public IList<CaseHeader> GetCaseHeaders()
        {
            return this.caseRepository.GetCaseHeaders();
        }

        public CaseHeader GetCaseHeader(string uuid)
        {
            return this.caseRepository.GetCaseHeader(uuid);
        }

        public void UpdateCaseLifeIndex(string uuid, int index)
        {
            this.caseRepository.UpdateCaseLifeIndex(uuid, index);
        }

        public int GetCaseCount()
        {
            return this.caseRepository.GetCaseCount();
        }
    }
}

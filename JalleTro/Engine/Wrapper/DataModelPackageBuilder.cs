using System.Linq;
using Common.Core;
using JalleTro.Engine;
using Newtonsoft.Json;
using JalleTro.Engine.Interface;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Builds the JSON package of a case's data model that is sent to the server.
    /// </summary>
    public class DataModelPackageBuilder : IDataModelPackageBuilder
    {
        private readonly IEngineSerializationService serializer;

        public DataModelPackageBuilder(IEngineSerializationService serializer)
        {
            this.serializer = serializer;
        }

        public string GetDataModelPackageForCase(CaseModel caseModel, IRulebaseSyncResult syncResult)
        {
            // This round trip produces plain DataEntity objects, so the resulting JSON carries no
            // type metadata.
            var dataEntitiesString = JsonConvert.SerializeObject(caseModel.DataModel);

            // deserialize DataEntity, Then Serialize to deactivate JSON default inheritance, because server can not interpret datamodel with JSON inheritance
            var dataModel = serializer.DeserializeDataEntities<DataEntity>(dataEntitiesString);
            // Restore entity names, because Android supports diagnoses, which data model is not a type of DataEntity therefore entity names can not be serialized
            RestoreEntityNames(dataModel, (SyncResult) syncResult);

            // Null members are omitted and names are camel-cased to keep the payload compact and
            // in the server's naming.
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new JsonCamelCaseResolver()
            };

            // This step is expected to leave the case's own data model untouched, because names
            // are restored on the deserialized copy.
            dataEntitiesString = JsonConvert.SerializeObject(dataModel, Formatting.None, settings);
            return  dataEntitiesString;
        }

        /// <summary>
        /// [Only for Client] Recursively restore entity names using definitions form rulebase. It is because of Android supports inheritance, therefore every diagnosis has Title field
        /// required for showing on diagnosis list, and inherited Name field for inner implementation, which is overwritten out of the box by server. By restoring Name field Android's
        /// Diagnosis tag does not broken and shown OK.
        /// </summary>
        private void RestoreEntityNames(DataEntity entity, SyncResult rulebase)
        {
            TryToRestoreEntityName(entity, rulebase);

            if (entity.ChildEntities == null)
                return;

            // A child can be a single entity or a container. Each instance inside a container gets
            // the same recursive treatment.
            foreach (var dataEntityBase in entity.ChildEntities)
            {
                var childEntity = dataEntityBase as DataEntity;
                if (childEntity != null)
                {
                    RestoreEntityNames(childEntity, rulebase);
                }

                var container = dataEntityBase as DataEntityContainer;
                if (container != null)
                {
                    foreach (var childRepeatingEntity in container.RepeatingInstances)
                    {
                        RestoreEntityNames(childRepeatingEntity, rulebase);
                    }
                }
            }
        }

        private void TryToRestoreEntityName(DataEntity entity, SyncResult rulebase)
        {
            // An entity whose definition uuid is not in the rule base keeps its name. Classifier
            // resolution can replace both the name and the definition uuid with those of a more
            // specific child definition.
            var curentDataModelEntity =
                rulebase.GetRootDataModel().EntityDefinitions.FirstOrDefault(e => e.Uuid.EqualsInsensitive(entity.DefinitionUuid))?.GetEntityChildByClassifier(rulebase, entity);
            if (curentDataModelEntity != null)
            {
                entity.Name = curentDataModelEntity.Name;
                entity.DefinitionUuid = curentDataModelEntity.Uuid;
            }
        }
    }
}

/*
 * Contract for tracking data-model changes in queues: removed and changed entities, and changed
 * attributes per life index with their old values. Callers read the changes back by container,
 * life or question, and clear either the changed-entity list alone or every queue.
 */
using System.Collections.Generic;

namespace JalleTro.Engine.Wrapper
{
    public interface IDataModelChangesTracker
    {
        void AddRemovedEntitiesToQueue(IList<DataEntity> removedEntities);
        void AddChangedEntityToQueue(DataEntity entity);
        IList<DataEntity> GetRemovedEntityListWithUuid(string containerUuid);
        IList<DataEntity> GetChangedEntityList();
        void AddChangedAttribute(string attributeUuid, int lifeIndex, DataEntity contextEntity,
            string questionUuid, object oldValue);

        IList<DataModelChangesTracker.ChangedAttributeQueueItem> GetChangedAttributesForLife(int lifeIndex);
        IList<DataModelChangesTracker.ChangedAttributeQueueItem> GetAllChangedAttributesForLife(int lifeIndex);
        bool AnyChangedAttributesForLife(int lifeIndex);
        IList<int> GetChangedLifeIndexes();
        int? GetChangedQuestionRepeatingIndex(string questionUuid);
        string GetOldValueForAttributeUuid(string attributeUuid, string answerLocator);
        void ClearChangedEntityList();
        void ClearAllQueues();
    }
}

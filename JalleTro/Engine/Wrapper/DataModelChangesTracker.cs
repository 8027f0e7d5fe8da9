/*
 * Records data-model changes in three in-memory lists: changed entities, removed entities, and
 * changed attributes along with their prior value, question, life index and context entity.
 * Callers append entries as edits happen, query them by life index, question or definition uuid,
 * and clear the lists once the changes are handled. The lists are created once in the constructor
 * and never replaced. GetOldValueForAttributeUuid merges old values from the attribute entries
 * with values still held by removed entities, giving one semicolon-separated string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using JalleTro.Engine;
namespace JalleTro.Engine.Wrapper
{
    public class DataModelChangesTracker : IDataModelChangesTracker
    {
        public class ChangedAttributeQueueItem : IChangedAttributeQueueItem
        {
            public string AttributeDefinitionUuid { get; set; }

            public object OldValue { get; set; }

            public string QuestionUuid { get; set; }

            public int? RepeatingIndex { get; set; }

            public int LifeIndex { get; set; }

            public DataEntity ContextEntity { get; set; }

            public bool IsUsed { get; set; }

            public bool IsUsedForFormConditions { get; set; }

            /// <summary>
            /// Matches on attribute uuid (ordinal, case-sensitive), context entity name and
            /// repeatable index, ignoring old value, question, life index and both flags; two
            /// entries without a context entity match when their uuids do.
            /// </summary>
            public bool IsEqualToItem(IChangedAttributeQueueItem item)
            {
                if (item != null && string.Equals(item.AttributeDefinitionUuid, AttributeDefinitionUuid) && item.ContextEntity?.RepeatableIndex == ContextEntity?.RepeatableIndex)
                {
                    return string.Equals(item.ContextEntity?.Name, ContextEntity?.Name);
                }

                return false;
            }
        }

        public interface IChangedAttributeQueueItem
        {
            string AttributeDefinitionUuid { get; }

            DataEntity ContextEntity { get; }

            bool IsEqualToItem(IChangedAttributeQueueItem item); 
        }

        private IList<DataEntity> changedEntityQueue;

        private IList<DataEntity> removedEntityQueue;

        private IList<ChangedAttributeQueueItem> changedAttributeQueue;

        public DataModelChangesTracker()
        {
            changedAttributeQueue = new List<ChangedAttributeQueueItem>();
            removedEntityQueue = new List<DataEntity>();
            changedEntityQueue = new List<DataEntity>();
        }

        public IList<DataEntity> GetChangedEntityList()
        {
            // Hands out the live list, so changes the caller makes to it, or a later
            // ClearChangedEntityList, show up on both sides.
            return changedEntityQueue;
        }

        public void ClearChangedEntityList()
        {
            changedEntityQueue.Clear();
        }

        public void ClearAllQueues()
        {
            changedAttributeQueue.Clear();
            changedEntityQueue.Clear();
            removedEntityQueue.Clear();
        }

        public IList<ChangedAttributeQueueItem> GetChangedAttributesForLife(int lifeIndex)
        {            
            // Skips entries whose IsUsed flag a caller has set; GetAllChangedAttributesForLife
            // below returns them as well.
            return changedAttributeQueue.Where(a => a.LifeIndex == lifeIndex && !a.IsUsed).ToList();
        }
        public IList<ChangedAttributeQueueItem> GetAllChangedAttributesForLife(int lifeIndex)
        {
            return changedAttributeQueue.Where(a => a.LifeIndex == lifeIndex).ToList();
        }

        public bool AnyChangedAttributesForLife(int lifeIndex)
        {
            return changedAttributeQueue.Any(a => a.LifeIndex == lifeIndex && !a.IsUsed);
        }

        public IList<int> GetChangedLifeIndexes()
        {
            // Counts used entries too, so a life index stays listed until ClearAllQueues runs.
            return changedAttributeQueue.Select(a => a.LifeIndex).Distinct().ToList();
        }

        public void AddChangedEntityToQueue(DataEntity entity)
        {
            // Uses the list's own equality check, so adding the same entity twice keeps a single
            // entry.
            if (!changedEntityQueue.Contains(entity))
            {
                changedEntityQueue.Add(entity);
            }
        }

        public void AddChangedAttribute(string attributeUuid, int lifeIndex, DataEntity contextEntity, string questionUuid, object oldValue)
        {
            // Always appends with no duplicate check, so one attribute can be queued several
            // times; the repeating index is copied from the context entity now and stays null when
            // there is no context.
            changedAttributeQueue.Add(new ChangedAttributeQueueItem
            {
                AttributeDefinitionUuid = attributeUuid,
                OldValue = oldValue,
                QuestionUuid = questionUuid,
                RepeatingIndex = contextEntity?.RepeatableIndex,
                LifeIndex = lifeIndex,
                ContextEntity = contextEntity
            });
        }

        public void AddRemovedEntitiesToQueue(IList<DataEntity> removedEntities)
        {
            ((List<DataEntity>)removedEntityQueue).AddRange(removedEntities);
        }

        public IList<DataEntity> GetRemovedEntityListWithUuid(string containerUuid)
        {
            return removedEntityQueue.Where(e => string.Equals(e.DefinitionUuid, containerUuid)).ToList();
        }

        public int? GetChangedQuestionRepeatingIndex(string questionUuid)
        {
            // Compares case-insensitively and takes the earliest queued match, returning null when
            // none matches or that entry had no context entity.
            return changedAttributeQueue.Where(a => string.Equals(a.QuestionUuid, questionUuid, StringComparison.OrdinalIgnoreCase)).FirstOrDefault()?.RepeatingIndex;
        }

        public string GetOldValueForAttributeUuid(string attributeUuid, string answerLocator)
        {
            // Old values that are not strings turn into null here and are dropped by the filter
            // below.
            List<string> stringList = changedAttributeQueue.Where(a => a.AttributeDefinitionUuid.EqualsInsensitive(attributeUuid)).Select(c => c.OldValue as string).ToList();
            string questionUuid = LocatorUtils.GetLastUuid(answerLocator);
            // Unlike the attribute match above, this question-uuid comparison is case-sensitive.
            IEnumerable<string> values = changedAttributeQueue.Where(a => string.Equals(questionUuid, a.QuestionUuid)).Select(v => v.OldValue as string);
            stringList.AddRange(values);
            if (removedEntityQueue != null)
            {
                // When this gives no index, removed entities at every repeatable index are
                // searched.
                int? index = LocatorUtils.TryToGetRepeatingIndex(answerLocator);
                List<DataAttribute> list = (from ri in removedEntityQueue
                                            where !index.HasValue || ri.RepeatableIndex == index
                                            from a in ri.Attributes.Where(attribute => attribute.DefinitionUuid.EqualsInsensitive(attributeUuid))
                                            select a).ToList();
                stringList.AddRange(list.Select((DataAttribute v) => v.Value as string));
            }
            // Drops null and empty values and repeats; old values "A", null, "A" plus a removed
            // value "B" yield "A;B".
            stringList = (from v in stringList.Where(v => !string.IsNullOrEmpty(v))
                          select v).ToList().Distinct().ToList();
            return string.Join(";", stringList);
        }
    }
}

/*
 * Contract for navigating the case data model. Callers set the current rulebase, case and life
 * index, and can narrow to a context entity. They then read entities, attribute values, reference
 * codes and ranges in several ways: by locator strings, by attribute name on an entity, by
 * attribute uuid, or through reference data and lookup tables. Results come back as untyped
 * objects or as lists of them.
 */
using System.Collections.Generic;

namespace JalleTro.Engine.Interface
{
    public interface IDataModelLocator
    {
        void SetCurrentRulebaseAndCase(IRulebaseSyncResult rulebase, ICaseModel caseModel, int lifeIndex);
        void SetCurrentContextEntity(IDataEntity entity);
        void SetCurrentContextEntityByLocator(string locator);
        IList<IDataEntity> FindEntitiesByLocator(string locator, System.Predicate<IDataEntity> predicate);
        object GetRangeByLocator(string locator, string name);
        object GetAttributeValueByName(IDataEntity entity, string attributeName);
        object GetAttributeByName(IDataEntity entity, string attributeName);
        object ReadAttributeValueByLocator(string locator);
        IList<object> ReadAttributeValueListByLocator(string locator);
        object ReadAttributeReferenceCodeByLocator(string locator);      
        object GetReferenceDataByName(string name);
        object LookupTableValue(string tableName, System.Collections.IList values, string query);
        IList<IDataAttribute> ReadAttributesByUuid(string attributeUuid);
        IList<object> ReadAttributeValueListByUuid(string attributeUuid);
        IDataEntity GetCurrentLifeEntity();
    }
}

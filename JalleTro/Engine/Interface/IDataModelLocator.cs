using System;
using System.Collections.Generic;

namespace JalleTro.Engine.Interface
{
    /// <summary>
    /// Locates entities and attribute values in the current rulebase data model by locator string
    /// or UUID. SetCurrentRulebaseAndCase must be called before any other member. Context-setting
    /// calls change which entity later relative locators start from.
    /// </summary>
    public interface IDataModelLocator
    {
        /// <summary>
        /// First action always to do, it defines the data model on which locator should search
        /// Sets the current rulebase and case input to work with
        /// </summary>
        /// <param name="rulebase">An IRulebase with the data model</param>
        /// <param name="caseModel">The case model</param>
        /// <param name="lifeIndex">The life index that other products and benefits will have as reference</param>
        void SetCurrentRulebaseAndCase(IRulebaseSyncResult rulebase, ICaseModel caseModel, int lifeIndex);

        /// <summary>
        /// Sets the current context entity by an entity instance
        /// </summary>
        /// <param name="entity">The entity to be set as current context</param>
        void SetCurrentContextEntity(IDataEntity entity);

        /// <summary>
        /// Sets the current context entity by its locator string
        /// </summary>
        /// <param name="locator">The entity locator</param>
        void SetCurrentContextEntityByLocator(string locator);

        /// <summary>
        /// Resets the current context entity by caseModel
        /// </summary>
        void ResetCurrentContextEntity();

        /// <summary>
        /// Returns a list of entities based on the given locator
        /// </summary>
        /// <param name="locator">Locator to be used as search parameter</param>
        /// <param name="predicate">A predicate that will filter the list applying an additional clause</param>
        /// <returns>An IList of IEntityItem that has the locator path as ancestor with a optional filter</returns>
        IList<IDataEntity> FindEntitiesByLocator(string locator, Predicate<IDataEntity> predicate);

        /// <summary>
        /// Returns a single range value based on the name parameter, and its entity locator.
        /// The range returned is always from the first item.
        /// </summary>
        /// <param name="locator">Locator to be used as search parameter</param>
        /// <param name="name">The range name</param>
        /// <returns>An object with the range value</returns>
        object GetRangeByLocator(string locator, string name);

        /// <summary>
        /// Returns an attribute value based on the entity instance and an attribute name.
        /// </summary>
        /// <param name="entity">An entity instance</param>
        /// <param name="attributeName">An entity attribute name</param>
        /// <returns>Returns the value of the attribute</returns>
        object GetAttributeValueByName(IDataEntity entity, string attributeName);

        /// <summary>
        /// Returns an attribute based on the entity instance and an attribute name.
        /// </summary>
        /// <param name="entity">An entity instance</param>
        /// <param name="attributeName">An entity attribute name</param>
        /// <returns>Returns the object of the attribute</returns>
        object GetAttributeByName(IDataEntity entity, string attributeName);

        /// <summary>
        /// Returns an attribute value based on the attribute locator string.
        /// The locator has to be centered in an existing attribute.
        /// Tipically the most simple locator would be the one that has as ancestor an entity followed
        /// by a slash and an attribute name.
        /// </summary>
        /// <param name="locator">A locator representing an attribute</param>
        /// <returns>Returns the value of the attribute</returns>
        object ReadAttributeValueByLocator(string locator);

        /// <summary>
        /// Returns a list of attribute value based on the attribute locator string.
        /// The locator has to be centered in an existing attribute.
        /// Tipically the most simple locator would be the one that has as ancestor an entity followed
        /// by a slash and an attribute name.
        /// </summary>
        /// <param name="locator">A locator representing a list of attribute</param>
        /// <returns>Returns the value of the attributes</returns>
        IList<object> ReadAttributeValueListByLocator(string locator);

        /// <summary>
        /// Returns an attribute reference code based on the attribute locator string.
        /// The locator has to be centered in an existing attribute.
        /// Tipically the most simple locator would be the one that has as ancestor an entity followed
        /// by a slash and an attribute name.
        /// </summary>
        /// <param name="locator">A locator representing an attribute</param>
        /// <returns>Returns the reference code of the attribute</returns>
        object ReadAttributeReferenceCodeByLocator(string locator);

        /// <summary>
        /// Returns reference data. Used to obtain the value for __refData.
        /// </summary>
        /// <param name="name">The reference data name</param>
        /// <returns>Returns the value of the attribute</returns>
        object GetReferenceDataByName(string name);

        /// <summary>
        /// Used to get the value from a lookupTable based on a query. Used in addScript and getQuote in order to
        /// call the manager with the right parameters
        /// </summary>
        /// <param name="tableName">The name of the lookup table</param>
        /// <param name="values">The array of values of the map JSON</param>
        /// <param name="query">The query to process the lookup table</param>
        /// <returns>Returns the result value of the lookup table</returns>
        object LookupTableValue(string tableName, System.Collections.IList values, string query);

        /// <summary>
        /// Returns an attribute object based on the attribute uuid string.
        /// The attribute uuid has to belongs to an existing attribute.
        /// Tipically an attribute UUID is unique and is in metadata.
        /// </summary>
        /// <param name="attributeUuid">An attribute UUID string</param>
        /// <returns>Returns the value of the attribute</returns>
        IList<IDataAttribute> ReadAttributesByUuid(string attributeUuid);

        /// <summary>
        /// Returns a list of attribute value based on the attribute uuid string.
        /// The attribute uuid has to belongs to an attribute name that has mulitple instances.
        /// For instance: "e16695d7-d46e-4fe8-8c20-7a9230870fef" (Audit Attribute urgentInterimYN)
        /// has as many instances as a Life entity definition has. Normally there is one instance
        /// for each Life repreating entity.
        /// </summary>
        /// <param name="attributeUuid">An attribute UUID string</param>
        /// <returns>Returns the value of the attributes</returns>
        IList<object> ReadAttributeValueListByUuid(string attributeUuid);

        /// <summary>
        /// Returns the life which has been selected by the user. 
        /// If no life is present or if it's the mock life, then we return null;
        /// </summary>
        /// <returns>The life entity that is currently selected</returns>
        IDataEntity GetCurrentLifeEntity();
    }
}

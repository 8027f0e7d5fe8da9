/*
 * Resolves locator strings against a case's data model for calculation code. It reads attribute
 * values, reference codes and ranges, finds entities, and looks up rows in the rulebase's lookup
 * tables. SetCurrentRulebaseAndCase must run first, because most methods read the rulebase, case
 * model and life index it stores. A context entity scopes entity searches and UUID reads; it can
 * be set directly, set by locator, or reset to the case root. Value reads go through
 * ReadAttributeValueListByLocator, which finds the entities for all but the last locator segment
 * and collects the named attribute from each; the single-value and reference-code reads build on
 * that list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using Common.Core.Logging;
using JalleTro.Engine.Interface;
using JalleTro.Exceptions;

namespace JalleTro.Engine.Wrapper
{
    public class DataModelLocator : IDataModelLocator
    {
        private static readonly ILogger Logger = LogManager.GetLogger<DataModelLocator>();

        /// <summary>
        /// Stored by SetCurrentRulebaseAndCase through an 'as' cast, so an IRulebaseSyncResult that
        /// is not a SyncResult leaves this null.
        /// </summary>
        private SyncResult rulebase;

        /// <summary>
        /// Supplies the root DataModel for the life entity, the top-level attribute fallback and
        /// ResetCurrentContextEntity; it is also set through an 'as' cast.
        /// </summary>
        private CaseModel caseModel;

        /// <summary>
        /// Scopes locator searches and UUID reads; it becomes null after a non-repeater locator or
        /// a non-DataEntity argument.
        /// </summary>
        private DataEntity contextEntity;

        /// <summary>
        /// Selects which life of the case model GetLife returns.
        /// </summary>
        private int lifeIndex;

        public void SetCurrentContextEntity(IDataEntity entity)
        {
            // 'as' yields null for any IDataEntity that is not a DataEntity, which clears the
            // context instead of throwing.
            this.contextEntity = entity as DataEntity;
        }

        public void ResetCurrentContextEntity()
        {
            // Falls back to the case root, so later searches start from the whole data model; the
            // case model must already be set.
            this.contextEntity = this.caseModel.DataModel;
        }

        public void SetCurrentRulebaseAndCase(IRulebaseSyncResult rulebase, ICaseModel caseModel, int lifeIndex)
        {
            this.rulebase = rulebase as SyncResult;
            this.caseModel = caseModel as CaseModel;
            this.lifeIndex = lifeIndex;
        }

        public void SetCurrentContextEntityByLocator(string locator)
        {
            DataEntity entity = null;

            // Only locators that pass the repeater check resolve to an entity; any other locator
            // leaves entity null, so the context is cleared.
            if (LocatorUtils.IsWithRepeater(locator))
            {
                // The first UUID in the locator names an element definition, and the form that
                // holds it supplies the form UUID and definition for the root-entity lookup.
                string uuid = LocatorUtils.GetFirstUuid(locator);
                FormDefinitionModel form = this.rulebase.GetFormForElementDefinitionUuid(uuid);
                var dataModel = this.caseModel.DataModel.GetLife(lifeIndex);
                entity = CaseDataModelRootExtensions.GetRootDataEntity(locator, form.Uuid, caseModel, lifeIndex, this.rulebase, form, false, null, null);
            }

            SetCurrentContextEntity(entity);
        }

        public object ReadAttributeValueByLocator(string locator)
        {
            // Zero values give null and one gives that value. Two or more throw error 001 with the
            // locator and the count as parameters; for example, a locator matching three rows
            // raises 001 with "3".
            IList<object> attributes = ReadAttributeValueListByLocator(locator);
            if (attributes.Count == 0)
            {
                return null;
            }
            if (attributes.Count == 1)
            {
                return attributes.Single();
            }

            throw new MagnumJSCalculationException("001", string.Format("'too many rows' – too many results found for locator {0} : {1}", locator, attributes.Count))
            {
                Parameters = new[] { locator, attributes.Count.ToString() }
            };
        }

        public object ReadAttributeReferenceCodeByLocator(string locator)
        {
            // Only the first value is used, and only if it is a string; any other value type
            // becomes null and the method returns null.
            var dataAttributeValue = this.ReadAttributeValueListByLocator(locator).FirstOrDefault() as string;

            var attribute = this.rulebase.GetAttributeDefinitionForLocator(locator);

            if (attribute != null && dataAttributeValue != null)
            {
                // A stored value on a non-Reference attribute is a calculation error (002) rather
                // than a null result.
                if (attribute.AttributeType != AttributeType.Reference)
                {
                    throw new MagnumJSCalculationException("002", string.Format("readReferenceCode: Attribute should be of type Reference for locator {0}", locator))
                          {
                              Parameters = new[] { locator }
                          };
                }

                var reference = this.rulebase.GetReferenceModelForAttribute(attribute);
                // The stored value is the UUID of a reference data row, matched ignoring case.
                // SingleOrDefault throws if two rows share that UUID, and a missing reference or
                // row yields a null code.
                var referenceData = reference?.ReferenceData?.SingleOrDefault(r => r.Uuid.EqualsInsensitive(dataAttributeValue));
                return referenceData?.Code;
            }

            return null;
        }

        public object GetRangeByLocator(string locator, string name)
        {
            var attribute = this.rulebase.GetAttributeDefinitionForLocator(locator);
            if (attribute != null)
            {
                // Returns the range whose label matches name ignoring case, or null; more than one
                // match makes SingleOrDefault throw.
                return attribute.Ranges.SingleOrDefault(r => r.Label.EqualsInsensitive(name));
            }

            return null;
        }

        public IList<IDataEntity> FindEntitiesByLocator(string locator, Predicate<IDataEntity> predicate)
        {
            // A null result from the resolver passes through as null, while resolved entities that
            // all fail the predicate give an empty list.
            var entities = DataModelLocatorResolver.FindContextEntitesByLocator(locator, this.contextEntity, this.caseModel, this.lifeIndex, rulebase, true);

            if (entities == null) return null;

            List<IDataEntity> filteredEntities = new List<IDataEntity>();
            foreach (var entity in entities)
            {
                if (predicate(entity))
                {
                    filteredEntities.Add(entity);
                }
            }

            return filteredEntities;
        }

        public IList<object> ReadAttributeValueListByLocator(string locator)
        {
            // The entity locator is everything before the last dot; for example,
            // "Life.Address.Street" searches entities for "Life.Address". A locator with no dot
            // makes LastIndexOf return -1, and Substring then throws.
            var entities = DataModelLocatorResolver.FindContextEntitesByLocator(locator.Substring(0, locator.LastIndexOf('.')), this.contextEntity, this.caseModel, this.lifeIndex, rulebase, false);

            List<object> attributes = new List<object>();

            // No entities gives an empty list rather than null, which ReadAttributeValueByLocator
            // relies on for its count check.
            if (entities == null) return attributes;

            var attributeName = LocatorUtils.GetLastElement(locator);

            foreach (var entity in entities)
            {
                // Entities without the attribute add nothing, so the result can be shorter than
                // the entity list; a null attribute value is still added.
                var attribute = entity.Attributes.SingleOrDefault(a => a.Name.EqualsInsensitive(attributeName));

                if (attribute != null)
                {
                    attributes.Add(attribute.Value);
                }
            }

            return attributes;
        }

        public object GetAttributeValueByName(IDataEntity entity, string attributeName)
        {
            // The 'as' cast turns any non-DataAttribute result into a null value.
            var attribute = GetAttributeByName(entity, attributeName) as DataAttribute;

            return attribute?.Value;
        }

        public object GetAttributeByName(IDataEntity entity, string attributeName)
        {
            // Direct cast: an entity that is not a DataEntity throws InvalidCastException.
            var dataEntity = (DataEntity)entity;
            var attribute = dataEntity.Attributes.SingleOrDefault(a => a.Name.EqualsInsensitive(attributeName));

            // Depth-first search: the entity's own attribute wins; otherwise children are searched
            // in order, and the first hit at any depth is returned.
            if (attribute == null && dataEntity.ChildEntities != null)
            {
                foreach (var childEntity in dataEntity.ChildEntities)
                {
                    var childAttribute = GetAttributeByName(childEntity, attributeName);
                    if (childAttribute != null)
                    {
                        return childAttribute;
                    }
                }
            }

            return attribute;
        }

        public object GetReferenceDataByName(string name)
        {
            // Matches by name ignoring case; duplicate names make SingleOrDefault throw.
            return this.rulebase.ReferenceData.SingleOrDefault(r => r.Name.EqualsInsensitive(name));
        }

        public IDataEntity GetCurrentLifeEntity()
        {
            return this.caseModel.DataModel.GetLife(this.lifeIndex);
        }

        public IList<object> ReadAttributeValueListByUuid(string attributeUuid)
        {
            var attributes = this.ReadAttributesByUuid(attributeUuid);
            if (attributes == null)
                return null;

            // Null attribute values are dropped, so the list can be shorter than the attribute
            // list.
            return attributes.Select(a => a.Value).Where(v => v != null).ToList();
        }

        public IList<IDataAttribute> ReadAttributesByUuid(string attributeUuid)
        {
            var locator = this.rulebase.BuildLocatorForAttribute(attributeUuid);
            // The context entity is used only when its Name appears as a substring of the
            // attribute's built locator; otherwise the current life entity is searched.
            var contextEntityForAttribute = this.contextEntity != null && locator.Contains(this.contextEntity.Name) ? this.contextEntity : this.caseModel.DataModel.GetLife(this.lifeIndex);

            var attributes = contextEntityForAttribute.GetAttributesByUuid(attributeUuid);

            // When nothing was found, or the chosen entity's name is not in the locator, an
            // attribute stored directly on the root data model with this definition UUID is
            // appended.
            if (!attributes.Any() || contextEntityForAttribute == null || !locator.Contains(contextEntityForAttribute.Name))
            {
                var topLevelAttribute = this.caseModel.DataModel.Attributes == null ? null : this.caseModel.DataModel.Attributes.SingleOrDefault(a => a.DefinitionUuid.EqualsInsensitive(attributeUuid));
                if (topLevelAttribute != null)
                {
                    attributes.Add(topLevelAttribute);
                }
            }

            // OfType keeps only IDataAttribute instances and copies them into a new list.
            return attributes.OfType<IDataAttribute>().ToList();
        }

        public object LookupTableValue(string tableName, IList values, string query)
        {
            // The table is chosen by a case-insensitive substring match on its name, so a
            // tableName contained in two table names makes SingleOrDefault throw.
            var lookupTable = this.rulebase.LookupTables.SingleOrDefault(t => t.Name.Contains(tableName, StringComparison.OrdinalIgnoreCase));
            if (lookupTable == null)
            {
                throw new MagnumJSCalculationException("003", string.Format("Table for lookup not found: {0}", tableName))
                      {
                          Parameters = new[] { tableName }
                      };
            }

            // values holds KeyValuePair<string, object> column conditions; the cast on the log
            // path below also requires the list to be a List of those pairs.
            var tableRow = GetRowForCondition(values, lookupTable);
            if (tableRow == null)
            {
                var locators = ((List<KeyValuePair<string, object>>)values).Select(v => string.Format("{0} - {1}", v.Key, v.Value));

                Logger.Warn(string.Format("Lookup: Table row not found in table: {0} for values: {1}", tableName, string.Join(",", locators)));
                return null;
            }

            // With no query, the whole row comes back as header name to value, pairing Headers and
            // Values by position; duplicate header names would make Add throw.
            if (string.IsNullOrEmpty(query))
            {
                var returnValue = new Dictionary<string, object>();
                for (int i = 0; i < lookupTable.Headers.Count; i++)
                {
                    returnValue.Add(lookupTable.Headers[i].Name, tableRow.Values[i]);
                }
                return returnValue;
            }

            var tableHeader = lookupTable.Headers.SingleOrDefault(h => h.Name.EqualsInsensitive(query));
            if (tableHeader == null)
            {
                Logger.Warn(string.Format("Lookup: Table header for query parameter not found: {0} in table: {1}", query, tableName));
                return null;
            }

            // The header's position is the column index into the row's Values.
            var index = lookupTable.Headers.IndexOf(tableHeader);
            return tableRow.Values[index];
        }

        private LookupTableRowModel GetRowForCondition(IList values, LookupTableModel table)
        {
            // Each condition narrows the rows left by the previous one. For example, [(Age, 30),
            // (Sex, "m")] first keeps rows whose Age column is 30, then those whose Sex column
            // equals "m" ignoring case. The first surviving row wins, and an empty condition list
            // returns null.
            List<LookupTableRowModel> rows = null;
            foreach (var value in values)
            {
                var keyValue = (KeyValuePair<string, object>)value;
                // Column headers are matched by name ignoring case.
                var header = table.Headers.SingleOrDefault(h => h.Name.EqualsInsensitive(keyValue.Key));
                var headerIndex = table.Headers.IndexOf(header);

                var listOfRows = rows ?? table.Rows;
                rows = listOfRows.Where(r => this.CompareTableValues(header, headerIndex, r, keyValue.Value)).ToList();
            }

            return rows?.FirstOrDefault();
        }

        private bool CompareTableValues(LookupTableHeaderModel header, int headerIndex, LookupTableRowModel row, object value)
        {
            // Row values are read by column position, so a row's Values must line up with the
            // table's Headers.
            var rowValue = row.Values[headerIndex];

            switch (header.type)
            {
                case LookupTableHeaderModel.ValueType.Numeric:
                case LookupTableHeaderModel.ValueType.Currency:
                case LookupTableHeaderModel.ValueType.Decimal:
                    // Numeric, currency and decimal columns compare as nullable decimals, so 30
                    // and 30.0 match, and two values that both convert to null also match.
                    var val1 = rowValue.GetDecimal();
                    var val2 = value.GetDecimal();

                    return val1 == val2 && val1.HasValue == val2.HasValue;

                case LookupTableHeaderModel.ValueType.Boolean:
                    return Equals(rowValue, value);

                case LookupTableHeaderModel.ValueType.Date:
                    // Date columns unbox directly, so a non-DateTime value on either side throws
                    // InvalidCastException.
                    var date1 = (DateTime)rowValue;
                    var date2 = (DateTime)value;

                    return date1.CompareTo(date2) == 0;

                case LookupTableHeaderModel.ValueType.String:
                    // String columns compare ordinally, ignoring case.
                    return String.Equals((string)rowValue, (string)value, StringComparison.OrdinalIgnoreCase);
                default:
                    // Other column types use the row value's own Equals, which throws if the row
                    // cell is null.
                    return rowValue.Equals(value);
            }
        }
    }
}

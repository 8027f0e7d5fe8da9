/*
 * Contract that validates an attribute value against a list of form element properties, with user
 * messages set for a chosen rulebase and language code.
 */
using JalleTro.Engine;
using System.Collections.Generic;

namespace JalleTro.Engine.Wrapper
{
    public interface IDefinitionPropertiesValidator
    {
        void ValidateValueWithPropertyList(DataAttribute attribute, IList<IFormElementPropertyModel> properties, Interface.IDataModelLocator dataLocator);
        void SetUserMessages(SyncResult rulebase, string languageCode);
    } 
}

/*
 * Centralises Json.NET conversion for the engine, where each public method picks one of four
 * settings objects so rulebase and sync-result data, form models, case models and data entities
 * each get their own polymorphic converters. Each settings property builds its value through
 * JsonSettingsBuilder on first read and caches it in a field, so later calls reuse that instance.
 * The converter properties create new converter objects on every read, so no two settings objects
 * share a converter. Only the rulebase settings are used for writing; their JsonBaseConverter
 * subclasses cannot write, so output uses default handling plus the _type field that
 * JsonTypeResolver adds to known types.
 */
using System.IO;
using JalleTro.Engine.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace JalleTro.Engine.Wrapper
{
    using JalleTro.Exceptions;

    public class EngineSerializationService : IEngineSerializationService
    {
        private JsonSerializerSettings rulebaseSettings;
        private JsonSerializerSettings formModelSettings;
        private JsonSerializerSettings dataEntitySettings;
        private JsonSerializerSettings caseModelSettings;

        public JObject FromObject<T>(T o) where T : class
        {
            // Builds a serializer from the rulebase settings, so the _type field,
            // IsoDateTimeConverter and null skipping all apply to the resulting JObject.
            return JObject.FromObject(o,JsonSerializer.CreateDefault(this.RulebaseSettings));
        }

        public string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, this.RulebaseSettings);
        }

        public void Serialize(object obj, TextWriter writer)
        {
            // Same settings as the string overload, but streamed straight to the caller's writer
            // instead of built up as a string.
            JsonSerializer.CreateDefault(this.RulebaseSettings).Serialize(writer, obj);
        }

        /// <summary>
        /// Uses RulebaseSettings, like the reader overload below.
        /// </summary>
        public T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, this.RulebaseSettings);
        }

        public T Deserialize<T>(TextReader reader)
        {
            // Wraps the reader in a JsonTextReader so the payload is read as a stream rather than
            // loaded into a string first.
            return JsonSerializer.CreateDefault(this.RulebaseSettings).Deserialize<T>(new JsonTextReader(reader));
        }

        public IRulebaseSyncResult DeserializeSyncResult(TextReader reader)
        {
            // Deserializes into the concrete SyncResult and hands it back as the interface, so
            // callers need no type argument.
            return this.Deserialize<SyncResult>(reader);
        }

        #region Json Deserialization

        /// <summary>
        /// Behaves exactly like Deserialize&lt;T&gt;(string json), with the same rulebase settings.
        /// </summary>
        public T DeserializeSyncResult<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, this.RulebaseSettings);
        }

        public T DeserializeSyncResult<T>(JContainer obj)
        {
            // Converts an already parsed JObject or JArray with the rulebase settings, so the text
            // is not parsed a second time.
            return obj.ToObject<T>(JsonSerializer.CreateDefault(this.RulebaseSettings));
        }

        public T DeserializeFormModel<T>(string json)
        {
            // Form model settings hold only the form element and navigation converters: no
            // IsoDateTimeConverter and no null skipping, unlike the rulebase settings.
            return JsonConvert.DeserializeObject<T>(json, this.FormModelSettings);
        }

        public T DeserializeCaseModel<T>(string json)
        {
            // Case model settings add the data entity converter to the form model ones, so one
            // call can resolve the polymorphic data, form and navigation members of a case.
            return JsonConvert.DeserializeObject<T>(json, this.CaseModelSettings);
        }

        public T DeserializeDataEntities<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, this.DataEntitySettings);
        }

        #endregion

        #region Json Settings

        private JsonSerializerSettings RulebaseSettings
        {
            get
            {
                if (this.rulebaseSettings != null)
                {
                    return this.rulebaseSettings;
                }

                // Subtypes are passed through collection-initializer Add calls; the builder
                // gathers them so JsonTypeResolver tags exactly these types with _type on output.
                var formElementConverter = new JsonRulebaseSectionQuestionConverter(typeof(FormElementDefinitionModel))
                    {
                        typeof(QuestionDefinitionModel),
                        typeof(SectionDefinitionModel)
                    };

                var attributeRangeConverter = new JsonRulebaseRangeConverter(typeof(IAttributeRangeModel))
                    {
                        typeof(AttributeDateRangeModel),
                        typeof(AttributeValueRangeModel),
                        typeof(AttributeDateRelativeRangeModel)
                    };

                var formElementPropertyConverter = new FormElementPropertyInterfaceConverter(typeof(IFormElementPropertyModel))
                    {
                        typeof(FormElementAbsolutePropertyModel),
                        typeof(FormElementDateRelativePropertyModel),
                        typeof(FormElementNumericRelativePropertyModel),
                        typeof(FormElementTranslationPropertyModel)
                    };

                // The IsoDateTimeConverter is a plain JsonConverter, so it goes through the
                // builder's other Add overload and adds no known types.
                this.rulebaseSettings = new JsonSettingsBuilder
                                {
                                    formElementConverter,
                                    attributeRangeConverter,
                                    formElementPropertyConverter,
                                    new IsoDateTimeConverter()   
                                }
                    .GetSettings();
                // Replaces the Ignore value that JsonSettingsBuilder.Add sets, so self-referencing
                // loops are written out instead of skipped; this must follow GetSettings to take
                // effect.
                this.rulebaseSettings.ReferenceLoopHandling = ReferenceLoopHandling.Serialize;
                // Null-valued properties are left out on write and null JSON values are skipped on
                // read, only under these rulebase settings.
                this.rulebaseSettings.NullValueHandling = NullValueHandling.Ignore;
                return this.rulebaseSettings;
            }
        }

        private JsonSerializerSettings FormModelSettings
        {
            get
            {
                if (this.formModelSettings != null)
                {
                    return this.formModelSettings;
                }

                this.formModelSettings = new JsonSettingsBuilder
                {
                    this.FormElementConverter,
                    this.FormNavigationConverter
                }
                .GetSettings();
                return this.formModelSettings;
            }
        }

        private JsonSerializerSettings DataEntitySettings
        {
            get
            {
                if (this.dataEntitySettings != null)
                {
                    return this.dataEntitySettings;
                }

                this.dataEntitySettings = new JsonSettingsBuilder
                {
                    this.DataEntityConverter
                }
                .GetSettings();
                return this.dataEntitySettings;
            }
        }

        private JsonSerializerSettings CaseModelSettings
        {
            get
            {
                if (this.caseModelSettings != null)
                {
                    return this.caseModelSettings;
                }

                this.caseModelSettings = new JsonSettingsBuilder
                    {
                        this.DataEntityConverter, 
                        this.FormElementConverter,
                        this.FormNavigationConverter
                    }
                    .GetSettings();
                return this.caseModelSettings;
            }
        }

        private JsonDataEntityConverter DataEntityConverter
        {
            get
            {
                // A new converter on each read means DataEntitySettings and CaseModelSettings each
                // get their own instance.
                return new JsonDataEntityConverter(typeof(DataEntityBase)) { typeof(DataEntity), typeof(DataEntityContainer) };
            }
        }

        private JsonFormModelConverter FormElementConverter
        {
            get
            {
                // An element whose type name matches none of these four falls back to the declared
                // type in JsonBaseConverter.ReadJson.
                return new JsonFormModelConverter(typeof(FormElementBase))
                {
                    typeof(FormElementSection),
                    typeof(FormElementQuestion),
                    typeof(FormElementRepeatingContainer),
                    typeof(FormElementInlineContainer),
                };
            }
        }

        private JsonFormNavigationModelConverter FormNavigationConverter
        {
            get
            {
                // FormNavigationElementModel is both the base type and a known type, so a matching
                // name can yield the base class itself.
                return new JsonFormNavigationModelConverter(typeof(FormNavigationElementModel))
                {
                    typeof(FormNavigationElementModel),
                    typeof(FormNavigationElementDrilldownModel)
                };
            }
        }

        #endregion
    }
}

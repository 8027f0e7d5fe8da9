/*
 * Builds host element properties from form element definitions and reads display, icon, precision
 * and length values for lives and questions. Most Add methods give AddProperty a source property
 * name and a builder lambda. AddProperty finds the single property with that name and calls the
 * builder with it, or with null when the caller offered a default. It then appends any non-null
 * result to the caller's list. Numeric and date bounds go through GetPropertyValue, which reads an
 * absolute property directly or resolves a relative one by attribute uuid through the data locator
 * and then normalizes the value. When a question holds no value, defaults come from the caller or
 * from rulebase defaults looked up by property type name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using JalleTro.Engine.Interface;
using Newtonsoft.Json.Linq;

namespace JalleTro.Engine.Wrapper
{
    public static partial class FormPropertyExtractor
    {
        /// <summary>
        /// Prefix that marks a View property value as an icon reference. GetIconNameFromDefinition
        /// matches it case-insensitively and strips its nine characters, so "mob-icon-car" yields
        /// "car".
        /// </summary>
        private const string MOB_ICON_PROPERTY = "mob-icon-";
        /// <summary>
        /// Returned by both life helpers when the attributes they need are missing, so callers
        /// always get a non-null string from them.
        /// </summary>
        private const string PROPERTY_UNKNOWN = "Unknown";

        public static string GetFullnameForLife(this DataEntity life)
        {
            var fullName = PROPERTY_UNKNOWN;
            // SingleOrDefault throws InvalidOperationException if the life carries two attributes
            // named displayName in any casing. With none, the "Unknown" default is kept.
            var displayNameAttribute = life.Attributes.SingleOrDefault(a => a.Name.EqualsInsensitive("displayName"));
            if (displayNameAttribute != null)
            {
                fullName = displayNameAttribute.Value.ToString();
            }

            return fullName;
        }

        public static string GetIconNameForLife(DataEntity life, SyncResult rulebase)
        {
            var age = PROPERTY_UNKNOWN;
            var ageAttribute = life.Attributes.SingleOrDefault(a => a.Name.EqualsInsensitive("AgeAttained"));
            var genderAttribute = life.Attributes.SingleOrDefault(a => a.Name.EqualsInsensitive("Gender"));
            // Gender holds a uuid string that the rulebase resolves to a reference model. The
            // model's Code, not the attribute value itself, decides the result. Without a Gender
            // attribute no lookup is made.
            var referenceModel = genderAttribute == null
                ? null
                : rulebase.GetReferenceModelForUuid((string) genderAttribute.Value);
            // Both the resolved gender model and an age are required. If either is missing, the
            // method returns "Unknown".
            if (referenceModel != null && ageAttribute != null)
            {
                // Any code other than MALE, compared case-insensitively, is treated as female.
                var isMale = referenceModel.Code.EqualsInsensitive("MALE");
                // Ages below 18 count as young, and exactly 18 does not. The age must yield a
                // decimal, because .Value is taken on the result directly.
                var isYoung = ageAttribute.Value.GetDecimal()!.Value < 18.0M;
                // Worked cases: code "male" with age 12 gives "BOY"; "FEMALE" with 17.5 gives
                // "GIRL"; "FEMALE" with 40 gives "FEMALE"; "MALE" with 18 gives "MALE".
                age = !isMale && !isYoung ? "FEMALE" :
                    !isMale && isYoung ? "GIRL" :
                    isMale && isYoung ? "BOY" :
                    "MALE";
            }

            return age;
        }

        public static string GetIconNameFromDefinition(this FormElementDefinitionModel elementDefinition)
        {
            // A null definition, null properties or an empty property list all return null, not an
            // empty string.
            if (elementDefinition != null && elementDefinition.Properties != null && elementDefinition.Properties.Any())
            {
                // Takes the first View property that is absolute, holds a string and starts with
                // the icon prefix in any casing. Other View properties, such as a plain style
                // value, are passed over.
                var iconProperty =
                    elementDefinition.Properties.FirstOrDefault(p =>
                        p.Name == FormElementPropertyName.View && p.Type == FormElementPropertyType.Absolute &&
                        ((FormElementAbsolutePropertyModel)p).Value is string && ((string)((FormElementAbsolutePropertyModel)p).Value).StartsWith(MOB_ICON_PROPERTY,
                            StringComparison.OrdinalIgnoreCase)) as FormElementAbsolutePropertyModel;
                if (iconProperty != null)
                {
                    // Only the prefix is removed and the rest keeps its casing, so "MOB-ICON-Car"
                    // returns "Car".
                    return ((string)iconProperty.Value).Substring(MOB_ICON_PROPERTY.Length);
                }
            }

            return null;
        }

        public static int? GetPrecisionWithDefaultForQuestion(this QuestionDefinitionModel questionDefinition, SyncResult rulebase, IDataModelLocator dataLocator, int? defaultValue = null)
        {
            // GetPropertyValue<int> returns a boxed long for an absolute property or the
            // normalized attribute value for a relative one. GetDecimal turns either into the
            // nullable decimal tested below.
            var precision = GetPropertyValue<int>(FormElementPropertyName.Precision, questionDefinition.Properties, dataLocator)?.GetDecimal();
            // The fallback order is: the question's own Precision, then the rulebase
            // DoublePrecision default, then defaultValue. For example, with no property and a
            // rulebase default of 2 the result is 2. With neither, the result is defaultValue,
            // which may itself be null.
            if (!precision.HasValue)
            {
                var defaultPrecision = rulebase.GetDefaultIntPropertyValueForName(RulebasePropertyTypeName.DoublePrecision);
                return defaultPrecision ?? defaultValue;
            }

            // The decimal-to-int cast drops any fraction, so 2.7 becomes 2.
            return (int) precision.Value;
        }

        public static int? GetMaxLengthWithDefaultForQuestion(this QuestionDefinitionModel questionDefinition, SyncResult rulebase, IDataModelLocator dataLocator, int? defaultValue = null)
        {
            var maxLength = GetPropertyValue<int>(FormElementPropertyName.MaxLength, questionDefinition.Properties, dataLocator)?.GetDecimal();
            // An explicit MaxLength on the question, absolute or relative, wins over both the data
            // type defaults and defaultValue.
            if (maxLength != null)
            {
                return (int)maxLength.Value;
            }

            // defaultValue is kept only for data types the switch does not list. For Date,
            // DateTime and Time, the rulebase value replaces it even when that value is null.
            int? dataTypeDefaultValue = defaultValue;
            switch (questionDefinition.DataType)
            {
                case FormElementDataType.Date:
                    dataTypeDefaultValue = rulebase.GetDefaultIntPropertyValueForName(RulebasePropertyTypeName.DateMaxLength);
                    break;

                case FormElementDataType.DateTime:
                    dataTypeDefaultValue = rulebase.GetDefaultIntPropertyValueForName(RulebasePropertyTypeName.DateTimeMaxLength);
                    break;

                case FormElementDataType.Time:
                    dataTypeDefaultValue = rulebase.GetDefaultIntPropertyValueForName(RulebasePropertyTypeName.TimeMaxLength);
                    break;

                case FormElementDataType.Integer:
                    var integerMaxLength = rulebase.GetDefaultIntPropertyValueForName(RulebasePropertyTypeName.IntegerMaxLength);
                    // long.MaxValue has 19 digits, so this gives 18. Any number of 18 digits or
                    // fewer fits in a long.
                    int defaultIntegerMaxLength = long.MaxValue.ToString().Length - 1;
                    // A rulebase value can only lower the cap. For example, 25 gives 18, 10 gives
                    // 10, and no rulebase value gives 18.
                    dataTypeDefaultValue = integerMaxLength.HasValue ? Math.Min(defaultIntegerMaxLength, integerMaxLength.Value) : defaultIntegerMaxLength;
                    break;
            }

            return dataTypeDefaultValue;
        }

        public static bool IsAbsoluteDateRangeProperty(IList<IFormElementPropertyModel> properties)
        {
            var rangeTypeProperty =
                properties.FirstOrDefault(p => p.Name == FormElementPropertyName.MinValueReltype);
            // A missing MinValueReltype counts as absolute. Otherwise its value is compared
            // case-insensitively with "ABSOLUTE". Through GetPropertyValue this one property
            // decides the path for both min and max date bounds. It must be an absolute model
            // holding a string, or the casts throw.
            return rangeTypeProperty == null ||
                   ((string) ((FormElementAbsolutePropertyModel) rangeTypeProperty).Value).EqualsInsensitive(
                       "ABSOLUTE");
        }

        public static void AddInitialFocusDateProperty(QuestionDefinitionModel question,
            IList<IHostFormElementProperty> list,
            DateTime? defaultDate = null)
        {
            var unitsProperty =
                question.Properties.SingleOrDefault(p => p.Name == FormElementPropertyName.InitialFocusUnits);
            var offsetProperty =
                question.Properties.SingleOrDefault(p => p.Name == FormElementPropertyName.InitialFocusOffset);

            DateTime? initialFocusDate = null;
            // Units and offset are only used together. If one is present without the other, the
            // method falls back to defaultDate, as if both were missing.
            if (unitsProperty != null && offsetProperty != null)
            {
                var units = (string) ((FormElementAbsolutePropertyModel) unitsProperty).Value;
                // The offset is read as a long and then narrowed to int before the date
                // arithmetic.
                var offset = (int) ((FormElementAbsolutePropertyModel) offsetProperty).GetLongValue();
                // The date is computed from DateTime.Now, so the focus date follows the local
                // clock at the moment the properties are built.
                initialFocusDate = DateUtils.GetDateForUnitsAndOffset(DateTime.Now, units, offset);
            }
            else if (defaultDate.HasValue)
            {
                initialFocusDate = defaultDate;
            }

            // When neither the question nor the caller supplies a date, nothing is added to the
            // list.
            if (initialFocusDate.HasValue)
            {
                var initialFocus = new HostFormElementPropertyDate
                {
                    Name = HostFormElementPropertyName.InitialFocus,
                    Value = initialFocusDate.Value
                };
                list.Add(initialFocus);
            }
        }

        public static void AddInputFormatProperty(QuestionDefinitionModel question, IList<IHostFormElementProperty> list, string defaultFormat = null)
        {
            // hasDefault is true only for a non-empty defaultFormat. A question without a Format
            // property therefore gets no entry unless a usable default was given.
            AddProperty(
                question.Properties, list,
                FormElementPropertyName.Format,
                obj =>
                {
                    // The question's own Format wins over the default. Either way, the chosen
                    // string passes through PostProcessDateFormat before it is stored.
                    var format = obj == null
                        ? defaultFormat
                        : ((FormElementAbsolutePropertyModel) obj).Value.ToString();
                    return new HostFormElementPropertyString
                    {
                        Name = HostFormElementPropertyName.InputFormat,
                        Value = PostProcessDateFormat(format)
                    };
                },
                !string.IsNullOrEmpty(defaultFormat));
        }

        public static string PostProcessDateFormat(string format)
        {
            if (!string.IsNullOrEmpty(format))
            {
                // Each replacement is global and case-specific, so "DD/mm/YYYY" becomes
                // "dd/MM/yyyy". Letters already in the target case are left as they are. A null or
                // empty format is returned unchanged.
                format = format.Replace("Y", "y");
                format = format.Replace("m", "M");
                format = format.Replace("D", "d");
            }
            return format;
        }

        public static void AddInitialFocusProperty(QuestionDefinitionModel question,
                                                    IList<IHostFormElementProperty> list,
                                                    IDataModelLocator dataLocator)
        {
            // No default is passed, so the builder runs only when an InitialFocus property exists.
            // It ignores obj and resolves the value again, so that relative properties are read
            // through the data locator.
            AddProperty(question.Properties, list,
                FormElementPropertyName.InitialFocus,
                obj =>
                {
                    var property = GetPropertyValue<long>(FormElementPropertyName.InitialFocus, question.Properties, dataLocator);
                    // An unresolvable value returns null, which AddProperty treats as "add
                    // nothing".
                    if (property == null)
                    {
                        return null;
                    }

                    // The decimal is cast to long, which drops any fraction: 4.9 becomes 4.
                    var initialValue = new HostFormElementPropertyNumeric
                    {
                        Name = HostFormElementPropertyName.InitialFocus,
                        Value = (long)property.GetDecimal().Value
                    };
                    return initialValue;
                }
            );
        }

        public static void AddMinProperty(QuestionDefinitionModel question,
                                            IList<IHostFormElementProperty> list,
                                            IDataModelLocator dataLocator)
        {
            // Follows the same pattern as AddInitialFocusProperty for MinValue and produces a
            // numeric host property. AddMinDateProperty reads the same source name as a date.
            AddProperty(question.Properties, list,
                FormElementPropertyName.MinValue,
                obj =>
                {
                    var property = GetPropertyValue<long>(FormElementPropertyName.MinValue, question.Properties, dataLocator);
                    if (property == null)
                    {
                        return null;
                    }

                    var minValue = new HostFormElementPropertyNumeric
                    {
                        Name = HostFormElementPropertyName.MinValue,
                        Value = (long)property.GetDecimal().Value
                    };
                    return minValue;
                }
            );
        }

        public static void AddMaxProperty(QuestionDefinitionModel question,
                                            IList<IHostFormElementProperty> list,
                                            IDataModelLocator dataLocator)
        {
            // Mirrors AddMinProperty for MaxValue. The same truncation of fractional values
            // applies.
            AddProperty(question.Properties, list,
                FormElementPropertyName.MaxValue,
                obj =>
                {
                    var property = GetPropertyValue<long>(FormElementPropertyName.MaxValue, question.Properties, dataLocator);
                    if (property == null)
                    {
                        return null;
                    }

                    var maxValue = new HostFormElementPropertyNumeric
                    {
                        Name = HostFormElementPropertyName.MaxValue,
                        Value = (long)property.GetDecimal().Value
                    };
                    return maxValue;
                }
            );

        }

        public static void AddStepProperty(QuestionDefinitionModel question,
                                            IList<IHostFormElementProperty> list,
                                            int? defaultValue = null)
        {
            AddProperty(question.Properties, list,
                FormElementPropertyName.Step,
                obj =>
                {
                    // obj is null only when AddProperty was told hasDefault, and here that means
                    // defaultValue has a value. The null-forgiving .Value is therefore reached
                    // only when a value is present.
                    var value = obj == null ? defaultValue!.Value : ((FormElementAbsolutePropertyModel) obj).GetLongValue();
                    var step = new HostFormElementPropertyNumeric
                    {
                        Name = HostFormElementPropertyName.Step,
                        Value = value
                    };
                    return step;
                },
                defaultValue.HasValue
            );
        }

        public static void AddMinDateProperty(QuestionDefinitionModel question,IList<IHostFormElementProperty> list, IDataModelLocator dataLocator)
        {
            // Reads the same MinValue name as AddMinProperty, but asks for a DateTime. Absolute
            // versus relative is therefore decided by MinValueReltype rather than by the
            // property's own model type.
            AddProperty(question.Properties, list,
                FormElementPropertyName.MinValue,
                obj =>
                {
                    // Relative dates arrive either as DateTime values or as strings parsed in
                    // NormalizeAttributeValue.
                    var date = GetPropertyValue<DateTime>(FormElementPropertyName.MinValue, question.Properties, dataLocator);
                    if (date == null)
                    {
                        return null;
                    }

                    var value = new HostFormElementPropertyDate()
                    {
                        Name = HostFormElementPropertyName.MinValue,
                        Value = (DateTime) date
                    };

                    return value;
                }
            );
        }

        public static void AddMaxDateProperty(QuestionDefinitionModel question,IList<IHostFormElementProperty> list, IDataModelLocator dataLocator)
        {
            AddProperty(question.Properties, list,
                FormElementPropertyName.MaxValue,
                obj =>
                {
                    // Like AddMinDateProperty, this also relies on MinValueReltype, even though it
                    // reads MaxValue.
                    var date = GetPropertyValue<DateTime>(FormElementPropertyName.MaxValue, question.Properties, dataLocator);
                    if (date == null)
                    {
                        return null;
                    }

                    var value = new HostFormElementPropertyDate()
                    {
                        Name = HostFormElementPropertyName.MaxValue,
                        Value = (DateTime)date
                    };

                    return value;
                }
            );
        }

        public static object GetPropertyValue<T>(FormElementPropertyName propertyName,
                                                IList<IFormElementPropertyModel> properties,
                                                IDataModelLocator dataLocator)
        {
            // Two properties with the same name make SingleOrDefault throw. An absent property
            // returns null, which every Add caller turns into "no entry".
            var property = properties.SingleOrDefault(p => p.Name == propertyName);
            if (property == null)
            {
                return null;
            }
            
            var absoluteProperty = property as FormElementAbsolutePropertyModel;

            // For DateTime, the choice rests on the question-wide MinValueReltype. For any other
            // T, it rests on whether this property is an absolute model.
            if (typeof(T) == typeof(DateTime) ? IsAbsoluteDateRangeProperty(properties) : (absoluteProperty!=null))
            {
                return GetAbsoluteValue<T>(absoluteProperty);
            }
            
            // Everything that is not taken as absolute is resolved from data, by the attribute
            // uuid the property names.
            return GetRelativeValue<T>(property, dataLocator);
        }

        public static void AddHeightProperty(QuestionDefinitionModel question,
                                                IList<IHostFormElementProperty> list,
                                                int? defaultValue = null)
        {
            AddProperty(question.Properties, list,
                FormElementPropertyName.Height,
                obj =>
                {
                    // Same default rule as AddStepProperty: an absolute Height wins, and
                    // defaultValue is used only when the question has none.
                    var value = obj == null ? defaultValue!.Value : ((FormElementAbsolutePropertyModel)obj).GetLongValue();
                    var height = new HostFormElementPropertyNumeric
                    {
                        Name = HostFormElementPropertyName.Height,
                        Value = value
                    };
                    return height;
                },
                defaultValue.HasValue
            );
        }

        public static void AddMaxLengthProperty(QuestionDefinitionModel question,
                                                IList<IHostFormElementProperty> list,
                                                int? defaultValue = null)
        {
            AddProperty(question.Properties, list,
                FormElementPropertyName.MaxLength,
                obj =>
                {
                    // Only an absolute MaxLength is read here. GetMaxLengthWithDefaultForQuestion,
                    // by contrast, also resolves relative values and rulebase defaults.
                    var value = obj == null ? defaultValue!.Value : ((FormElementAbsolutePropertyModel) obj).GetLongValue();
                    var maxValue = new HostFormElementPropertyNumeric
                    {
                        Name = HostFormElementPropertyName.MaxLength,
                        Value = value
                    };
                    return maxValue;
                },
                defaultValue.HasValue
            );
        }

        public static void AddAutoExpandableValueItemProperty(QuestionDefinitionModel question,
                                                                IList<IHostFormElementProperty> list,
                                                                bool? defaultValue = null)
        {
            AddProperty(question.Properties, list,
                FormElementPropertyName.AutoExpandable,
                obj =>
                {
                    // Also falls back to defaultValue when the property exists but is not an
                    // absolute model, or when its value gives no bool.
                    var value = obj == null ? defaultValue!.Value : (obj as FormElementAbsolutePropertyModel)?.GetBoolValue() ?? defaultValue!.Value;
                    var autoexpand = new HostFormElementPropertyBool()
                    {
                        Name = HostFormElementPropertyName.AutoExapndable,
                        Value = value
                    };
                    return autoexpand;
                },
                defaultValue.HasValue
            );
        }

        public static void AddNoValueItemProperty(QuestionDefinitionModel question,
                                                    IList<IHostFormElementProperty> list)
        {
            AddProperty(question.Properties, list,
                FormElementPropertyName.NoItemValue,
                obj =>
                {
                    // The property value is a JSON container whose "uuid" field names the item.
                    // Only that uuid is passed on to the host property.
                    var value = (JContainer) ((FormElementAbsolutePropertyModel) obj).Value;
                    return new HostFormElementPropertyString
                    {
                        Name = HostFormElementPropertyName.NoValueItem,
                        Value = value.Value<string>("uuid")
                    };
                }
            );
        }

        public static void AddCssStyleProperty(FormElementDefinitionModel question,
                                                HostBaseElementDefinition element)
        {
            // The list is created here so that AddProperty has somewhere to append.
            if (element.Properties == null)
            {
                element.Properties = new List<IHostFormElementProperty>();
            }

            // The whole View value is copied as the CSS style without filtering. A View value that
            // carries the icon prefix is copied too.
            AddProperty(question.Properties, element.Properties,
                FormElementPropertyName.View,
                obj =>
                {
                    var value = ((FormElementAbsolutePropertyModel) obj).Value.ToString();
                    return new HostFormElementPropertyString
                    {
                        Name = HostFormElementPropertyName.CssStyle,
                        Value = value
                    };
                }
            );
        }

        public static void AddAddButtonIcon(SectionDefinitionModel section, IList<IHostFormElementProperty> list)
        {
            AddProperty(section.Properties, list,
                FormElementPropertyName.EntryIcon,
                obj =>
                {
                    // The icon's value is passed on in its string form, unchanged.
                    var value = ((FormElementAbsolutePropertyModel) obj).Value.ToString();
                    return new HostFormElementPropertyString
                    {
                        Name = HostFormElementPropertyName.AddButtonIcon,
                        Value = value
                    };
                }
            );
        }

        public static void AddRemoveButtonIcon(SectionDefinitionModel section, IList<IHostFormElementProperty> list)
        {
            AddProperty(section.Properties, list,
                FormElementPropertyName.ExitIcon,
                obj =>
                {
                    // Same as AddAddButtonIcon, but reads ExitIcon for the remove button.
                    var value = ((FormElementAbsolutePropertyModel)obj).Value.ToString();
                    return new HostFormElementPropertyString
                    {
                        Name = HostFormElementPropertyName.RemoveButtonIcon,
                        Value = value
                    };
                }
            );
        }

        public static void AddAddButtonLabelProperty(SectionDefinitionModel section, IList<IHostFormElementProperty> list, string languageCode, string defaultValue = null)
        {
            AddProperty(section.Properties, list,
                FormElementPropertyName.EntryLabel,
                obj =>
                {
                    // A localized label takes the resource for languageCode. defaultValue is used
                    // only when the section has no EntryLabel and the default is non-empty.
                    var value = obj == null ? defaultValue : ((FormElementLocalizedPropertyModel) obj).Resources[languageCode].ToString();
                    return new HostFormElementPropertyString
                    {
                        Name = HostFormElementPropertyName.AddButtonLabel,
                        Value = value
                    };
                },
                !string.IsNullOrEmpty(defaultValue)
            );
        }

        public static void AddInitialFocusRefProperty(QuestionDefinitionModel question,
                                                        IList<IHostFormElementProperty> list)
        {
            // Writes under the InitialFocus host name, as AddInitialFocusProperty,
            // AddInitialFocusIntProperty and AddInitialFocusDateProperty also do. Calling more
            // than one of them for a question adds several InitialFocus entries.
            AddProperty(question.Properties, list,
                FormElementPropertyName.InitialFocusRef,
                obj =>
                {
                    var value = (JContainer) ((FormElementAbsolutePropertyModel) obj).Value;
                    return new HostFormElementPropertyString
                    {
                        Name = HostFormElementPropertyName.InitialFocus,
                        Value = value.Value<string>("uuid")
                    };
                }
            );
        }

        public static void AddInitialFocusIntProperty(QuestionDefinitionModel question,
                                                        IList<IHostFormElementProperty> list,
                                                        int? defaultValue = null)
        {
            AddProperty(question.Properties, list,
                FormElementPropertyName.InitialFocus,
                obj =>
                {
                     // Unlike AddInitialFocusProperty, this reads only an absolute value but can
                     // fall back to defaultValue.
                     var value = obj == null ? defaultValue!.Value : ((FormElementAbsolutePropertyModel)obj).GetLongValue();
                    var initialValue = new HostFormElementPropertyNumeric
                    {
                        Name = HostFormElementPropertyName.InitialFocus,
                        Value = value
                    };
                    return initialValue;
                },
                defaultValue.HasValue
            );
        }

        public static void AddPrecisionProperty(QuestionDefinitionModel question,
                                                IList<IHostFormElementProperty> list,
                                                int? defaultValue = null)
        {
            AddProperty(question.Properties, list,
                FormElementPropertyName.Precision,
                obj =>
                {
                    var value = obj == null ? defaultValue!.Value : ((FormElementAbsolutePropertyModel) obj).GetLongValue();
                    var precision = new HostFormElementPropertyNumeric
                    {
                        Name = HostFormElementPropertyName.Precision,
                        Value = value
                    };
                    return precision;
                },
                defaultValue.HasValue
            );
        }

        public static void AddMinInstancesProperty(SectionDefinitionModel section,
                                                    IList<IHostFormElementProperty> list,
                                                    int? defaultValue = null)
        {
            // defaultValue becomes the minimum instance count only when the section has no
            // MinInstances property.
            AddProperty(section.Properties, list,
                FormElementPropertyName.MinInstances,
                obj =>
                {
                    var value = obj == null ? defaultValue!.Value : ((FormElementAbsolutePropertyModel) obj).GetLongValue();
                    var prop = new HostFormElementPropertyNumeric
                    {
                        Name = HostFormElementPropertyName.MinInstances,
                        Value = value
                    };
                    return prop;
                },
                defaultValue.HasValue
            );
        }

        public static void AddMaxInstancesProperty(SectionDefinitionModel section,
                                                    IList<IHostFormElementProperty> list,
                                                    int? defaultValue = null)
        {
            AddProperty(section.Properties, list,
                FormElementPropertyName.MaxInstances,
                obj =>
                {
                    var value = obj == null ? defaultValue!.Value : ((FormElementAbsolutePropertyModel)obj).GetLongValue();
                    var prop = new HostFormElementPropertyNumeric
                    {
                        Name = HostFormElementPropertyName.MaxInstances,
                        Value = value
                    };
                    return prop;
                },
                defaultValue.HasValue
            );
        }

        public static void AddDecimalSymbolProperty(QuestionDefinitionModel question,
                                                    IList<IHostFormElementProperty> list,
                                                    string defaultValue = null)
        {
            AddProperty(question.Properties, list,
                FormElementPropertyName.DecimalSymbol,
                obj =>
                {
                    // The decimal symbol is passed on as text. The default applies only when it is
                    // non-empty and the question has no DecimalSymbol property.
                    var value = obj == null ? defaultValue : ((FormElementAbsolutePropertyModel) obj).Value.ToString();
                    var decimalsymbol = new HostFormElementPropertyString
                    {
                        Name = HostFormElementPropertyName.DecimalSymbol,
                        Value = value
                    };
                    return decimalsymbol;
                },
                !string.IsNullOrEmpty(defaultValue)
            );
        }

        /// <summary>
        /// Shared step behind most Add methods. It finds the single property named propertyName,
        /// asks the builder for a host property and appends it to list. Duplicate names throw from
        /// SingleOrDefault.
        /// </summary>
        private static void AddProperty(IList<IFormElementPropertyModel> properties, IList<IHostFormElementProperty> list, FormElementPropertyName propertyName, Func<IFormElementPropertyModel, IHostFormElementProperty> funcAdd, bool hasDefault = false)
        {
            var property = properties.SingleOrDefault(p => p.Name == propertyName);
            // The builder runs either when the property exists or when the caller has a default.
            // With neither, nothing is called or added.
            if (property != null || hasDefault)
            {
                // The builder may receive null, but only when hasDefault is true. A null result
                // means the value could not be resolved, and the list is left unchanged.
                var hostProperty = funcAdd.Invoke(property);
                if (hostProperty != null)
                {
                    list.Add(hostProperty);
                }
            }
        }

        private static object GetAbsoluteValue<T>(FormElementAbsolutePropertyModel property)
        {
            // int and long are both read as a nullable long, so GetPropertyValue<int> yields a
            // boxed long, not an int. Callers then convert it through GetDecimal.
            if ((typeof(T) == typeof(int)) || (typeof(T) == typeof(long)))
            {
                return property.GetNullableLongValue()!;
            }
            if (typeof(T) == typeof(float))
            {
                return property.GetNullableFloatValue();
            }
            if (typeof(T) == typeof(DateTime))
            {
                return property.GetDateValue();
            }

            // Any other T, such as string or decimal, gives null, so the property counts as unset.
            return null;
        }

        /// <summary>
        /// A relative property takes the value of the attribute it names, read through the data
        /// locator in its current context; the first value found is used.
        /// </summary>
        private static object GetRelativeValue<T>(IFormElementPropertyModel property, IDataModelLocator dataLocator)
        {
            // Any property that reaches this point is cast to the relative interface. A property
            // of another kind would make the cast throw InvalidCastException.
            var attributeUuid = ((IFormElementRelativePropertyModel)property).AttributeDefinitionUuid;
            // Only the first attribute read is used. If none is found, the value is null and the
            // caller adds nothing.
            return NormalizeAttributeValue<T>(dataLocator.ReadAttributesByUuid(attributeUuid).FirstOrDefault()?.Value);
        }

        private static object NormalizeAttributeValue<T>(object attributeValue)
        {
            if (attributeValue == null)
            {
                return null;
            }
            // A value already of type T is returned unchanged.
            if (attributeValue is T value)
            {
                return value;
            }
            // Strings are parsed only when T is DateTime. A string for a numeric T goes on to
            // GetDecimal.
            if ((attributeValue is string stringValue) && (typeof(T) == typeof(DateTime)))
            {
                return DateUtils.ParseDateWithDefaultFormats(stringValue);
            }

            // Everything else is converted through GetDecimal, so a request for long may return a
            // decimal. The numeric callers apply GetDecimal again and so accept either.
            return attributeValue.GetDecimal();
        }
    }
}

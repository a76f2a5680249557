#nullable enable

namespace ConnectionAnalyzer
{
    [global::System.CodeDom.Compiler.GeneratedCode("System.Text.Json.SourceGeneration", "10.0.15.7010")]
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptions(PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase)]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ConnectionAnalyzer.Summary))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ConnectionAnalyzer.Outage))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ConnectionAnalyzer.Upload))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ConnectionAnalyzer.LinkRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ConnectionAnalyzer.LinkAnswer))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ConnectionAnalyzer.ErrorAnswer))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ConnectionAnalyzer.Settings))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ConnectionAnalyzer.OpenSlot))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ConnectionAnalyzer.Ask))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ConnectionAnalyzer.TaskPoll))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ConnectionAnalyzer.TaskAnswer))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ConnectionAnalyzer.Answer))]
    public sealed partial class Json : global::System.Text.Json.Serialization.JsonSerializerContext
        , global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool>? _Boolean;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double>? _Double;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double?>? _NullableDouble;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.AccountLabel>? _AccountLabel;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.Answer>? _Answer;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.Ask>? _Ask;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.ErrorAnswer>? _ErrorAnswer;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.LanPhase>? _LanPhase;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.LanSample>? _LanSample;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.LanTask>? _LanTask;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.LinkAnswer>? _LinkAnswer;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.LinkRequest>? _LinkRequest;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.OpenSlot>? _OpenSlot;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.Outage>? _Outage;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.Round>? _Round;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.Settings>? _Settings;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.State>? _State;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.Summary>? _Summary;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.Tally>? _Tally;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.TaskAnswer>? _TaskAnswer;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.TaskNews>? _TaskNews;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.TaskPoll>? _TaskPoll;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.TestNow>? _TestNow;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.Upload>? _Upload;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::ConnectionAnalyzer.Tally>>? _DictionaryStringTally;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyDictionary<string, double?>>? _IReadOnlyDictionaryStringNullableDouble;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<double>>? _ListDouble;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ConnectionAnalyzer.LanPhase>>? _ListLanPhase;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ConnectionAnalyzer.LanSample>>? _ListLanSample;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ConnectionAnalyzer.LanTask>>? _ListLanTask;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ConnectionAnalyzer.Outage>>? _ListOutage;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ConnectionAnalyzer.Summary>>? _ListSummary;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ConnectionAnalyzer.TaskNews>>? _ListTaskNews;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<long>>? _ListInt64;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<string>>? _ListString;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset>? _DateTimeOffset;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int>? _Int32;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int?>? _NullableInt32;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<long>? _Int64;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<long?>? _NullableInt64;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string>? _String;

        private const global::System.Reflection.BindingFlags InstanceMemberBindingFlags =
            global::System.Reflection.BindingFlags.Instance |
            global::System.Reflection.BindingFlags.Public |
            global::System.Reflection.BindingFlags.NonPublic;

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool> Boolean
        {
            get => _Boolean ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool>)Options.GetTypeInfo(typeof(bool));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool> Create_Boolean(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<bool>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<bool>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.BooleanConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double> Double
        {
            get => _Double ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double>)Options.GetTypeInfo(typeof(double));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double> Create_Double(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<double>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<double>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.DoubleConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double?> NullableDouble
        {
            get => _NullableDouble ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double?>)Options.GetTypeInfo(typeof(double?));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double?> Create_NullableDouble(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<double?>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double?> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<double>(options);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<double?>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.AccountLabel> AccountLabel
        {
            get => _AccountLabel ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.AccountLabel>)Options.GetTypeInfo(typeof(global::ConnectionAnalyzer.AccountLabel));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.AccountLabel> Create_AccountLabel(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ConnectionAnalyzer.AccountLabel>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.AccountLabel> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ConnectionAnalyzer.AccountLabel> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ConnectionAnalyzer.AccountLabel>()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new ConnectionAnalyzer.AccountLabel((string)args[0], (string)args[1]),
                    PropertyMetadataInitializer = _ => AccountLabelPropInit(options),
                    ConstructorParameterMetadataInitializer = AccountLabelCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ConnectionAnalyzer.AccountLabel).GetConstructor(InstanceMemberBindingFlags, binder: null, types: new global::System.Type[]{ typeof(string), typeof(string) }, modifiers: null),
                    SerializeHandler = AccountLabelSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ConnectionAnalyzer.AccountLabel>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] AccountLabelPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ConnectionAnalyzer.AccountLabel),
                Converter = null,
                Getter = static obj => ((global::ConnectionAnalyzer.AccountLabel)obj).Name,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ConnectionAnalyzer.AccountLabel).GetProperty("Name", InstanceMemberBindingFlags, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ConnectionAnalyzer.AccountLabel),
                Converter = null,
                Getter = static obj => ((global::ConnectionAnalyzer.AccountLabel)obj).Email,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Email",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ConnectionAnalyzer.AccountLabel).GetProperty("Email", InstanceMemberBindingFlags, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

            return properties;
        }

        private void AccountLabelSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ConnectionAnalyzer.AccountLabel? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_name, value.Name);
            writer.WriteString(PropName_email, value.Email);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] AccountLabelCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
            {
                new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues()
                {
                    Name = "Name",
                    ParameterType = typeof(string),
                    Position = 0,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = true,
                },
                new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues()
                {
                    Name = "Email",
                    ParameterType = typeof(string),
                    Position = 1,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = true,
                },
            };
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.Answer> Answer
        {
            get => _Answer ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.Answer>)Options.GetTypeInfo(typeof(global::ConnectionAnalyzer.Answer));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.Answer> Create_Answer(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ConnectionAnalyzer.Answer>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.Answer> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ConnectionAnalyzer.Answer> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ConnectionAnalyzer.Answer>()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new ConnectionAnalyzer.Answer((global::ConnectionAnalyzer.State)args[0], (string)args[1]),
                    PropertyMetadataInitializer = _ => AnswerPropInit(options),
                    ConstructorParameterMetadataInitializer = AnswerCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ConnectionAnalyzer.Answer).GetConstructor(InstanceMemberBindingFlags, binder: null, types: new global::System.Type[]{ typeof(global::ConnectionAnalyzer.State), typeof(string) }, modifiers: null),
                    SerializeHandler = AnswerSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ConnectionAnalyzer.Answer>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] AnswerPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::ConnectionAnalyzer.State> info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::ConnectionAnalyzer.State>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ConnectionAnalyzer.Answer),
                Converter = null,
                Getter = static obj => ((global::ConnectionAnalyzer.Answer)obj).State,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "State",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ConnectionAnalyzer.Answer).GetProperty("State", InstanceMemberBindingFlags, binder: null, returnType: typeof(global::ConnectionAnalyzer.State), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ConnectionAnalyzer.Answer),
                Converter = null,
                Getter = static obj => ((global::ConnectionAnalyzer.Answer)obj).Message,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Message",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ConnectionAnalyzer.Answer).GetProperty("Message", InstanceMemberBindingFlags, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

            return properties;
        }

        private void AnswerSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ConnectionAnalyzer.Answer? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName(PropName_state);
            this.StateSerializeHandler(writer, value.State);
            writer.WriteString(PropName_message, value.Message);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] AnswerCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
            {
                new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues()
                {
                    Name = "State",
                    ParameterType = typeof(global::ConnectionAnalyzer.State),
                    Position = 0,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = true,
                },
                new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues()
                {
                    Name = "Message",
                    ParameterType = typeof(string),
                    Position = 1,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = true,
                },
            };
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.Ask> Ask
        {
            get => _Ask ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.Ask>)Options.GetTypeInfo(typeof(global::ConnectionAnalyzer.Ask));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.Ask> Create_Ask(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ConnectionAnalyzer.Ask>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.Ask> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ConnectionAnalyzer.Ask> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ConnectionAnalyzer.Ask>()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new ConnectionAnalyzer.Ask((string)args[0], (string)args[1]),
                    PropertyMetadataInitializer = _ => AskPropInit(options),
                    ConstructorParameterMetadataInitializer = AskCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ConnectionAnalyzer.Ask).GetConstructor(InstanceMemberBindingFlags, binder: null, types: new global::System.Type[]{ typeof(string), typeof(string) }, modifiers: null),
                    SerializeHandler = AskSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ConnectionAnalyzer.Ask>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] AskPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ConnectionAnalyzer.Ask),
                Converter = null,
                Getter = static obj => ((global::ConnectionAnalyzer.Ask)obj).Op,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Op",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ConnectionAnalyzer.Ask).GetProperty("Op", InstanceMemberBindingFlags, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ConnectionAnalyzer.Ask),
                Converter = null,
                Getter = static obj => ((global::ConnectionAnalyzer.Ask)obj).Code,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Code",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ConnectionAnalyzer.Ask).GetProperty("Code", InstanceMemberBindingFlags, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

            return properties;
        }

        private void AskSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ConnectionAnalyzer.Ask? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_op, value.Op);
            writer.WriteString(PropName_code, value.Code);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] AskCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
            {
                new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues()
                {
                    Name = "Op",
                    ParameterType = typeof(string),
                    Position = 0,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues()
                {
                    Name = "Code",
                    ParameterType = typeof(string),
                    Position = 1,
                    HasDefaultValue = true,
                    DefaultValue = null,
                    IsNullable = true,
                },
            };
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.ErrorAnswer> ErrorAnswer
        {
            get => _ErrorAnswer ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ConnectionAnalyzer.ErrorAnswer>)Options.GetTypeInfo(typeof(global::ConnectionAnalyzer.ErrorAnswer));
        }
    }
}

using System.Text.Json.Serialization;

namespace ConnectionAnalyzer;

[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]

[JsonSerializable(typeof(Summary))]
[JsonSerializable(typeof(Outage))]
[JsonSerializable(typeof(Upload))]
[JsonSerializable(typeof(LinkRequest))]
[JsonSerializable(typeof(LinkAnswer))]
[JsonSerializable(typeof(ErrorAnswer))]

[JsonSerializable(typeof(Settings))]
[JsonSerializable(typeof(OpenSlot))]
[JsonSerializable(typeof(Ask))]
[JsonSerializable(typeof(TaskPoll))]
[JsonSerializable(typeof(TaskAnswer))]

[JsonSerializable(typeof(Answer))]
public sealed partial class Json : JsonSerializerContext {}

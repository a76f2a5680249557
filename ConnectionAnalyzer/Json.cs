using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace ConnectionAnalyzer;

/// <summary>
/// System.Text.Json source-generation context for every JSON DTO used in the
/// app. This replaces runtime reflection-based serialization (the source of
/// the old IL3050 / IL2026 trim warnings). The server publishes trimmed and
/// AOT, so all JSON must flow through here — adding a new record type means
/// adding a <see cref="JsonSerializableAttribute"/> below.
///
/// The app serializes with a camelCase naming policy
/// throughout, so the JsonSourceGenerationOptions are
/// set to match: generated metadata must agree with the runtime options or
/// serialization would silently fall back to reflection.
/// </summary>
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
// Stored rollups.
[JsonSerializable(typeof(Summary))]
// Outages, and the batch that uploads them with the rollups.
[JsonSerializable(typeof(Outage))]
[JsonSerializable(typeof(Upload))]
// Public HTTP body shapes.
[JsonSerializable(typeof(LinkRequest))]
[JsonSerializable(typeof(LinkAnswer))]
[JsonSerializable(typeof(ErrorAnswer))]
[JsonSerializable(typeof(Settings))]
[JsonSerializable(typeof(OpenSlot))]
[JsonSerializable(typeof(Ask))]
[JsonSerializable(typeof(TaskPoll))]
[JsonSerializable(typeof(TaskAnswer))]
[JsonSerializable(typeof(Answer))]
public sealed partial class Json : JsonSerializerContext;

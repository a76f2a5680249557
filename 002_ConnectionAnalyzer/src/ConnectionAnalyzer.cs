using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ConnectionAnalyzer;

// API requests & replies

public record FlatLink(string URL, bool Redirect, bool CaptivePortal, string Error, double Delay, long Body, long Bandwidth, string Server);
public record FlatNet(double Speed, string Error);

/// <summary>
/// Under the camel-case naming policy, DNSbad is written as "dnSbad" and DNStotal as "dnStotal", so
/// renaming these properties changes the JSON names. The nullable rates are written as null rather
/// than left out.
/// </summary>
public record Summary(long Time, string Target,
  int DNSbad, int DNStotal, double? DNSgood, double? HTTPgood, double? ICMPgood, double? TCPgood);

public record Outage(long Time, int Len);

public sealed record Upload(long Time, string IP, string Account);

public record LinkRequest(string Server, long Bytes);
public record LinkAnswer(string Server, bool Redirect, bool CaptivePortal, string Error, double Delay, long Body, long Bandwidth);
public record ErrorAnswer(int ErrCode, string ErrText);

public record Settings(double Throughput, int JitterWindow, int OutageWindow, int LongOutage);

/// <summary>
/// This record has no fields and serializes as an empty JSON object.
/// </summary>
public record OpenSlot();
public record Ask(string Server, int JitterWindow, int OutageWindow, int LongOutage);
/// <summary>
/// This record also has no fields and serializes as an empty JSON object.
/// </summary>
public record TaskPoll();
public record TaskAnswer(string ID, List<string> Targets);
public record Answer(string ID, List<FlatLink> Links, List<FlatNet> Nets);

// Output as JSON

public record Round(string UUID, long Time, long Duration, List<Summary> Targets, bool Tested, bool Complete, List<Outage> Outages);

public record State(bool Running, string? Account, string Server, string? Problem, Round? Latest,
  List<Summary> Targets, List<Outage> Outages, TestNow? Test);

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
public sealed partial class Json : JsonSerializerContext
{
}

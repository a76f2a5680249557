namespace ConnectionAnalyzer;

using System.Text.Json.Serialization;

/// <summary>
/// Properties absent from incoming JSON keep these initializer defaults, so a missing flag reads
/// false and a missing count reads zero.
/// </summary>
public class Answer
{
	public long ID { get; init; } = 0;
	public bool UAlive { get; init; } = false;
	public bool BDiscover { get; init; } = false;
	public string IDiscover { get; init; } = "";
	public bool BPing { get; init; } = false;
	public string Target { get; init; } = "";
	public int Count { get; init; } = 0;
	public int Timeout { get; init; } = 0;
	public bool BTraceroute { get; init; } = false;
	public int HopMax { get; init; } = 0;
	public bool BTcptest { get; init; } = false;
	/// <summary>
	/// Port is text here, while LanTask carries it as an int.
	/// </summary>
	public string Port { get; init; } = "";
}

/// <summary>
/// LanTask needs no attribute of its own; the context reaches it through TaskAnswer's list.
/// </summary>
public record LanTask( long ID, string? Name, DateTime Start, int TMax, int HopMax, string Target, int Port );

[JsonSourceGenerationOptions( PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase )]
[JsonSerializable( typeof( Summary ) )]
[JsonSerializable( typeof( Outage ) )]
[JsonSerializable( typeof( Upload ) )]
[JsonSerializable( typeof( LinkRequest ) )]
[JsonSerializable( typeof( LinkAnswer ) )]
[JsonSerializable( typeof( ErrorAnswer ) )]
[JsonSerializable( typeof( Settings ) )]
[JsonSerializable( typeof( OpenSlot ) )]
[JsonSerializable( typeof( Ask ) )]
[JsonSerializable( typeof( TaskPoll ) )]
[JsonSerializable( typeof( TaskAnswer ) )]
[JsonSerializable(typeof(Answer))]
public sealed partial class Json : JsonSerializerContext;

public record Summary( long At, string Target, int Sent, int Lost, double? Median, double? P95, double? Worst, double? Jitter );

public record Outage( int Failed, int Restored, string To, int Over, int Packets, double? Median, double? P95, double? Worst, double? Jitter, double Downtime, int Streak );

public record Upload( string Written, double Mbps, double BytesPerSecond, int Count, int Workers, string Mode, int DurationSeconds, string Filling, string Target, string Time );

public record LinkRequest( string? Id, string Application, string Name, string Directory, string Version );

public record LinkAnswer( string? Id, string Command, string Host, int Interval, int Timeout );

public record ErrorAnswer( string Type, string Detail );

/// <summary>
/// Lower-case parameter names already match the camel-case policy; renaming any property here
/// changes its JSON name on the wire.
/// </summary>
public record Settings( string? id, string name, string host, int port, int interval, int timeout, bool link );

public record OpenSlot( string clock, string id );

public record Ask( string id );

public record TaskPoll( string id, long answered, long[] cancels );

public record TaskAnswer(List<LanTask> Tasks, List<long> Cancel);

using System.Buffers;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ConnectionAnalyzer;

// Source-generated, AOT/trim-friendly JSON context.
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
public sealed partial class Json : JsonSerializerContext;

/// <summary>Request to open a slot (peer→hub) and declared link parameters</summary>
public record LinkRequest(string Kind, double Mbps, int Intervals);

/// <summary>Response to slot/session opening: allocated capacity and parameters</summary>
public record LinkAnswer(string Kind, double Mbps, int Intervals);

/// <summary>One per-interval sample of a LAN test: per-phase metric + (on the hub) local system telemetry.
/// T — seconds from the start of the measurement; Phase — test phase; Down/Up — per-phase Mbps; Rtt — median RTT in ms (or null);
/// Worst — worst RTT per interval in ms (or null); Stalls — RTT samples above the threshold (stalling);
/// Resent — TCP retransmits per interval; Cpu — system CPU load in % (or null);
/// Disk — disk saturation in % (or null); DiskMbs — combined read+write throughput in MB/s (or null);
/// Net — the test path's network-interface traffic as % of nominal bandwidth;
/// Wifi — radio quality 0..1 (wireless only, otherwise null)</summary>
public record LanSample(int T, int Phase, double Down, double Up, double? Rtt, double? Worst,
    int Stalls, long Resent, double? Cpu, double? Disk, double? DiskMbs, double Net, double? Wifi);

/// <summary>Error answer from the hub</summary>
public record ErrorAnswer(string Kind, string Reason);

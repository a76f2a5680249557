using System.Collections.Generic;

namespace ConnectionAnalyzer;

/// <summary>
/// Port may be null here, whereas TaskPoll always carries one.
/// </summary>
public sealed record LanTask(
    long Id,
    string Role,
    string Key,
    List<LanPhase> Phases,
    List<string> Addresses,
    int? Port,
    bool Awake,
    string With);

/// <summary>
/// Rtt, Worst, Cpu, Disk, DiskMbs and Wifi may be null; Down, Up and Net always hold a value.
/// </summary>
public sealed record LanSample(
    int T,
    int Phase,
    double Down,
    double Up,
    double? Rtt,
    double? Worst,
    int Stalls,
    long Resent,
    double? Cpu,
    double? Disk,
    double? DiskMbs,
    double Net,
    double? Wifi);

public sealed record TaskNews(long Id, List<LanSample> Samples, bool Done, string? Error, bool Stop);

public sealed record TestNow(long Id, string With, List<double> In, List<double> Out);

public sealed record TaskPoll(List<string> Addresses, int Port, List<TaskNews> Tasks);

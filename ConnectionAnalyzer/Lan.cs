using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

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

public static class Lan
{
    /// <summary>
    /// True for this computer and its own network: loopback, the private IPv4 ranges, link-local, and IPv6
    /// link-local and unique-local. An IPv4-mapped IPv6 address is judged as its IPv4.
    /// </summary>
    public static bool IsLocal(IPAddress address)
    {
        if (address.IsIPv4MappedToIPv6)
            address = address.MapToIPv4();
        if (IPAddress.IsLoopback(address))
            return true;
        if (address.AddressFamily == AddressFamily.InterNetworkV6)
            return address.IsIPv6LinkLocal || address.IsIPv6UniqueLocal;
        return address.GetAddressBytes() is [10, ..] or [172, >= 16 and <= 31, ..] or [192, 168, ..] or [169, 254, ..];
    }
}

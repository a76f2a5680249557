namespace ConnectionAnalyzer;

using System.Diagnostics;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

/// <summary>How busy this computer is while a LAN test runs, measured from one Read to the next.</summary>
internal sealed partial class Load
{
    private readonly Stopwatch clock = Stopwatch.StartNew();

    private (double Busy, double Total)? cpu;

    private Dictionary<string, (double BusyMs, double Sectors)>? disks;

    private Dictionary<string, (long Bytes, long Speed)> cards;

    public Load() => (this.cpu, this.disks, this.cards) = (Cpu(), Disks(), Cards());

    /// <summary>
    /// Since the previous Read: the CPU busy %, the busiest disk's busy %, the disks' MB/s read and written, the
    /// busiest network card's traffic as % of its speed, and the Wi-Fi signal.
    /// </summary>
    public (double? Cpu, double? Disk, double? DiskMbs, double Net, double? Wifi) Read()
    {
        var seconds = Math.Max(this.clock.Elapsed.TotalSeconds, 0.001);
        this.clock.Restart();
        var (cpu, disks, cards) = (Cpu(), Disks(), Cards());

        double? busy = this.cpu is { } before && cpu is { } after && after.Total > before.Total
            ? Math.Round(100 * (after.Busy - before.Busy) / (after.Total - before.Total), 1) : null;

        double? disk = null, diskMbs = null;
        if (this.disks is not null && disks is not null)
        {
            var changes = disks.Where(pair => this.disks.ContainsKey(pair.Key))
                .Select(pair => (BusyMs: pair.Value.BusyMs - this.disks[pair.Key].BusyMs, Sectors: pair.Value.Sectors - this.disks[pair.Key].Sectors))
                .ToList();
            disk = Math.Round(Math.Min(100, changes.Select(change => change.BusyMs).DefaultIfEmpty(0).Max() / 10 / seconds), 1);
            // A sector in /proc/diskstats is always 512 bytes.
            diskMbs = Math.Round(changes.Sum(change => change.Sectors) * 512 / 1_000_000 / seconds, 1);
        }

        var net = cards.Where(pair => pair.Value.Speed > 0 && this.cards.ContainsKey(pair.Key))
            .Select(pair => (pair.Value.Bytes - this.cards[pair.Key].Bytes) * 8 * 100.0 / seconds / pair.Value.Speed)
            .DefaultIfEmpty(0).Max();

        (this.cpu, this.disks, this.cards) = (cpu, disks, cards);
        return (busy, disk, diskMbs, Math.Round(net, 1), Wifi.Signal());
    }

    /// <summary>The CPU time so far, busy and in all, from /proc/stat on Linux or the system times on Windows.</summary>
    private static (double Busy, double Total)? Cpu()
    {
        try
        {
            if (OperatingSystem.IsWindows())
            {
                // The kernel time includes the idle time.
                return GetSystemTimes(out var idle, out var kernel, out var user) ? (kernel + user - idle, kernel + user) : null;
            }

            if (!OperatingSystem.IsLinux())
            {
                return null;
            }

            // "cpu  user nice system idle iowait irq softirq steal ...": idle and iowait are the time not busy.
            var ticks = File.ReadLines("/proc/stat").First().Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Skip(1).Take(8).Select(field => double.Parse(field, CultureInfo.InvariantCulture)).ToArray();
            return (ticks.Sum() - ticks[3] - ticks[4], ticks.Sum());
        }
        catch (IOException)
        {
            return null;
        }
    }

    /// <summary>Each whole disk's milliseconds spent doing I/O and sectors moved, from /proc/diskstats on Linux.</summary>
    private static Dictionary<string, (double BusyMs, double Sectors)>? Disks()
    {
        if (!OperatingSystem.IsLinux())
        {
            return null;
        }

        try
        {
            // Fields: major minor name reads merged sectors-read ms writes merged sectors-written ms in-flight io-ms ...
            // Only the disks under /sys/block count, so a partition is not counted twice.
            return File.ReadLines("/proc/diskstats")
                .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Where(fields => fields.Length >= 13 && !fields[2].StartsWith("loop") && Directory.Exists("/sys/block/" + fields[2]))
                .ToDictionary(fields => fields[2], fields => (double.Parse(fields[12], CultureInfo.InvariantCulture),
                    double.Parse(fields[5], CultureInfo.InvariantCulture) + double.Parse(fields[9], CultureInfo.InvariantCulture)));
        }
        catch (IOException)
        {
            return null;
        }
    }

    /// <summary>Each up network card's bytes received and sent so far, and its speed in bits a second.</summary>
    private static Dictionary<string, (long Bytes, long Speed)> Cards()
        => NetworkInterface.GetAllNetworkInterfaces()
            .Where(card => card.OperationalStatus == OperationalStatus.Up && card.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .ToDictionary(card => card.Id, card =>
            {
                var statistics = card.GetIPStatistics();
                return (statistics.BytesReceived + statistics.BytesSent, card.Speed);
            });

    [LibraryImport("kernel32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool GetSystemTimes(out long idle, out long kernel, out long user);
}

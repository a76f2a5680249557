namespace ConnectionAnalyzer;

using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;

/// <summary>Times one ordinary IPv4 ping to each target in a probe round.</summary>
public sealed partial class Pinger(string serverHost)
{
    /// <summary>
    /// One second caps each echo and each name lookup; the system ping tool is given three times
    /// this.
    /// </summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(1);

    private static readonly TimeSpan ResolveEvery = TimeSpan.FromMinutes(5);

    private readonly string serverHost = serverHost;

    /// <summary>
    /// Stays null until the first lookup succeeds; until then the "server" target reads as lost.
    /// </summary>
    private IPAddress? server;

    private IPAddress? gateway;

    private DateTime resolved;

    /// <summary>Pings every target at once and returns the reply times; a lost echo reads as null.</summary>
    public async Task<Round> RoundAsync(CancellationToken stop)
    {
        await this.ResolveAsync(stop);
        // When no gateway is found this round, the last one seen is kept, so the router keeps
        // reading as lost instead of dropping out of the round.
        this.gateway = CurrentGateway() ?? this.gateway;

        // CONNECTION_ANALYZER_PING_AT, when set, is pinged for both public targets instead, so that a run or a test
        // stays on this computer.
        var pingAt = Environment.GetEnvironmentVariable("CONNECTION_ANALYZER_PING_AT");
        var targets = new Dictionary<string, IPAddress?>
        {
            ["cloudflare"] = IPAddress.Parse(pingAt ?? "1.1.1.1"),
            ["google"] = IPAddress.Parse(pingAt ?? "8.8.8.8"),
            ["server"] = this.server,
        };
        if (this.gateway is not null)
        {
            targets["gateway"] = this.gateway;
        }

        // One timestamp for the whole round, taken before any ping is sent.
        var at = DateTimeOffset.UtcNow;
        var replies = await Task.WhenAll(targets.Values.Select(PingAsync));
        // Relies on a Dictionary listing Keys and Values in matching order, so each reply lines up
        // with its own target.
        return new Round(at, targets.Keys.Zip(replies).ToDictionary(pair => pair.First, pair => pair.Second));
    }

    private async Task ResolveAsync(CancellationToken stop)
    {
        // The address is looked up again every five minutes. A failed lookup leaves the old
        // address and the old time, so the next round tries again.
        if (this.server is not null && DateTime.UtcNow - this.resolved < ResolveEvery)
        {
            return;
        }

        try
        {
            using var limit = CancellationTokenSource.CreateLinkedTokenSource(stop);
            limit.CancelAfter(Timeout);
            var addresses = await Dns.GetHostAddressesAsync(this.serverHost, AddressFamily.InterNetwork, limit.Token);
            if (addresses.Length > 0)
            {
                this.server = addresses[0];
                this.resolved = DateTime.UtcNow;
            }
        }
        catch (SocketException)
        {
            // A failed or timed-out lookup keeps the previous address; only the caller's own stop
            // is passed on.
            stop.ThrowIfCancellationRequested();
        }
        catch (OperationCanceledException)
        {
            stop.ThrowIfCancellationRequested();
        }
    }

    /// <summary>The address this computer sends to the internet through, or none.</summary>
    private static IPAddress? CurrentGateway()
        => NetworkInterface.GetAllNetworkInterfaces()
            .Where(card => card.OperationalStatus == OperationalStatus.Up
                && card.NetworkInterfaceType is not NetworkInterfaceType.Loopback and not NetworkInterfaceType.Tunnel)
            .SelectMany(card => card.GetIPProperties().GatewayAddresses)
            .Select(gateway => gateway.Address)
            .Where(address => address.AddressFamily == AddressFamily.InterNetwork && !address.Equals(IPAddress.Any))
            .FirstOrDefault();

    private static async Task<double?> PingAsync(IPAddress? address)
    {
        if (address is null)
        {
            return null;
        }

        try
        {
            // Windows pings in-process; macOS and Linux ping through the system's own tool instead.
            if (OperatingSystem.IsWindows())
            {
                using var ping = new Ping();
                var clock = Stopwatch.StartNew();
                var reply = await ping.SendPingAsync(address, (int)Timeout.TotalMilliseconds);
                // The time is measured around the whole call rather than taken from the reply.
                return reply.Status == IPStatus.Success ? clock.Elapsed.TotalMilliseconds : null;
            }

            return await SystemPingAsync(address);
        }
        catch (PingException)
        {
            return null;
        }
        catch (SocketException)
        {
            return null;
        }
    }

    /// <summary>Asks the operating system's own ping tool -- always there on macOS and Linux -- once for this address.</summary>
    private static async Task<double?> SystemPingAsync(IPAddress address)
    {
        // "-n" prints numbers without name lookups; "-c 1" sends a single echo; "-W" waits one second,
        // given in seconds on Linux and in milliseconds on macOS.
        var wait = OperatingSystem.IsMacOS() ? Timeout.TotalMilliseconds : Timeout.TotalSeconds;
        var start = new ProcessStartInfo("ping", ["-n", "-c", "1", "-W", wait.ToString(CultureInfo.InvariantCulture), address.ToString()])
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };

        // The English message read below must not change with the language of the system.
        start.Environment["LC_ALL"] = "C";

        using var process = Process.Start(start)!;
        // Allows for starting the process as well as the tool's own wait.
        using var limit = new CancellationTokenSource(Timeout * 3);

        try
        {
            var output = process.StandardOutput.ReadToEndAsync(limit.Token);
            // Both streams are drained so the tool cannot stall on a full error pipe.
            await Task.WhenAll(output, process.StandardError.ReadToEndAsync(limit.Token));

            var match = ReplyTime().Match(await output);
            // "time=12.4 ms" gives 12.4. No match, as when the echo was lost, gives null.
            return match.Success ? double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) : null;
        }
        catch (OperationCanceledException)
        {
            // The tool took longer than the probe round allows, so the echo was lost.
            process.Kill();
            return null;
        }
    }

    [GeneratedRegex(@"time=([0-9.]+) ms")]
    private static partial Regex ReplyTime();
}

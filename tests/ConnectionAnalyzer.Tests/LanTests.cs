using System.Net;
using System.Text.RegularExpressions;
using ConnectionAnalyzer;

namespace ConnectionAnalyzer.Tests;

/// <summary>The tests that bind the listener's port run one at a time.</summary>
[CollectionDefinition("listener port", DisableParallelization = true)]
public class ListenerPort;

/// <summary>
/// Shares its collection with StopTestTests, so the tests that bind the listener's port never
/// overlap.
/// </summary>
[Collection("listener port")]
public class LanTests
{
    [Fact]
    public async Task TwoMonitorsRunTheSitesTestEndToEnd()
    {
        using var site = new Running("--code", "1=One", "--code", "2=Two", "--lan", "3");
        var monitors = new List<Monitor>();
        var websites = new List<Website>();
        foreach (var code in new[] { "1", "2" })
        {
            var (store, website) = await site.LinkedAsync(code);
            websites.Add(website);
            monitors.Add(new Monitor(store, website, raw: false));
        }

        using var stop = new CancellationTokenSource();
        // Both monitors run at once on one token, and their tasks are awaited after cancelling so
        // each run has finished before its website is disposed.
        var runs = monitors.Select(monitor => monitor.RunAsync(stop.Token)).ToArray();
        // A listen test shows as running only once the listener has heard the sender.
        var shown = new HashSet<Monitor>();
        var until = DateTime.UtcNow.AddSeconds(60);
        // Two "done=True" entries in the site log mean one finished test per install; the
        // 60-second limit only bounds the wait, and the assertions below decide the outcome.
        while (DateTime.UtcNow < until && Regex.Matches(site.Log, "done=True").Count < 2)
        {
            // Monitors are sampled every 100 ms because Tests.Now is set only while a test runs,
            // and a single check at the end could miss a short test.
            shown.UnionWith(monitors.Where(monitor => monitor.Tests.Now is not null));
            await Task.Delay(100);
        }

        await stop.CancelAsync();
        await Task.WhenAll(runs);
        websites.ForEach(website => website.Dispose());

        Assert.Equal(2, shown.Count);
        // Each pair of decimals joined by a slash is read as one sample, and at least one pair
        // must be positive on both sides.
        var samples = Regex.Matches(site.Log, @"([0-9.]+)/([0-9.]+)").Select(match => (double.Parse(match.Groups[1].Value), double.Parse(match.Groups[2].Value)));
        Assert.Contains(samples, sample => sample.Item1 > 0 && sample.Item2 > 0);
        // Counting distinct senders shows that both installs reported a test finished with no
        // error and no stop, not one install twice.
        var done = Regex.Matches(site.Log, @"from ([^:]+): .*done=True error= stop=False").Select(match => match.Groups[1].Value);
        Assert.Equal(2, done.Distinct().Count());
    }

    [Theory]
    [InlineData("127.0.0.1", true)]
    [InlineData("10.1.2.3", true)]
    [InlineData("172.16.0.1", true)]
    [InlineData("172.31.255.1", true)]
    [InlineData("192.168.1.20", true)]
    [InlineData("169.254.3.4", true)]
    [InlineData("::1", true)]
    [InlineData("fe80::1", true)]
    [InlineData("fd12::1", true)]
    [InlineData("::ffff:192.168.1.20", true)]
    [InlineData("172.32.0.1", false)]
    [InlineData("8.8.8.8", false)]
    [InlineData("::ffff:8.8.8.8", false)]
    [InlineData("2001:db8::1", false)]
    public void IsLocalAcceptsOnlyThisComputerAndItsOwnNetwork(string address, bool local)
        => Assert.Equal(local, Lan.IsLocal(IPAddress.Parse(address)));
}

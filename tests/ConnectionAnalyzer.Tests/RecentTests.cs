/*
 * Feeds Recent rounds and outages out of time order and checks what it keeps once the latest round
 * is 62 minutes after the first.
 */
using ConnectionAnalyzer;

namespace ConnectionAnalyzer.Tests;

public class RecentTests
{
    [Fact]
    public void KeepsTheLastHourWithOutagesNewestFirstAndTheirEndsInPlace()
    {
        var start = DateTimeOffset.FromUnixTimeSeconds(1_000_000);
        long Ms(int minutes) => start.AddMinutes(minutes).ToUnixTimeMilliseconds();
        var recent = new Recent();
        recent.Add(new Outage("router", Ms(-90), Ms(-80)));
        recent.Add(new Round(start, new Dictionary<string, double?> { ["gateway"] = null, ["server"] = 10 }));
        recent.Add(new Outage("internet", Ms(1), null));
        recent.Add(new Outage("server", Ms(5), null));
        // Same cause and start as the open internet outage, so it replaces that entry in place
        // rather than adding a second one.
        recent.Add(new Outage("internet", Ms(1), Ms(2)));
        var later = new Round(start.AddMinutes(61), new Dictionary<string, double?> { ["server"] = 30 });
        recent.Add(later);
        recent.Add(new Round(start.AddMinutes(62), new Dictionary<string, double?> { ["server"] = null }));

        Assert.Equal(start.AddMinutes(62), recent.Latest()!.At);
        // The router outage from 80 minutes before the start falls outside the last hour; the
        // remaining outages come newest first by start.
        Assert.Equal([new Outage("server", Ms(5), null), new Outage("internet", Ms(1), Ms(2))], recent.Outages());
        Assert.Equal(new Outage("server", Ms(5), null), recent.Open());
        // Only the rounds at minutes 61 and 62 remain: server has 2 sent, 1 lost and one 30 ms
        // delay, and the gateway, seen only in the dropped round, is gone.
        Assert.Equal([new Summary(0, "server", 2, 1, 30, 30, 30, null)], recent.Targets());
    }
}

/*
 * Checks that a Monitor writes rounds, outage events and raw rows into its store, and that a later
 * Monitor on the same store uploads what was queued. The first run has raw output on, lasts 4.5
 * seconds, counts Probed rounds and collects OutageChanged events. The second run lasts 1.5
 * seconds and must leave the event queue empty, with the outage shown in the site log.
 */
using ConnectionAnalyzer;

namespace ConnectionAnalyzer.Tests;

public class MonitorTests
{
    [Fact]
    public async Task ARunQueuesItsRoundsAndAnInternetOutageWhichTheNextRunUploads()
    {
        using var site = new Running("--code", "1111=Home");
        var (store, website) = await site.LinkedAsync("1111");
        using var _ = website;

        var monitor = new Monitor(store, website, raw: true);
        var outages = new List<Outage>();
        var rounds = 0;
        monitor.OutageChanged += outages.Add;
        monitor.Probed += _ => rounds++;
        using (var stop = new CancellationTokenSource(TimeSpan.FromSeconds(4.5)))
            await monitor.RunAsync(stop.Token);

        // Cloudflare and Google are lost (no route), the site on this computer answers.
        Assert.True(rounds >= 4);
        // The first event opens an internet outage with no end yet; the last one keeps the same
        // start and carries the end written when the run stopped.
        Assert.Equal(("internet", (long?)null), (outages[0].Cause, outages[0].Ended));
        Assert.Equal(outages[0].Started, outages[^1].Started);
        Assert.NotNull(outages[^1].Ended);
        Assert.Equal(outages, store.Events(10));
        // Cloudflare is probed once a round, so its sent counts in the queued summaries plus the
        // still-open slot must add up to the round count.
        var counted = store.Summaries(10).Where(one => one.Target == "cloudflare").Sum(one => one.Sent)
            + (store.LoadSlot()?.Targets.GetValueOrDefault("cloudflare")?.Sent ?? 0);
        Assert.Equal(rounds, counted);
        // The raw file holds a header line plus one row per round.
        Assert.Equal(rounds + 1, File.ReadAllLines(Assert.Single(Directory.GetFiles(store.Folder, "raw-*.csv"))).Length);

        using (var stop = new CancellationTokenSource(TimeSpan.FromSeconds(1.5)))
            await new Monitor(store, website, raw: false).RunAsync(stop.Token);

        Assert.Contains($"; internet {outages[0].Started}-{outages[^1].Ended}", site.Log);
        Assert.Empty(store.Events(10));
    }
}

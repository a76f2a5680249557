/*
 * Exercises Store on a fresh temp folder per test. It covers the pending summary and event queues,
 * the saved settings, the folder lock and the daily raw CSV.
 */
using ConnectionAnalyzer;

namespace ConnectionAnalyzer.Tests;

public class StoreTests
{
    private static Summary Row(int at) => new(at, "server", 60, 0, 10, 12, 15, 1);

    [Fact]
    public void QueuesReadOldestFirstSkippingJunkAndSentDropsTheFront()
    {
        var store = Running.NewStore();
        store.Add([Row(1)]);
        // A junk line written between adds must be skipped on read rather than counted as a row or
        // ending the read.
        File.AppendAllText(Path.Combine(store.Folder, "pending-summaries.jsonl"), "junk\n");
        store.Add([Row(2), Row(3)]);

        Assert.Equal([Row(1), Row(2)], store.Summaries(2));
        // Sent(2, 0) drops the first two summaries and no events; the file then holds only row 3,
        // so the junk line among the dropped rows is gone too.
        store.Sent(2, 0);
        Assert.Equal([Row(3)], store.Summaries(10));
        Assert.Single(File.ReadAllLines(Path.Combine(store.Folder, "pending-summaries.jsonl")));

        store.Add([new Outage("server", 1, null)]);
        store.Sent(0, 5);
        Assert.Empty(store.Events(10));
    }

    [Fact]
    public void SettingsStartUnlinkedAndAFolderRunsOnceAtATime()
    {
        var store = Running.NewStore();
        // With nothing saved, Load gives the default server and no token, id or account.
        Assert.Equal(new Settings(Store.DefaultServer, null, null, null), store.Load());
        store.Save(new Settings("http://127.0.0.1:1/", "token", "id", "Home"));
        Assert.Equal(new Settings("http://127.0.0.1:1/", "token", "id", "Home"), new Store(store.Folder).Load());

        using (var held = store.TryLock())
        {
            Assert.NotNull(held);
            // A second Store on the same folder cannot take the lock while the first holds it;
            // leaving the using block frees it for the next attempt.
            Assert.Null(new Store(store.Folder).TryLock());
        }

        using var again = new Store(store.Folder).TryLock();
        Assert.NotNull(again);
    }

    [Fact]
    public void RawWritesOneRowARoundUnderAHeaderInTargetOrder()
    {
        var store = Running.NewStore();
        var at = new DateTimeOffset(2026, 3, 4, 12, 0, 5, TimeSpan.Zero);
        // A null delay is written as "lost" and a target missing from the round as an empty cell.
        // Columns follow the fixed order gateway, cloudflare, google, server, whatever the
        // dictionary order.
        store.Raw(new Round(at, new Dictionary<string, double?> { ["server"] = 21.25, ["cloudflare"] = null, ["google"] = 9 }));
        store.Raw(new Round(at.AddSeconds(1), new Dictionary<string, double?> { ["gateway"] = 1.5 }));

        // Both the file name and the time column use local time.
        var lines = File.ReadAllLines(Path.Combine(store.Folder, $"raw-{at.LocalDateTime:yyyy-MM-dd}.csv"));
        Assert.Equal("time,gateway_ms,cloudflare_ms,google_ms,server_ms", lines[0]);
        Assert.Equal($"{at.LocalDateTime:yyyy-MM-ddTHH:mm:ss},,lost,9,21.25", lines[1]);
        Assert.Equal($"{at.AddSeconds(1).LocalDateTime:yyyy-MM-ddTHH:mm:ss},1.5,,,", lines[2]);
    }
}

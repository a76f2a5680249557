/*
 * Checks how Summariser groups rounds into slots of SlotMs and turns each target's delays into a
 * Summary of sent, lost, median, p95, worst and jitter. A slot closes only when a round from a
 * later slot arrives. Pause hands out the closed minutes and the open slot, and Resume takes the
 * open slot back so counting carries on.
 */
using ConnectionAnalyzer;

namespace ConnectionAnalyzer.Tests;

public class SummariserTests
{
    private static Round At(long ms, double? server) => new(DateTimeOffset.FromUnixTimeMilliseconds(ms), new Dictionary<string, double?> { ["server"] = server });

    [Fact]
    public void AMinuteClosesWithTheFirstRoundOfTheNext()
    {
        var summariser = new Summariser();
        Assert.Empty(summariser.Add(At(120_000, 10)));
        Assert.Empty(summariser.Add(At(150_000, null)));
        Assert.Empty(summariser.Add(At(179_999, 30)));

        // 180000 begins the next minute, so it closes the slot at 120000 with 3 sent and delays 10
        // and 30.
        var closed = Assert.Single(summariser.Add(At(180_000, 20)));

        // With delays 10 and 30, the median, p95 and worst are all 30 and the jitter is their gap
        // of 20; the new slot then closes with the single 20 ms round.
        Assert.Equal(new Summary(120_000, "server", 3, 1, 30, 30, 30, 20), closed);
        Assert.Equal(new Summary(180_000, "server", 1, 0, 20, 20, 20, null), Assert.Single(summariser.Add(At(240_000, 1))));
    }

    [Fact]
    public void SummariseTakesMedianP95WorstAndJitterInTheOrderGiven()
    {
        // Lost is sent minus delays, here 5 - 4 = 1. Jitter is taken from the gaps between delays
        // in the order given: 20, 10 and 20, giving 20.
        Assert.Equal(new Summary(5, "google", 5, 1, 30, 40, 40, 20), Summariser.Summarise(5, "google", 5, [10, 30, 20, 40]));
        var twenty = Enumerable.Range(1, 20).Select(ms => (double)ms).ToList();
        Assert.Equal(19, Summariser.Summarise(0, "google", 20, twenty).P95);
        // One delay gives no jitter; no delays leave every figure null while sent and lost still
        // count.
        Assert.Equal(new Summary(0, "google", 2, 1, 7, 7, 7, null), Summariser.Summarise(0, "google", 2, [7]));
        Assert.Equal(new Summary(0, "google", 2, 2, null, null, null, null), Summariser.Summarise(0, "google", 2, []));
    }

    [Fact]
    public void PauseKeepsTheOpenMinuteAndResumeCarriesItOn()
    {
        // The current time rounded down to a slot boundary, which is where a fresh summariser's
        // open slot starts.
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / Summariser.SlotMs * Summariser.SlotMs;
        var summariser = new Summariser();
        var (minutes, open) = summariser.Pause();
        Assert.Empty(minutes);
        Assert.Equal(now, open.At);
        Assert.Empty(open.Targets);

        // A resumed slot in the current minute keeps its tally, so one more round makes 3 sent
        // with delays 5 and 7.
        summariser.Resume(new OpenSlot(now, new() { ["server"] = new Tally(2, [5]) }));
        summariser.Add(At(now + 1, 7));
        (minutes, open) = summariser.Pause();
        Assert.Empty(minutes);
        Assert.Equal(3, open.Targets["server"].Sent);
        Assert.Equal([5, 7], open.Targets["server"].Delays);

        // A minute that has passed is summarised, and a fresh slot starts.
        summariser.Resume(new OpenSlot(now - Summariser.SlotMs, new() { ["server"] = new Tally(2, [5]) }));
        (minutes, open) = summariser.Pause();
        // A resumed slot from the previous minute is summarised on Pause as 2 sent, 1 delay, 1
        // lost, and the open slot restarts empty at now.
        Assert.Equal(new Summary(now - Summariser.SlotMs, "server", 2, 1, 5, 5, 5, null), Assert.Single(minutes));
        Assert.Equal((now, 0), (open.At, open.Targets.Count));
    }
}

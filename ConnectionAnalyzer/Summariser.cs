namespace ConnectionAnalyzer;

/// <summary>Gathers the rounds of each minute and turns a minute into one summary per target when it closes.</summary>
public sealed class Summariser
{
    /// <summary>The length of one period, in milliseconds.</summary>
    public const long SlotMs = 60_000;

    private OpenSlot? open;

    /// <summary>Counts the round, and returns the summaries of the slot it closes: none while it falls in the open slot.</summary>
    public List<Summary> Add(Round round)
    {
        var at = Start(round.At);
        var closed = new List<Summary>();
        if (this.open is not null && this.open.At != at)
        {
            closed = Close(this.open);
            this.open = null;
        }

        this.open ??= new OpenSlot(at, []);
        foreach (var (target, delay) in round.Delays)
        {
            var tally = this.open.Targets.GetValueOrDefault(target) ?? new Tally(0, []);
            if (delay is { } ms)
            {
                tally.Delays.Add(ms);
            }

            this.open.Targets[target] = tally with { Sent = tally.Sent + 1 };
        }

        return closed;
    }

    /// <summary>Carries on filling a slot saved earlier.</summary>
    public void Resume(OpenSlot slot) => this.open = slot;

    /// <summary>
    /// What to keep when measuring stops: the open slot's summaries once its minute has passed, and the slot to save.
    /// </summary>
    public (List<Summary> Minutes, OpenSlot Open) Pause()
    {
        var now = Start(DateTimeOffset.UtcNow);
        var minutes = this.open is not null && this.open.At < now ? Close(this.open) : [];
        if (this.open is null || this.open.At < now)
        {
            this.open = new OpenSlot(now, []);
        }

        return (minutes, this.open);
    }

    /// <summary>Delay statistics of one target over one period; each is null where there are too few delays.</summary>
    public static Summary Summarise(long at, string target, int sent, List<double> delays)
    {
        var sorted = delays.Order().ToList();
        var count = sorted.Count;
        // The round-to-round changes, in the order the delays came.
        var steps = delays.Zip(delays.Skip(1), (before, after) => Math.Abs(after - before)).Order().ToList();
        return new Summary(
            at,
            target,
            sent,
            sent - count,
            count > 0 ? sorted[count / 2] : null,
            count > 0 ? sorted[(int)Math.Ceiling(0.95 * count) - 1] : null,
            count > 0 ? sorted[^1] : null,
            steps.Count > 0 ? steps[steps.Count / 2] : null);
    }

    private static long Start(DateTimeOffset at) => at.ToUnixTimeMilliseconds() / SlotMs * SlotMs;

    private static List<Summary> Close(OpenSlot slot)
        => slot.Targets.Select(pair => Summarise(slot.At, pair.Key, pair.Value.Sent, pair.Value.Delays)).ToList();
}

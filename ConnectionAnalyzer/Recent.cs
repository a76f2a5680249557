namespace ConnectionAnalyzer;

/// <summary>
/// The most recent results, kept in memory so that the Current tab can draw fresh delays, packet loss and confirmed
/// outages without reading anything back from disk. It is filled and read from more than one thread, so every access
/// takes the lock.
/// </summary>
public sealed class Recent
{
    private static readonly TimeSpan Keep = TimeSpan.FromHours(1);

    private readonly Lock @lock = new();

    private readonly Queue<Round> rounds = new();

    private readonly List<Outage> outages = [];

    public void Add(Round round)
    {
        using var held = this.@lock.EnterScope();

        this.rounds.Enqueue(round);
        // The queue is never empty here, because this round was just added. With a newest round at
        // 12:00:30, anything before 11:00:30 is dropped. Rounds are expected to arrive in time
        // order.
        while (round.At - this.rounds.Peek().At > Keep)
        {
            _ = this.rounds.Dequeue();
        }

        // Anything that ended before the oldest round kept here.
        var oldest = (round.At - Keep).ToUnixTimeMilliseconds();
        // An open outage has a null end, and that never compares as earlier, so it is always kept.
        _ = this.outages.RemoveAll(outage => outage.Ended < oldest);
    }

    public void Add(Outage outage)
    {
        using var held = this.@lock.EnterScope();

        // The detector keeps the one still in progress under the same start time until its end is known.
        _ = this.outages.RemoveAll(one => one.Cause == outage.Cause && one.Started == outage.Started);
        this.outages.Add(outage);
    }

    /// <summary>The outage in progress right now, if any.</summary>
    public Outage? Open()
    {
        using var _ = this.@lock.EnterScope();
        // When more than one is open, the one added most recently wins.
        return this.outages.LastOrDefault(outage => outage.Ended is null);
    }

    /// <summary>Every outage kept, newest first.</summary>
    public List<Outage> Outages()
    {
        using var _ = this.@lock.EnterScope();
        return this.outages.OrderByDescending(outage => outage.Started).ToList();
    }

    public Round? Latest()
    {
        using var _ = this.@lock.EnterScope();
        return this.rounds.LastOrDefault();
    }

    /// <summary>Delay, packet loss and jitter over the rounds kept, one row per target that was asked at all.</summary>
    public List<Summary> Targets()
    {
        using var _ = this.@lock.EnterScope();

        var rows = new List<Summary>();
        foreach (var target in Target.All)
        {
            var sent = 0;
            var delays = new List<double>();
            foreach (var round in this.rounds)
            {
                // A target left out of this round, such as an unknown gateway, does not count as
                // sent.
                if (!round.Delays.TryGetValue(target, out var delay))
                {
                    continue;
                }

                sent++;
                if (delay is { } ms)
                {
                    delays.Add(ms);
                }
            }

            if (sent > 0)
            {
                // Loss follows from sent minus answered. For example, 60 sent with 57 delays means
                // 3 lost.
                rows.Add(Summariser.Summarise(0, target, sent, delays));
            }
        }

        return rows;
    }
}

namespace ConnectionAnalyzer;

/// <summary>Tells from the rounds when this computer could not reach the router, the internet or the site.</summary>
public sealed class OutageDetector
{
    /// <summary>Rounds in a row with the same cause that confirm an outage.</summary>
    private const int Confirm = 3;

    private string? cause;

    private long started;

    private int streak;

    private Outage? open;

    /// <summary>Each outage as it is recorded: once when confirmed, still open, and again when it ends.</summary>
    public List<Outage> Add(Round round)
    {
        var now = Cause(round);
        var at = round.At.ToUnixTimeMilliseconds();
        var changed = new List<Outage>();
        if (this.open is not null && now != this.open.Cause)
        {
            changed.Add(this.open with { Ended = at });
            this.open = null;
        }

        if (now != this.cause)
        {
            // A different cause starts its own count.
            (this.cause, this.started, this.streak) = (now, at, 0);
        }

        if (now is not null && ++this.streak == Confirm && this.open is null)
        {
            this.open = new Outage(now, this.started, null);
            changed.Add(this.open);
        }

        return changed;
    }

    /// <summary>Ends the open outage at the given time and returns it, or null when none is open.</summary>
    public Outage? Close(long at)
    {
        (this.cause, this.streak) = (null, 0);
        var closed = this.open is null ? null : this.open with { Ended = at };
        this.open = null;
        return closed;
    }

    /// <summary>What a round says is down, if anything: the nearest failure wins.</summary>
    private static string? Cause(Round round)
    {
        bool Lost(string target) => round.Delays.GetValueOrDefault(target) is null;

        if (round.Delays.ContainsKey("gateway") && Lost("gateway"))
        {
            return "router";
        }

        if (Lost("cloudflare") && Lost("google"))
        {
            return "internet";
        }

        return Lost("server") ? "server" : null;
    }
}

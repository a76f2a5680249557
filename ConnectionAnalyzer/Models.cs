namespace ConnectionAnalyzer;

/// <summary>One round of pings, as the agent saw it.</summary>
public sealed record Round(
    DateTimeOffset At,
    IReadOnlyDictionary<string, double?> Delays); // null where a ping was lost

/// <summary>One machine's record at one target, for one period.</summary>
public sealed record Summary(
    long At,                 // start of the period, ms since the Unix epoch
    string Target,
    int Sent,
    int Lost,
    double? Median,
    double? P95,
    double? Worst,
    double? Jitter);         // median of the round-to-round change in delay

/// <summary>The delays seen so far in the period the agent is currently filling in.</summary>
public sealed record OpenSlot(long At, Dictionary<string, Tally> Targets);

/// <summary>One target's delays within a period. The median comes out of this when the period closes.</summary>
public sealed record Tally(int Sent, List<double> Delays);

/// <summary>When this machine could not reach what it was checking.</summary>
public sealed record Outage(string Cause, long Started, long? Ended);

/// <summary>One batch from an agent up to the server.</summary>
public sealed record Upload(
    string Machine,          // a name, never an address
    string App,
    List<Summary> Summaries,
    List<Outage> Events);

/// <summary>Asks the server to link this machine, by a code.</summary>
public sealed record LinkRequest(string Code, string Machine, string Os, string App);

/// <summary>Who an account says it is.</summary>
public sealed record AccountLabel(string? Name, string? Email);

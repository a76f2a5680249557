/*
 * Positional records holding data only (settings, link and error replies, a state snapshot, a
 * request and its answer), with value equality and no behavior of their own.
 */
using System.Collections.Generic;

namespace ConnectionAnalyzer;

public sealed record LinkAnswer(string DeviceId, string Token, AccountLabel Account);

public sealed record ErrorAnswer(string ErrorMessage);

public sealed record Settings(string Server, string? Token, string? DeviceId, string? Account);

/// <summary>
/// Equality compares Targets and Outages by list reference, not by contents, and both lists stay
/// mutable.
/// </summary>
public sealed record State(
    bool Running, string? Account, string Server, string? Problem,
    Round? Latest, List<Summary> Targets, List<Outage> Outages, TestNow? Test);

/// <summary>
/// Code defaults to null, so a request can leave it out.
/// </summary>
public sealed record Ask(string Op, string? Code = null);

public sealed record Answer(State? State, string? Message);

public sealed record LanPhase(bool Down, bool Up, long Bytes, int Seconds, int Mbps);

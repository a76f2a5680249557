/*
 * Pairs a LanTask list with a list of long values named Cancel.
 */
using System.Collections.Generic;

namespace ConnectionAnalyzer;

/// <summary>
/// Stores both list references as given, without copying or null checks.
/// </summary>
public sealed record TaskAnswer(List<LanTask> Tasks, List<long> Cancel);

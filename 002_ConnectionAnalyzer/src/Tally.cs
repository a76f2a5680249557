namespace ConnectionAnalyzer;

/// <summary>
/// Record equality compares Delays by reference, not by its contents.
/// </summary>
public record Tally( int Sent, List<double> Delays );

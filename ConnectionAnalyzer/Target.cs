namespace ConnectionAnalyzer;

/// <summary>The ping targets, by the names a round keys its delays with.</summary>
public static class Target
{
    /// <summary>Every target in column order: the router, the two public resolvers, then the site.</summary>
    public static readonly string[] All = ["gateway", "cloudflare", "google", "server"];
}

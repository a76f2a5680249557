/*
 * Drives OutageDetector with rounds built from four target delays, checking which outage each Add
 * confirms or ends and what Close returns. A cause is confirmed only on the third round in a row
 * that shows it, and its start is the first of those rounds. An outage ends at the first round
 * with another cause, and that round begins the new cause's own count.
 */
using ConnectionAnalyzer;

namespace ConnectionAnalyzer.Tests;

public class OutageDetectorTests
{
    /// <summary>
    /// A marker for the table only: Round turns it into a null delay, so it never reaches the
    /// detector as a real delay.
    /// </summary>
    private const double Lost = -1;

    /// <summary>A round at the given second; Lost marks a lost ping, NaN leaves the target out.</summary>
    private static Round Round(int second, double gateway, double cloudflare, double google, double server)
    {
        var delays = new Dictionary<string, double?>();
        foreach (var (target, ms) in new[] { ("gateway", gateway), ("cloudflare", cloudflare), ("google", google), ("server", server) })
            if (!double.IsNaN(ms))
                delays[target] = ms == Lost ? null : ms;
        // Seconds become the round time, so second 1 shows up as 1000 ms in the expected outages.
        return new Round(DateTimeOffset.FromUnixTimeSeconds(second), delays);
    }

    private static Round Internet(int second) => Round(second, 1, Lost, Lost, 20);

    private static Round Router(int second) => Round(second, Lost, Lost, Lost, Lost);

    private static Round Fine(int second) => Round(second, 1, 10, 10, 20);

    /// <summary>
    /// All lost blames the router, and so does nothing here with the gateway missing: that case
    /// blames the internet. Gateway up with both public targets lost blames the internet. The
    /// server lost while a public target answers blames the server. One public target lost alone,
    /// or all fine, confirms nothing.
    /// </summary>
    [Theory]
    [InlineData(Lost, Lost, Lost, Lost, "router")]
    [InlineData(double.NaN, Lost, Lost, Lost, "internet")]
    [InlineData(1, Lost, Lost, 20, "internet")]
    [InlineData(1, 10, 10, Lost, "server")]
    [InlineData(1, Lost, 10, Lost, "server")]
    [InlineData(1, Lost, 10, 20, null)]
    [InlineData(double.NaN, 10, 10, 20, null)]
    public void ThreeRoundsWithTheSameCauseConfirmIt(double gateway, double cloudflare, double google, double server, string? cause)
    {
        var detector = new OutageDetector();
        Assert.Empty(detector.Add(Round(1, gateway, cloudflare, google, server)));
        Assert.Empty(detector.Add(Round(2, gateway, cloudflare, google, server)));
        var confirmed = detector.Add(Round(3, gateway, cloudflare, google, server));
        Assert.Equal(cause is null ? [] : [new Outage(cause, 1000, null)], confirmed);
    }

    [Fact]
    public void AnOutageEndsAtTheFirstRoundWithoutItsCauseWhichStartsItsOwnCount()
    {
        var detector = new OutageDetector();
        foreach (var second in new[] { 1, 2, 3, 4 })
            detector.Add(Internet(second));

        // The router round at second 5 ends the internet outage at 5000 and is the first of its
        // own streak, so the router outage is confirmed at second 7 with start 5000.
        Assert.Equal([new Outage("internet", 1000, 5000)], detector.Add(Router(5)));
        Assert.Empty(detector.Add(Router(6)));
        Assert.Equal([new Outage("router", 5000, null)], detector.Add(Router(7)));
        Assert.Equal([new Outage("router", 5000, 8000)], detector.Add(Fine(8)));
        Assert.Empty(detector.Add(Fine(9)));
    }

    [Fact]
    public void CloseEndsTheOpenOutageAndForgetsAnUnconfirmedStreak()
    {
        var detector = new OutageDetector();
        Assert.Null(detector.Close(1));
        foreach (var second in new[] { 1, 2, 3 })
            detector.Add(Internet(second));
        // Close ends the confirmed outage at the time given; a second Close has nothing left to
        // end.
        Assert.Equal(new Outage("internet", 1000, 3500), detector.Close(3500));
        Assert.Null(detector.Close(4000));

        detector.Add(Internet(5));
        detector.Add(Internet(6));
        // Close also drops the two unconfirmed internet rounds, so rounds 7 and 8 count from one
        // again and confirm nothing.
        Assert.Null(detector.Close(6500));
        Assert.Empty(detector.Add(Internet(7)));
        Assert.Empty(detector.Add(Internet(8)));
    }
}

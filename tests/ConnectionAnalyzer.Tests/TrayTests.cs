using System.Text;
using ConnectionAnalyzer;
using ConnectionAnalyzer.Tray;

namespace ConnectionAnalyzer.Tests;

public class EngineTests
{
    /// <summary>
    /// Up to 100 tries 100 ms apart, about ten seconds. It returns the last state whether or not
    /// the condition held, so the caller's assertions report a timeout.
    /// </summary>
    private static async Task<State> UntilAsync(Engine engine, Func<State, bool> done)
    {
        for (var tries = 0; tries < 100 && !done(engine.State()); tries++)
            await Task.Delay(100);
        return engine.State();
    }

    [Fact]
    public async Task EngineMeasuresLinksAndStopsAsTheTrayAsksIt()
    {
        using var site = new Running("--code", "1234=Home");
        var store = Running.NewStore();
        using var held = store.TryLock();
        using var website = new Website(store, "test");
        var engine = new Engine(store, website, site.Address);

        await engine.MeasureAsync(true);
        var state = await UntilAsync(engine, state => state.Latest is not null);
        Assert.True(state.Running);
        Assert.Null(state.Account);
        // Before linking there is no account, and cloudflare, pinged at an address with no route,
        // shows every sent ping lost.
        Assert.Contains(state.Targets, target => target.Target == "cloudflare" && target.Lost == target.Sent);

        // Engine returns the site's answer as text, and the code can be used once, so reusing it
        // gives the site's refusal.
        Assert.Equal("Added to Home.", await engine.LinkAsync("1234"));
        state = await UntilAsync(engine, state => state.Latest is not null);
        // Linking records the account name and the site's address, and measuring keeps running.
        Assert.Equal(("Home", site.Address, true), (state.Account, state.Server, state.Running));
        Assert.Equal("That code is not valid.", await engine.LinkAsync("1234"));

        // Turning measuring off shows both in the state read back and in the status line.
        await engine.MeasureAsync(false);
        Assert.False((await engine.ReadAsync())!.Running);
        Assert.Equal("Not measuring", Words.Status(engine.State()).Line);
    }
}

[Collection("listener port")]
public class StopTestTests
{
    [Fact]
    public async Task StopTestEndsTheTestRunningNowAndTellsTheSite()
    {
        using var site = new Running("--code", "1=One", "--code", "2=Two", "--lan", "60");
        var engines = new List<Engine>();
        var websites = new List<Website>();
        foreach (var code in new[] { "1", "2" })
        {
            var (store, website) = await site.LinkedAsync(code);
            websites.Add(website);
            engines.Add(new Engine(store, website));
            await engines[^1].MeasureAsync(true);
        }

        Engine? testing = null;
        // The loop step awaits 100 ms after each miss, so it waits up to 30 seconds for either
        // engine to report a running test.
        for (var tries = 0; tries < 300 && testing is null; tries++, await Task.Delay(100))
            testing = engines.FirstOrDefault(engine => engine.State().Test is not null);
        Assert.NotNull(testing);

        await testing.StopTestAsync();
        // The engine clears its test at once; the site's record of the stop arrives later.
        Assert.Null(testing.State().Test);
        // Waits up to 15 seconds for the site to log the test as done and stopped before the
        // engines are closed.
        for (var tries = 0; tries < 150 && !site.Log.Contains("done=True error= stop=True"); tries++)
            await Task.Delay(100);
        foreach (var engine in engines)
            await engine.CloseAsync();
        // Websites are disposed only after every engine is closed.
        websites.ForEach(website => website.Dispose());

        Assert.Contains("done=True error= stop=True", site.Log);
    }
}

public class WordsTests
{
    /// <summary>
    /// A running State with the given latest round and outages; its other fields are null or empty.
    /// </summary>
    private static State Measuring(Round? latest, params Outage[] outages) => new(true, null, "", null, latest, [], [.. outages], null);

    [Fact]
    public void StatusPutsNoServiceThenNotMeasuringThenAnOpenOutageThenStarting()
    {
        var round = new Round(DateTimeOffset.UnixEpoch, new Dictionary<string, double?>());
        var open = new Outage("internet", 0, null);
        // Status checks in order: no state, not running, an open outage, no round yet, then OK;
        // each case holds just enough to reach its branch.
        Assert.Equal((Health.Stopped, "The background service is not running"), Words.Status(null));
        Assert.Equal((Health.Stopped, "Not measuring"), Words.Status(Measuring(round, open) with { Running = false }));
        // The ended router outage is passed over, and the open internet outage gives "down since"
        // with its start time.
        Assert.Equal((Health.Problem, $"Internet down since {Words.Time(0)}"), Words.Status(Measuring(null, new Outage("router", 0, 5), open)));
        Assert.Equal((Health.Waiting, "Starting…"), Words.Status(Measuring(null, new Outage("router", 0, 5))));
        Assert.Equal((Health.Ok, "Connection OK"), Words.Status(Measuring(round)));
    }

    [Theory]
    [InlineData("router", "Router not answering")]
    [InlineData("internet", "Internet down")]
    [InlineData("server", "Cannot reach priviren.com")]
    [InlineData("asleep", "Computer asleep")]
    [InlineData("else", "Problem")]
    public void CauseSaysWhatWasDown(string cause, string words) => Assert.Equal(words, Words.Cause(cause));

    [Fact]
    public void LengthIsInSecondsUnderNinetyThenInMinutes()
    {
        // Under 90 seconds a length is whole seconds; from 90 seconds on it is minutes, so 90
        // seconds (1.5 minutes) shows as 2.
        Assert.Equal("45 seconds", Words.Length(new Outage("server", 1_000, 46_000)));
        Assert.Equal("89 seconds", Words.Length(new Outage("server", 0, 89_000)));
        Assert.Equal("2 minutes", Words.Length(new Outage("server", 0, 90_000)));
        Assert.Equal("10 minutes", Words.Length(new Outage("server", 0, 600_000)));
        Assert.Equal("still going", Words.Length(new Outage("server", 0, null)));
    }
}

public class PipeHostTests
{
    /// <summary>
    /// Reads one line from an in-memory stream under a byte limit, with no cancellation.
    /// </summary>
    private static Task<string?> Line(string sent, int most) => PipeHost.LineAsync(new MemoryStream(Encoding.UTF8.GetBytes(sent)), most, default);

    [Fact]
    public async Task ALineMustEndWithinTheLimit()
    {
        // The limit includes the newline: 511 characters plus a newline fit in 512, 512 do not,
        // and text with no newline gives null.
        Assert.Equal("{\"op\":\"state\"}", await Line("{\"op\":\"state\"}\nmore", 512));
        Assert.Equal(new string('a', 511), await Line(new string('a', 511) + "\n", 512));
        Assert.Null(await Line(new string('a', 512) + "\n", 512));
        Assert.Null(await Line("no newline", 512));
    }
}

using System.Text.Json;
using ConnectionAnalyzer;

namespace ConnectionAnalyzer.Tray;

/// <summary>
/// Measuring in this process: used by the tray program when no service is installed, and by the
/// service itself.
/// </summary>
public sealed class Engine : ISource
{
    private readonly Store _store;
    private readonly Website _website;
    private readonly string? _server;

    /// <summary>
    /// Only the first 50 outages from Recent are put in each State.
    /// </summary>
    private const int MostOutages = 50;

    // Lets one start or stop finish before the next one begins.
    private readonly SemaphoreSlim _changing = new(1);

    private readonly Recent _recent = new();
    private CancellationTokenSource? _stop;
    private Task _running = Task.CompletedTask;
    private string? _problem;
    private LanAgent? _tests;

    public Engine(Store store, Website website, string? server = null)
    {
        _store = store;
        _website = website;
        _server = server;
    }

    public bool IsService => false;
    /// <summary>
    /// If the monitor's task ends by itself, _stop stays set but Running turns false, so the next
    /// Start begins afresh.
    /// </summary>
    public bool Running => _stop is not null && !_running.IsCompleted;

    public State State()
    {
        var settings = _store.Load();
        // A stored token without an account name still counts as linked. No token means no
        // account, which the service relies on before it links.
        return new State(Running, settings.Token is null ? null : settings.Account ?? "your account",
            _server ?? settings.Server, _problem, _recent.Latest(), _recent.Targets(),
            _recent.Outages().Take(MostOutages).ToList(), Running ? _tests?.Now : null);
    }

    public Task<State?> ReadAsync() => Task.FromResult<State?>(State());

    public async Task<string> LinkAsync(string code)
    {
        try
        {
            var who = await _website.LinkAsync(_server ?? _store.Load().Server, code);

            // Restarted, so that the measuring goes on for the newly linked account.
            if (Running)
            {
                // Not deadlocked: LinkAsync itself does not hold _changing.
                await MeasureAsync(false);
                await MeasureAsync(true);
            }
            return $"Added to {who}.";
        }
        catch (Exception e) when (e is WebsiteException or UriFormatException or IOException)
        {
            return e.Message;
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        {
            return "Could not reach the website. Check the connection and try again.";
        }
    }

    // Waits for the measuring to be entirely off or entirely on, so that off(); on(); never stops
    // the second one while it is still starting.
    public async Task MeasureAsync(bool on)
    {
        await _changing.WaitAsync();
        try
        {
            if (on)
            {
                Start();
                return;
            }
            await StopAsync();
        }
        finally { _changing.Release(); }
    }

    public Task StopTestAsync()
    {
        _tests?.StopTests();
        return Task.CompletedTask;
    }

    public Task CloseAsync() => MeasureAsync(false);

    private void Start()
    {
        if (Running) return;
        // Clears the fault from the previous run, so the window shows only faults of this one.
        _problem = null;

        // A fault that ends the measuring is shown in the window instead of ending the program.
        var monitor = new Monitor(_store, _website, raw: false);
        _tests = monitor.Tests;

        monitor.Probed += _recent.Add;
        monitor.OutageChanged += _recent.Add;
        monitor.Problem += message => _problem = message;

        // The task keeps its own reference, so clearing _stop in StopAsync does not change the
        // token it watches.
        var stop = _stop = new CancellationTokenSource();

        _running = Task.Run(async () =>
        {
            try { await monitor.RunAsync(stop.Token); }
            catch (Exception e) { _problem = $"Measuring stopped: {e.Message}"; }
        });
    }

    private async Task StopAsync()
    {
        if (_stop is null) return;
        var stop = _stop;
        // Cleared before waiting, so Running reads false at once and a second stop returns early.
        _stop = null;
        await stop.CancelAsync();
        // Never throws, because the task catches every exception.
        await _running;
        // Disposed only after the task has ended, so the token is not disposed while the monitor
        // still uses it.
        stop.Dispose();
    }
}

using System.Security.Principal;
using System.ServiceProcess;
using Store = ConnectionAnalyzer.Store;
using Website = ConnectionAnalyzer.Website;

namespace ConnectionAnalyzer.Tray;

/// <summary>
/// The measuring as a Windows service, so that it runs without anyone being logged on. The tray
/// program asks it for its readings over a named pipe.
/// </summary>
public sealed class Service : ServiceBase
{
    public const string Name = "PriviRenConnectionAnalyzer";

    public const string Pipe = "PriviRen-ConnectionAnalyzer";

    private readonly string? _data;
    private readonly string? _server;
    private readonly CancellationTokenSource _stop = new();

    public Service(string? data, string? server)
    {
        ServiceName = Name;
        // Without this, OnShutdown is not called when Windows shuts down.
        CanShutdown = true;
        _data = data;
        _server = server;
    }

    private Website? _website;
    private Engine? _engine;
    private Task _talking = Task.CompletedTask;
    private FileStream? _held;

    public static string DataFolder() => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        "PriviRen", "ConnectionAnalyzer");

    /// <summary>Whether the service is installed.</summary>
    public static bool Installed() =>
        ServiceController.GetServices().Any(service => service.ServiceName == Name);

    /// <summary>The account the service runs as: its per-service identity.</summary>
    public static SecurityIdentifier Account() =>
        (SecurityIdentifier)new NTAccount("NT SERVICE", Name).Translate(typeof(SecurityIdentifier));

    protected override void OnStart(string[] args)
    {
        var store = new Store(_data ?? DataFolder());

        // Another one of these already holds the data folder.
        _held = store.TryLock() ??
            throw new IOException("It is already running.");

        _website = new Website(store, typeof(Service).Assembly.GetName().Version?.ToString(3) ?? "0");
        _engine = new Engine(store, _website, _server);

        // Blocks OnStart, so the first ask already finds the measuring running.
        _engine.MeasureAsync(true).Wait();       // Before the requests are answered.
        _talking = Task.Run(TalkAsync);
    }

    private async Task TalkAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            // Returns normally only when stopping; otherwise the loop creates the pipe again.
            try { await PipeHost.RunAsync(_engine!, Pipe, _stop.Token); }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                // Another process holds the pipe's name, or the pipe could not be secured. Say
                // so and try again in a minute; the measuring carries on meanwhile.
                try { EventLog.WriteEntry($"The icon cannot connect: {e.Message}"); }
                catch (Exception)
                { }

                // ContinueWith swallows the cancellation, so stopping during the wait ends the
                // loop instead of throwing.
                await Task.Delay(TimeSpan.FromMinutes(1), _stop.Token).ContinueWith(_ => { });
            }
        }
    }

    protected override void OnStop() => Finish();
    protected override void OnShutdown() => Finish();

    private void Finish()
    {
        // The pipe is stopped first so that no ask can start the measuring again while it closes.
        // The waits are bounded so that stopping cannot hang.
        _stop.Cancel();
        _talking.Wait(TimeSpan.FromSeconds(3));
        _engine?.CloseAsync().Wait(TimeSpan.FromSeconds(10));
        _website?.Dispose();
        // The data folder is released last, once nothing here writes to it.
        _held?.Dispose();
    }
}

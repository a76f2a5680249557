namespace ConnectionAnalyzer;

/// <summary>
/// The whole loop the agent runs while linked: one round a second, the per-minute
/// summariser, the outage detector, the periodic upload, and the LAN tests
/// running alongside.
/// </summary>
public sealed class Monitor
{
    /// <summary>Every pass of the clock.</summary>
    private static readonly TimeSpan Every = TimeSpan.FromSeconds(1);

    /// <summary>
    /// The summaries upload at most once every five minutes.
    /// </summary>
    private static readonly TimeSpan UploadEvery = TimeSpan.FromMinutes(5);

    /// <summary>
    /// A gap longer than this between two rounds means the machine went to
    /// sleep, so the stretch is recorded as asleep.
    /// </summary>
    private static readonly TimeSpan Asleep = TimeSpan.FromSeconds(30);

    private readonly Store store;
    private readonly Website website;
    private readonly bool raw;

    public Monitor(Store store, Website website, bool raw)
    {
        this.store = store;
        this.website = website;
        this.raw = raw;
        Tests = new LanAgent(website);
    }

    /// <summary>The LAN tests run alongside the loop.</summary>
    public LanAgent Tests { get; }

    /// <summary>Fired after every probe with this round's result.</summary>
    public event Action<Round>? Probed;

    /// <summary>Fired with every outage as it is recorded, closed or still open.</summary>
    public event Action<Outage>? OutageChanged;

    /// <summary>Fired with a message when an upload fails or the server reports a problem.</summary>
    public event Action<string>? Problem;

    public async Task RunAsync(CancellationToken stop)
    {
        var pinger = new Pinger(new Uri(store.Load().Server).Host);

        var summariser = new Summariser();
        var slot = store.LoadSlot();
        // A saved slot is resumed. One from an earlier period is closed by the first round, which
        // stores its summaries.
        if (slot is not null)
            summariser.Resume(slot);

        var outages = new OutageDetector();
        var uploading = Task.CompletedTask;
        var uploadAt = DateTime.UtcNow;
        DateTimeOffset? lastRound = null;

        using var clock = new PeriodicTimer(Every);
        var jobs = Tests.RunAsync(stop);
        try
        {
            try
            {
                do
                {
                    // The do-while takes the first round at once instead of waiting a full tick.
                    var round = await pinger.RoundAsync(stop);

                    // A gap this long between rounds is the machine having slept.
                    if (lastRound is { } last && round.At - last > Asleep)
                    {
                        var gone = last.ToUnixTimeMilliseconds();
                        // Any open outage is closed at the last round first, so it ends where the
                        // asleep stretch begins and the two never overlap.
                        if (outages.Close(gone) is { } closed) Record(closed);
                        Record(new Outage("asleep", gone, round.At.ToUnixTimeMilliseconds()));
                    }
                    lastRound = round.At;

                    if (raw) store.Raw(round);
                    store.Add(summariser.Add(round));
                    foreach (var outage in outages.Add(round)) Record(outage);

                    Probed?.Invoke(round);
                    // The first upload comes on the first round because uploadAt starts at now. A
                    // new upload starts only once the previous one has finished, so uploads never
                    // overlap.
                    if (DateTime.UtcNow >= uploadAt && uploading.IsCompleted)
                    {
                        // The next time is set when an upload starts, not when it ends, so a slow
                        // upload does not push the schedule back.
                        uploadAt = DateTime.UtcNow + UploadEvery;
                        uploading = UploadAsync(stop);
                    }
                }
                while (await clock.WaitForNextTickAsync(stop));
            }
            catch (OperationCanceledException) when (stop.IsCancellationRequested) { }
        }
        finally
        {
            // When stopping, the LAN tests are awaited before the loop ends.
            if (stop.IsCancellationRequested) await jobs;

            // What has not been uploaded is kept, not lost: a minute still open rides
            // in the slot file, and the outage still open is closed at where the
            // clock got to.
            var (minutes, open) = summariser.Pause();
            store.Add(minutes);
            store.SaveSlot(open);
            if (outages.Close(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) is { } finishing) Record(finishing);
        }
    }

    private void Record(Outage outage)
    {
        // The outage is stored before listeners hear of it.
        store.Add([outage]);
        OutageChanged?.Invoke(outage);
    }

    private async Task UploadAsync(CancellationToken stop)
    {
        try
        {
            if (await website.UploadAsync(stop) is { } message) Problem?.Invoke(message);
        }
        // A failed upload is retried on the next upload pass — it never stops anything.
        catch (Exception error) when (error is IOException or WebsiteException or UriFormatException) { Problem?.Invoke(error.Message); }
        catch (OperationCanceledException) { }
    }
}

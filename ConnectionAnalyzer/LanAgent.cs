namespace ConnectionAnalyzer;

using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

/// <summary>
/// The LAN tests the website guides between two computers: every few seconds it tells the site how the tests here
/// are going, and starts or ends the ones the site answers with.
/// </summary>
public sealed class LanAgent(Website website)
{
    /// <summary>The port this computer listens on for the other computer of a test.</summary>
    public const int Port = 47123;

    private static readonly TimeSpan Every = TimeSpan.FromSeconds(5);

    private readonly Lock @lock = new();

    private readonly Dictionary<long, Test> tests = [];

    private readonly Stopwatch clock = Stopwatch.StartNew();

    private LanListener? listener;

    /// <summary>The test running now, with this computer's Mbps in and out in each pass since it began; null when none runs.</summary>
    public TestNow? Now
    {
        get
        {
            using var held = this.@lock.EnterScope();
            var test = this.tests.Values.FirstOrDefault(test => !test.Done && this.Begun(test));
            return test is null ? null : new TestNow(test.Task.Id, test.Task.With, [.. test.In], [.. test.Out]);
        }
    }

    /// <summary>Polls the site until stopped; every test here ends before it returns.</summary>
    public async Task RunAsync(CancellationToken stop)
    {
        using var every = new PeriodicTimer(Every);
        try
        {
            do
            {
                await this.PassAsync(stop);
            }
            while (await every.WaitForNextTickAsync(stop));
        }
        catch (OperationCanceledException) when (stop.IsCancellationRequested)
        {
        }
        finally
        {
            Task[] sending;
            using (this.@lock.EnterScope())
            {
                foreach (var test in this.tests.Values)
                {
                    this.End(test, stopped: false);
                }

                sending = this.tests.Values.Select(test => test.Sending).ToArray();
                this.listener?.Dispose();
                this.listener = null;
            }

            await Task.WhenAll(sending);
        }
    }

    /// <summary>Ends every test running here; each tells the site it was stopped.</summary>
    public void StopTests()
    {
        using var held = this.@lock.EnterScope();
        foreach (var test in this.tests.Values.Where(test => !test.Done))
        {
            this.End(test, stopped: true);
        }
    }

    private async Task PassAsync(CancellationToken stop)
    {
        List<TaskNews> news;
        using (this.@lock.EnterScope())
        {
            this.Measure();
            news = this.tests.Values.Select(test =>
            {
                test.Told = test.Samples.Count;
                return new TaskNews(test.Task.Id, [.. test.Samples], test.Done, test.Error, test.Stop);
            }).ToList();
        }

        var answer = await website.TaskAsync(new TaskPoll(Addresses(), Port, news), stop);
        if (answer is null)
        {
            // The same news goes again next time.
            return;
        }

        using var held = this.@lock.EnterScope();
        foreach (var told in news)
        {
            var test = this.tests[told.Id];
            test.Samples.RemoveRange(0, test.Told);
            if (told.Done)
            {
                this.tests.Remove(told.Id);
            }
        }

        foreach (var id in answer.Cancel ?? [])
        {
            if (this.tests.TryGetValue(id, out var test) && !test.Done)
            {
                this.End(test, stopped: false);
            }
        }

        foreach (var task in answer.Tasks ?? [])
        {
            if (!this.tests.ContainsKey(task.Id))
            {
                this.Start(task, stop);
            }
        }
    }

    private void Start(LanTask task, CancellationToken stop)
    {
        var test = this.tests[task.Id] = new Test(task);
        try
        {
            var key = Convert.FromBase64String(task.Key);
            if (task.Role == "listen")
            {
                (this.listener ??= new LanListener(Port)).Add(task.Id, key);
                return;
            }

            test.Ending = CancellationTokenSource.CreateLinkedTokenSource(stop);
            test.Mark = (this.clock.Elapsed, Interlocked.Read(ref Traffic.In), Interlocked.Read(ref Traffic.Out));
            var ending = test.Ending.Token;
            test.Sending = Task.Run(async () =>
            {
                string? error = null;
                try
                {
                    await LanSender.RunAsync(task.Addresses, task.Port ?? Port, key, task.Phases, sample =>
                    {
                        using var held = this.@lock.EnterScope();
                        test.Samples.Add(sample);
                    }, ending);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception failed)
                {
                    error = failed.Message;
                }

                using var held = this.@lock.EnterScope();
                (test.Done, test.Error) = (true, test.Error ?? error);
            });
        }
        catch (Exception failed) when (failed is FormatException or SocketException)
        {
            (test.Done, test.Error) = (true, failed.Message);
        }
    }

    /// <summary>Ends one test: the listener forgets its key, or the sender is cancelled.</summary>
    private void End(Test test, bool stopped)
    {
        test.Stop |= stopped;
        test.Done = true;
        test.Ending?.Cancel();
        if (test.Task.Role == "listen" && this.listener is not null)
        {
            this.listener.Remove(test.Task.Id);
            // The listener stays up only while a listen test is left.
            if (this.listener.Empty)
            {
                this.listener.Dispose();
                this.listener = null;
            }
        }
    }

    /// <summary>A listen test begins when the other computer is first heard; a send test at once.</summary>
    private bool Begun(Test test) => test.Task.Role != "listen" || this.listener?.Heard(test.Task.Id) == true;

    /// <summary>Adds this pass's Mbps in and out to each test running, from the traffic totals.</summary>
    private void Measure()
    {
        var (at, received, sent) = (this.clock.Elapsed, Interlocked.Read(ref Traffic.In), Interlocked.Read(ref Traffic.Out));
        foreach (var test in this.tests.Values.Where(test => !test.Done && this.Begun(test)))
        {
            if (test.Mark is { } mark && at > mark.At)
            {
                var seconds = (at - mark.At).TotalSeconds;
                test.In.Add(Math.Round((received - mark.In) * 8 / 1_000_000.0 / seconds, 1));
                test.Out.Add(Math.Round((sent - mark.Out) * 8 / 1_000_000.0 / seconds, 1));
            }

            test.Mark = (at, received, sent);
        }
    }

    /// <summary>This computer's IPv4 addresses on its own network, loopback last.</summary>
    private static List<string> Addresses()
        => NetworkInterface.GetAllNetworkInterfaces()
            .Where(card => card.OperationalStatus == OperationalStatus.Up)
            .SelectMany(card => card.GetIPProperties().UnicastAddresses)
            .Select(unicast => unicast.Address)
            .Where(address => address.AddressFamily == AddressFamily.InterNetwork && Lan.IsLocal(address))
            .OrderBy(IPAddress.IsLoopback)
            .Select(address => address.ToString())
            .ToList();

    private sealed class Test(LanTask task)
    {
        public LanTask Task { get; } = task;

        /// <summary>Gathered since the last poll the site answered.</summary>
        public List<LanSample> Samples { get; } = [];

        /// <summary>How many of the samples the poll now under way carries.</summary>
        public int Told { get; set; }

        public bool Done { get; set; }

        public string? Error { get; set; }

        public bool Stop { get; set; }

        public CancellationTokenSource? Ending { get; set; }

        public Task Sending { get; set; } = System.Threading.Tasks.Task.CompletedTask;

        public (TimeSpan At, long In, long Out)? Mark { get; set; }

        public List<double> In { get; } = [];

        public List<double> Out { get; } = [];
    }
}

// Measures for a number of seconds with the library, as the tray's Engine does, printing each round, outage and
// problem. Arguments: --data FOLDER, --server URL, --code CODE (links first), --seconds N, --raw (the raw CSV).
using ConnectionAnalyzer;
using Monitor = ConnectionAnalyzer.Monitor;

string? Arg(string name) => Array.IndexOf(args, name) is var at && at >= 0 && at + 1 < args.Length ? args[at + 1] : null;
string Time(long at) => DateTimeOffset.FromUnixTimeMilliseconds(at).LocalDateTime.ToString("T");

var store = new Store(Arg("--data") ?? Store.DefaultFolder());
using var held = store.TryLock();
if (held is null)
{
    Console.WriteLine("Another run holds this data folder.");
    return 1;
}

using var website = new Website(store, "example");
if (Arg("--code") is { } code)
{
    try
    {
        Console.WriteLine($"Linked to {await website.LinkAsync(Arg("--server") ?? store.Load().Server, code)}.");
    }
    catch (WebsiteException refused)
    {
        Console.WriteLine(refused.Message);
        return 1;
    }
}

var monitor = new Monitor(store, website, args.Contains("--raw"));
monitor.Probed += round => Console.WriteLine($"{round.At.LocalDateTime:T} "
    + string.Join(", ", round.Delays.Select(pair => $"{pair.Key} {(pair.Value is { } ms ? $"{ms:0.##} ms" : "lost")}")));
monitor.OutageChanged += outage => Console.WriteLine(
    $"outage: {outage.Cause} from {Time(outage.Started)} to {(outage.Ended is { } ended ? Time(ended) : "now")}");
monitor.Problem += message => Console.WriteLine($"problem: {message}");

using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(int.Parse(Arg("--seconds") ?? "10")));
await monitor.RunAsync(stop.Token);
return 0;

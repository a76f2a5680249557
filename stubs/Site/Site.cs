// A stand-in for the account website (Store.DefaultServer), which can't be had here. It answers what Website.cs
// asks under /probe/v1/ on the address it is given, keeps its devices in memory and prints what they send:
//   dotnet run --project stubs/Site -- http://127.0.0.1:5080/ [--code CODE=NAME]... [--lan SECONDS]
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using ConnectionAnalyzer;

using var site = new Site(args, Console.Out);
await site.RunAsync();

/// <summary>The website's stand-in: linking by code, uploads, unlinking, and one LAN test between two devices.</summary>
public sealed class Site : IDisposable
{
    private readonly HttpListener http = new();
    private readonly TextWriter log;
    private readonly Dictionary<string, string> codes = [];
    private readonly Dictionary<string, (string Id, string Machine)> devices = [];
    private readonly int? lanSeconds;
    private readonly List<string> polled = [];
    private readonly Dictionary<string, TaskPoll> polls = [];
    private Test? lan;

    /// <param name="args">The address, then any number of --code CODE=NAME (each usable once) and --lan SECONDS.</param>
    public Site(string[] args, TextWriter log)
    {
        this.log = log;
        for (var at = 1; at + 1 < args.Length; at += 2)
        {
            if (args[at] == "--code" && args[at + 1].Split('=', 2) is [var code, var name])
                this.codes[code] = name;
            else if (args[at] == "--lan")
                this.lanSeconds = int.Parse(args[at + 1]);
        }

        this.http.Prefixes.Add(args[0]);
        this.http.Start();
    }

    /// <summary>Answers one request at a time until disposed.</summary>
    public async Task RunAsync()
    {
        try
        {
            while (true)
            {
                var context = await this.http.GetContextAsync();
                try
                {
                    await this.AnswerAsync(context.Request, context.Response);
                }
                catch (JsonException)
                {
                    context.Response.StatusCode = 400;
                }

                context.Response.Close();
            }
        }
        catch (Exception ended) when (ended is HttpListenerException or ObjectDisposedException)
        {
        }
    }

    public void Dispose() => this.http.Close();

    private async Task AnswerAsync(HttpListenerRequest request, HttpListenerResponse response)
    {
        var path = request.Url!.AbsolutePath;
        if (path == "/probe/v1/device/link")
        {
            var link = await ReadAsync(request, Json.Default.LinkRequest);
            if (!this.codes.Remove(link.Code, out var name))
            {
                response.StatusCode = 400;
                await WriteAsync(response, new ErrorAnswer("That code is not valid."), Json.Default.ErrorAnswer);
                return;
            }

            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            this.devices[token] = (Guid.NewGuid().ToString(), link.Machine);
            this.log.WriteLine($"linked {this.devices[token].Id} ({link.Machine}, {link.Os}) to {name}");
            await WriteAsync(response, new LinkAnswer(this.devices[token].Id, token, new AccountLabel(name, null)), Json.Default.LinkAnswer);
            return;
        }

        var header = request.Headers["Authorization"] ?? "";
        var known = header.StartsWith("SytaNix ") ? header["SytaNix ".Length..] : "";
        if (!this.devices.TryGetValue(known, out var device))
        {
            response.StatusCode = 401;
            return;
        }

        switch (path)
        {
            case "/probe/v1/device/unlink":
                this.devices.Remove(known);
                this.log.WriteLine($"unlinked {device.Id}");
                response.StatusCode = 204;
                break;
            case "/probe/v1/report":
                var upload = await ReadAsync(request, Json.Default.Upload);
                this.log.WriteLine($"upload from {device.Id}: {upload.Summaries.Count} summaries, {upload.Events.Count} events"
                    + string.Concat(upload.Events.Select(outage => $"; {outage.Cause} {outage.Started}-{outage.Ended}")));
                break;
            case "/probe/v1/task":
                var poll = await ReadAsync(request, Json.Default.TaskPoll);
                foreach (var news in poll.Tasks)
                    this.log.WriteLine($"test {news.Id} from {device.Id}: "
                        + string.Join(" ", news.Samples.Select(sample => $"{sample.Down}/{sample.Up}"))
                        + $" done={news.Done} error={news.Error} stop={news.Stop}");
                await WriteAsync(response, this.Guide(known, poll), Json.Default.TaskAnswer);
                break;
            default:
                response.StatusCode = 404;
                break;
        }
    }

    /// <summary>
    /// Once two devices have polled, one test between them: the first listens, the second sends to it once the
    /// first has its task, and the listener's test is cancelled once the sender is done.
    /// </summary>
    private TaskAnswer Guide(string token, TaskPoll poll)
    {
        this.polls[token] = poll;
        if (this.lanSeconds is { } seconds && this.lan is null && !this.polled.Contains(token) && this.polled.Count < 2)
        {
            this.polled.Add(token);
            if (this.polled.Count == 2)
            {
                this.lan = new Test(Random.Shared.NextInt64(1, long.MaxValue), Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)),
                    [new LanPhase(true, true, 0, seconds, 0)], this.polled[0], this.polled[1]);
                this.log.WriteLine($"test {this.lan.Id}: {this.devices[this.lan.Listener].Id} listens, {this.devices[this.lan.Sender].Id} sends");
            }
        }

        var answer = new TaskAnswer([], []);
        if (this.lan is not { } lan)
            return answer;

        if (token == lan.Listener && !lan.Listening)
        {
            answer.Tasks.Add(new LanTask(lan.Id, "listen", lan.Key, lan.Phases, [], null, true, this.devices[lan.Sender].Machine));
            lan.Listening = true;
        }
        else if (token == lan.Sender && lan.Listening && !lan.Sending)
        {
            var listener = this.polls[lan.Listener];
            answer.Tasks.Add(new LanTask(lan.Id, "send", lan.Key, lan.Phases, listener.Addresses, listener.Port, true, this.devices[lan.Listener].Machine));
            lan.Sending = true;
        }

        lan.Sent |= token == lan.Sender && poll.Tasks.Any(news => news.Id == lan.Id && news.Done);
        if (token == lan.Listener && lan.Sent && !lan.Cancelled)
        {
            answer.Cancel.Add(lan.Id);
            lan.Cancelled = true;
        }

        return answer;
    }

    private static async Task<T> ReadAsync<T>(HttpListenerRequest request, JsonTypeInfo<T> type)
        => await JsonSerializer.DeserializeAsync(request.InputStream, type) ?? throw new JsonException("No body.");

    private static async Task WriteAsync<T>(HttpListenerResponse response, T value, JsonTypeInfo<T> type)
    {
        response.ContentType = "application/json";
        await JsonSerializer.SerializeAsync(response.OutputStream, value, type);
    }

    private sealed record Test(long Id, string Key, List<LanPhase> Phases, string Listener, string Sender)
    {
        public bool Listening { get; set; }

        public bool Sending { get; set; }

        public bool Sent { get; set; }

        public bool Cancelled { get; set; }
    }
}

using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.Json;
using ConnectionAnalyzer;

namespace ConnectionAnalyzer.Tray;

/// <summary>
/// What the tray program asks of the background service: a current reading, linking an account,
/// starting or stopping the measurement, and stopping the tests.
///
/// One line of JSON each way on a named pipe, which only the service's account and the users
/// logged on to this computer may use.
/// </summary>
public sealed class ServiceSource : ISource
{
    private readonly string _name;
    private readonly SecurityIdentifier _owner;

    /// <summary>
    /// A longer answer, or one with no newline within 65536 bytes, reads as no answer.
    /// </summary>
    private const int MostAnswered = 65536;

    public ServiceSource(string name, SecurityIdentifier owner)
    {
        _name = name;
        _owner = owner;
    }

    public bool IsService => true;

    public async Task<State?> ReadAsync() => (await AskAsync(new("state", null), seconds: 3))?.State;

    // Linking may end with the service measuring a newly linked account, so it gets longer.
    public async Task<string> LinkAsync(string code) =>
        (await AskAsync(new("link", code), seconds: 30))?.Message ?? "The background service did not answer.";

    public async Task MeasureAsync(bool on) =>
        await AskAsync(new(on ? "start" : "stop", null), seconds: 15);

    public async Task StopTestAsync() => await AskAsync(new("stoptest", null), seconds: 5);

    // The service measures; closing the window leaves it running.
    public Task CloseAsync() => Task.CompletedTask;

    private async Task<Answer?> AskAsync(Ask ask, int seconds)
    {
        try
        {
            using var patience = new CancellationTokenSource(TimeSpan.FromSeconds(seconds));
            // Identification lets the service learn who is asking but not act as that user.
            using var pipe = new NamedPipeClientStream(".", _name, PipeDirection.InOut,
                PipeOptions.Asynchronous, TokenImpersonationLevel.Identification);

            // Only a pipe owned by the service's account is trusted with the question and its answer.
            await pipe.ConnectAsync(patience.Token);
            // A pipe under this name created by any other account is ignored, and the call reads
            // as no answer.
            if (!_owner.Equals(pipe.GetAccessControl().GetOwner(typeof(SecurityIdentifier))))
                return null;

            await pipe.WriteAsync(PipeHost.Bytes(JsonSerializer.Serialize(ask, Json.Default.Ask)), patience.Token);
            var line = await PipeHost.LineAsync(pipe, MostAnswered, patience.Token);
            // Null when the service closed the pipe or sent no newline within the limit.
            return line is null ? null : JsonSerializer.Deserialize(line, Json.Default.Answer);
        }
        catch (Exception e) when (e is IOException or JsonException or OperationCanceledException or
                                       UnauthorizedAccessException or TimeoutException)
        {
            return null;
        }
    }
}

public static class PipeHost
{
    // An ask is a short line.
    private const int MostAsked = 512;

    // A client that stops reading or writing must not hold the only instance of the pipe.
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(3);

    public static async Task RunAsync(Engine engine, string name, CancellationToken stop)
    {
        // The process's own account, which is the per-service account when run as the service.
        var user = WindowsIdentity.GetCurrent().User!;
        var security = new PipeSecurity();
        security.SetOwner(user);

        // The service's own account has full control; anyone logged on interactively may connect
        // and ask. Everyone else is refused.
        security.AddAccessRule(new PipeAccessRule(user, PipeAccessRights.FullControl,
            AccessControlType.Allow));
        security.AddAccessRule(new PipeAccessRule(
            new SecurityIdentifier(WellKnownSidType.InteractiveSid, null),
            PipeAccessRights.ReadWrite | PipeAccessRights.CreateNewInstance |
            PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes |
            PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes |
            PipeAccessRights.ReadPermissions,
            AccessControlType.Allow));

        // One instance: a second service at the same moment finds the name taken.
        using var pipe = NamedPipeServerStreamAcl.Create(name, PipeDirection.InOut, 1,
            PipeTransmissionMode.Byte, PipeOptions.Asynchronous | PipeOptions.FirstPipeInstance,
            0, 0, security);

        while (!stop.IsCancellationRequested)
        {
            try
            {
                // One client at a time: the next one waits until this exchange ends and the pipe
                // is disconnected.
                await pipe.WaitForConnectionAsync(stop);

                // The writing is bounded as well as the reading.
                using var patience = CancellationTokenSource.CreateLinkedTokenSource(stop);
                // Bounds only the reading of the ask. AnswerAsync is not bounded, since linking
                // may take up to the client's 30 seconds.
                patience.CancelAfter(Patience);

                var line = await LineAsync(pipe, MostAsked, patience.Token);
                if (line is not null)
                {
                    var ask = JsonSerializer.Deserialize<Ask>(line, Json.Default.Ask);
                    if (ask is not null)
                    {
                        var answer = await AnswerAsync(engine, ask);
                        // Restarts the clock, so the write and the wait for close get a fresh 3
                        // seconds after a slow answer.
                        patience.CancelAfter(Patience);
                        await pipe.WriteAsync(Bytes(JsonSerializer.Serialize(answer, Json.Default.Answer)),
                            patience.Token);

                        // Waits for the client to close its end before this one disconnects.
                        await pipe.ReadAtLeastAsync(new byte[1], 1, throwOnEndOfStream: false,
                            cancellationToken: patience.Token);
                    }
                }
            }
            catch (Exception e) when (e is IOException or JsonException or OperationCanceledException)
            { }   // One bad client does not keep the service from the next one.

            // A server pipe must be disconnected before it can wait for the next client.
            // Disconnect on a pipe that is not connected throws, so that case is caught there.
            if (pipe.IsConnected || !stop.IsCancellationRequested)
                Disconnect(pipe);
        }
    }

    private static async Task<Answer> AnswerAsync(Engine engine, Ask ask)
    {
        switch (ask.Op)
        {
            // Codes that are empty or longer than 20 characters, and unknown ops, fall through and
            // get only the current state.
            case "link" when ask.Code is { Length: > 0 and <= 20 }:
                // A link answer carries only the message, with no state.
                return new Answer(null, engine.State().Account is null
                    ? await engine.LinkAsync(ask.Code)
                    : "This computer is already on an account.");
            case "stoptest":
                await engine.StopTestAsync();
                break;
            case "start" or "stop":
                await engine.MeasureAsync(ask.Op == "start");
                break;
        }

        return new Answer(engine.State(), null);
    }

    private static void Disconnect(NamedPipeServerStream pipe)
    {
        try { pipe.Disconnect(); }
        catch (InvalidOperationException) { }
    }

    // A newline ends each message.
    internal static byte[] Bytes(string json) =>
        System.Text.Encoding.UTF8.GetBytes(json + "\n");

    internal static async Task<string?> LineAsync(Stream stream, int most, CancellationToken stop)
    {
        var buffer = new byte[most];
        var have = 0;
        while (have < most)
        {
            var read = await stream.ReadAsync(buffer.AsMemory(have), stop);
            if (read == 0) return null;

            // Searches only the bytes just read. Anything after the newline in the same read is
            // dropped.
            var end = Array.IndexOf(buffer, (byte)'\n', have, read);
            have += read;
            if (end >= 0) return System.Text.Encoding.UTF8.GetString(buffer, 0, end);
        }
        // The line must fit in most - 1 bytes plus its newline. With MostAsked at 512, an ask of
        // 511 bytes is read, and 512 bytes without a newline gives null.
        return null;
    }
}

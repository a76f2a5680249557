namespace ConnectionAnalyzer;

using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

/// <summary>
/// The account conversation with the site: exchanging a pairing code for this computer's login and sending it the
/// results.
/// </summary>
/// <remarks>
/// HTTPS is required except for a site on this computer or its own network.
/// </remarks>
public sealed class Website : IDisposable
{
    /// <summary>
    /// The most items per upload page. A page full of either kind triggers another send.
    /// </summary>
    private const int MostSummaries = 600;

    private const int MostEvents = 100;

    // Pause between batches when the queue held more than one upload page.
    private static readonly TimeSpan BetweenBatches = TimeSpan.FromSeconds(6);

    private readonly Store store;

    private readonly string app;

    private readonly HttpClient http;

    public Website(Store store, string app)
    {
        this.store = store;
        this.app = app;
        // Redirects are not followed, so the login header never goes to another address. A
        // redirect comes back as a failure status.
        this.http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
        {
            Timeout = TimeSpan.FromSeconds(20),
        };
    }

    /// <summary>
    /// Swaps a site pairing code for this computer's login, saves it in <see cref="Store"/> and returns the account's name.
    /// </summary>
    public async Task<string> LinkAsync(string server, string code, CancellationToken stop = default)
    {
        // Anything other than Windows or macOS is reported as linux.
        var request = new LinkRequest(code, Environment.MachineName, OperatingSystem.IsWindows() ? "windows" : OperatingSystem.IsMacOS() ? "macos" : "linux", this.app);

        using var response = await this.http.PostAsJsonAsync(Address(server, "device/link"), request, Json.Default.LinkRequest, stop);
        if (!response.IsSuccessStatusCode)
        {
            throw new WebsiteException(await ReasonAsync(response, stop));
        }

        var answer = await response.Content.ReadFromJsonAsync<LinkAnswer>(Json.Default.LinkAnswer, stop)
            ?? throw new WebsiteException("The website sent an empty answer.");

        // Uses the name, then the email, then a generic phrase.
        var name = answer.Account?.Name ?? answer.Account?.Email ?? "your account";
        // Replaces the whole settings, server address included.
        this.store.Save(new Settings(server, answer.Token, answer.DeviceId, name));

        return name;
    }

    /// <summary>Tells the site this computer is unlinked, then forgets the login here once the site agrees or no longer knows it.</summary>
    public async Task UnlinkAsync(CancellationToken stop = default)
    {
        var current = this.store.Load();
        if (current.Token is null)
        {
            return;
        }

        using var request = Authorised(current, "device/unlink");
        using var response = await this.http.SendAsync(request, stop);
        switch (response.StatusCode)
        {
            case HttpStatusCode.NoContent:
            // 401 means the site no longer knows this login, so forgetting it here agrees with the
            // site.
            case HttpStatusCode.Unauthorized:
                this.store.Save(current with { Token = null, DeviceId = null, Account = null });
                break;
            default:
                throw new WebsiteException(await ReasonAsync(response, stop));
        }
    }

    /// <summary>
    /// Sends the queued summaries and events in as many batches as it takes.
    /// </summary>
    /// <returns>Nothing when it caught up, the site's objection when it stopped, or an explanation when it could not reach it.</returns>
    public async Task<string?> UploadAsync(CancellationToken stop)
    {
        while (true)
        {
            // Reloaded each pass, so an unlink during the pause ends the upload.
            var current = this.store.Load();
            if (current.Token is null)
            {
                return null;
            }

            // Sent later removes exactly these counts from the front. Anything appended meanwhile
            // goes to the back and stays queued.
            var summaries = this.store.Summaries(MostSummaries);
            var events = this.store.Events(MostEvents);
            if (summaries.Count == 0 && events.Count == 0)
            {
                return null;
            }

            var batch = new Upload(Environment.MachineName, this.app, summaries, events);

            // A saved address that fails the checks throws here, outside the try, and reaches the
            // caller.
            using var request = Authorised(current, "report");
            request.Content = JsonContent.Create(batch, Json.Default.Upload);

            try
            {
                using var response = await this.http.SendAsync(request, stop);
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        this.store.Sent(summaries.Count, events.Count);
                        break;
                    case HttpStatusCode.Unauthorized:
                        // The queue is kept, so it can be sent after linking again.
                        this.store.Save(current with { Token = null, DeviceId = null, Account = null });
                        return "This install was removed from the account. Link it again to upload.";
                    case HttpStatusCode.BadRequest:
                        // Refused rows are copied aside and then taken off the queue, so the next
                        // pass moves past them.
                        this.store.SetAside(JsonSerializer.Serialize(batch, Json.Default.Upload));
                        this.store.Sent(summaries.Count, events.Count);
                        return await ReasonAsync(response, stop);
                    default:
                        // Any other answer keeps the batch for the next round.
                        return await ReasonAsync(response, stop);
                }
            }
            catch (HttpRequestException)
            {
                return "Could not reach the website; the results are kept and sent later.";
            }
            catch (TaskCanceledException) when (!stop.IsCancellationRequested)
            {
                // The twenty-second cap on a single request, as distinct from this probe being asked to stop.
                return "Could not reach the website; the results are kept and sent later.";
            }

            // A full page means another page may be waiting, so send again after a pause.
            if (summaries.Count < MostSummaries && events.Count < MostEvents)
            {
                // For example, 1,300 queued summaries go out as 600, 600 and 100, with two pauses
                // in between.
                return null;
            }

            // A stop during the pause throws to the caller.
            await Task.Delay(BetweenBatches, stop);
        }
    }

    /// <summary>
    /// Tells the site about the guided test this computer is running right now and learns whether to start or finish one.
    /// Returns null whenever no task applies, the site cannot be reached, or the answer is unreadable, so the caller
    /// simply goes on without one.
    /// </summary>
    public async Task<TaskAnswer?> TaskAsync(TaskPoll poll, CancellationToken stop)
    {
        var current = this.store.Load();
        if (current.Token is null)
        {
            return null;
        }

        try
        {
            // Built inside the try, because a bad address throws WebsiteException or
            // UriFormatException, and both are turned into null below.
            using var request = Authorised(current, "task");
            request.Content = JsonContent.Create(poll, Json.Default.TaskPoll);

            using var response = await this.http.SendAsync(request, stop);
            // A failure status, or a body of JSON null, gives null.
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<TaskAnswer>(Json.Default.TaskAnswer, stop) : null;
        }
        catch (HttpRequestException)
        {
            return null;
        }
        catch (JsonException)
        {
            return null;
        }
        catch (WebsiteException)
        {
            return null;
        }
        catch (UriFormatException)
        {
            return null;
        }
        catch (TaskCanceledException) when (!stop.IsCancellationRequested)
        {
            return null;
        }
    }

    public void Dispose() => this.http.Dispose();

    /// <summary>Joins a server address to a path under the probe's own version of the API.</summary>
    private static Uri Address(string server, string path)
    {
        var address = new Uri(server.TrimEnd('/') + "/probe/v1/" + path);

        // The pairing code and the login both ride on this request, so plain HTTP is only accepted when the site is
        // this computer itself or an address on its own network.
        var local = address.IsLoopback || (IPAddress.TryParse(address.Host, out var one) && one.GetAddressBytes() is [10, ..] or [192, 168, ..]);

        return address.Scheme == Uri.UriSchemeHttps || local
            ? address
            : throw new WebsiteException("The website address must start with https://");
    }

    /// <summary>Builds a request that carries this computer's login.</summary>
    private static HttpRequestMessage Authorised(Settings settings, string path)
        => new(HttpMethod.Post, Address(settings.Server, path))
        {
            Headers = { Authorization = new AuthenticationHeaderValue("SytaNix", settings.Token) },
        };

    /// <summary>What the site said went wrong, or a plain statement of the answer's number.</summary>
    private static async Task<string> ReasonAsync(HttpResponseMessage response, CancellationToken stop)
    {
        try
        {
            // The error message is read from the JSON body.
            var problem = await response.Content.ReadFromJsonAsync<ErrorAnswer>(Json.Default.ErrorAnswer, stop);
            if (problem?.ErrorMessage is { Length: > 0 } message)
            {
                return message;
            }
        }
        catch (JsonException)
        {
            // A refusal need only be an HTTP status, with nothing said.
        }
        catch (NotSupportedException)
        {
            // Likewise when the answer had no body this program knows how to read.
        }

        // For example, "The website answered 503."
        return $"The website answered {(int)response.StatusCode}.";
    }
}

/// <summary>What stops the site from accepting this program.</summary>
public sealed class WebsiteException(string message) : Exception(message);

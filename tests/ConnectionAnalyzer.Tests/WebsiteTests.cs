using System.Net;
using ConnectionAnalyzer;

namespace ConnectionAnalyzer.Tests;

public class WebsiteTests
{
    private static Summary Row(int at) => new(at, "server", 60, 0, 10, 12, 15, 1);

    [Fact]
    public async Task LinkSavesTheLoginAndABadCodeThrowsTheSitesMessage()
    {
        using var site = new Running("--code", "1234=Home");
        var store = Running.NewStore();
        using var website = new Website(store, "test");

        // LinkAsync returns the account name the site gave for the code.
        Assert.Equal("Home", await website.LinkAsync(site.Address, "1234"));
        var saved = store.Load();
        Assert.Equal((site.Address, "Home"), (saved.Server, saved.Account));
        Assert.NotNull(saved.Token);

        // Each code is good once.
        var refused = await Assert.ThrowsAsync<WebsiteException>(() => website.LinkAsync(site.Address, "1234"));
        Assert.Equal("That code is not valid.", refused.Message);
    }

    [Fact]
    public async Task UploadSendsTheQueuesInPagesAndA401UnlinksKeepingThem()
    {
        using var site = new Running("--code", "1=Home");
        var (store, website) = await site.LinkedAsync("1");
        using var _ = website;
        // 601 rows are sent in two pages: 600 summaries with the one event, then 1 summary and no
        // events.
        store.Add(Enumerable.Range(0, 601).Select(Row));
        store.Add([new Outage("router", 1, 2)]);

        // Null means every page was accepted.
        Assert.Null(await website.UploadAsync(default));
        Assert.Contains("600 summaries, 1 events; router 1-2", site.Log);
        Assert.Contains("1 summaries, 0 events", site.Log);
        Assert.Empty(store.Summaries(10));
        Assert.Empty(store.Events(10));

        store.Add([Row(1)]);
        // The site does not know this token and answers 401. The token is cleared, and the queued
        // row stays for an upload after linking again.
        store.Save(store.Load() with { Token = "forgotten" });
        Assert.Equal("This install was removed from the account. Link it again to upload.", await website.UploadAsync(default));
        Assert.Null(store.Load().Token);
        Assert.Single(store.Summaries(10));
    }

    [Fact]
    public async Task UnlinkForgetsTheLoginHereAndAtTheSite()
    {
        using var site = new Running("--code", "1=Home");
        var (store, website) = await site.LinkedAsync("1");
        using var _ = website;
        var login = store.Load();

        await website.UnlinkAsync();

        // Unlinking keeps the server address but clears the token and account.
        Assert.Equal((site.Address, (string?)null, (string?)null), (store.Load().Server, store.Load().Token, store.Load().Account));
        // Restoring the old login shows the site forgot it too: the upload fails and the token is
        // cleared again.
        store.Save(login);
        store.Add([Row(1)]);
        Assert.NotNull(await website.UploadAsync(default));
        Assert.Null(store.Load().Token);
    }

    [Fact]
    public async Task A400SetsTheBatchAsideAndTellsWhy()
    {
        // A site that refuses every batch.
        var address = Running.FreeAddress();
        using var refusing = new HttpListener { Prefixes = { address } };
        refusing.Start();
        // Answers exactly one request with 400 and an errorMessage body, then ends.
        var answering = Task.Run(async () =>
        {
            var context = await refusing.GetContextAsync();
            context.Response.StatusCode = 400;
            await context.Response.OutputStream.WriteAsync("{\"errorMessage\":\"Bad rows.\"}"u8.ToArray());
            context.Response.Close();
        });
        var store = Running.NewStore();
        store.Save(new Settings(address, "token", "id", "Home"));
        store.Add([Row(1)]);
        using var website = new Website(store, "test");

        // The site's errorMessage is returned, the batch leaves the queue, and it is appended to
        // rejected.jsonl.
        Assert.Equal("Bad rows.", await website.UploadAsync(default));
        await answering;
        Assert.Empty(store.Summaries(10));
        Assert.Contains("\"summaries\":[{\"at\":1", File.ReadAllText(Path.Combine(store.Folder, "rejected.jsonl")));
    }

    [Fact]
    public async Task PlainHttpIsRefusedBeyondThisComputersNetwork()
    {
        using var website = new Website(Running.NewStore(), "test");
        // The address is rejected before any request; the loopback addresses used by the other
        // tests are allowed over plain http.
        var refused = await Assert.ThrowsAsync<WebsiteException>(() => website.LinkAsync("http://example.com", "1"));
        Assert.Equal("The website address must start with https://", refused.Message);
    }
}

using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using ConnectionAnalyzer;

namespace ConnectionAnalyzer.Tests;

/// <summary>The website's stand-in, started on a free loopback port for one test.</summary>
internal sealed class Running : IDisposable
{
    private readonly StringWriter log = new();
    private readonly Site site;
    private readonly Task answering;

    public Running(params string[] args)
    {
        Address = FreeAddress();
        site = new Site([Address, .. args], TextWriter.Synchronized(log));
        answering = site.RunAsync();
    }

    public string Address { get; }

    /// <summary>What the stand-in has printed so far.</summary>
    public string Log => log.ToString();

    /// <summary>A new store and its website, linked to this site by the code.</summary>
    public async Task<(Store Store, Website Website)> LinkedAsync(string code)
    {
        var store = NewStore();
        var website = new Website(store, "test");
        await website.LinkAsync(Address, code);
        return (store, website);
    }

    /// <summary>An address on a loopback port that nothing listens on.</summary>
    public static string FreeAddress()
    {
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var address = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/";
        free.Stop();
        return address;
    }

    /// <summary>A store on a new folder of its own.</summary>
    public static Store NewStore() => new(Path.Combine(Path.GetTempPath(), "connection-analyzer-tests", Guid.NewGuid().ToString()));

    /// <summary>The public targets are pinged at an address with no route, so no test pings the ones the code names.</summary>
    [ModuleInitializer]
    internal static void PingNowhere() => Environment.SetEnvironmentVariable("CONNECTION_ANALYZER_PING_AT", "10.9.9.9");

    public void Dispose()
    {
        site.Dispose();
        answering.Wait(TimeSpan.FromSeconds(5));
    }
}

using System;
using System.Linq;

namespace ConnectionAnalyzer.Tray;

/// <summary>
/// The tray's plain words. The picture on the icon is one mark in
/// three colours, green, amber and red; these words say what each
/// colour means, without jargon.
/// </summary>
public static class Words
{
    /// The status line at the top of the tray window: the same three
    /// words as the colour of the icon, with when it started. The
    /// colour never stands alone.
    public static (Health Health, string Line) Status(State? state)
    {
        // A null state is checked first and reads as the background service not running.
        if (state is null)
        {
            return (Health.Stopped, "The background service is not running");
        }

        // Not measuring outranks any open outage, so no outage shows while measuring is off.
        if (!state.Running)
        {
            return (Health.Stopped, "Not measuring");
        }

        // An open outage is one with no end time; only the first one found is reported.
        Outage? here = state.Outages.FirstOrDefault(outage => outage.Ended is null);
        if (here is not null)
        {
            return (Health.Problem, $"{Cause(here.Cause)} since {Time(here.Started)}");
        }

        // No outage and readings in hand: the connection is fine, and
        // says so. Before the first reading lands there is nothing
        // good to show, only that it is starting.
        return state.Latest is null
            ? (Health.Waiting, "Starting…")
            : (Health.Ok, "Connection OK");
    }

    /// What an outage was, in words anyone can act on.
    public static string Cause(string cause) => cause switch
    {
        "internet" => "Internet down",
        "router" => "Router not answering",
        "server" => "Cannot reach priviren.com", // the far end
        "asleep" => "Computer asleep", // a pause, not a fault
        "off" => "Computer off", // a pause, not a fault
        _ => "Problem",
    };

    /// Turn the target names into plain words. "gateway" stands for
    /// the router at the other end of the cable.
    public static string Name(string target) => target switch
    {
        "gateway" => "Your router",
        "cloudflare" => "Cloudflare",
        "google" => "Google",
        "server" => "priviren.com",
        _ => target,
    };

    /// <summary>
    /// at is Unix milliseconds, shown in local time with the culture's long time pattern.
    /// </summary>
    public static string Time(long at) =>
        DateTimeOffset.FromUnixTimeMilliseconds(at).LocalDateTime.ToString("T");

    public static string Length(Outage outage)
    {
        long? end = outage.Ended;
        if (end is null) return "still going";

        // Under 90 seconds the length is whole seconds, otherwise rounded minutes: 45000 ms gives
        // 45 seconds, 600000 ms gives 10 minutes.
        TimeSpan span = TimeSpan.FromMilliseconds(end.Value - outage.Started);
        return span.TotalSeconds < 90 ? $"{span.TotalSeconds:0} seconds" : $"{span.TotalMinutes:0} minutes";
    }
}

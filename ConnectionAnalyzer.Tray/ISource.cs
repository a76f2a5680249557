using System.Threading.Tasks;

namespace ConnectionAnalyzer.Tray;

/// <summary>
/// Where the tray gets its answers from.
/// </summary>
public interface ISource
{
    bool IsService { get; }

    /// <summary>
    /// Status reads a null State as the background service not running.
    /// </summary>
    Task<State?> ReadAsync();
    Task<string> LinkAsync(string code);
    Task MeasureAsync(bool on);
    Task StopTestAsync();

    /// Hang up the connection, whatever it is.
    Task CloseAsync();
}

/// What the tray's colours mean.
public enum Health { Waiting, Ok, Problem, Stopped }

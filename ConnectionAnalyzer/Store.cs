namespace ConnectionAnalyzer;

using System.Globalization;
using System.Text.Json;

/// <summary>Reads and writes what this computer has saved and lines up results for upload.</summary>
public sealed class Store
{
    public const string DefaultServer = "https://priviren.com";

    private readonly string settings;

    private readonly string summaries;

    private readonly string events;

    private readonly Lock queues = new();

    public string Folder { get; }

    public Store(string folder)
    {
        // Creates the folder when missing and keeps its full path.
        this.Folder = Directory.CreateDirectory(folder).FullName;
        this.settings = Path.Combine(this.Folder, "settings.json");
        this.summaries = Path.Combine(this.Folder, "pending-summaries.jsonl");
        this.events = Path.Combine(this.Folder, "pending-events.jsonl");
    }

    public static string DefaultFolder()
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "PriviRen", "ConnectionAnalyzer");

    /// <summary>Takes the running lock, or returns null when another instance holds it.</summary>
    public FileStream? TryLock()
    {
        try
        {
            // FileShare.None makes a second open fail while this handle is held. The lock lasts
            // until the stream is disposed or the process ends.
            return new FileStream(Path.Combine(this.Folder, "running.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
        }
        catch (IOException)
        {
            return null;
        }
    }

    public Settings Load()
    {
        var text = File.Exists(this.settings) ? File.ReadAllText(this.settings) : null;
        // With no file, or a file holding JSON null, this starts unlinked against the default
        // server.
        return (text is null ? null : JsonSerializer.Deserialize<Settings>(text, Json.Default.Settings))
            ?? new Settings(DefaultServer, null, null, null);
    }

    public void Save(Settings settings)
    {
        var temp = this.settings + ".new";
        var options = new FileStreamOptions { Mode = FileMode.Create, Access = FileAccess.Write };
        if (!OperatingSystem.IsWindows())
        {
            // The file holds the login, so on macOS and Linux it is created readable and writable
            // by the owner only.
            options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
        }

        using (var file = new StreamWriter(temp, options))
        {
            file.Write(JsonSerializer.Serialize(settings, Json.Default.Settings));
        }

        // Writing to a side file and then replacing the old one means a crash mid-write leaves the
        // previous settings whole.
        File.Move(temp, this.settings, overwrite: true);
    }

    /// <summary>Remembers the minute still being filled in, so quitting and starting again carries on.</summary>
    public void SaveSlot(OpenSlot slot)
        => File.WriteAllText(Path.Combine(this.Folder, "open-slot.json"), JsonSerializer.Serialize(slot, Json.Default.OpenSlot));

    /// <summary>The minute left in progress last time, or null when none was saved.</summary>
    public OpenSlot? LoadSlot()
    {
        var path = Path.Combine(this.Folder, "open-slot.json");
        try
        {
            // An unreadable slot file counts as no minute left open.
            return File.Exists(path) ? JsonSerializer.Deserialize<OpenSlot>(File.ReadAllText(path), Json.Default.OpenSlot) : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>Queues finished summary rows for the next upload.</summary>
    public void Add(IEnumerable<Summary> items) => this.Append(this.summaries, items, Json.Default.Summary);

    /// <summary>Queues finished outages for the next upload.</summary>
    public void Add(IEnumerable<Outage> items) => this.Append(this.events, items, Json.Default.Outage);

    /// <summary>Queued summaries, oldest first, at most this many.</summary>
    public List<Summary> Summaries(int most) => this.Read(this.summaries, most, Json.Default.Summary);

    /// <summary>Queued events, oldest first, at most this many.</summary>
    public List<Outage> Events(int most) => this.Read(this.events, most, Json.Default.Outage);

    /// <summary>Takes the first items off the front of each queue once the site has taken them.</summary>
    public void Sent(int summaries, int events)
    {
        Drop(this.summaries, summaries);
        Drop(this.events, events);
    }

    /// <summary>Keeps a batch the site refused for inspection and drops it from the queue, so the queue cannot wedge on it.</summary>
    public void SetAside(string batch) => File.AppendAllText(Path.Combine(this.Folder, "rejected.jsonl"), batch + "\n");

    /// <summary>Adds the round's delays to the day's raw CSV file.</summary>
    public void Raw(Round round)
    {
        // One file per local calendar day, so rounds either side of local midnight land in
        // different files.
        var path = Path.Combine(this.Folder, $"raw-{round.At.LocalDateTime:yyyy-MM-dd}.csv");
        if (!File.Exists(path))
        {
            // Columns follow Target.All, in the same order the rows are written.
            var header = "time," + string.Join(',', Target.All.Select(target => target + "_ms"));
            File.WriteAllText(path, header + "\n");
        }

        // A target the round did not ask for stays blank; one that was asked for and got no answer reads "lost".
        var row = Target.All.Select(target =>
            round.Delays.GetValueOrDefault(target) is { } ms ? ms.ToString("0.###", CultureInfo.InvariantCulture)
            : round.Delays.ContainsKey(target) ? "lost"
            : "");

        File.AppendAllText(path, $"{round.At.LocalDateTime:yyyy-MM-ddTHH:mm:ss},{string.Join(",", row)}\n");
    }

    /// <summary>Appends the items to a queue under the lock, as JSON lines the site reads back one at a time.</summary>
    private void Append<T>(string path, IEnumerable<T> items, System.Text.Json.Serialization.Metadata.JsonTypeInfo<T> type)
    {
        // Serialised before taking the lock. Nothing is written for an empty batch, so no empty
        // queue file is created.
        var lines = string.Concat(items.Select(item => JsonSerializer.Serialize(item, type) + "\n"));
        using var held = this.queues.EnterScope();
        if (lines.Length > 0)
        {
            File.AppendAllText(path, lines);
        }
    }

    /// <summary>Reads queue lines, skipping any that no longer parse.</summary>
    private List<T> Read<T>(string path, int most, System.Text.Json.Serialization.Metadata.JsonTypeInfo<T> type) where T : class
    {
        var rows = new List<T>();
        using var held = this.queues.EnterScope();
        if (!File.Exists(path))
        {
            return rows;
        }

        foreach (var line in File.ReadLines(path))
        {
            // Only lines that parse count toward the limit.
            if (rows.Count >= most)
            {
                break;
            }

            try
            {
                rows.Add(JsonSerializer.Deserialize<T>(line, type)!);
            }
            catch (JsonException)
            {
                continue;
            }
        }

        return rows;
    }

    /// <summary>
    /// Removes the given number of items from the front of a queue, along with any lines among them that hold no
    /// item, by rewriting it with those lines left out.
    /// </summary>
    private void Drop(string path, int count)
    {
        // Holding the lock across the read and the rewrite stops an append from landing in between
        // and being lost.
        using var held = this.queues.EnterScope();
        if (count <= 0 || !File.Exists(path))
        {
            return;
        }

        // Lines shaped like an object count toward the number; other lines in between are dropped
        // without counting. With lines A, junk, B, C and a count of 2, only C is kept.
        var kept = File.ReadLines(path).SkipWhile(line =>
        {
            if (count <= 0)
            {
                return false;
            }

            if (line.StartsWith('{') && line.EndsWith('}'))
            {
                count--;
            }

            return true;
        }).ToList();
        // Same side-file replace as the settings, so a crash leaves either the old queue or the
        // new one.
        File.WriteAllLines(path + ".new", kept);
        File.Move(path + ".new", path, overwrite: true);
    }
}

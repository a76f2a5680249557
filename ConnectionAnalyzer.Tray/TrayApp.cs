/*
 * Runs the notification-area icon and its status window for an ISource, read once a second by a
 * WinForms timer. Each read stores the returned State and renders it into the labels, the two
 * tables, the tooltip and the coloured dot. Buttons and menu items call into the source (link,
 * toggle measuring, stop a test, close) and then refresh at once. `_reading` keeps reads from
 * overlapping, and `_quitting` stops refreshes and lets the window really close. The dot is
 * redrawn only when the Health changes, and the icon it replaces is disposed.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace ConnectionAnalyzer.Tray;

/// <summary>
/// The icon by the clock, coloured by the status, and its window: what the source measures, refreshed once a
/// second, with linking, starting and stopping the measuring, and stopping a LAN test.
/// </summary>
public sealed class TrayApp : ApplicationContext
{
    /// <summary>
    /// The per-user Run key; each value under it is a command started when the user signs in.
    /// </summary>
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string RunValue = "PriviRen Connection Analyzer";

    private readonly ISource _source;
    private readonly NotifyIcon _icon;
    private readonly Form _window = new() { Text = "Connection Analyzer", ClientSize = new Size(560, 600) };
    private readonly System.Windows.Forms.Timer _clock = new() { Interval = 1000 };
    private readonly Label _status = Line(bold: true), _problem = Line(), _account = Line(), _linked = Line(), _test = Line();
    private readonly TextBox _code = new() { Width = 160, PlaceholderText = "Pairing code" };
    private readonly Button _link = new() { Text = "Link", AutoSize = true };
    private readonly Button _measure = new() { Text = "Start measuring", AutoSize = true };
    private readonly Button _stopTest = new() { Text = "Stop test", AutoSize = true, Visible = false };
    private readonly ListView _targets = Table(("Target", 110), ("Median", 70), ("P95", 70), ("Worst", 70), ("Jitter", 70), ("Lost", 90));
    private readonly ListView _outages = Table(("What", 220), ("Started", 140), ("Length", 120));
    private readonly ToolStripMenuItem _measureItem = new("Start measuring");
    /// <summary>
    /// The last State read; null until the first read completes.
    /// </summary>
    private State? _state;
    /// <summary>
    /// The Health the icon now shows, so Show redraws only when it changes.
    /// </summary>
    private Health? _shown;
    /// <summary>
    /// The icon this class created and owns; it is disposed when replaced and in Dispose.
    /// </summary>
    private Icon? _drawn;
    private bool _reading, _quitting;

    public TrayApp(ISource source, bool quiet)
    {
        _source = source;

        var linking = new FlowLayoutPanel { AutoSize = true, Margin = Padding.Empty };
        linking.Controls.AddRange([_code, _link]);
        var page = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(8) };
        page.Controls.AddRange([_status, _problem, _account, linking, _linked, _measure, Line("Last hour"), _targets,
            Line("Outages"), _outages, _test, _stopTest]);
        _window.Controls.Add(page);
        // Closing the window only hides it; the icon stays.
        _window.FormClosing += (_, e) =>
        {
            // Only a user's close is turned into a hide. QuitAsync sets `_quitting` first, so its
            // own Close goes through, and other close reasons are never cancelled.
            if (e.CloseReason == CloseReason.UserClosing && !_quitting)
            {
                e.Cancel = true;
                _window.Hide();
            }
        };

        _link.Click += async (_, _) =>
        {
            // Disabled while the request is awaited, so a second click cannot send the code again.
            _link.Enabled = false;
            _linked.Text = "Linking…";
            // The string LinkAsync returns is shown as the outcome of linking.
            _linked.Text = await _source.LinkAsync(_code.Text.Trim());
            _link.Enabled = true;
            await RefreshAsync();
        };
        _measure.Click += async (_, _) => await ToggleAsync();
        _stopTest.Click += async (_, _) =>
        {
            await _source.StopTestAsync();
            await RefreshAsync();
        };

        _measureItem.Click += async (_, _) => await ToggleAsync();
        var menu = new ContextMenuStrip();
        menu.Items.Add("Open", null, (_, _) => Open());
        menu.Items.Add(_measureItem);
        // The service goes on measuring when the icon closes.
        menu.Items.Add(source.IsService ? "Close the icon (the service keeps measuring)" : "Quit", null, async (_, _) => await QuitAsync());
        // This matches the dot drawn on the next line, so the first Show redraws only if the
        // status is not Waiting.
        _shown = Health.Waiting;
        _icon = new NotifyIcon { ContextMenuStrip = menu, Text = "Connection Analyzer", Icon = _drawn = Draw(Health.Waiting), Visible = true };
        _icon.DoubleClick += (_, _) => Open();

        _clock.Tick += async (_, _) => await RefreshAsync();
        _clock.Start();
        // Reads once without waiting a second for the first tick; the returned task is not
        // awaited.
        _ = RefreshAsync();
        if (!quiet)
            Open();
    }

    /// <summary>Starts this program with Windows, without its window, or stops that.</summary>
    public static void SetStartsWithWindows(bool on)
    {
        using var run = Registry.CurrentUser.CreateSubKey(RunKey);
        if (on)
            run.SetValue(RunValue, $"\"{Environment.ProcessPath}\" --quiet");
        else
            run.DeleteValue(RunValue, throwOnMissingValue: false);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _clock.Dispose();
            _icon.Dispose();
            _window.Dispose();
            _drawn?.Dispose();
        }
        base.Dispose(disposing);
    }

    private void Open()
    {
        _window.Show();
        _window.WindowState = FormWindowState.Normal;
        _window.Activate();
    }

    private async Task ToggleAsync()
    {
        // No state yet, or a state that is not running, asks to start; only a running state asks
        // to stop.
        await _source.MeasureAsync(_state?.Running != true);
        await RefreshAsync();
    }

    private async Task QuitAsync()
    {
        // Set before the first await, so timer ticks and the FormClosing handler see it at once.
        _quitting = true;
        _clock.Stop();
        await _source.CloseAsync();
        _icon.Visible = false;
        _window.Close();
        ExitThread();
    }

    private async Task RefreshAsync()
    {
        // A slow answer is not asked again while it is awaited.
        if (_reading || _quitting)
            return;
        _reading = true;
        try { _state = await _source.ReadAsync(); }
        finally { _reading = false; }
        Show(_state);
    }

    private void Show(State? state)
    {
        var (health, line) = Words.Status(state);
        _status.Text = line;
        _status.ForeColor = Colour(health);
        // NotifyIcon does not accept tooltip text over 127 characters, so a longer line is cut to
        // its first 127.
        _icon.Text = line.Length > 127 ? line[..127] : line;
        if (health != _shown)
        {
            // The old icon is disposed only after the new one is set, so the tray never shows a
            // disposed icon.
            var old = _drawn;
            _icon.Icon = _drawn = Draw(health);
            old?.Dispose();
            _shown = health;
        }

        _problem.Text = state?.Problem ?? "";
        // Only a null Problem hides the label; an empty string still leaves it visible.
        _problem.Visible = state?.Problem is not null;
        _account.Text = state?.Account is { } account ? $"Account: {account}" : "This computer is not linked to an account yet.";
        _measure.Text = _measureItem.Text = state?.Running == true ? "Stop measuring" : "Start measuring";

        _targets.Items.Clear();
        // Both tables are rebuilt from scratch on each refresh; a null state or null lists leave
        // them empty.
        foreach (var target in state?.Targets ?? [])
            _targets.Items.Add(new ListViewItem([Words.Name(target.Target), Ms(target.Median), Ms(target.P95), Ms(target.Worst),
                Ms(target.Jitter), $"{target.Lost} of {target.Sent}"]));
        _outages.Items.Clear();
        foreach (var outage in state?.Outages ?? [])
            _outages.Items.Add(new ListViewItem([Words.Cause(outage.Cause), Words.Time(outage.Started), Words.Length(outage)]));

        var test = state?.Test;
        _test.Visible = _stopTest.Visible = test is not null;
        if (test is not null)
            _test.Text = $"LAN test with {test.With}: {test.In.LastOrDefault():0.#} Mbps in, {test.Out.LastOrDefault():0.#} Mbps out";
    }

    /// <summary>
    /// 23.6 becomes "24 ms"; a missing delay becomes a dash.
    /// </summary>
    private static string Ms(double? value) => value is { } ms ? $"{ms:0} ms" : "–";

    private static Color Colour(Health health) => health switch
    {
        Health.Ok => Color.ForestGreen,
        Health.Problem => Color.Firebrick,
        _ => Color.DarkOrange,
    };

    /// <summary>The icon's one mark, a dot in the status colour.</summary>
    private static Icon Draw(Health health)
    {
        using var bitmap = new Bitmap(16, 16);
        using (var graphics = Graphics.FromImage(bitmap))
        using (var brush = new SolidBrush(Colour(health)))
        {
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // A 14-pixel circle inset one pixel on each side of the 16×16 bitmap.
            graphics.FillEllipse(brush, 1, 1, 14, 14);
        }

        // GetHicon makes an unmanaged handle that the Icon from FromHandle does not own. The clone
        // owns its own copy, so the original handle can be destroyed right away.
        var handle = bitmap.GetHicon();
        try { return (Icon)Icon.FromHandle(handle).Clone(); }
        finally { DestroyIcon(handle); }
    }

    private static Label Line(string text = "", bool bold = false) => new()
    {
        Text = text,
        AutoSize = true,
        MaximumSize = new Size(520, 0),
        Font = bold ? new Font(Control.DefaultFont.FontFamily, 11, FontStyle.Bold) : Control.DefaultFont,
    };

    private static ListView Table(params (string Name, int Width)[] columns)
    {
        // The same 520-pixel width as the labels; the headers are not clickable, so nothing sorts.
        var table = new ListView { View = View.Details, FullRowSelect = true, Size = new Size(520, 130), HeaderStyle = ColumnHeaderStyle.Nonclickable };
        foreach (var (name, width) in columns)
            table.Columns.Add(name, width);
        return table;
    }

    [DllImport("user32.dll")]
    private static extern bool DestroyIcon(nint handle);
}

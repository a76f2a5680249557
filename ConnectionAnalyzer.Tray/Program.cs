/*
 * Chooses how the program runs from its arguments: with --service it runs as the Windows service,
 * with --startup it only changes whether it starts with Windows, and otherwise it shows the tray
 * window. With the service installed and no --data given, the window reads from the service over
 * its pipe, and a per-session mutex keeps it to one window. Otherwise it locks the data folder,
 * measures in this process with an Engine and shows that.
 */
using System.ServiceProcess;
using System.Windows.Forms;
using ConnectionAnalyzer;
using ConnectionAnalyzer.Tray;

internal class Program
{
    private static void Main(string[] args)
    {
        string? Arg(string name)
        {
            // Takes the value after the first occurrence of the name, so "--data" as the last
            // argument gives null.
            var at = Array.IndexOf(args, name);
            if (at < 0 || at + 1 >= args.Length) return null;
            return args[at + 1];
        }

        void Run()
        {
            ApplicationConfiguration.Initialize();

            // With the service installed, the service measures and this program only shows.
            if (Service.Installed() && Arg("--data") is null)
            {
                // first is false when another program in this session already created this mutex.
                using var single = new Mutex(true, @"Local\PriviRen-ConnectionAnalyzer-Tray", out var first);
                if (!first)
                {
                    AlreadyRunning();
                    return;
                }

                using var shown = new TrayApp(new ServiceSource(Service.Pipe, Service.Account()),
                    args.Contains("--quiet"));
                Application.Run(shown);
                return;
            }

            var store = new Store(Arg("--data") ?? Store.DefaultFolder());
            using var held = store.TryLock();
            if (held is null)
            {
                AlreadyRunning();
                return;
            }

            var version = typeof(TrayApp).Assembly.GetName().Version?.ToString(3) ?? "0";
            using var website = new Website(store, version);
            var engine = new Engine(store, website, Arg("--server"));
            // Not awaited, so the window appears without waiting for measuring to start.
            _ = engine.MeasureAsync(true);
            using var app = new TrayApp(engine, args.Contains("--quiet"));
            Application.Run(app);
        }

        if (args.Contains("--service"))
        {
            ServiceBase.Run(new Service(Arg("--data"), Arg("--server")));
            return;
        }

        var startup = Arg("--startup");
        if (startup is not null)
        {
            // Any value other than "on" turns starting with Windows off.
            TrayApp.SetStartsWithWindows(startup == "on");
            return;
        }

        // Held for as long as the program runs, so that others can tell it is running.
        using (new Mutex(false, "PriviRen-ConnectionAnalyzer-Running"))
        {
            var thread = new Thread(Run);
            // Windows Forms needs a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }
    }

    internal static void AlreadyRunning()
    {
        MessageBox.Show("Connection Analyzer is already running. Look by the clock.",
            "PriviRen Connection Analyzer");
    }
}

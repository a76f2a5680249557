/*
 * Finds the listener's address by opening a ping connection to each given local address in turn,
 * then runs the phases one after another. Each phase keeps a ping connection plus download and/or
 * upload connections open, each of them reconnecting after failures. A one-second timer turns the
 * shared byte counters into Mbps, latency and stall counts, and these are averaged into one
 * LanSample every few ticks. A phase ends at its time limit, when byte-limited transfers finish,
 * or on the caller's cancellation.
 */
namespace ConnectionAnalyzer;

using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Buffers.Binary;
using System.Collections.Concurrent;

/// <summary>
/// Runs one test against the other computer's listener, phase by phase,
/// and reports a sample every few seconds while traffic moves.
/// </summary>
public static class LanSender
{
	/// <summary>
	/// Time allowed for connecting and sending the hello, and for each later read or write; going
	/// over it counts as a failure and leads to a reconnect.
	/// </summary>
	static readonly TimeSpan Stuck = TimeSpan.FromSeconds(3);
	static readonly TimeSpan LongestByBytes = TimeSpan.FromHours(1);	// a safety brake
	public static async Task RunAsync(IReadOnlyList<string> addresses, int port, byte[] key, IReadOnlyList<LanPhase> phases,
		Action<LanSample> sample, CancellationToken stop)
	{
		var address = await FindAsync(addresses, port, key, stop)
			?? throw new IOException("Could not reach the other computer. A firewall may be in the way.");
		// One clock spans all phases, so sample times are seconds since the test started.
		var clock = Stopwatch.StartNew();
		var load = new Load();
		for (int number = 0; number < phases.Count && !stop.IsCancellationRequested; number++)
			await PhaseAsync(address, port, key, number, phases[number], clock, load, sample, stop);
	}

	static async Task PhaseAsync(IPAddress address, int port, byte[] key, int number, LanPhase phase, Stopwatch since,
		Load load, Action<LanSample> sample, CancellationToken stop)
	{
		// A phase limited by bytes instead of seconds gets a safety brake.
		var longest = phase.Seconds > 0 ? TimeSpan.FromSeconds(phase.Seconds) : LongestByBytes;
		var heartbeats = new ConcurrentQueue<double>();
		var missed = 0;
		// Ticks per reported sample, so a long phase gives at most about 600 samples: a
		// 3,600-second phase reports every 6 ticks. Byte-limited phases report every tick.
		var every = phase.Seconds > 0 ? Math.Max(1, phase.Seconds / 600) : 1;
		using var end = CancellationTokenSource.CreateLinkedTokenSource(stop);
		end.CancelAfter(longest);
		// The ping task is always first in work, so Skip(1) below leaves only the transfers; a
		// failed ping sets missed to 1 for the next Tick to take.
		var work = new List<Task> { Task.Run(() => PingAsync(address, port, key, heartbeats, () => Interlocked.Exchange(ref missed, 1), end.Token)) };
		long down = 0, up = 0;
		if (phase.Down)
			work.Add(Task.Run(() => MoveAsync(address, port, key, 'D', phase.Mbps, () => Wanted(Interlocked.Read(ref down)),
				n => Interlocked.Add(ref down, n), end.Token)));
		if (phase.Up)
			work.Add(Task.Run(() => MoveAsync(address, port, key, 'U', phase.Mbps, () => Wanted(Interlocked.Read(ref up)),
				n => Interlocked.Add(ref up, n), end.Token)));
		long lastDown = 0, lastUp = 0;
		int second = 0, stalls = 0, count = 0;
		double downSum = 0, upSum = 0;
		TimeSpan previous = TimeSpan.Zero;
		var clock = Stopwatch.StartNew();
		var heard = new List<double>();
		long resent = Resent();
		// With no byte limit, transfers always continue; otherwise they continue until the counted
		// bytes reach the limit, which the last block may pass.
		bool Wanted(long moved) => phase.Bytes <= 0 || moved < phase.Bytes;
		void Report()
		{
			if (count == 0)
				return;
			// Sorting puts the median at Count / 2 (the upper of the two middle values for even
			// counts) and the largest delay last.
			heard.Sort();
			var nowResent = Resent();
			var reading = load.Read();
			sample(new LanSample(
				(int)since.Elapsed.TotalSeconds, number, Math.Round(downSum / count, 1), Math.Round(upSum / count, 1),
				heard.Count > 0 ? Math.Round(heard[heard.Count / 2], 1) : null, heard.Count > 0 ? Math.Round(heard[^1], 1) : null,
				stalls, Math.Max(0, nowResent - resent), reading.Cpu, reading.Disk, reading.DiskMbs, reading.Net, reading.Wifi));
			resent = nowResent; downSum = upSum = 0; count = stalls = 0; heard.Clear();
		}
		void Tick()
		{
			// Rates are divided by the real time between counted ticks, not by an assumed second.
			var elapsed = clock.Elapsed; var interval = (elapsed - previous).TotalSeconds;
			var gotDown = Interlocked.Read(ref down) - lastDown; var gotUp = Interlocked.Read(ref up) - lastUp;
			// Ticks shorter than 0.01 s are skipped, and so are ticks under 0.9 s with no bytes,
			// so a short final tick caused by finished counts only when it moved data.
			if (interval < 0.01 || interval < 0.9 && gotDown + gotUp == 0)
				return;
			previous = elapsed; lastDown += gotDown; lastUp += gotUp;
			// A stall is a full-length interval, after the first counted tick, in which a
			// direction that was still wanted at its start moved no bytes.
			bool stalled = ++second > 1 && interval >= 0.9
				&& (phase.Down && Wanted(lastDown - gotDown) && gotDown == 0
				|| phase.Up && Wanted(lastUp - gotUp) && gotUp == 0);
			// The non-short-circuit | makes sure the missed flag is always reset, even when
			// stalled is already true.
			if (Interlocked.Exchange(ref missed, 0) == 1 | stalled) stalls++;
			// For example, 12,500,000 bytes in 1.0 s adds 12,500,000 × 8 / 1,000,000 = 100 Mbps to
			// the sum.
			downSum += gotDown * 8.0 / 1_000_000 / interval; upSum += gotUp * 8.0 / 1_000_000 / interval; count++;
			while (heartbeats.TryDequeue(out var delay)) heard.Add(delay);
			if (count >= every) Report();
		}
		using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
		// Without a byte limit, finished never completes on its own; with a limit but no
		// direction, WhenAll of nothing is already complete.
		var finished = phase.Bytes > 0 ? Task.WhenAll(work.Skip(1)) : Task.Delay(-1, end.Token);
		try
		{
			while (!end.IsCancellationRequested)
			{
				var tick = timer.WaitForNextTickAsync(end.Token).AsTask();
				var first = await Task.WhenAny(tick, finished);
				// Tick runs before the break, so the last partial interval still counts.
				Tick();
				if (first == finished)
					break;
				// Awaiting the tick makes a cancelled wait throw, which ends the loop through the
				// catch below.
				await tick;
			}
		}
		catch (OperationCanceledException) { }
		// Flushes ticks that did not make up a full group of every.
		Report();
		// Cancelling stops the ping task and any transfers still running, so the WhenAll that
		// follows can finish.
		await end.CancelAsync();
		await Task.WhenAll(work);
	}

	static long Resent()
	{
		try
		{
			// These statistics cover all IPv4 TCP traffic on this computer, not only this test's.
			return System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetTcpIPv4Statistics().SegmentsResent;
		}
		catch (Exception ignored) when (ignored is System.Net.NetworkInformation.NetworkInformationException or PlatformNotSupportedException)
		{
			return 0;
		}
	}

	static async Task<IPAddress?> FindAsync(IReadOnlyList<string> addresses, int port, byte[] key, CancellationToken stop)
	{
		// Addresses that don't parse or are not local are skipped; the first one that takes a ping
		// hello wins, and that connection is closed at once.
		foreach (var text in addresses)
			if (IPAddress.TryParse(text, out var address) && Lan.IsLocal(address))
				try
				{
					using var _ = await ConnectAsync(address, port, key, 'P', stop);
					return address;
				}
				catch (Exception ignored) when (ignored is IOException or SocketException
					|| ignored is OperationCanceledException && !stop.IsCancellationRequested) { }
		return null;
	}

	static async Task<TcpClient> ConnectAsync(IPAddress address, int port, byte[] key, char mode, CancellationToken stop)
	{
		var client = new TcpClient(AddressFamily.InterNetwork) { NoDelay = true };
		try
		{
			using var soon = CancellationTokenSource.CreateLinkedTokenSource(stop);
			soon.CancelAfter(Stuck);
			await client.ConnectAsync(address, port, soon.Token);
			// The hello is the key plus one mode byte; the listener reads exactly 33 bytes, so the
			// key must be 32 bytes long.
			var hello = new byte[key.Length + 1];
			key.CopyTo(hello, 0);
			hello[^1] = (byte)mode;
			await client.GetStream().WriteAsync(hello, soon.Token);
			return client;
		}
		catch { client.Dispose(); throw; }
	}

	static async Task MoveAsync(IPAddress address, int port, byte[] key, char mode, int mbps,
		Func<bool> wanted, Action<int> moved, CancellationToken stop)
	{
		var block = new byte[1 << 16];
		Random.Shared.NextBytes(block);
		var pace = new Pace(mbps);
		// The outer loop reconnects after each failure or close for as long as bytes are still
		// wanted.
		while (!stop.IsCancellationRequested && wanted())
		{
			var away = false;
			try
			{
				using var client = await ConnectAsync(address, port, key, mode, stop);
				var stream = client.GetStream();
				if (mode == 'D')
				{
					var rate = new byte[4];
					// Downloads send their rate so the listener paces itself; uploads are paced
					// here, by one Pace that lasts across reconnects.
					BinaryPrimitives.WriteInt32LittleEndian(rate, mbps);
					await stream.WriteAsync(rate, stop);
				}
				for (; wanted() && !stop.IsCancellationRequested; )
					if (mode == 'D')
					{
						// No data for Stuck raises TimeoutException, which drops the connection
						// and leads to a reconnect.
						var got = await stream.ReadAsync(block, stop).AsTask().WaitAsync(Stuck, stop);
						if (got == 0)
							break;
						Interlocked.Add(ref Traffic.In, got);
						moved(got);
					}
					else
					{
						await stream.WriteAsync(block, stop).AsTask().WaitAsync(Stuck, stop);
						Interlocked.Add(ref Traffic.Out, block.Length);
						moved(block.Length);
						await pace.AfterAsync(block.Length, stop);
					}
			}
			catch (Exception ignored) when (ignored is IOException or SocketException or TimeoutException or OperationCanceledException)
			{
				away = true;
			}
			// The 500 ms wait is not cancellable, so stopping can take up to that much longer.
			if (away && !stop.IsCancellationRequested)
				await Task.Delay(500, CancellationToken.None);
		}
	}

	/// <summary>One eight-byte echo every 200 ms. A failed one is reported as missed.</summary>
	static async Task PingAsync(IPAddress address, int port, byte[] key, ConcurrentQueue<double> delays, Action missed, CancellationToken stop)
	{
		var block = new byte[8];
		while (!stop.IsCancellationRequested)
			try
			{
				using var client = await ConnectAsync(address, port, key, 'P', stop);
				var stream = client.GetStream();
				while (!stop.IsCancellationRequested)
				{
					// The delay measured covers both the write and the echoed read.
					var watch = Stopwatch.StartNew();
					await stream.WriteAsync(block, stop);
					await stream.ReadExactlyAsync(block, stop).AsTask().WaitAsync(Stuck, stop);
					delays.Enqueue(watch.Elapsed.TotalMilliseconds);
					await Task.Delay(200, stop);
				}
			}
			catch (Exception ignored) when (ignored is IOException or SocketException or TimeoutException or OperationCanceledException)
			{
				// Cancellation, including during the 200 ms wait, ends pinging; other failures are
				// reported as missed and retried after 500 ms.
				if (stop.IsCancellationRequested)
					break;
				missed();
				await Task.Delay(500, CancellationToken.None);
			}
	}
}

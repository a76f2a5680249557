/*
 * Accepts TCP connections from local-network addresses only, matches the first 32 bytes each
 * client sends against the keys registered with Add, and then serves the mode named by the next
 * byte: paced random data out ('D'), data in and counted ('U'), or eight-byte echoes ('P'). Remove
 * cancels a test's token, which ends every connection matched to that test. Dispose cancels the
 * shared token, ending the accept loop and all open connections. Bytes moved are added to the
 * shared Traffic counters.
 */
namespace ConnectionAnalyzer;

using System.Net;
using System.Net.Sockets;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Security.Cryptography;

/// Listens on one network port for the other computer on the local network;
/// each test brings its own key in the first 32 bytes of its hello.
public sealed class LanListener : IDisposable
{
	/// <summary>
	/// Connections beyond this many being served are closed as soon as they are accepted.
	/// </summary>
	const int MostAtOnce = 48;
	readonly TcpListener _listener;
	int _open;
	readonly CancellationTokenSource _stop = new();
	/// <summary>
	/// Each test's token source is linked to _stop, so Dispose also ends that test's connections.
	/// </summary>
	readonly ConcurrentDictionary<long, (byte[] Key, CancellationTokenSource Ending)> _tests = new();
	/// <summary>
	/// A test is marked here once any hello matches its key; Remove does not clear it.
	/// </summary>
	readonly ConcurrentDictionary<long, bool> _heard = new();

	public LanListener(int port = LanAgent.Port)
	{
		_listener = new TcpListener(IPAddress.Any, port);
		_listener.Start();
		_ = AcceptAsync();
	}

	public void Add(long test, byte[] key)
	{
		// If the same test number is added twice, the first key is kept.
		_tests.TryAdd(test, (key, CancellationTokenSource.CreateLinkedTokenSource(_stop.Token)));
	}

	public void Remove(long test)
	{
		if (_tests.TryRemove(test, out var removed))
		{
			removed.Ending.Cancel();
			removed.Ending.Dispose();
		}
	}

	public bool Empty => _tests.IsEmpty;

	public bool Heard(long test) => _heard.ContainsKey(test);

	async Task AcceptAsync()
	{
		try
		{
			while (true)
			{
				var client = await _listener.AcceptTcpClientAsync(_stop.Token);
				if (_open < MostAtOnce)
					_ = ServeAsync(client);
				else
					client.Dispose();
			}
		}
		catch (Exception ignored) when (ignored is OperationCanceledException or SocketException or ObjectDisposedException) { }
	}

	async Task ServeAsync(TcpClient client)
	{
		Interlocked.Increment(ref _open);
		try
		{
			using (client)
			{
				// Connections from non-IP or non-local addresses are closed before anything is
				// read.
				if (client.Client.RemoteEndPoint is not IPEndPoint them || !Lan.IsLocal(them.Address))
					return;
				var stream = client.GetStream();
				var hello = new byte[33];
				using (var soon = CancellationTokenSource.CreateLinkedTokenSource(_stop.Token))
				{
					// A client that sends no full hello within five seconds is dropped through the
					// OperationCanceledException caught below.
					soon.CancelAfter(TimeSpan.FromSeconds(5));
					await stream.ReadExactlyAsync(hello, soon.Token);
				}
				CancellationToken stop = default;
				// FixedTimeEquals is false for keys of another length, so only 32-byte keys can
				// match; if several tests share a key, all are marked heard and the last one's
				// token ends the connection.
				foreach (var (test, entry) in _tests)
					if (CryptographicOperations.FixedTimeEquals(hello.AsSpan(0, 32), entry.Key))
					{
						_heard[test] = true;
						stop = entry.Ending.Token;
					}
				if (stop == default)
					return;
				client.NoDelay = true;
				var block = new byte[1 << 16];
				// Any other mode byte leaves the switch, and the connection closes.
				switch ((char)hello[32])
				{
					case 'D':
						Random.Shared.NextBytes(block);
						var rate = new byte[4];
						// The client sends its wanted rate as four little-endian bytes; zero or
						// less sends without limit.
						await stream.ReadExactlyAsync(rate, stop);
						var pace = new Pace(BinaryPrimitives.ReadInt32LittleEndian(rate));
						while (true)
						{
							await stream.WriteAsync(block, stop);
							Interlocked.Add(ref Traffic.Out, block.Length);
							await pace.AfterAsync(block.Length, stop);
						}
					case 'U':
						int got;
						// Counting goes on until the client closes its side and the read returns
						// 0.
						while ((got = await stream.ReadAsync(block, stop)) > 0)
							Interlocked.Add(ref Traffic.In, got);
						break;
					case 'P':
						while (true)
						{
							await stream.ReadExactlyAsync(block.AsMemory(0, 8), stop);
							await stream.WriteAsync(block.AsMemory(0, 8), stop);
						}
				}
			}
		}
		catch (Exception ignored) when (ignored is IOException or SocketException or OperationCanceledException or ObjectDisposedException) { }
		finally
		{
			Interlocked.Decrement(ref _open);
		}
	}

	public void Dispose()
	{
		_stop.Cancel();
		_listener.Stop();
	}
}

/// <summary>Holds sending to a given rate in megabits per second; zero or less means no limit.</summary>
internal sealed class Pace(int mbps)
{
	int _mbps = mbps;
	readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();
	long _sent;
	public async ValueTask AfterAsync(int bytes, CancellationToken stop)
	{
		if (_mbps <= 0)
			return;
		_sent += bytes;
		// At 10 Mbps, after 20 blocks of 65,536 bytes (1,310,720 bytes), due is 10,485,760 bits /
		// 10,000,000 = 1.049 s; if 0.5 s have passed, it waits about 0.549 s.
		var due = TimeSpan.FromSeconds(_sent * 8 / (_mbps * 1_000_000.0));
		if (due > _clock.Elapsed)
			await Task.Delay(due - _clock.Elapsed, stop);
	}
}

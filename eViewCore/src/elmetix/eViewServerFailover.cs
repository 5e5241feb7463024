/*
 * Opens TCP connections to the server by trying hosts in order until one accepts. For managed
 * hosts the order is Dns1, then Dns2, then the IPv4 literal from secData if it parses; any other
 * host is tried alone. Each host gets its own four-second budget, linked to the caller's token,
 * which covers name resolution and every address tried. The HTTP handler routes its connections
 * through this same path. A successful managed connection records its address, which
 * ResolveServerAddressAsync later returns without resolving again.
 */
using System.Net;
using System.Net.Http;
using System.Net.Sockets;

namespace elmetix;

/// <summary>
/// MyDeskViewer transport failover. Managed hosts are tried via DNS1, DNS2
/// and then the configured IPv4 literal; any other host is used as given.
/// </summary>
public static class EViewServerFailover
{
	public const string Dns1 = "c12.remote-host.example";
	public const string Dns2 = "c4.elmetix.pl";

	/// <summary>
	/// Shared across threads and accessed only through Volatile; empty until the first managed
	/// connection succeeds.
	/// </summary>
	private static string _lastConnectedAddress = "";
	private const int AttemptTimeoutMs = 4000;

	public static async Task<TcpClient> ConnectTcpAsync(string requestedHost, int port, CancellationToken ct)
	{
		Exception? lastError = null;
		string[] candidates = GetConnectionCandidates(requestedHost);

		foreach (string host in candidates)
		{
			ct.ThrowIfCancellationRequested();

			try
			{
				using CancellationTokenSource attempt = CancellationTokenSource.CreateLinkedTokenSource(ct);
				// The timeout spans resolution plus every address of this host, so one slow host
				// costs at most about four seconds before the next is tried.
				attempt.CancelAfter(AttemptTimeoutMs);

				IPAddress[] addresses = await ResolveAddressesAsync(host, attempt.Token).ConfigureAwait(false);

				foreach (IPAddress address in addresses)
				{
					TcpClient tcp = new(address.AddressFamily);

					try
					{
						await tcp.ConnectAsync(address, port, attempt.Token).ConfigureAwait(false);
						tcp.NoDelay = true;

						// Recorded for managed hosts only, so ResolveServerAddressAsync can return the
						// server address that last worked without resolving again.
						if (IsManagedHost(requestedHost))
						{
							Volatile.Write(ref _lastConnectedAddress, address.ToString());
						}
						return tcp;
					}
					catch (Exception ex) when (!ct.IsCancellationRequested && IsConnectionFailure(ex))
					{
						// Connect failures, including this host's timeout, fall through to the
						// next address. Once the caller's token is cancelled, the filter fails and
						// the next catch disposes the client and rethrows.
						lastError = ex;
						tcp.Dispose();
					}
					catch
					{
						tcp.Dispose();
						throw;
					}
				}
			}
			catch (Exception ex) when (!ct.IsCancellationRequested && IsConnectionFailure(ex))
			{
				// A resolution failure or host timeout moves on to the next candidate host.
				lastError = ex;
			}
		}

		// Reached when every candidate failed, or when there were none because a non-managed host
		// was blank; in that case the inner error is null.
		throw new IOException(
			"Cannot connect to MyDeskViewer server via " + string.Join(", ", candidates) + $" on port {port}.",
			lastError);
	}

	/// <summary>
	/// HTTP transport with the same domain-first failover used by the TCP
	/// remote-view connection.
	/// </summary>
	public static async ValueTask<Stream> ConnectHttpStreamAsync(
		SocketsHttpConnectionContext context,
		CancellationToken ct)
	{
		// The handler's requested host and port go through the same candidate list, so a managed
		// API host gets DNS failover too.
		TcpClient tcp = await ConnectTcpAsync(
			context.DnsEndPoint.Host,
			context.DnsEndPoint.Port,
			ct).ConfigureAwait(false);

		try
		{
			return tcp.GetStream();
		}
		catch
		{
			// The caller never receives the client if GetStream throws, so it must be disposed
			// here.
			tcp.Dispose();
			throw;
		}
	}

	public static SocketsHttpHandler CreateHttpHandler()
	{
		// Pooled connections are dropped after two minutes, or one minute idle, so later requests
		// open fresh connections through the failover.
		return new SocketsHttpHandler
		{
			ConnectCallback = ConnectHttpStreamAsync,
			PooledConnectionLifetime = TimeSpan.FromMinutes(2),
			PooledConnectionIdleTimeout = TimeSpan.FromMinutes(1)
		};
	}

	/// <summary>
	/// For managed hosts the last connected address is reused; otherwise
	/// DNS1/DNS2 are resolved first and the managed IPv4 literal is the backup.
	/// </summary>
	public static async Task<IPAddress> ResolveServerAddressAsync(
		string requestedHost,
		CancellationToken ct = default)
	{
		// A cached address from an earlier managed connection is returned as is, with no lookup,
		// until a later connection replaces it.
		if (IsManagedHost(requestedHost) &&
			IPAddress.TryParse(Volatile.Read(ref _lastConnectedAddress), out IPAddress? lastAddress))
		{
			return lastAddress;
		}

		Exception? lastError = null;

		foreach (string host in GetConnectionCandidates(requestedHost))
		{
			ct.ThrowIfCancellationRequested();

			try
			{
				using CancellationTokenSource attempt = CancellationTokenSource.CreateLinkedTokenSource(ct);
				attempt.CancelAfter(AttemptTimeoutMs);
				IPAddress[] addresses = await ResolveAddressesAsync(host, attempt.Token).ConfigureAwait(false);
				// Returns the first address, which is IPv4 when one exists; no connection is
				// attempted.
				return addresses[0];
			}
			catch (Exception ex) when (!ct.IsCancellationRequested && IsConnectionFailure(ex))
			{
				lastError = ex;
			}
		}

		throw new IOException("Cannot resolve MyDeskViewer server via DNS1, DNS2 or IP1 for " + requestedHost + ".", lastError);
	}

	private static string[] GetConnectionCandidates(string requestedHost)
	{
		string requested = (requestedHost ?? "").Trim();

		if (!IsManagedHost(requested))
		{
			// A blank non-managed host yields no candidates, so callers skip their loop and throw.
			return requested.Length == 0 ? Array.Empty<string>() : new[] { requested };
		}

		string literal = (secData.eViewServerIP ?? "").Trim();
		var hosts = new List<string>(2)
        {
            Dns1,
            Dns2
        };

		// The literal is added only if it parses as an IP address.
		if (IPAddress.TryParse(literal, out _))
		{
			hosts.Add(literal);
		}

		return hosts.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
	}

	private static bool IsManagedHost(string host)
	{
		if (string.IsNullOrWhiteSpace(host))
		{
			return false;
		}

		host = host.Trim();

		// Comparison is case-insensitive against the fixed names, the secData settings and any
		// subdomain of the public domain.
		return host.Equals(Dns1, StringComparison.OrdinalIgnoreCase) ||
			host.Equals(Dns2, StringComparison.OrdinalIgnoreCase) ||
			host.Equals(secData.eViewServerIP, StringComparison.OrdinalIgnoreCase) ||
			host.Equals(secData.eViewServerHost, StringComparison.OrdinalIgnoreCase) ||
			host.Equals(secData.eViewServerDNS, StringComparison.OrdinalIgnoreCase) ||
			host.Equals(secData.eViewApiHost, StringComparison.OrdinalIgnoreCase) ||
			host.Equals("api.elmetix.pl", StringComparison.OrdinalIgnoreCase) ||
			host.Equals("remote-host.example", StringComparison.OrdinalIgnoreCase) ||

			host.EndsWith(".remote-host.example", StringComparison.OrdinalIgnoreCase);
	}

	private static async Task<IPAddress[]> ResolveAddressesAsync(
		string host,
		CancellationToken ct)
	{
		// An IP literal skips DNS and becomes the only address.
		if (IPAddress.TryParse(host, out IPAddress? literal))
		{
			return new[] { literal };
		}

		IPAddress[] resolved = await Dns.GetHostAddressesAsync(host, ct).ConfigureAwait(false);

		// Keeps IPv4 and IPv6 only, drops duplicates and puts IPv4 first while keeping order
		// otherwise; for example, [v6 A, v4 B, v4 B] becomes [B, A].
		IPAddress[] addresses = resolved
			.Where(ip => ip.AddressFamily == AddressFamily.InterNetwork ||
						 ip.AddressFamily == AddressFamily.InterNetworkV6)
			.Distinct()
			.OrderBy(ip => ip.AddressFamily == AddressFamily.InterNetwork ? 0 : 1)
			.ToArray();

		if (addresses.Length == 0)
		{
			// An empty result becomes a HostNotFound socket error, so it counts as a connection
			// failure and the next candidate is tried.
			throw new SocketException((int)SocketError.HostNotFound);
		}

		return addresses;
	}

	private static bool IsConnectionFailure(Exception ex)
	{
		// Cancellation is included so a per-host timeout counts as a failure; every caller also
		// checks that its own token is not cancelled.
		return ex is SocketException or IOException or TimeoutException or OperationCanceledException;
	}
}

/*
 * Drives EViewServerFailover against local TcpListeners. A managed DNS name falls back to
 * secData.eViewServerIP, and a literal address is dialed directly. A host with no reachable
 * candidate throws IOException, and the CreateHttpHandler handler carries a real HTTP exchange.
 * Each test sets eViewServerIP first, because it is static and shared between the tests.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using elmetix;

namespace eViewTests;

/// <summary>
/// The only tests that set secData; the two DNS names do not resolve on this machine.
/// </summary>
public class ServerFailoverTests
{
	/// <summary>
	/// Port 0 lets the system choose a free port, which is read back from the bound endpoint.
	/// </summary>
	private static TcpListener StartListener(out int port, IPAddress? address = null)
	{
		TcpListener listener = new(address ?? IPAddress.Loopback, 0);
		listener.Start();
		port = ((IPEndPoint)listener.LocalEndpoint).Port;
		return listener;
	}

	[Fact]
	public async Task ManagedHostFallsBackToTheConfiguredAddress()
	{
		// Dns1 does not resolve here, so reaching the listener shows that the configured address
		// was used.
		secData.eViewServerIP = "127.0.0.1";
		TcpListener listener = StartListener(out int port);
		// A second loopback address, so this listener is reached only through its own address.
		TcpListener unmanaged = StartListener(out int unmanagedPort, IPAddress.Parse("127.0.0.2"));
		try
		{
			using TcpClient client = await EViewServerFailover.ConnectTcpAsync(EViewServerFailover.Dns1, port, CancellationToken.None);
			// A later connection to an unmanaged host does not change the managed server address.
			using TcpClient other = await EViewServerFailover.ConnectTcpAsync("127.0.0.2", unmanagedPort, CancellationToken.None);

			Assert.Equal(IPAddress.Loopback, ((IPEndPoint)client.Client.RemoteEndPoint!).Address);
			// After both connects, Dns2 still resolves to the configured address and not to
			// 127.0.0.2.
			Assert.Equal(IPAddress.Loopback, await EViewServerFailover.ResolveServerAddressAsync(EViewServerFailover.Dns2));
		}
		finally
		{
			listener.Stop();
			unmanaged.Stop();
		}
	}

	[Fact]
	public async Task LoopbackAddressConnectsDirectly()
	{
		// Left blank, so the configured-address fallback cannot be what connects.
		secData.eViewServerIP = "";
		TcpListener listener = StartListener(out int port);
		try
		{
			using TcpClient client = await EViewServerFailover.ConnectTcpAsync("127.0.0.1", port, CancellationToken.None);

			Assert.True(client.Connected);
		}
		finally
		{
			listener.Stop();
		}
	}

	[Fact]
	public async Task HostsWithoutAReachableCandidateThrowIOException()
	{
		secData.eViewServerIP = "";

		// A blank host throws IOException with no inner exception.
		IOException blank = await Assert.ThrowsAsync<IOException>(() => EViewServerFailover.ConnectTcpAsync("  ", 80, CancellationToken.None));
		Assert.Null(blank.InnerException);

		// A blank configured address leaves only the two DNS names.
		IOException managed = await Assert.ThrowsAsync<IOException>(() => EViewServerFailover.ConnectTcpAsync(EViewServerFailover.Dns1, 80, CancellationToken.None));
		// With no configured address, the message lists both DNS names and the port.
		Assert.Contains(EViewServerFailover.Dns1 + ", " + EViewServerFailover.Dns2 + " on port 80", managed.Message);
	}

	[Fact]
	public async Task HttpClientOnTheFailoverHandlerGetsTheListenersAnswer()
	{
		secData.eViewServerIP = "";
		TcpListener listener = StartListener(out int port);
		try
		{
			// Minimal server: reads until the blank line that ends the headers, then answers with
			// a five-byte body and closes the connection.
			Task serve = Task.Run(async () =>
			{
				using TcpClient peer = await listener.AcceptTcpClientAsync();
				NetworkStream stream = peer.GetStream();
				byte[] buffer = new byte[4096];
				string request = "";
				// Loops because the headers can arrive in several chunks; a read of 0 means the
				// client closed.
				while (!request.Contains("\r\n\r\n"))
				{
					int read = await stream.ReadAsync(buffer);
					if (read == 0) break;
					request += Encoding.ASCII.GetString(buffer, 0, read);
				}
				await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 5\r\nConnection: close\r\n\r\nhello"));
			});

			using HttpClient http = new(EViewServerFailover.CreateHttpHandler());
			Assert.Equal("hello", await http.GetStringAsync($"http://127.0.0.1:{port}/"));
			// Awaited so that an exception in the server task fails the test.
			await serve;
		}
		finally
		{
			listener.Stop();
		}
	}
}

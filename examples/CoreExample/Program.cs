using System.Net.Sockets;
using elmetix;

// Connects to a server through the core's failover transport and prints the address reached.
// Usage: CoreExample <host> <port>
if (args.Length != 2 || !int.TryParse(args[1], out int port))
{
	Console.Error.WriteLine("Usage: CoreExample <host> <port>");
	return 2;
}

try
{
	using TcpClient client = await EViewServerFailover.ConnectTcpAsync(args[0], port, CancellationToken.None);
	Console.WriteLine("Connected to " + client.Client.RemoteEndPoint);
	return 0;
}
catch (IOException ex)
{
	Console.Error.WriteLine(ex.Message);
	return 1;
}

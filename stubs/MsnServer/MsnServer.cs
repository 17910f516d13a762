// Stand-in for the messenger network: a server and a client on this machine. The server side
// sends one contact's UBX command (personal status with the song now playing, MSNP11) to the
// client over a real TCP connection on port 1863 of the address the plug-in's raw socket binds.
//   MsnServer.exe <contact> <title> <artist>
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace MsnServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			IPAddress[] addresses = Dns.Resolve(Dns.GetHostName()).AddressList;
			IPAddress address = addresses[addresses.Length - 1];
			string payload = "<Data><PSM></PSM><CurrentMedia>\\0Music\\01\\0{0} - {1}\\0" + args[1] + "\\0" + args[2]
				+ "\\0\\0\\0</CurrentMedia></Data>";
			byte[] command = Encoding.UTF8.GetBytes("UBX " + args[0] + " " + Encoding.UTF8.GetByteCount(payload) + "\r\n" + payload);

			TcpListener listener = new TcpListener(address, 1863);
			listener.Start();
			TcpClient client = new TcpClient();
			client.Connect(address, 1863);
			Socket server = listener.AcceptSocket();
			server.Send(command);
			// The client reads the whole command and closes first, so the listening port is free
			// for the next run.
			byte[] received = new byte[command.Length];
			for (int read = 0; read < received.Length; )
			{
				read += client.GetStream().Read(received, read, received.Length - read);
			}
			client.Close();
			server.Close();
			listener.Stop();
			Console.WriteLine(Encoding.UTF8.GetString(received));
			return 0;
		}
	}
}

// Stand-in for the plug-in's update web site: a small HTTP server on 127.0.0.1 that answers each
// GET with the file under <folder> at the request's path, or 404. It also takes the request as a
// proxy receives it (the whole URL on the request line), so the plug-in reaches it through
// http_proxy=http://127.0.0.1:<port> with its own URL unchanged.
//   UpdateServer.exe <port> <folder>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace UpdateServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, Int32.Parse(args[0]));
			listener.Start();
			while (true)
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					NetworkStream stream = client.GetStream();
					StreamReader reader = new StreamReader(stream);
					string[] request = reader.ReadLine().Split(' ');
					while (!String.IsNullOrEmpty(reader.ReadLine()))
					{
					}
					string path = request[1].StartsWith("/") ? request[1] : new Uri(request[1]).AbsolutePath;
					string file = Path.Combine(args[1], Uri.UnescapeDataString(path).TrimStart('/'));
					bool found = File.Exists(file);
					string status = found ? "200 OK" : "404 Not Found";
					byte[] body = found ? File.ReadAllBytes(file) : Encoding.ASCII.GetBytes(status);
					Console.WriteLine(request[0] + " " + request[1] + " " + status);
					byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 " + status + "\r\nContent-Type: text/plain\r\nContent-Length: "
						+ body.Length + "\r\nConnection: close\r\n\r\n");
					stream.Write(head, 0, head.Length);
					stream.Write(body, 0, body.Length);
				}
			}
		}
	}
}

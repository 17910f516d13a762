using System;
using System.Net;
using System.Net.Sockets;

namespace MLP
{
	/// <summary>
	/// Receives every TCP datagram addressed to one local address, IP header included, and raises
	/// PacketArrival for each. A raw socket needs root (Administrator on Windows).
	/// </summary>
	public class RawSocket
	{
		public delegate void PacketArrivedEventHandler(Object sender, PacketArrivedEventArgs e);

		public class PacketArrivedEventArgs : EventArgs
		{
			/// <summary>Exactly one received datagram.</summary>
			public byte[] ReceiveBuffer;
		}

		public event PacketArrivedEventHandler PacketArrival;
		public bool KeepRunning = false;
		private Socket socket;
		private byte[] buffer = new byte[65535];

		public void CreateAndBindSocket(string ip)
		{
			socket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Tcp);
			socket.Bind(new IPEndPoint(IPAddress.Parse(ip), 0));
		}

		/// <summary>
		/// Starts receiving and returns at once; each datagram raises PacketArrival on a pool thread.
		/// </summary>
		public void Run()
		{
			socket.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(OnReceive), null);
		}

		/// <summary>Stops receiving and closes the socket; a handler for its owner's Disposed event.</summary>
		public void Shutdown(object sender, EventArgs e)
		{
			KeepRunning = false;
			if (socket != null) // null when CreateAndBindSocket failed
			{
				socket.Close();
			}
		}

		private void OnReceive(IAsyncResult ar)
		{
			int received;
			try
			{
				received = socket.EndReceive(ar);
			}
			catch (ObjectDisposedException)
			{
				return; // Shutdown closed the socket
			}
			PacketArrivedEventArgs e = new PacketArrivedEventArgs();
			e.ReceiveBuffer = new byte[received];
			Array.Copy(buffer, e.ReceiveBuffer, e.ReceiveBuffer.Length);
			if (PacketArrival != null)
			{
				PacketArrival(this, e);
			}
			if (KeepRunning)
			{
				Run();
			}
		}
	}
}

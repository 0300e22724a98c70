using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using Selrelix.EROA.EmbeddedORB.EIOP;

namespace Selrelix.EROA.EmbeddedORB.Communication.Sockets
{
	/// <summary>
	/// An orb communication medium that uses UDP sockets
	/// </summary>
	public class ORBCommUDP : ORB_Communication
	{
		#region private variables
		/// <summary>
		/// The UDP client used for incoming and outgoing data
		/// </summary>
		protected UdpClient a_oUdpClient;

		/// <summary>
		/// Handling of received packets
		/// </summary>
		protected PacketReceptionHandler a_oReceptionHandler = new PacketReceptionHandler();

		/// <summary>
		/// Remote IP end point from which we have last received something.
		/// </summary>
		private IPEndPoint a_oRemoteEndpoint = new IPEndPoint(IPAddress.Any,0);

		/// <summary>
		/// Whether the client came connected to a default remote host. Read once, because Mono
		/// reports a bound socket as connected after its first datagram.
		/// </summary>
		private bool a_bConnected;

		/// <summary>
		/// Received packets, in the order they arrived, until receive takes them.
		/// </summary>
		protected ConcurrentQueue<EIOP_DataPacket> a_oReceivedPackets = new ConcurrentQueue<EIOP_DataPacket>();

		/// <summary>
		/// Indicates successfully received packet, one count for each packet in the queue.
		/// </summary>
		protected Semaphore a_oPacketReceivedEvent = new Semaphore(0, int.MaxValue);

		/// <summary>
		/// Remote end point of the Cmounication.
		/// </summary>
		public EndPoint RemoteEndPoint
		{
			get
			{
				return a_oRemoteEndpoint;
			}
		}
		#endregion private variables

		#region public methods

		/// <summary>
		/// Initializes the socket based communication with the passed UDP client.
		/// </summary>
		/// <param name="p_oUdpClient">UDP client to be used for communication.</param>
		public ORBCommUDP(UdpClient p_oUdpClient)
		{
			a_oUdpClient = p_oUdpClient;
			a_bConnected = isOpen();
			// Reception begins at construction, so packets arriving before the first receive call
			// still set the event.
			BeginReceive();
		}

		/// <summary>
		/// Gets or sets the time out in milliseconds to wait for data.
		/// </summary>
		public int ReadTimeout
		{
			get	{return a_oUdpClient.Client.ReceiveTimeout;}
			set {a_oUdpClient.Client.ReceiveTimeout = value;}
		}

		/// <summary>
		/// Gets or sets the time out in milliseconds to wait for the transmission.
		/// </summary>
		public int WriteTimeout
		{
			get	{return a_oUdpClient.Client.SendTimeout;}
			set {a_oUdpClient.Client.SendTimeout = value;}
		}

		/// <summary>
		/// Checks if the communication medium is open.
		/// </summary>
		/// <returns>True if the communication is open.</returns>
		public bool isOpen()
		{
			try
			{
			return a_oUdpClient.Client.Connected;
			}
			catch (Exception)
			{
				return false;
			}
		}
   
		/// <summary>
		/// Closes the communication medium.
		/// </summary>
		public void close()
		{
			a_oUdpClient.Close();
		}

		/// <summary>
		/// Sends an orb packet.
		/// </summary>
		/// <param name="p_oEIOP_Packet">The packet to send.</param>
		public void send(EIOP_DataPacket p_oEIOP_Packet)
		{
			// A connected client sends to its default remote host; a client that is only bound
			// answers the endpoint it last received from.
			if(a_bConnected)
				a_oUdpClient.Client.Send(p_oEIOP_Packet.PacketStream);
			else
				a_oUdpClient.Client.SendTo(p_oEIOP_Packet.PacketStream, a_oRemoteEndpoint);
		}

		/// <summary>
		/// Receives an orb packet.
		/// </summary>
		/// <returns>The received packed.</returns>
		public EIOP_DataPacket receive(int p_iTimeout)
		{
			if(a_oPacketReceivedEvent.WaitOne(p_iTimeout,false))
			{
				// The oldest packet is taken from the queue, which the callback thread only adds to.
				EIOP_DataPacket l_oPacket;
				a_oReceivedPackets.TryDequeue(out l_oPacket);
				return l_oPacket;
			}
			else
			{
				// A timeout surfaces as an exception instead of a null packet, so callers must
				// catch it.
				throw new ORBCommunicationException("ORB communication timeout.");
			}
		}
		#endregion public methods

		#region private and protected methods
		/// <summary>
		/// Start receiving an incoming datagram.
		/// Has to be restarted after every received datagram.
		/// </summary>
		protected void BeginReceive()
		{
			// Reception is started once the socket is bound, by connecting or by binding it to a
			// local endpoint; a client that is neither, or one that is closed, never receives.
			if((a_oUdpClient.Client != null) && a_oUdpClient.Client.IsBound)
			{
				try
				{                   
					a_oUdpClient.BeginReceive(new AsyncCallback(ReadCallback), null);
				}
				catch (Exception)
				{
					// Ignore errors when starting the reception.
				}                
			}
		}

		/// <summary>
		/// Is called everytime a datagram arrives at the UDP client.
		/// </summary>
		/// <param name="p_oAsyncResult">Contains information about the network request.</param>
		protected void ReadCallback(IAsyncResult p_oAsyncResult)
		{
			int iLength = 0;
			try
			{

				// EndReceive fills a_oRemoteEndpoint with the sender of this datagram, so
				// RemoteEndPoint always reflects the most recent arrival, which may not be the
				// peer this client sends to.
				byte[] abtPacket = a_oUdpClient.EndReceive(p_oAsyncResult, ref a_oRemoteEndpoint);
				// Each datagram is parsed from a fresh handler state, so a partial packet left
				// from an earlier datagram is discarded rather than continued.
				a_oReceptionHandler.reset();
                // Bytes after the first finished packet in a datagram are not parsed; at most one
                // packet is taken per datagram.
                for( iLength = 0; (iLength < abtPacket.Length) && (a_oReceptionHandler.Mode != ReceptionMode.Finished); iLength++)
				{
					a_oReceptionHandler.receiveByte(abtPacket[iLength]);
					if(a_oReceptionHandler.Mode == ReceptionMode.Finished)
					{
						// The packet is queued and counted, so packets that finish before receive
						// runs are each read in turn.
						a_oReceivedPackets.Enqueue(a_oReceptionHandler.ReceivedDataPacket);
						a_oPacketReceivedEvent.Release();
						break;
					}
				}
			}
			catch(Exception)
			{
				// Ignore incorrect packets.
			}
			// Reception must be restarted after every datagram, including failed ones; otherwise
			// no further data would ever arrive.
			BeginReceive();
		}
		#endregion private and protected methods
	}
}

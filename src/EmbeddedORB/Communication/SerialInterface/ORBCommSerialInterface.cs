using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Threading;
using Selrelix.EROA.EmbeddedORB.EIOP;

namespace Selrelix.EROA.EmbeddedORB.Communication.SerialInterface
{
	/// <summary>
	/// ORB communication over a serial port.
	/// </summary>
	public class ORBCommSerialInterface : ORB_CommunicationSync, ORB_Communication
	{
		//*******************************************************
		// Fields
		#region fields

		private const byte SYNC_CHARACTER = 0xFF;
		/// <summary>
		/// Number of 0xFF bytes sent before each packet; 0 sends the packet unchanged.
		/// </summary>
		protected int a_iSyncCount; // needed for sending sync characters before data packet

		protected SerialPort a_oSerialPort;
		/// <summary>
		/// One shared handler assembles bytes from the serial event thread into packets, which are
		/// queued and counted until receive takes them.
		/// </summary>
		protected PacketReceptionHandler a_oReceptionHandler = new PacketReceptionHandler();
		protected ConcurrentQueue<EIOP_DataPacket> a_oReceivedPackets = new ConcurrentQueue<EIOP_DataPacket>();
		protected Semaphore a_oPacketReceivedEvent = new Semaphore(0, int.MaxValue);

		#endregion

		//*******************************************************
		// Constructors
		#region constructors

		public ORBCommSerialInterface(SerialPort p_oSerialPort)
		{
			a_oSerialPort = p_oSerialPort;

			// read single chracters...
			a_oSerialPort.ReceivedBytesThreshold = 1;

			// reset packet handler
			a_oReceptionHandler.reset();

			// register an event handler...
			a_oSerialPort.DataReceived += new SerialDataReceivedEventHandler(dataReceived);
		}

		#endregion

		//***************************************************************
		// Properties
		#region properties

		public int ReadTimeout
		{
			get { return a_oSerialPort.ReadTimeout; }
			set { a_oSerialPort.ReadTimeout = value; }
		}

		public int WriteTimeout
		{
			get { return a_oSerialPort.WriteTimeout; }
			set { a_oSerialPort.WriteTimeout = value; }
		}

		#endregion

		//***************************************************************
		// Public methods
		#region public methods

		public bool isOpen()
		{
			return a_oSerialPort.IsOpen;
		}


		public void close()
		{
			a_oSerialPort.Close();
		}


		public EIOP_DataPacket receive(int p_iTimeout)
		{
			if (a_oPacketReceivedEvent.WaitOne(p_iTimeout, false))
			{
				// Returns the oldest finished packet.
				EIOP_DataPacket l_oPacket;
				a_oReceivedPackets.TryDequeue(out l_oPacket);
				return l_oPacket;
			}
			throw new ORBCommunicationException("ORB communication timeout.");
		}


		public void send(EIOP_DataPacket p_oEIOP_Packet)
		{
			byte[] abtPacket = p_oEIOP_Packet.PacketStream;

			if (a_iSyncCount > 0)
			{
				// With a sync count of 3 and a 10-byte packet the frame is 13 bytes: three 0xFF
				// then the packet.
				byte[] abtSyncedPacket = new byte[a_iSyncCount + abtPacket.Length];
				for (int i = 0; i < a_iSyncCount; i++)
				{
					abtSyncedPacket[i] = SYNC_CHARACTER;
				}
				abtPacket.CopyTo(abtSyncedPacket, a_iSyncCount);	// stream after the SYNC-Chars. 

				abtPacket = abtSyncedPacket;
			}

			a_oSerialPort.Write(abtPacket, 0, abtPacket.Length);
		}

		public int Synchronization
		{
			get { return a_iSyncCount; }
			set
			{
				// Negative values are ignored and the old count is kept.
				if (value >= 0)
					a_iSyncCount = value;
			}
		}
		#endregion

		//***************************************************************
		// private methods
		#region private methods

		private void dataReceived(object p_oSender, SerialDataReceivedEventArgs e)
		{
			if (e.EventType == SerialData.Chars)
			{
				try
				{
					// Drains all buffered bytes at once, since one event can cover several bytes.
					while (a_oSerialPort.BytesToRead > 0)
					{
						a_oReceptionHandler.receiveByte((byte)a_oSerialPort.ReadByte());

						// Paket komplett??
						if (a_oReceptionHandler.Mode == ReceptionMode.Finished)
						{
							// Each complete packet is queued at once, so the bytes after it start
							// the next one; read errors are swallowed.
							a_oReceivedPackets.Enqueue(a_oReceptionHandler.ReceivedDataPacket);
							a_oPacketReceivedEvent.Release();
						}
					}

				}
				catch { }
			}
		}




		#endregion
	}
}

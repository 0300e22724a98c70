/*
 * Adapts a NativeSerialPort to ORB_Communication. Send writes a packet's stream to the port.
 * Receive reads one byte at a time from the port into one shared PacketReceptionHandler until the
 * handler reports a finished packet or the timeout passes.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;

using Selrelix.EROA.EmbeddedORB.EIOP;

namespace Selrelix.EROA.EmbeddedORB.Communication.SerialInterface
{
	public class ORBCommNativeSerial : ORB_Communication
	{
		protected NativeSerialPort a_oPort;
		protected PacketReceptionHandler a_oReceptionHandler = new PacketReceptionHandler();

		public ORBCommNativeSerial(NativeSerialPort p_oNativeSerialPort)
		{
			a_oPort = p_oNativeSerialPort;
			a_oReceptionHandler.reset();
		}



		public int ReadTimeout
		{
			set
			{ 
				a_oPort.ReadTimeout = value; 
			}
			get { return a_oPort.ReadTimeout; }
		}

		public int WriteTimeout
		{
			set 
			{ 
				a_oPort.WriteTimeout = value; 
			}
			get { return a_oPort.WriteTimeout; }
		}


		public bool isOpen()
		{
			return a_oPort.isOpen;
		}

		public void close()
		{
			a_oPort.close();
		}


		public EIOP_DataPacket receive(int p_iTimeout)
		{
			int iTimeoutEnd = Environment.TickCount + p_iTimeout;
			// The deadline is checked only between reads, so one byte is read per pass.
			while (Environment.TickCount < iTimeoutEnd)
			{
				a_oReceptionHandler.receiveByte( a_oPort.readByte() );
				if (a_oReceptionHandler.Mode == ReceptionMode.Finished)
				{
					return a_oReceptionHandler.ReceivedDataPacket;
				}
			}

			// The handler is not reset here, so bytes already fed to it stay in its state for the
			// next call.
			throw new ORBCommunicationException("ORB communication timeout.");
		}

		public void send(EIOP_DataPacket p_oEIOP_Packet)
		{
			a_oPort.write(p_oEIOP_Packet.PacketStream);
		}


	}
}

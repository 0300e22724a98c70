/*
 * Wraps an inter-core channel, reached through native icc.dll calls, as an ORB_Communication
 * transport that moves whole EIOP packets. The constructor opens the channel, and a nonzero handle
 * marks it open. close zeroes the handle, after which send and receive throw. send writes a
 * packet's bytes and then raises an event for the other side. receive waits for that event, reads
 * a buffer and feeds it byte by byte into the shared reception handler until the handler reports a
 * finished packet.
 */
using System;
using Selrelix.EROA.EmbeddedORB.EIOP;

namespace Selrelix.EROA.EmbeddedORB.Communication.ICC
{
    public class ORBCommICC : ORB_Communication
    {
        /// <summary>
        /// Zero means closed or never opened; isOpen tests only this value.
        /// </summary>
        private uint a_oHandle;
        protected PacketReceptionHandler a_oReceptionHandler = new PacketReceptionHandler();

        public ORBCommICC(int p_iChannel)
        {
            // Channel 3, for example, opens the device name "ICC3:".
            a_oHandle = ICCOpen("ICC" + p_iChannel + ":");
            if (!isOpen())
            {
                // A failed open means no object is ever returned for an unusable channel.
                throw new Exception("Couldn't open Inter Core Communication Channel!");
            }

            a_oReceptionHandler.reset();
        }

        /// <summary>
        /// Both timeout properties throw on every get and set; receive takes its timeout as an
        /// argument instead.
        /// </summary>
        public int ReadTimeout
        {
            get
            {
                throw new NotImplementedException("getReadTimeout() is not implemented");
            }
            set
            {
                throw new NotImplementedException("setReadTimeout() is not implemented");
            }
        }

        public int WriteTimeout
        {
            get
            {
                throw new NotImplementedException("getWriteTimeout() is not implemented");
            }
            set
            {
                throw new NotImplementedException("setWriteTimeout() is not implemented");
            }
        }

        public bool isOpen()
        {
            return (a_oHandle != 0);
        }

        public void close()
        {
            if (isOpen())
            {
                ICCClose(a_oHandle);
                a_oHandle = 0;
            }
        }

        public EIOP_DataPacket receive(int p_iTimeout)
        {
	        byte	[]pcBuffer		= new byte[EIOP_DataPacket.EIOP_PACKET_LENGTH];

	        if (isOpen())
	        {
                // Waits up to p_iTimeout milliseconds without resetting the event; if no event
                // comes in time, control falls through to the timeout exception.
                if (ICCWaitEvent(a_oHandle, false, (uint)p_iTimeout))
		        {
                    // The handler is reset so bytes left from an earlier, unfinished read are not
                    // joined to this packet.
                    a_oReceptionHandler.reset();

                    ICCRead(a_oHandle, 0, EIOP_DataPacket.EIOP_DATA_PACKET_LENGTH, pcBuffer);
                    // Calls the wait again with the reset flag and zero wait time after reading,
                    // so the same signal is not taken by the next receive.
                    ICCWaitEvent(a_oHandle, true, 0);

                    // Returns at the first byte that completes a packet; if the buffer ends first,
                    // the timeout exception below is thrown.
                    for (int i = 0; i < EIOP_DataPacket.EIOP_PACKET_LENGTH; i++)
			        {
				        a_oReceptionHandler.receiveByte(pcBuffer[i]);

                        if (a_oReceptionHandler.Mode == ReceptionMode.Finished)
				        {
					        return a_oReceptionHandler.ReceivedDataPacket;
				        }
			        }
		        }

		        throw new ORBCommunicationException("ORB communication timeout.");
	        }
	        throw new ORBCommunicationException("No communication available.");
        }

        public void send(EIOP_DataPacket p_oEIOP_Packet)
        {
	        byte[]	packetStream = p_oEIOP_Packet.PacketStream;

	        if (isOpen())
	        {
                // Before writing, calls the wait with the reset flag and zero wait time; after
                // writing, ICCCreateEvent raises the event that receive on the other side waits
                // for.
                ICCWaitEvent(a_oHandle, true, 0);

                ICCWrite(a_oHandle, 0, (uint)packetStream.Length, packetStream);
                ICCCreateEvent(a_oHandle);
	        }
	        else
	        {
		        throw new ORBCommunicationException("No communication available.");
	        }
        }

        [System.Runtime.InteropServices.DllImport("icc.dll")]
        private static extern uint ICCOpen(string DeviceName);
        [System.Runtime.InteropServices.DllImport("icc.dll")]
        private static extern void ICCClose(uint hDevice);
        [System.Runtime.InteropServices.DllImport("icc.dll")]
        private static extern bool ICCWrite(uint hDevice, uint dwDataOffset, uint dwDataSize,
                    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] pDataBuffer);
        [System.Runtime.InteropServices.DllImport("icc.dll")]
        private static extern bool ICCRead(uint hDevice, uint dwDataOffset, uint dwDataSize,
                    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] pDataBuffer);
        [System.Runtime.InteropServices.DllImport("icc.dll")]
        private static extern bool ICCCreateEvent(uint hDevice);
        [System.Runtime.InteropServices.DllImport("icc.dll")]
        private static extern bool ICCWaitEvent(uint hDevice, bool bResetEvent, uint dwWaitTime);
    }
}

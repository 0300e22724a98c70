/*
 * Adapts a D2XX_Driver port to ORB_Communication by framing EIOP packets over it. receive feeds
 * incoming bytes one by one into a PacketReceptionHandler until a whole packet is assembled, and
 * it waits on the driver's reception event whenever no bytes are pending. send writes a packet's
 * byte stream, optionally preceded by a run of 0xFF sync bytes. The handler keeps its state
 * between receive calls, so a packet that is partly read when one call times out is continued by
 * the next call.
 */
using System;
using System.Collections.Generic;
using Selrelix.EROA.EmbeddedORB.EIOP;

namespace Selrelix.EROA.EmbeddedORB.Communication.USB
{
    public class ORBCommUSB : ORB_CommunicationSync, ORB_Communication
    {
        #region Constants
        private const byte SYNC_CHARACTER = 0xFF;
        #endregion

        #region Attributes
        protected PacketReceptionHandler a_oReceptionHandler = new PacketReceptionHandler();
        /// <summary>
        /// The number of 0xFF bytes put before each sent packet; 0 sends the packet alone.
        /// </summary>
        protected int a_iSyncCount = 0;
        protected D2XX_Driver a_oUsbPort = null;
        #endregion

        #region Properties
        public int ReadTimeout { get { return (int)(a_oUsbPort.ReadTimeout); } set { a_oUsbPort.ReadTimeout = (uint)value; } }

        public int WriteTimeout { get { return (int)(a_oUsbPort.WriteTimeout); } set { a_oUsbPort.WriteTimeout = (uint)value; } }
        #endregion

        #region Constructors
        public ORBCommUSB(D2XX_Driver p_oUsbPort)
        {
            a_oUsbPort = p_oUsbPort;
            a_oReceptionHandler.reset();
        }
        #endregion

        #region Methods
        public bool isOpen()
        {
            return a_oUsbPort.isOpen;
        }

        public void close()
        {
            a_oUsbPort.close();
        }

        /// <summary>
        /// The deadline is computed once. With a timeout of 300 starting at tick 1000, bytes are
        /// accepted until tick 1300. Reading ReceivedDataPacket also resets the handler for the
        /// next packet. Bytes still queued after a finished packet stay in the driver for the next
        /// call.
        /// </summary>
        public EIOP_DataPacket receive(int p_iTimeout)
        {
            int l_iEndTick = Environment.TickCount + p_iTimeout;

            while (Environment.TickCount < l_iEndTick)
            {
                while ((a_oUsbPort.BytesToRead > 0) && (Environment.TickCount < l_iEndTick))
                {
                    a_oReceptionHandler.receiveByte(a_oUsbPort.readByte());

                    if (a_oReceptionHandler.Mode == ReceptionMode.Finished)
                        return a_oReceptionHandler.ReceivedDataPacket;
                }

                // The remaining time is what the driver wait gets; if the deadline has already
                // passed, it does not wait.
                int l_iPartTimeout = l_iEndTick - Environment.TickCount;
                if (l_iPartTimeout < 0)
                    l_iPartTimeout = 0;

                a_oUsbPort.waitReceptionEvent(l_iPartTimeout);
            }

            // Reached when the deadline passes without a finished packet. Any partial packet stays
            // in the handler.
            throw new ORBCommunicationException("ORB communication timeout.");
        }

        public void send(EIOP.EIOP_DataPacket p_oEIOP_Packet)
        {
            byte[] l_abtPacketStream = p_oEIOP_Packet.PacketStream;

            //check Synchronization count and add bytes if needed
            if (a_iSyncCount > 0)
            {
                byte[] l_abtSyncedPacketStream = new byte[a_iSyncCount + l_abtPacketStream.Length];

                // With a sync count of 3 and a 10-byte packet, the stream sent is 13 bytes: FF FF
                // FF, then the packet.
                for (int i = 0; i < a_iSyncCount; i++)
                    l_abtSyncedPacketStream[i] = SYNC_CHARACTER;

                l_abtPacketStream.CopyTo(l_abtSyncedPacketStream, a_iSyncCount);

                l_abtPacketStream = l_abtSyncedPacketStream;
            }
            //send data stream
            a_oUsbPort.write(l_abtPacketStream);
        }

        public int Synchronization
        {
            get { return a_iSyncCount; }
            // Negative values are ignored and the previous count is kept.
            set { if (value >= 0) a_iSyncCount = value; }
        }
        #endregion
    }
}

using System;
using System.Net.Sockets;
using System.Threading;
using Selrelix.EROA.EmbeddedORB.EIOP;

namespace Selrelix.EROA.EmbeddedORB.Communication.Sockets
{
    /// <summary>
    /// Reads one byte at a time asynchronously and feeds each byte into the frame state machine.
    /// The constructor starts receiving at once, so the socket must already be connected.
    /// </summary>
    public class ORBCommSocket : ORB_Communication
    {
        protected Socket a_oSocket;

        protected PacketReceptionHandler a_oReceptionHandler = new PacketReceptionHandler();       
        protected Byte[] a_abtReceivedByte = new byte[1];

        protected AutoResetEvent a_oPacketReceivedEvent = new AutoResetEvent(false);

        public ORBCommSocket(Socket p_oSocket)
        {
            a_oSocket = p_oSocket;
            a_oReceptionHandler.reset();
            BeginReceive();
        }

        protected void BeginReceive()
        {
            a_oSocket.BeginReceive(a_abtReceivedByte, 0, 1, SocketFlags.None, new AsyncCallback(ReadCallback), this);
        }

        /// <summary>
        /// After a bad frame (EIOP_DataPacketException) receiving simply continues. A zero-byte
        /// read, a listed disconnect error or a disposed socket stops receiving, resets the handler
        /// and sets the event, so a waiting receive wakes and throws a timeout.
        /// </summary>
        protected void ReadCallback(IAsyncResult p_oAsyncResult)
        {
            bool beginReceiveAgain = false;

            try
            {
                int iBytesRead = a_oSocket.EndReceive(p_oAsyncResult);

                if (iBytesRead > 0)
                {
                    a_oReceptionHandler.receiveByte(a_abtReceivedByte[0]);

                    if (a_oReceptionHandler.Mode == ReceptionMode.Finished)
                    {
                        a_oPacketReceivedEvent.Set();
                    }
                    beginReceiveAgain = true;
                }
            }
            catch (EIOP_DataPacketException)
            {
                beginReceiveAgain = true;
            }
            catch (SocketException e)
            {
                switch ((SocketError)e.ErrorCode)
                {
                    case SocketError.TooManyOpenSockets:
                    case SocketError.ConnectionAborted:
                    case SocketError.ConnectionReset:
                    case SocketError.Disconnecting:
                        break;
                    default:
                        // Any other socket error is rethrown on the I/O callback thread, and
                        // receiving ends.
                        throw;
                }
            }
            catch (ObjectDisposedException)
            {
            }

            if (beginReceiveAgain)
            {
                BeginReceive();
            }
            else
            {
                a_oReceptionHandler.reset();
                a_oPacketReceivedEvent.Set();
            }
        }

        public int ReadTimeout
        {
            get
            {
                return a_oSocket.ReceiveTimeout;
            }
            set
            {
                a_oSocket.ReceiveTimeout = value;
            }
        }


        public int WriteTimeout
        {
            get
            {
                return a_oSocket.SendTimeout;
            }
            set
            {
                a_oSocket.SendTimeout = value;
            }
        }
           

        public bool isOpen()
        {
            return a_oSocket.Connected;
        }
 

        public void close()
        {
            a_oSocket.Close();
        }

        /// <summary>
        /// The Finished check tells a real packet apart from the wake-up that is signalled on
        /// disconnect. The returned object belongs to the handler, so read it before the next frame
        /// can complete.
        /// </summary>
        public EIOP_DataPacket receive(int p_iTimeout)
        {
            if (a_oPacketReceivedEvent.WaitOne(p_iTimeout, false) && a_oReceptionHandler.Mode == ReceptionMode.Finished)
            {
                return a_oReceptionHandler.ReceivedDataPacket;
            }
            else
            {
                throw new ORBCommunicationException("ORB communication timeout.");
            }
        }
 
        public void send(EIOP_DataPacket p_oEIOP_Packet)
        {
            try
            {
                a_oSocket.Send(p_oEIOP_Packet.PacketStream);
            }
            catch (SocketException e)
            {
                throw e;
            }
            catch (SystemException e)
            {
                throw e;
            }
        }

    } // class ORBCommSocket
}

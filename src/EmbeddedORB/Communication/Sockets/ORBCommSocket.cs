/*
 * Wraps a connected socket as an EIOP packet channel. The constructor starts a chain of
 * asynchronous one-byte reads, and each byte goes to the shared PacketReceptionHandler. When the
 * handler reaches Finished, the packet is queued and the semaphore is released once. receive()
 * waits on that semaphore and dequeues, so packets come out in arrival order. send() writes a
 * packet's full wire image synchronously.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;
using Selrelix.EROA.EmbeddedORB.EIOP;

namespace Selrelix.EROA.EmbeddedORB.Communication.Sockets
{
    public class ORBCommSocket : ORB_Communication
    {
        /// <summary>
        /// Used by both the receive loop and send/close; the socket must already be connected when
        /// it is passed in.
        /// </summary>
        protected Socket a_oSocket;

        /// <summary>
        /// Holds frame-assembly state across callbacks; only the read callback feeds it, and each
        /// read is started only after the previous byte is processed, so its bytes arrive in order.
        /// </summary>
        protected PacketReceptionHandler a_oReceptionHandler = new PacketReceptionHandler();       
        /// <summary>
        /// One-byte buffer reused by every read; this works because exactly one read is outstanding
        /// at a time.
        /// </summary>
        protected Byte[] a_abtReceivedByte = new byte[1];

        protected ConcurrentQueue<EIOP_DataPacket> a_oReceivedPackets = new ConcurrentQueue<EIOP_DataPacket>();
        /// <summary>
        /// Its count equals queued packets plus disconnect wake-ups; the initial count is 0, so
        /// receive() blocks until the first release.
        /// </summary>
        protected Semaphore a_oPacketReceivedEvent = new Semaphore(0, int.MaxValue);

        /// <summary>
        /// Reception starts here, so bytes are consumed from the moment of construction, even
        /// before anyone calls receive().
        /// </summary>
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
        /// and signals once with no packet, so a waiting receive wakes and throws a timeout.
        /// </summary>
        protected void ReadCallback(IAsyncResult p_oAsyncResult)
        {
            bool beginReceiveAgain = false;

            try
            {
                // After close() this can throw ObjectDisposedException or a SocketException, both
                // caught below.
                int iBytesRead = a_oSocket.EndReceive(p_oAsyncResult);

                // A result of 0 means the peer closed the connection; beginReceiveAgain stays
                // false and the loop ends.
                if (iBytesRead > 0)
                {
                    a_oReceptionHandler.receiveByte(a_abtReceivedByte[0]);

                    if (a_oReceptionHandler.Mode == ReceptionMode.Finished)
                    {
                        // Queued at once, so the handler is free for the next frame's bytes.
                        a_oReceivedPackets.Enqueue(a_oReceptionHandler.ReceivedDataPacket);
                        a_oPacketReceivedEvent.Release();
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
                // Only these four errors end the loop quietly; any other socket error propagates
                // out of the callback, and in that case the no-packet wake-up below is not
                // released.
                switch ((SocketError)e.ErrorCode)
                {
                    case SocketError.TooManyOpenSockets:
                    case SocketError.ConnectionAborted:
                    case SocketError.ConnectionReset:
                    case SocketError.Disconnecting:
                        break;
                    default:
                        throw;
                }
            }
            catch (ObjectDisposedException)
            {
            }

            // Re-arming only after the byte is handled keeps the handler from being fed by two
            // callbacks at once.
            if (beginReceiveAgain)
            {
                BeginReceive();
            }
            else
            {
                a_oReceptionHandler.reset();
                a_oPacketReceivedEvent.Release();
            }
        }

        /// <summary>
        /// Maps to the socket's receive timeout; receive() takes its own timeout argument and does
        /// not read this value.
        /// </summary>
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


        /// <summary>
        /// Maps to the socket's send timeout, which governs the synchronous Send in send().
        /// </summary>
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
           

        /// <summary>
        /// Socket.Connected reflects the state as of the last operation, so a dropped peer may
        /// still show true until a read or write fails.
        /// </summary>
        public bool isOpen()
        {
            return a_oSocket.Connected;
        }
 

        public void close()
        {
            // A pending read then completes with an error or ObjectDisposedException, which ends
            // the loop and wakes one waiting receive().
            a_oSocket.Close();
        }

        /// <summary>
        /// An empty queue tells the wake-up that is signalled on disconnect apart from a real
        /// packet. Packets are returned in the order they arrived.
        /// </summary>
        public EIOP_DataPacket receive(int p_iTimeout)
        {
            EIOP_DataPacket l_oPacket;
            // The timeout is in milliseconds (-1 waits forever); a signal with an empty queue
            // means the loop ended rather than a packet arrived.
            if (a_oPacketReceivedEvent.WaitOne(p_iTimeout, false) && a_oReceivedPackets.TryDequeue(out l_oPacket))
            {
                return l_oPacket;
            }
            else
            {
                // A timeout and a lost connection surface as the same exception, so callers cannot
                // tell them apart here.
                throw new ORBCommunicationException("ORB communication timeout.");
            }
        }
 
        public void send(EIOP_DataPacket p_oEIOP_Packet)
        {
            try
            {
                // Sends the packet as it stands; the CRC is not recomputed, so calculateCRC must
                // be called on the packet before sending.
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

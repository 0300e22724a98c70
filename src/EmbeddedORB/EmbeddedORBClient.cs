/*
 * Client side of the EIOP request and response exchange over one ORB_Communication link. Each send
 * stamps the local and remote addresses, a message type and the next request id from a per-client
 * byte counter, then computes the CRC and sends. The matching receive filters incoming packets by
 * destination address and by that id until Timeout elapses. hello and locate lock the
 * communication object across send and receive. The internal data request and response methods
 * take no lock, so that pairing depends on the caller. locate retries communication failures and
 * builds the stub through reflection.
 */
using System;
using System.Threading;
using Selrelix.EROA.EmbeddedORB.EIOP;
using Selrelix.EROA.EmbeddedORB.Communication;
using System.Reflection;

namespace Selrelix.EROA.EmbeddedORB
{
    public class EmbeddedORBClient
    {
        #region Constants
        /// <summary>
        /// Packets sent to this address are accepted whatever LocalAddress is.
        /// </summary>
        public const uint EIOP_BROADCAST_ADDRESS = 0xFFFFFFFF;
        private const int EIOP_TIMEOUT_DEFAULT = 300;
        private const int EIOP_TIMEOUT_MAX = 15000;
        private const int EIOP_LATENCY_MAX = 1000;
        private const byte EIOP_RETRIES_MAX = 10;
        #endregion

        #region Attributes
        protected ORB_Communication a_oCommInterface;
        protected uint a_uiLocalAddress;
        /// <summary>
        /// Taken and incremented by each send, wrapping from 255 to 0. receiveEIOP_Packet expects
        /// the id one below the counter, so a receive must follow its own send with no other send
        /// in between.
        /// </summary>
        protected byte a_btActualRequestId = 0;

        /// <summary>
        /// Total wait in milliseconds for one receiveEIOP_Packet call. The setter ignores values
        /// outside 0 to 15000.
        /// </summary>
        protected int a_iTimeout = EIOP_TIMEOUT_DEFAULT;
        protected int a_iInterfaceTimeout = EIOP_TIMEOUT_DEFAULT;
        /// <summary>
        /// When true, InterfaceTimeout is copied into the communication object's ReadTimeout and
        /// WriteTimeout.
        /// </summary>
        protected bool a_bInterfaceTimeoutRelay = false;
        protected int a_iRetries;
        protected int a_iRetryLatencyTime;
        #endregion

        #region Properties
        public uint LocalAddress
        {
            get { return a_uiLocalAddress; }
            set { a_uiLocalAddress = value; }
        }

        public ORB_Communication CommunicationInterface
        {
            get { return a_oCommInterface; }
            // Assigning InterfaceTimeout to itself pushes the stored value onto the new interface
            // when relaying is on.
            set { a_oCommInterface = value; InterfaceTimeout = InterfaceTimeout; }
        }


        public int Timeout
        {
            get { return a_iTimeout; }
            set { if ((value >= 0) && (value <= EIOP_TIMEOUT_MAX)) a_iTimeout = value; }
        }

        public int InterfaceTimeout
        {
            get { return a_iInterfaceTimeout; }
            set
            {
                if ((value >= 0) && (value <= EIOP_TIMEOUT_MAX))
                {
                    a_iInterfaceTimeout = value;
                    if ((a_bInterfaceTimeoutRelay) && (a_oCommInterface != null))
                    {
                        a_oCommInterface.ReadTimeout = a_iInterfaceTimeout;
                        a_oCommInterface.WriteTimeout = a_iInterfaceTimeout;
                    }
                }
            }
        }

        /// <summary>
        /// Turning relaying on pushes the current InterfaceTimeout at once. Turning it off leaves
        /// the interface's values as they are.
        /// </summary>
        public bool InterfaceTimeoutRelay { get { return a_bInterfaceTimeoutRelay; } set { a_bInterfaceTimeoutRelay = value; if (a_bInterfaceTimeoutRelay) { InterfaceTimeout = InterfaceTimeout; } } }

        /// <summary>
        /// Extra attempts after the first in locate. Values outside 0 to 10 are ignored.
        /// </summary>
        public int Retries { get { return a_iRetries; } set { if ((value >= 0) && (value <= EIOP_RETRIES_MAX)) a_iRetries = value; } }

        /// <summary>
        /// Pause in milliseconds before each retry in locate. Values outside 0 to 1000 are ignored.
        /// </summary>
        public int RetryLatencyTime { get { return a_iRetryLatencyTime; } set { if ((value >= 0) && (value <= EIOP_LATENCY_MAX)) a_iRetryLatencyTime = value; } }
        #endregion

        #region Constructors
        public EmbeddedORBClient(ORB_Communication p_oCommInterface, uint p_uiLocalAddress)
        {
            a_oCommInterface = p_oCommInterface;
            a_uiLocalAddress = p_uiLocalAddress;
        }
        #endregion

        #region Methods
        public ORB_Information hello(uint p_uiRemoteORBAddress)
        { return hello(p_uiRemoteORBAddress, null); }

        /// <summary>
        /// Any failure, including a wrong message type or a timeout, comes out as
        /// RemoteORBNotFoundException. The address is formatted as hex with at least two digits, so
        /// 5 appears as 0x05.
        /// </summary>
        public ORB_Information hello(uint p_uiRemoteORBAddress, string p_osPrefix)
        {
            ORB_Information l_oRORB_Information;
            try
            {
                lock (a_oCommInterface)
                {
                    sendHelloRequest(p_uiRemoteORBAddress, p_osPrefix);
                    l_oRORB_Information = receiveHelloResponse();
                }
            }
            catch (Exception e)
            { throw new RemoteORBNotFoundException("RemoteORB with address '" + string.Format("0x{0:X2}", p_uiRemoteORBAddress) + "' not found!", e); }

            return l_oRORB_Information;
        }

        protected void sendHelloRequest(uint p_uiRemoteORBAddress, string p_osPrefix)
        {
            EIOP_DataPacket l_oEIOP_Packet = new EIOP_DataPacket();

            //write EIOP header..
            l_oEIOP_Packet.SourceAddress = a_uiLocalAddress;
            l_oEIOP_Packet.DestinationAddress = p_uiRemoteORBAddress;
            l_oEIOP_Packet.MessageType = eEIOP_MessageType.eEIOP_MESSAGE_HELLO_REQUEST;
            l_oEIOP_Packet.RequestId = a_btActualRequestId++;

            //write optional prefix
            if (p_osPrefix != null && !p_osPrefix.Equals(""))
                l_oEIOP_Packet.writeString16(p_osPrefix);

            sendEIOP_Packet(l_oEIOP_Packet);
        }

        protected ORB_Information receiveHelloResponse()
        {
            ORB_Information l_oORB_Info = new ORB_Information();

            //receive EIOP packet..
            EIOP_DataPacket l_oEIOP_Packet = receiveEIOP_Packet();

            //check if message type corresponds to the expected one..
            if (l_oEIOP_Packet.MessageType == eEIOP_MessageType.eEIOP_MESSAGE_HELLO_RESPONSE)
            {
                l_oORB_Info.a_uiAddress = l_oEIOP_Packet.SourceAddress;
                // The response payload holds the remote identification, read with readString64.
                // The address is taken from the packet's source.
                l_oORB_Info.a_osIdentification = l_oEIOP_Packet.readString64();
            }
            else
                throw new EmbeddedORBException("Invalid EIOP message");

            return l_oORB_Info;
        }

        /// <summary>
        /// With Retries = 2, a first ORBCommException sleeps and lowers the count to 1, a second
        /// lowers it to 0, and a third is thrown, so three attempts are made in all. On success the
        /// count is set to 0, and the decrement ends the loop. Other exception types skip the
        /// retries. Everything is wrapped as RemoteObjectNotFoundException.
        /// </summary>
        public RemoteStub locate(uint p_uiRemoteORBAddress, string p_sObjectIdentifier, Type p_oStubObjectType)
        {
            LocateInformation l_oLocateInfo = new LocateInformation();
            RemoteStub l_oRemoteStub = null;

            int l_iRetries = a_iRetries;

            try
            {
                lock (a_oCommInterface)
                {
                    do
                    {
                        try
                        {
                            sendLocateRequest(p_uiRemoteORBAddress, p_sObjectIdentifier);
                            l_oLocateInfo = receiveLocateResponse();

                            l_iRetries = 0;
                        }
                        catch (ORBCommException e)
                        {
                            if (l_iRetries <= 0)
                                throw e;
                            else
                                if (a_iRetryLatencyTime > 0)
                                    Thread.Sleep(a_iRetryLatencyTime);
                        }

                        l_iRetries--;
                    } while (l_iRetries >= 0);
                }

                //now we instantiate the stub constructor with the given reference value.
                Object[] l_oObjectList = { this, p_uiRemoteORBAddress, l_oLocateInfo.a_btRemoteObjectId };
                // Uses the first constructor that reflection returns, which must take the client,
                // the uint address and the byte object id in that order.
                ConstructorInfo l_oStubConstructorInfo = p_oStubObjectType.GetConstructors()[0];
                // After construction, the stub's a_uiDataTypeId is compared with the type the
                // remote ORB reported. That check sits outside the try, so its exception is not
                // wrapped again.
                l_oRemoteStub = (RemoteStub)l_oStubConstructorInfo.Invoke(l_oObjectList);
            }
            catch (Exception e)
            { throw new RemoteObjectNotFoundException("Remoteobject '" + p_sObjectIdentifier + "' not found!", e); }

            //check data type
            if (l_oRemoteStub.a_uiDataTypeId != l_oLocateInfo.a_uiRemoteObjectType)
                throw new RemoteObjectNotFoundException("Remoteobject '" + p_sObjectIdentifier + "' fits not the data type of the stub object!");

            return l_oRemoteStub;
        }

        protected void sendLocateRequest(uint p_uiRemoteORBAddress, string p_osObjectIdentifier)
        {
            EIOP_DataPacket l_oEIOP_Packet = new EIOP_DataPacket();

            //write EIOP header..
            l_oEIOP_Packet.SourceAddress = a_uiLocalAddress;
            l_oEIOP_Packet.DestinationAddress = p_uiRemoteORBAddress;
            l_oEIOP_Packet.MessageType = eEIOP_MessageType.eEIOP_MESSAGE_LOCATE_REQUEST;
            l_oEIOP_Packet.RequestId = a_btActualRequestId++;

            //write identifier string
            l_oEIOP_Packet.writeString32(p_osObjectIdentifier);

            sendEIOP_Packet(l_oEIOP_Packet);
        }

        protected LocateInformation receiveLocateResponse()
        {
            LocateInformation l_oLocateInfo = new LocateInformation();

            //receive eiop packet. if successful, a check for sanity already took place..
            EIOP_DataPacket l_oEIOP_Packet = receiveEIOP_Packet();

            //check if message type corresponds to the expected one..
            if (l_oEIOP_Packet.MessageType == eEIOP_MessageType.eEIOP_MESSAGE_LOCATE_RESPONSE)
            {
                //-read out data to return to the caller..
                l_oLocateInfo.a_btRemoteObjectId = l_oEIOP_Packet.readByte();
                // The locate response payload holds a one-byte object id followed by an int type.
                l_oLocateInfo.a_uiRemoteObjectType = (uint)l_oEIOP_Packet.readInt();
            }
            else
                throw new EmbeddedORBException("Invalid EIOP message");

            return l_oLocateInfo;
        }

        /// <summary>
        /// Overwrites the addresses, type and request id on the caller's packet, then sends it. No
        /// lock is taken here.
        /// </summary>
        internal void sendDataRequest(uint p_uiRemoteORBAddress, EIOP_DataPacket p_oEIOP_Packet)
        {
            //write standard header information..
            p_oEIOP_Packet.SourceAddress = a_uiLocalAddress;
            p_oEIOP_Packet.DestinationAddress = p_uiRemoteORBAddress;
            p_oEIOP_Packet.MessageType = eEIOP_MessageType.eEIOP_MESSAGE_DATA_REQUEST;
            p_oEIOP_Packet.RequestId = a_btActualRequestId++;

            sendEIOP_Packet(p_oEIOP_Packet);
        }

        internal EIOP_DataPacket receiveDataResponse()
        {
            //receive eiop packet. if successful, a check for sanity already took place..
            EIOP_DataPacket l_oEIOP_Packet = receiveEIOP_Packet();

            //check if message type corresponds to the expected one..
            if (l_oEIOP_Packet.MessageType == eEIOP_MessageType.eEIOP_MESSAGE_DATA_RESPONSE)
                return l_oEIOP_Packet;
            else
                throw new EmbeddedORBException("Invalid EIOP message");
        }

        /// <summary>
        /// The CRC is computed just before sending, after every header field and payload write.
        /// </summary>
        protected void sendEIOP_Packet(EIOP_DataPacket p_oEIOP_Packet)
        {
            //prepare packet for transmission..
            p_oEIOP_Packet.calculateCRC();

            //send packet over the respective port..
            a_oCommInterface.send(p_oEIOP_Packet);
        }

        /// <summary>
        /// Packets for other addresses are skipped. A packet with the expected id is returned, or
        /// turned into an exception when it is an error message. For a counter of 5, the expected
        /// id is 4. An id of 3 gives (sbyte)(3-4) = -1, so the packet is discarded and the wait
        /// goes on. An id of 6 gives 2, so it throws. Across the wrap, expected 255 and id 0 give
        /// 1, so that also throws.
        /// </summary>
        protected EIOP_DataPacket receiveEIOP_Packet()
        {
            EIOP_DataPacket l_oEIOP_Packet = null;
            // The deadline is fixed once per call, so discarded packets do not extend the wait.
            int l_iEndTick = Environment.TickCount + a_iTimeout;

            //check received EIOP packet until timeout occurs or relevant packet is received..
            do
            {
                try
                {
                    // The remaining time can be zero or negative near the deadline; the USB
                    // receive then waits no longer.
                    l_oEIOP_Packet = a_oCommInterface.receive(l_iEndTick - Environment.TickCount);

                    //check address..
                    if ((l_oEIOP_Packet.DestinationAddress == a_uiLocalAddress) ||
                        (l_oEIOP_Packet.DestinationAddress == EIOP_BROADCAST_ADDRESS))
                    {
                        //check request ID and sequence number..
                        if (l_oEIOP_Packet.RequestId == (byte)(a_btActualRequestId - 1))
                        {
                            //check for error message..
                            if (l_oEIOP_Packet.MessageType == eEIOP_MessageType.eEIOP_MESSAGE_ERROR)
                            {
                                // The error payload starts with an eEIOP_Error byte. An int
                                // skeleton code follows only for skeleton execution errors.
                                // EIOP_ExecException and EIOP_Exception leave through the
                                // EmbeddedORBException catch unchanged. The ORBCommException for
                                // transmission errors and for a newer request id is caught by the
                                // general handler below and rewrapped as "Communication Error."
                                // with the original as inner.
                                eEIOP_Error l_enEIOP_Error = (eEIOP_Error)l_oEIOP_Packet.readByte();
                                if(l_enEIOP_Error == eEIOP_Error.eEIOP_ERROR_SKELETON_EXECUTION)
                                {
                                    eSkeletonExecutionError l_enExecutionError = (eSkeletonExecutionError)l_oEIOP_Packet.readInt();
                                    throw new EIOP_ExecException("EIOP(EAO) error: " + l_enEIOP_Error + " - " + l_enExecutionError, l_enExecutionError);
                                }
                                else if (l_enEIOP_Error == eEIOP_Error.eEIOP_ERROR_TRANSMISSION)
                                    throw new ORBCommException("Transmission error");
                                else
                                    throw new EIOP_Exception("EIOP error: " + l_enEIOP_Error, l_enEIOP_Error);
                            }
                            else
                                return l_oEIOP_Packet;
                        }
                        // An id up to 127 ahead of the expected one, counted with the byte wrap, is
                        // newer; any other id is a late answer and is discarded.
                        else if ((sbyte)(l_oEIOP_Packet.RequestId - (byte)(a_btActualRequestId - 1)) > 0)
                            throw new ORBCommException("Invalid Request Id!");
                    }
                }
                catch (EmbeddedORBException)
                {
                    // Errors the remote ORB reports keep their type and code, so they are not
                    // retried.
                    throw;
                }
                catch (Exception e)
                {
                    // Every other failure leaves this method wrapped as ORBCommException, which
                    // makes it retryable in locate.
                    throw new ORBCommException("Communication Error.", e);
                }
            } while (l_iEndTick >= Environment.TickCount);

            // Reached only when a packet was skipped and the deadline had passed. A receive that
            // itself times out leaves earlier through the general catch.
            throw new ORBCommException("Communication Timeout.");
        }
        #endregion
    }
}

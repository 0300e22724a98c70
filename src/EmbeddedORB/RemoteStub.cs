/*
 * Serves as the base for client-side stubs of objects on a remote ORB. Each typed get or set
 * builds a request packet holding the remote object id and a function id, plus the value for
 * setters. Under a lock on the ORB's communication interface, it then sends the packet and reads
 * one response. sendDataRequest and receiveDataResponse share a retry budget in a_iRetries and
 * keep the pending request in a_oRequestedPacket, so a failed receive can resend it.
 * receiveDataResponse always clears that packet, so the next request starts with a fresh budget
 * taken from the ORB's Retries.
 */
using System;
using System.Threading;
using Selrelix.EROA.EmbeddedORB.EIOP;
using Selrelix.EROA.EmbeddedORB.Communication;

namespace Selrelix.EROA.EmbeddedORB
{
    /// <summary>
    /// Abstract, so only derived stub exceptions can be thrown; it adds no members of its own.
    /// </summary>
    public abstract class RemoteStubException : Exception
    {
        public RemoteStubException() { }
        public RemoteStubException(string message) : base(message) { }
        public RemoteStubException(string message, Exception inner) : base(message, inner) { }
    }

    public abstract class RemoteStub
    {
        /// <summary>
        /// Remote object type passed to the constructor, kept internal rather than protected.
        /// </summary>
        internal uint a_uiDataTypeId;
        protected EmbeddedORBClient a_oORB;
        protected uint a_uiRemoteORBAddress;
        protected byte a_btRemoteObjectId;

        /// <summary>
        /// Non-null while a request is between send and response; it marks the retry budget as
        /// already loaded and is the packet receiveDataResponse resends.
        /// </summary>
        EIOP_DataPacket a_oRequestedPacket;
        /// <summary>
        /// Remaining retries, shared by the send and the receive of one request.
        /// </summary>
        Int32 a_iRetries;

        /// <summary>
        /// These internal setters let code in the same assembly rebind the stub to another ORB,
        /// address or object id after construction.
        /// </summary>
        internal EmbeddedORBClient ORB { set { a_oORB = value; } }
        internal uint RemoteORBAddress { set { a_uiRemoteORBAddress = value; } }
        internal byte RemoteObjectId { set { a_btRemoteObjectId = value; } }

        public RemoteStub(EmbeddedORBClient p_oORB, uint p_uiRemoteORBAddress, byte p_btRemoteObjectId, uint p_uiRemoteObjectType)
        {
            a_oORB = p_oORB;
            a_uiRemoteORBAddress = p_uiRemoteORBAddress;
            a_btRemoteObjectId = p_btRemoteObjectId;
            a_uiDataTypeId = p_uiRemoteObjectType;
        }

        /// <summary>
        /// The object id byte comes first, then the function id as an int; setters append their
        /// value after these.
        /// </summary>
        protected EIOP_DataPacket prepareDataRequest(int p_iFunctionId)
        {
            EIOP_DataPacket oRequestedPacket = new EIOP_DataPacket();

            oRequestedPacket.writeByte(this.a_btRemoteObjectId);
            oRequestedPacket.writeInt(p_iFunctionId);

            return oRequestedPacket;
        }

        /// <summary>
        /// The budget is loaded from the ORB only when no request is pending, so a resend from
        /// receiveDataResponse spends the same budget. With Retries 2 and three failed sends, the
        /// budget goes 2 to 1 to 0, and the third failure rethrows, allowing at most Retries+1
        /// attempts.
        /// </summary>
        protected void sendDataRequest(EIOP_DataPacket p_oEIOP_Packet)
        {
            if (a_oRequestedPacket == null)
            {
                a_iRetries = a_oORB.Retries;
            }
            a_oRequestedPacket = p_oEIOP_Packet;

            do
            {
                try
                {
                    a_oORB.sendDataRequest(a_uiRemoteORBAddress, p_oEIOP_Packet);

                    break;
                }
                catch (Exception)
                {
                    // When giving up, the pending packet and budget are cleared so the next
                    // request starts fresh.
                    if (a_iRetries == 0 || a_oRequestedPacket == null)
                    {
                        a_oRequestedPacket = null;
                        a_iRetries = 0;
                        throw;
                    }

                    // Sleeps only for a positive latency; zero or less retries at once.
                    if (a_oORB.RetryLatencyTime > 0)
                    {
                        Thread.Sleep(a_oORB.RetryLatencyTime);
                    }
                    a_iRetries--;
                }
            }
            while (a_iRetries >= 0);
        }

        /// <summary>
        /// Reads one response, resending the pending request after each ORBCommException while
        /// budget remains; any other exception type propagates at once. With Retries 2 and resends
        /// that succeed, failed receives drop the budget from 2 to 1 to 0, and the third failure
        /// rethrows, giving three receive attempts.
        /// </summary>
        protected EIOP_DataPacket receiveDataResponse()
        {
            EIOP_DataPacket oResponsePacket = null;

            try
            {
                do
                {
                    try
                    {
                        oResponsePacket = a_oORB.receiveDataResponse();
                        // Success zeroes the budget, and the response ends the loop.
                        a_iRetries = 0;
                    }
                    catch (ORBCommException)
                    {
                        // Out of budget or no stored request, so the error propagates. A resend
                        // that spent the last retry takes the budget below zero.
                        if (a_iRetries <= 0 || a_oRequestedPacket == null)
                        {
                            throw;
                        }

                        if (a_oORB.RetryLatencyTime > 0)
                        {
                            Thread.Sleep(a_oORB.RetryLatencyTime);
                        }
                        // The resend keeps the current budget, because a_oRequestedPacket is still
                        // set when sendDataRequest checks it.
                        sendDataRequest(a_oRequestedPacket);
                    }
                    // Each failed receive also uses up one retry; the response to a resend is
                    // always read.
                    a_iRetries--;
                }
                while (oResponsePacket == null);
            }
            finally
            {
                // Cleared on success and on any throw, so a pending packet never outlives one
                // request.
                a_oRequestedPacket = null;
            }

            return oResponsePacket;
        }

        /// <summary>
        /// All get methods share this shape and differ only in the read call made on the response.
        /// </summary>
        protected byte getByteValue(int p_iFunctionId)
        {
            EIOP_DataPacket oRequestPacket = prepareDataRequest(p_iFunctionId);
            EIOP_DataPacket oResponsePacket;
            // Locking the shared interface keeps this request and its response together when
            // several stubs or threads use one ORB; the typed read happens on the local packet
            // after the lock is released.
            lock (a_oORB.CommunicationInterface)
            {
                sendDataRequest(oRequestPacket);
                oResponsePacket = receiveDataResponse();
            }

            return oResponsePacket.readByte();
        }

        /// <summary>
        /// Setters still wait for the response and discard it, so a set returns only after the
        /// remote side answered, and a missing answer throws just as it does for a get.
        /// </summary>
        protected void setByteValue(byte p_btByteValue, int p_iFunctionId)
        {
            EIOP_DataPacket oRequestPacket = prepareDataRequest(p_iFunctionId);
            oRequestPacket.writeByte(p_btByteValue);
            lock (a_oORB.CommunicationInterface)
            {
                sendDataRequest(oRequestPacket);
                receiveDataResponse();
            }
        }

        protected int getIntValue(int p_iFunctionId)
        {
            EIOP_DataPacket oRequestPacket = prepareDataRequest(p_iFunctionId);
            EIOP_DataPacket oResponsePacket;
            lock (a_oORB.CommunicationInterface)
            {
                sendDataRequest(oRequestPacket);
                oResponsePacket = receiveDataResponse();
            }

            return oResponsePacket.readInt();
        }

        protected void setIntValue(int p_iIntValue, int p_iFunctionId)
        {
            EIOP_DataPacket oRequestPacket = prepareDataRequest(p_iFunctionId);
            oRequestPacket.writeInt(p_iIntValue);
            lock (a_oORB.CommunicationInterface)
            {
                sendDataRequest(oRequestPacket);
                receiveDataResponse();
            }
        }

        protected float getFloatValue(int p_iFunctionId)
        {
            EIOP_DataPacket oRequestPacket = prepareDataRequest(p_iFunctionId);
            EIOP_DataPacket oResponsePacket;
            lock (a_oORB.CommunicationInterface)
            {
                sendDataRequest(oRequestPacket);
                oResponsePacket = receiveDataResponse();
            }

            return oResponsePacket.readFloat();
        }

        protected void setFloatValue(float p_fFloatValue, int p_iFunctionId)
        {
            EIOP_DataPacket oRequestPacket = prepareDataRequest(p_iFunctionId);
            oRequestPacket.writeFloat(p_fFloatValue);
            lock (a_oORB.CommunicationInterface)
            {
                sendDataRequest(oRequestPacket);
                receiveDataResponse();
            }
        }

        protected double getDoubleValue(int p_iFunctionId)
        {
            EIOP_DataPacket oRequestPacket = prepareDataRequest(p_iFunctionId);
            EIOP_DataPacket oResponsePacket;
            lock (a_oORB.CommunicationInterface)
            {
                sendDataRequest(oRequestPacket);
                oResponsePacket = receiveDataResponse();
            }

            return oResponsePacket.readDouble();
        }

        protected void setDoubleValue(double p_dDoubleValue, int p_iFunctionId)
        {
            EIOP_DataPacket oRequestPacket = prepareDataRequest(p_iFunctionId);
            oRequestPacket.writeDouble(p_dDoubleValue);
            lock (a_oORB.CommunicationInterface)
            {
                sendDataRequest(oRequestPacket);
                receiveDataResponse();
            }
        }

        protected bool getBoolValue(int p_iFunctionId)
        {
            EIOP_DataPacket oRequestPacket = prepareDataRequest(p_iFunctionId);
            EIOP_DataPacket oResponsePacket;
            lock (a_oORB.CommunicationInterface)
            {
                sendDataRequest(oRequestPacket);
                oResponsePacket = receiveDataResponse();
            }

            return oResponsePacket.readBool();
        }

        protected void setBoolValue(bool p_bBoolValue, int p_iFunctionId)
        {
            EIOP_DataPacket oRequestPacket = prepareDataRequest(p_iFunctionId);
            oRequestPacket.writeBool(p_bBoolValue);
            lock (a_oORB.CommunicationInterface)
            {
                sendDataRequest(oRequestPacket);
                receiveDataResponse();
            }
        }

        /// <summary>
        /// The four string variants each pair with the matching read and write method of the
        /// packet; the stub adds no handling of its own.
        /// </summary>
        protected string getString8Value(int p_iFunctionId)
        {
            EIOP_DataPacket oRequestPacket = prepareDataRequest(p_iFunctionId);
            EIOP_DataPacket oResponsePacket;
            lock (a_oORB.CommunicationInterface)
            {
                sendDataRequest(oRequestPacket);
                oResponsePacket = receiveDataResponse();
            }

            return oResponsePacket.readString8();
        }

        protected void setString8Value(string p_osStringValue, int p_iFunctionId)
        {
            EIOP_DataPacket oRequestPacket = prepareDataRequest(p_iFunctionId);
            oRequestPacket.writeString8(p_osStringValue);
            lock (a_oORB.CommunicationInterface)
            {
                sendDataRequest(oRequestPacket);
                receiveDataResponse();
            }
        }

        protected string getString16Value(int p_iFunctionId)
        {
            EIOP_DataPacket oRequestPacket = prepareDataRequest(p_iFunctionId);
            EIOP_DataPacket oResponsePacket;
            lock (a_oORB.CommunicationInterface)
            {
                sendDataRequest(oRequestPacket);
                oResponsePacket = receiveDataResponse();
            }

            return oResponsePacket.readString16();
        }

        protected void setString16Value(string p_osStringValue, int p_iFunctionId)
        {
            EIOP_DataPacket oRequestPacket = prepareDataRequest(p_iFunctionId);
            oRequestPacket.writeString16(p_osStringValue);
            lock (a_oORB.CommunicationInterface)
            {
                sendDataRequest(oRequestPacket);
                receiveDataResponse();
            }
        }

        protected string getString32Value(int p_iFunctionId)
        {
            EIOP_DataPacket oRequestPacket = prepareDataRequest(p_iFunctionId);
            EIOP_DataPacket oResponsePacket;
            lock (a_oORB.CommunicationInterface)
            {
                sendDataRequest(oRequestPacket);
                oResponsePacket = receiveDataResponse();
            }

            return oResponsePacket.readString32();
        }

        protected void setString32Value(string p_osStringValue, int p_iFunctionId)
        {
            EIOP_DataPacket oRequestPacket = prepareDataRequest(p_iFunctionId);
            oRequestPacket.writeString32(p_osStringValue);
            lock (a_oORB.CommunicationInterface)
            {
                sendDataRequest(oRequestPacket);
                receiveDataResponse();
            }
        }

        protected string getString64Value(int p_iFunctionId)
        {
            EIOP_DataPacket oRequestPacket = prepareDataRequest(p_iFunctionId);
            EIOP_DataPacket oResponsePacket;
            lock (a_oORB.CommunicationInterface)
            {
                sendDataRequest(oRequestPacket);
                oResponsePacket = receiveDataResponse();
            }

            return oResponsePacket.readString64();
        }

        protected void setString64Value(string p_osStringValue, int p_iFunctionId)
        {
            EIOP_DataPacket oRequestPacket = prepareDataRequest(p_iFunctionId);
            oRequestPacket.writeString64(p_osStringValue);
            lock (a_oORB.CommunicationInterface)
            {
                sendDataRequest(oRequestPacket);
                receiveDataResponse();
            }
        }
    }
}

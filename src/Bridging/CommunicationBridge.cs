/*
 * Relays one request at a time from a source link to a destination link and carries the matching
 * answer back. bridge waits on the source for a request, forwards it to the destination, then
 * reads from the destination until a packet with the same request id arrives, and sends that
 * packet back to the source. The destination object is locked for the send-and-wait step, so other
 * code that locks the same object cannot interleave its own exchange with this one.
 */
using System;
using Selrelix.EROA.EmbeddedORB.EIOP;
using Selrelix.EROA.EmbeddedORB.Communication;

namespace Selrelix.EROA.Bridging
{
    public class CommunicationBridge
    {
        #region Attributes
        protected ORB_Communication a_oSourceInterface;
        protected ORB_Communication a_oDestinationInterface;
        /// <summary>
        /// Milliseconds given to the source receive, so it bounds how long one bridge call waits
        /// for a new request to appear.
        /// </summary>
        protected int a_iInactivityTimeout;
        #endregion

        #region Properties
        public ORB_Communication Source
        {
            get { return a_oSourceInterface; }
            set { a_oSourceInterface = value; }
        }

        public ORB_Communication Destination
        {
            get { return a_oDestinationInterface; }
            set { a_oDestinationInterface = value; }
        }
        #endregion

        #region Constructors
        public CommunicationBridge(ORB_Communication p_oSourceInterface, ORB_Communication p_oDestinationInterface, int p_iInactivityTimeout)
        {
            a_oSourceInterface = p_oSourceInterface;
            a_oDestinationInterface = p_oDestinationInterface;
            a_iInactivityTimeout = p_iInactivityTimeout;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns false only when no request arrives on the source within the inactivity timeout
        /// or that receive throws. Any later failure, such as a destination timeout or a failed
        /// send, is caught and still yields true, so the result tells idle calls from calls that
        /// took a request. p_iTimeout applies to each destination receive separately, so unrelated
        /// packets arriving one after another can stretch the total wait past it.
        /// </summary>
        public bool bridge(int p_iTimeout)
        {
            EIOP_DataPacket l_oReceptionPacket = null;
            byte l_btRequestId;

            try
            {
                //1. receive request
                try
                {
                    l_oReceptionPacket = a_oSourceInterface.receive(a_iInactivityTimeout);
                }
                catch (Exception)
                {
                    return false;
                }
                l_btRequestId = l_oReceptionPacket.RequestId;

                //send request
                lock (a_oDestinationInterface)
                {
                    //2. send request
                    a_oDestinationInterface.send(l_oReceptionPacket);

                    //3. loop until response received
                    do
                    {
                        //4. receive response; a late answer to another request is dropped
                        l_oReceptionPacket = a_oDestinationInterface.receive(p_iTimeout);
                    } while (l_oReceptionPacket.RequestId != l_btRequestId);
                }
                //5. send response
                a_oSourceInterface.send(l_oReceptionPacket);
            }
            catch (Exception)
            {
            }

            return true;
        }
        #endregion
    }
}

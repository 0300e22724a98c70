/*
 * Relays everything received on one local UDP endpoint to an ORB_Communication destination through
 * a single CommunicationBridge whose source side wraps the UdpClient. startListener starts a
 * thread that calls bridge over and over with a 5000 ms answer timeout and drops every exception,
 * so that loop ends only when stopListener aborts the thread. Changing CommunicationInterface
 * stops the thread and then swaps the destination inside the bridge. Dispose also closes the
 * UdpClient.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Selrelix.EROA.EmbeddedORB.Communication;
using Selrelix.EROA.EmbeddedORB.Communication.Sockets;
using Selrelix.EROA.EmbeddedORB.EIOP;


namespace Selrelix.EROA.Bridging
{
    public class BridgingServerUDP : IDisposable
    {
        //***************************************************************
        // Fields
        #region fields

        private const int INACTIVITY_TIMEOUT = 1800000;
        /// <summary>
        /// Milliseconds handed to each bridge call made on the listener thread.
        /// </summary>
        private const int ANSWER_TIMEOUT = 5000;

        private CommunicationBridge a_oCommunicationBridge;
        protected UdpClient a_oUdpClient;
        protected Thread a_oListenerThread;

        #endregion

        //***************************************************************
        // Properties
        #region properties

        public ORB_Communication CommunicationInterface
        {
            // The destination is kept inside the bridge, so both the getter and the setter go
            // through it.
            get { return a_oCommunicationBridge.Destination; }
            set
            {
                stopListener();
                a_oCommunicationBridge.Destination = value;
            }
        }

        public bool isListening
        {
            get { return a_oListenerThread != null; }
        }

        #endregion

        //***************************************************************
        // Constructor
        #region constructor

        public BridgingServerUDP(IPAddress p_oIP_Address, int p_iPort, ORB_Communication p_oCommunicationInterface)
        {
            // Constructing the UdpClient with an endpoint binds the port at once, before
            // startListener is ever called.
            a_oUdpClient = new UdpClient(new IPEndPoint(p_oIP_Address, p_iPort));
            // The same bridge and socket are reused by every listener thread this object starts.
            a_oCommunicationBridge = new CommunicationBridge(
                new ORBCommUDP(a_oUdpClient), p_oCommunicationInterface, INACTIVITY_TIMEOUT);
        }

        /// <summary>
        /// The finalizer, like Dispose, stops the thread and closes the UdpClient, which frees the
        /// port.
        /// </summary>
        ~BridgingServerUDP()
        {
            stopListener();
            a_oUdpClient.Close();
        }

        #endregion

        //***************************************************************
        // Public methods
        #region public methods

        public void startListener()
        {
            // Same gate as the TCP server: nothing starts while already listening or while no
            // destination is set.
            if ((!isListening) && (a_oCommunicationBridge.Destination != null))
            {
                a_oListenerThread = new Thread(new ThreadStart(runListening));
                a_oListenerThread.Start();
            }
        }

        public void stopListener()
        {
            if (isListening)
            {
                // runListening never leaves its loop by itself, so aborting the thread is what
                // ends it.
                a_oListenerThread.Abort();
                a_oListenerThread = null;
            }
        }

        #endregion

        //***************************************************************
        // Protected methods
        #region protected methods

        private void runListening()
        {
            while (true)
            {
                try
                {
                    // The result is ignored, and any exception, a timeout included, just leads to
                    // the next call.
                    a_oCommunicationBridge.bridge(ANSWER_TIMEOUT);
                }
                catch(Exception) { }
            }
        }

        #endregion

        //***************************************************************
        // Implementation of IDisposable
        #region IDisposable implementation


        public void Dispose()
        {
            // The socket is closed only after the thread has been stopped.
            stopListener();
            a_oUdpClient.Close();
        }

        #endregion
    }
}

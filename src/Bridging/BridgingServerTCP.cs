/*
 * Accepts TCP connections on one address and port and gives each one its own BridgingThread, which
 * relays between that socket and the shared ORB_Communication destination. startListener starts
 * the TcpListener and a separate thread running runListening, which accepts clients in a loop.
 * stopListener stops the listener, aborts that thread and clears Running on every tracked bridge.
 * The listener thread and stopListener both use the bridge list, so each access locks on the list.
 * Replacing CommunicationInterface stops everything first, and listening resumes only after
 * another startListener call.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Selrelix.EROA.EmbeddedORB.Communication;

namespace Selrelix.EROA.Bridging
{
    public class BridgingServerTCP : IDisposable
    {
        //***************************************************************
        // Fields
        #region fields

        protected List<BridgingThread> a_oBridgingThreadList = new List<BridgingThread>();

        /// <summary>
        /// Every bridge created while listening gets this destination; startListener does nothing
        /// while it is null.
        /// </summary>
        protected ORB_Communication a_oDestinationInterface;
        protected TcpListener a_oTCP_Listener;
        /// <summary>
        /// Non-null exactly while listening: isListening reads it, and runListening keeps looping
        /// only while it still names the thread that is running.
        /// </summary>
        protected Thread a_oListenerThread;
        protected int a_iPort;

        #endregion

        //***************************************************************
        // Properties
        #region properties

        public ORB_Communication CommunicationInterface
        {
            get { return a_oDestinationInterface; }
            set
            {
                // Bridges already running were built with the old destination, so all of them are
                // stopped before it is replaced.
                stopListener();
                a_oDestinationInterface = value;
            }
        }

        public int Port
        {
            get { return a_iPort; }
        }

        public bool isListening
        {
            get { return a_oListenerThread != null; }
        }

        #endregion

        //***************************************************************
        // Constructor
        #region constructor

        public BridgingServerTCP(IPAddress p_oIP_Address, int p_iPort, ORB_Communication p_oCommunicationInterface)
        {
            a_iPort = p_iPort;
            a_oDestinationInterface = p_oCommunicationInterface;
            a_oTCP_Listener = new TcpListener(p_oIP_Address, a_iPort);
        }

        ~BridgingServerTCP()
        {
            stopListener();
        }

        #endregion

        //***************************************************************
        // Public methods
        #region public methods

        public void startListener()
        {
            // The listener socket is started before the thread, so the first AcceptTcpClient
            // already has a listening socket.
            if ((!isListening) && (a_oDestinationInterface != null))
            {
                a_oTCP_Listener.Start();
                a_oListenerThread = new Thread(new ThreadStart(runListening));
                a_oListenerThread.Start();
            }
        }

        public void stopListener()
        {
            if (isListening)
            {
                // Stopping the listener first makes a blocked AcceptTcpClient throw, which
                // releases the listener thread from its wait.
                a_oTCP_Listener.Stop();
                a_oListenerThread.Abort();
                // Cleared so that isListening turns false and a later startListener can create a
                // fresh thread.
                a_oListenerThread = null;

                lock (a_oBridgingThreadList)
                {
                    foreach (BridgingThread oBridgingThread in a_oBridgingThreadList)
                    {
                        // Each bridge is only signalled here; its own thread sees the flag on its
                        // next loop pass and then closes its connection.
                        oBridgingThread.Running = false;
                    }
                    a_oBridgingThreadList.Clear();
                }
            }
        }

        #endregion

        //***************************************************************
        // Protected methods. THREADED!!!!
        #region protected methods

        private void runListening()
        {
            // A socket error while accepting one client or starting its bridge drops that client
            // only; the loop ends once stopListener has stopped the listener or started another
            // thread, and any other exception also ends it.
            try
            {
                while (a_oListenerThread == Thread.CurrentThread)
                {
                    TcpClient oClient = null;
                    try
                    {
                        oClient = a_oTCP_Listener.AcceptTcpClient();
                        lock (a_oBridgingThreadList)
                        {
                            // Bridges whose client has gone are dropped from the list.
                            a_oBridgingThreadList.RemoveAll(oBridgingThread => !oBridgingThread.Running);
                            // The BridgingThread constructor starts its own thread, so relaying
                            // can begin before the bridge is even in the list.
                            a_oBridgingThreadList.Add(new BridgingThread(oClient, a_oDestinationInterface));
                        }
                    }
                    catch (SocketException)
                    {
                        // oClient is null when the accept itself failed, so there is nothing to
                        // close.
                        if (oClient != null)
                            oClient.Close();
                    }
                }
            }
            catch (Exception) { }
        }


        #endregion

        //***************************************************************
        // Implementation of IDisposable
        #region IDisposable implementation

        public void Dispose()
        {
            // Dispose and the finalizer do the same thing, which is to call stopListener.
            stopListener();
        }

        #endregion
    }
}

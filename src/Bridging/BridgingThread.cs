/*
 * Relays between one accepted TCP connection and an ORB_Communication destination on a dedicated
 * thread that the constructor starts immediately at highest priority. The loop calls the bridge
 * with a 300 ms answer timeout while Running is true and the socket reports connected. A false
 * result or any exception clears Running, and the connection is closed once the loop exits.
 * BridgingServerTCP reads Running to prune finished bridges and writes it to ask this one to stop.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using Selrelix.EROA.EmbeddedORB.Communication;
using Selrelix.EROA.EmbeddedORB.Communication.Sockets;
using Selrelix.EROA.EmbeddedORB.EIOP;

namespace Selrelix.EROA.Bridging
{
    public class BridgingThread
    {
        //***************************************************************
        // Fields
        #region fields

        private const int INACTIVITY_TIMEOUT = 1800000;
        private const int ANSWER_TIMEOUT = 300;

        
        private TcpClient a_oTCP_Connection;
        private CommunicationBridge a_oCommunicationBridge;

        #endregion

        //***************************************************************
        // Properties
        #region properties

        public bool Running
        {
            get { return a_bThreadRunning; }
            set { a_bThreadRunning = value; }
        }
        /// <summary>
        /// Starts true so the loop runs at once and the server does not prune the bridge before its
        /// thread has begun.
        /// </summary>
        private bool a_bThreadRunning = true;

        #endregion

        //***************************************************************
        // Constructor
        #region constructor

        public BridgingThread(TcpClient p_oTCP_Connection, ORB_Communication p_oCommunicationInterface)
        {
            a_oTCP_Connection = p_oTCP_Connection;
            // Disabling Nagle's algorithm sends small packets straight away instead of holding
            // them back to coalesce.
            a_oTCP_Connection.NoDelay = true;

            a_oCommunicationBridge = new CommunicationBridge(
                new ORBCommSocket(a_oTCP_Connection.Client), p_oCommunicationInterface, INACTIVITY_TIMEOUT);

            Thread oBridgingThread = new Thread(new ThreadStart(runBridging));
            oBridgingThread.Priority = ThreadPriority.Highest;
            oBridgingThread.Start();
        }

        #endregion

        //***************************************************************
        // Private methods
        #region private methods

        private void runBridging()
        {
            while (a_bThreadRunning && a_oTCP_Connection.Client.Connected)
            {
                try
                {
                    // A false return from bridge ends the loop the same way a failure does.
                    if (!a_oCommunicationBridge.bridge(ANSWER_TIMEOUT))
                        a_bThreadRunning = false;
                }
                catch (Exception)
                {
                    a_bThreadRunning = false;
                }
            }
            // Reached on this thread whatever ended the loop: the server clearing Running, the
            // peer disconnecting, or the bridge failing.
            a_oTCP_Connection.Close();
        }

        #endregion
    }
}

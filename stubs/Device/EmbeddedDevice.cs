// Stand-in for the embedded device: a plain EIOP server on 127.0.0.1 that answers hello, locate and
// data requests like a board running the remote ORB would. Each object keeps values in slots: function
// 2k+1 stores the request's value in slot k, function 2k answers it.
//
//   mono Device.exe -a <address> -i <identification> -t <tcp port> -u <udp port> <name>=<type id> ...
//
// Object ids are handed out in order from 0. A port of 0 takes a free one; the ports are printed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Selrelix.EROA.EmbeddedORB;
using Selrelix.EROA.EmbeddedORB.EIOP;
using Selrelix.EROA.GUI.Util;

namespace Selrelix.EROA.Stubs.Device
{
    public class EmbeddedDevice : IDisposable
    {
        #region Constants
        public const int SLOT_COUNT = 16;
        private const int SLOT_SIZE = 64;
        #endregion

        #region Attributes
        protected uint a_uiAddress;
        protected string a_osIdentification;
        protected List<string> a_oObjectNames = new List<string>();
        protected List<uint> a_oObjectTypes = new List<uint>();
        protected List<byte[][]> a_oObjectSlots = new List<byte[][]>();
        protected TcpListener a_oTcpListener;
        protected UdpClient a_oUdpClient;
        #endregion

        #region Properties
        public int TcpPort { get { return ((IPEndPoint)a_oTcpListener.LocalEndpoint).Port; } }

        public int UdpPort { get { return ((IPEndPoint)a_oUdpClient.Client.LocalEndPoint).Port; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Starts serving at once on 127.0.0.1 and the given ports.
        /// </summary>
        public EmbeddedDevice(uint p_uiAddress, string p_osIdentification, IEnumerable<KeyValuePair<string, uint>> p_oObjects, int p_iTcpPort, int p_iUdpPort)
        {
            a_uiAddress = p_uiAddress;
            a_osIdentification = p_osIdentification;
            foreach (KeyValuePair<string, uint> l_oObject in p_oObjects)
            {
                a_oObjectNames.Add(l_oObject.Key);
                a_oObjectTypes.Add(l_oObject.Value);
                a_oObjectSlots.Add(Enumerable.Range(0, SLOT_COUNT).Select(i => new byte[SLOT_SIZE]).ToArray());
            }

            a_oTcpListener = new TcpListener(IPAddress.Loopback, p_iTcpPort);
            a_oTcpListener.Start();
            a_oUdpClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, p_iUdpPort));
            startThread(serveTcp);
            startThread(serveUdp);
        }
        #endregion

        #region Methods
        public void Dispose()
        {
            a_oTcpListener.Stop();
            a_oUdpClient.Close();
        }

        /// <summary>
        /// The answer to one request, or null when the request is addressed to another ORB.
        /// </summary>
        public EIOP_DataPacket answer(EIOP_DataPacket p_oRequest)
        {
            if ((p_oRequest.DestinationAddress != a_uiAddress) && (p_oRequest.DestinationAddress != EmbeddedORBClient.EIOP_BROADCAST_ADDRESS))
                return null;

            EIOP_DataPacket l_oAnswer = new EIOP_DataPacket();
            l_oAnswer.RequestId = p_oRequest.RequestId;
            l_oAnswer.SourceAddress = a_uiAddress;
            l_oAnswer.DestinationAddress = p_oRequest.SourceAddress;

            eEIOP_Error? l_enError = null;
            try
            {
                if (!p_oRequest.checkCRC())
                    l_enError = eEIOP_Error.eEIOP_ERROR_TRANSMISSION;
                else if (p_oRequest.MessageType == eEIOP_MessageType.eEIOP_MESSAGE_HELLO_REQUEST)
                {
                    l_oAnswer.MessageType = eEIOP_MessageType.eEIOP_MESSAGE_HELLO_RESPONSE;
                    l_oAnswer.writeString64(a_osIdentification);
                }
                else if (p_oRequest.MessageType == eEIOP_MessageType.eEIOP_MESSAGE_LOCATE_REQUEST)
                {
                    int l_iObjectId = a_oObjectNames.IndexOf(p_oRequest.readString32());
                    if (l_iObjectId < 0)
                        l_enError = eEIOP_Error.eEIOP_ERROR_OBJECT_NOT_FOUND;
                    else
                    {
                        l_oAnswer.MessageType = eEIOP_MessageType.eEIOP_MESSAGE_LOCATE_RESPONSE;
                        l_oAnswer.writeByte((byte)l_iObjectId);
                        l_oAnswer.writeInt((int)a_oObjectTypes[l_iObjectId]);
                    }
                }
                else if (p_oRequest.MessageType == eEIOP_MessageType.eEIOP_MESSAGE_DATA_REQUEST)
                {
                    int l_iObjectId = p_oRequest.readByte();
                    int l_iFunctionId = p_oRequest.readInt();
                    if (l_iObjectId >= a_oObjectSlots.Count)
                        l_enError = eEIOP_Error.eEIOP_ERROR_OBJECT_NOT_FOUND;
                    else if ((l_iFunctionId < 0) || (l_iFunctionId >= 2 * SLOT_COUNT))
                        l_enError = eEIOP_Error.eEIOP_ERROR_FUNCTION_NOT_FOUND;
                    else
                    {
                        l_oAnswer.MessageType = eEIOP_MessageType.eEIOP_MESSAGE_DATA_RESPONSE;
                        byte[][] l_aabtSlots = a_oObjectSlots[l_iObjectId];
                        lock (l_aabtSlots)
                        {
                            if ((l_iFunctionId % 2) == 1)
                                l_aabtSlots[l_iFunctionId / 2] = p_oRequest.DataPacketStream.Skip(5).ToArray();
                            else
                                l_oAnswer.DataPacketStream = l_aabtSlots[l_iFunctionId / 2];
                        }
                    }
                }
                else
                    l_enError = eEIOP_Error.eEIOP_ERROR_INVALID_REQUEST;
            }
            catch (EIOP_DataPacketException)
            {
                l_enError = eEIOP_Error.eEIOP_ERROR_INVALID_REQUEST;
            }

            if (l_enError != null)
            {
                l_oAnswer.MessageType = eEIOP_MessageType.eEIOP_MESSAGE_ERROR;
                l_oAnswer.DataPacketStream = new byte[] { (byte)l_enError };
            }
            l_oAnswer.calculateCRC();
            return l_oAnswer;
        }

        private static void startThread(ThreadStart p_oStart)
        {
            Thread l_oThread = new Thread(p_oStart);
            l_oThread.IsBackground = true;
            l_oThread.Start();
        }

        /// <summary>
        /// Serves one connection after another as a byte stream, until the listener is stopped.
        /// </summary>
        private void serveTcp()
        {
            try
            {
                while (true)
                {
                    using (TcpClient l_oClient = a_oTcpListener.AcceptTcpClient())
                    {
                        NetworkStream l_oStream = l_oClient.GetStream();
                        PacketReceptionHandler l_oHandler = new PacketReceptionHandler();
                        int l_iByte;
                        while ((l_iByte = readByte(l_oStream)) >= 0)
                        {
                            l_oHandler.receiveByte((byte)l_iByte);
                            EIOP_DataPacket l_oRequest = l_oHandler.ReceivedDataPacket;
                            EIOP_DataPacket l_oAnswer = (l_oRequest != null) ? answer(l_oRequest) : null;
                            if (l_oAnswer != null)
                                l_oStream.Write(l_oAnswer.PacketStream, 0, l_oAnswer.PacketStream.Length);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        private static int readByte(NetworkStream p_oStream)
        {
            try { return p_oStream.ReadByte(); }
            catch (Exception) { return -1; }
        }

        /// <summary>
        /// One frame a datagram, answered to its sender.
        /// </summary>
        private void serveUdp()
        {
            try
            {
                while (true)
                {
                    IPEndPoint l_oSender = new IPEndPoint(IPAddress.Any, 0);
                    byte[] l_abtDatagram = a_oUdpClient.Receive(ref l_oSender);
                    PacketReceptionHandler l_oHandler = new PacketReceptionHandler();
                    foreach (byte l_btByte in l_abtDatagram)
                        l_oHandler.receiveByte(l_btByte);
                    EIOP_DataPacket l_oRequest = l_oHandler.ReceivedDataPacket;
                    EIOP_DataPacket l_oAnswer = (l_oRequest != null) ? answer(l_oRequest) : null;
                    if (l_oAnswer != null)
                        a_oUdpClient.Send(l_oAnswer.PacketStream, l_oAnswer.PacketStream.Length, l_oSender);
                }
            }
            catch (ObjectDisposedException) { }
        }

        public static void Main(string[] p_aosArgs)
        {
            uint l_uiAddress = 1;
            string l_osIdentification = "EmbeddedDevice";
            int l_iTcpPort = 0, l_iUdpPort = 0;
            List<KeyValuePair<string, uint>> l_oObjects = new List<KeyValuePair<string, uint>>();

            for (int i = 0; i < p_aosArgs.Length; i++)
            {
                switch (p_aosArgs[i])
                {
                    case "-a": l_uiAddress = AddressParser.parseAddress(p_aosArgs[++i]); break;
                    case "-i": l_osIdentification = p_aosArgs[++i]; break;
                    case "-t": l_iTcpPort = int.Parse(p_aosArgs[++i]); break;
                    case "-u": l_iUdpPort = int.Parse(p_aosArgs[++i]); break;
                    default:
                        string[] l_aosObject = p_aosArgs[i].Split('=');
                        l_oObjects.Add(new KeyValuePair<string, uint>(l_aosObject[0], uint.Parse(l_aosObject[1])));
                        break;
                }
            }

            EmbeddedDevice l_oDevice = new EmbeddedDevice(l_uiAddress, l_osIdentification, l_oObjects, l_iTcpPort, l_iUdpPort);
            Console.WriteLine("tcp " + l_oDevice.TcpPort);
            Console.WriteLine("udp " + l_oDevice.UdpPort);
            Thread.Sleep(Timeout.Infinite);
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Selrelix.EROA.EmbeddedORB;
using Selrelix.EROA.EmbeddedORB.Communication;
using Selrelix.EROA.EmbeddedORB.EIOP;
using Selrelix.EROA.Stubs.Device;

// The tests share environment settings and the display.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Selrelix.EROA.Tests
{
    /// <summary>
    /// A stub as a caller defines it: getter 2k and setter 2k+1 share the device's slot k.
    /// </summary>
    public class ValueStub : RemoteStub
    {
        public const uint TYPE_ID = 7;

        public ValueStub(EmbeddedORBClient p_oORB, uint p_uiRemoteORBAddress, byte p_btRemoteObjectId)
            : base(p_oORB, p_uiRemoteORBAddress, p_btRemoteObjectId, TYPE_ID) { }

        public int IntValue { get { return getIntValue(0); } set { setIntValue(value, 1); } }
        public float FloatValue { get { return getFloatValue(2); } set { setFloatValue(value, 3); } }
        public double DoubleValue { get { return getDoubleValue(4); } set { setDoubleValue(value, 5); } }
        public bool BoolValue { get { return getBoolValue(6); } set { setBoolValue(value, 7); } }
        public byte ByteValue { get { return getByteValue(8); } set { setByteValue(value, 9); } }
        public string String8Value { get { return getString8Value(10); } set { setString8Value(value, 11); } }
        public string String16Value { get { return getString16Value(12); } set { setString16Value(value, 13); } }
        public string String32Value { get { return getString32Value(14); } set { setString32Value(value, 15); } }
        public string String64Value { get { return getString64Value(16); } set { setString64Value(value, 17); } }
        public int Missing { get { return getIntValue(2 * EmbeddedDevice.SLOT_COUNT); } }
    }

    public class OtherStub : RemoteStub
    {
        public OtherStub(EmbeddedORBClient p_oORB, uint p_uiRemoteORBAddress, byte p_btRemoteObjectId)
            : base(p_oORB, p_uiRemoteORBAddress, p_btRemoteObjectId, ValueStub.TYPE_ID + 1) { }
    }

    public static class TestDevice
    {
        public const uint ADDRESS = 0x10;
        public const uint LOCAL_ADDRESS = 0x01;
        public const string IDENTIFICATION = "Test Board";

        public static EmbeddedDevice start()
        {
            return new EmbeddedDevice(ADDRESS, IDENTIFICATION, new Dictionary<string, uint> {
                { "Values", ValueStub.TYPE_ID }, { "Arm::Motor", ValueStub.TYPE_ID } }, 0, 0);
        }

        /// <summary>
        /// A TCP port on 127.0.0.1 that nobody serves.
        /// </summary>
        public static int closedPort()
        {
            System.Net.Sockets.TcpListener l_oListener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l_oListener.Start();
            int l_iPort = ((System.Net.IPEndPoint)l_oListener.LocalEndpoint).Port;
            l_oListener.Stop();
            return l_iPort;
        }

        /// <summary>
        /// Hello, locate and one value set and read back through the link.
        /// </summary>
        public static void assertWorks(ORB_Communication p_oLink)
        {
            EmbeddedORBClient l_oClient = new EmbeddedORBClient(p_oLink, LOCAL_ADDRESS);
            Xunit.Assert.Equal(IDENTIFICATION, l_oClient.hello(ADDRESS).a_osIdentification);
            ValueStub l_oStub = (ValueStub)l_oClient.locate(ADDRESS, "Values", typeof(ValueStub));
            l_oStub.String32Value = "through the link";
            Xunit.Assert.Equal("through the link", l_oStub.String32Value);
        }

        /// <summary>
        /// Sends a hello request with the given id past any client, as an earlier request would
        /// have been, so that its answer comes in unasked.
        /// </summary>
        public static void sendHello(ORB_Communication p_oLink, byte p_btRequestId)
        {
            EIOP_DataPacket l_oRequest = new EIOP_DataPacket();
            l_oRequest.SourceAddress = LOCAL_ADDRESS;
            l_oRequest.DestinationAddress = ADDRESS;
            l_oRequest.MessageType = eEIOP_MessageType.eEIOP_MESSAGE_HELLO_REQUEST;
            l_oRequest.RequestId = p_btRequestId;
            l_oRequest.calculateCRC();
            p_oLink.send(l_oRequest);
        }
    }

    /// <summary>
    /// A link around a real one that drops the next Drops sends, spoils the CRC of the next
    /// Corruptions and then fails the next Failures sends, as a noisy line would.
    /// </summary>
    public class DroppingLink : ORB_Communication
    {
        private ORB_Communication a_oLink;
        public int Drops;
        public int Corruptions;
        public int Failures;

        public DroppingLink(ORB_Communication p_oLink) { a_oLink = p_oLink; }

        public int ReadTimeout { get { return a_oLink.ReadTimeout; } set { a_oLink.ReadTimeout = value; } }
        public int WriteTimeout { get { return a_oLink.WriteTimeout; } set { a_oLink.WriteTimeout = value; } }
        public bool isOpen() { return a_oLink.isOpen(); }
        public void close() { a_oLink.close(); }
        public EIOP_DataPacket receive(int p_iTimeout) { return a_oLink.receive(p_iTimeout); }

        public void send(EIOP_DataPacket p_oEIOP_Packet)
        {
            if (Corruptions-- > 0)
                p_oEIOP_Packet.CRC ^= 1;
            if ((Drops <= 0) && (Failures-- > 0))
                throw new IOException("Line down");
            if (Drops-- <= 0)
                a_oLink.send(p_oEIOP_Packet);
        }
    }

    /// <summary>
    /// A pty that socat joins to the device stand-in's TCP port: the serial cable to the board.
    /// </summary>
    public class PtyCable : IDisposable
    {
        private Process a_oSocat;
        public readonly string PortPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pty-" + Guid.NewGuid().ToString("N"));

        public PtyCable(int p_iTcpPort)
        {
            a_oSocat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + PortPath + " tcp:127.0.0.1:" + p_iTcpPort) { UseShellExecute = false });
            for (int i = 0; (i < 100) && !File.Exists(PortPath); i++)
                Thread.Sleep(50);
        }

        public void Dispose()
        {
            a_oSocat.Kill();
            a_oSocat.WaitForExit();
        }
    }
}

using System;
using System.Net;
using System.Net.Sockets;
using Selrelix.EROA.Bridging;
using Selrelix.EROA.EmbeddedORB;
using Selrelix.EROA.EmbeddedORB.Communication;
using Selrelix.EROA.Stubs.Device;
using Xunit;

namespace Selrelix.EROA.Tests
{
    public class BridgingTests : IDisposable
    {
        private EmbeddedDevice a_oDevice = TestDevice.start();
        private ORB_Communication a_oDeviceLink;

        public BridgingTests()
        {
            a_oDeviceLink = ORB_CommunicationFactory.createTCP("127.0.0.1", a_oDevice.TcpPort);
        }

        public void Dispose()
        {
            a_oDeviceLink.close();
            a_oDevice.Dispose();
        }

        private static void assertWorksAndClose(ORB_Communication p_oLink)
        {
            TestDevice.assertWorks(p_oLink);
            p_oLink.close();
        }

        [Fact]
        public void TcpBridgeServesClientsUntilStopped()
        {
            // closedPort gives a port that was free a moment ago, so the bridge can listen on it.
            int l_iPort = TestDevice.closedPort();
            BridgingServerTCP l_oBridge = new BridgingServerTCP(IPAddress.Loopback, l_iPort, a_oDeviceLink);
            l_oBridge.startListener();

            // The answer to an earlier request, come late, is not handed to the next client.
            TestDevice.sendHello(a_oDeviceLink, 200);
            assertWorksAndClose(ORB_CommunicationFactory.createTCP("127.0.0.1", l_iPort));
            assertWorksAndClose(ORB_CommunicationFactory.createTCP("127.0.0.1", l_iPort));

            l_oBridge.stopListener();
            Assert.False(l_oBridge.isListening);
            Assert.Throws<SocketException>(() => ORB_CommunicationFactory.createTCP("127.0.0.1", l_iPort));

            l_oBridge.startListener();
            assertWorksAndClose(ORB_CommunicationFactory.createTCP("127.0.0.1", l_iPort));

            // Handing the bridge a link, even the one it already uses, leaves it not listening.
            l_oBridge.CommunicationInterface = a_oDeviceLink;
            Assert.False(l_oBridge.isListening);
            l_oBridge.Dispose();
        }

        [Fact]
        public void UdpBridgeServesClientsUntilStopped()
        {
            // Binding port 0 and closing at once picks a UDP port that is free for the bridge.
            UdpClient l_oProbe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            int l_iPort = ((IPEndPoint)l_oProbe.Client.LocalEndPoint).Port;
            l_oProbe.Close();
            BridgingServerUDP l_oBridge = new BridgingServerUDP(IPAddress.Loopback, l_iPort, a_oDeviceLink);
            l_oBridge.startListener();

            assertWorksAndClose(ORB_CommunicationFactory.createUDP("127.0.0.1", l_iPort));
            assertWorksAndClose(ORB_CommunicationFactory.createUDP("127.0.0.1", l_iPort));

            l_oBridge.stopListener();
            ORB_Communication l_oLink = ORB_CommunicationFactory.createUDP("127.0.0.1", l_iPort);
            Assert.Throws<RemoteORBNotFoundException>(() => new EmbeddedORBClient(l_oLink, TestDevice.LOCAL_ADDRESS).hello(TestDevice.ADDRESS));
            l_oLink.close();
            l_oBridge.Dispose();
        }
    }
}

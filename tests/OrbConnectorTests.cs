/*
 * Tests OrbConnector over a TCP link to a device test server with the location prefix "Arm":
 * connectOrb checks the device identification and returns stubs by name. It tests strict and
 * lenient lookup, and checks that disconnectOrb closes the link it was given.
 */
using System;
using System.Collections.Generic;
using Selrelix.EROA.EmbeddedORB;
using Selrelix.EROA.EmbeddedORB.Communication;
using Selrelix.EROA.Stubs.Device;
using Xunit;

namespace Selrelix.EROA.Tests
{
    public class OrbConnectorTests : IDisposable
    {
        private EmbeddedDevice a_oDevice = TestDevice.start();
        private ORB_Communication a_oLink;
        private OrbConnector.OrbConnector a_oConnector;

        public OrbConnectorTests()
        {
            a_oLink = ORB_CommunicationFactory.createTCP("127.0.0.1", a_oDevice.TcpPort);
            a_oConnector = new OrbConnector.OrbConnector(a_oLink, TestDevice.LOCAL_ADDRESS);
            // Object names given to connectOrb are looked up with this prefix.
            a_oConnector.LocationPrefix = "Arm";
        }

        public void Dispose()
        {
            a_oLink.close();
            a_oDevice.Dispose();
        }

        [Fact]
        public void ConnectLocatesPrefixedObjectsStrictOrNot()
        {
            // Maps each requested name to the stub type to locate, and returns the stubs under the
            // same names.
            Dictionary<string, RemoteStub> l_oStubs = a_oConnector.connectOrb(TestDevice.ADDRESS, TestDevice.IDENTIFICATION,
                new Dictionary<string, Type> { { "Motor", typeof(ValueStub) } });
            ValueStub l_oMotor = (ValueStub)l_oStubs["Motor"];
            l_oMotor.DoubleValue = 0.75;
            Assert.Equal(0.75, l_oMotor.DoubleValue);

            Dictionary<string, Type> l_oWithUnknown = new Dictionary<string, Type> {
                { "Motor", typeof(ValueStub) }, { "Nothing", typeof(ValueStub) } };
            // By default a single missing name fails the whole connect.
            Assert.Throws<RemoteObjectNotFoundException>(() => a_oConnector.connectOrb(TestDevice.ADDRESS, TestDevice.IDENTIFICATION, l_oWithUnknown));
            // With strict set to false, missing names are left out and the found ones are still
            // returned.
            Assert.Equal(new[] { "Motor" }, a_oConnector.connectOrb(TestDevice.ADDRESS, TestDevice.IDENTIFICATION, l_oWithUnknown, false).Keys);
        }

        [Fact]
        public void WrongIdentificationThrowsAndDisconnectClosesTheLink()
        {
            // A wrong identification throws a plain Exception whose message names the
            // identification the device reported.
            Exception l_oError = Assert.Throws<Exception>(() => a_oConnector.connectOrb(TestDevice.ADDRESS, "Other Board", new Dictionary<string, Type>()));
            Assert.Contains(TestDevice.IDENTIFICATION, l_oError.Message);

            Assert.True(a_oLink.isOpen());
            // Disconnecting closes the link that was passed to the constructor.
            a_oConnector.disconnectOrb();
            Assert.False(a_oLink.isOpen());
        }
    }
}

/*
 * Tests EmbeddedORBClient over a TCP link to a device test server: hello, locate, stub property
 * round trips, resending after lost or corrupted traffic, and matching answers by request id. Each
 * test gets a fresh device, link and client at the local address. The retry test wraps the shared
 * link in DroppingLink, whose counters make the next sends fail in chosen ways. Later tests drive
 * the links directly to check that answers already waiting are each read.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Selrelix.EROA.EmbeddedORB;
using Selrelix.EROA.EmbeddedORB.Communication;
using Selrelix.EROA.EmbeddedORB.EIOP;
using Selrelix.EROA.Stubs.Device;
using Xunit;

namespace Selrelix.EROA.Tests
{
    public class ORB_ClientTests : IDisposable
    {
        private EmbeddedDevice a_oDevice = TestDevice.start();
        private ORB_Communication a_oLink;
        private EmbeddedORBClient a_oClient;

        public ORB_ClientTests()
        {
            a_oLink = ORB_CommunicationFactory.createTCP("127.0.0.1", a_oDevice.TcpPort);
            a_oClient = new EmbeddedORBClient(a_oLink, TestDevice.LOCAL_ADDRESS);
        }

        public void Dispose()
        {
            a_oLink.close();
            a_oDevice.Dispose();
        }

        [Fact]
        public void HelloFindsTheDeviceAtItsAddressAndByBroadcast()
        {
            // The device answers both at its own address and at the broadcast address, and in both
            // cases it reports its real address.
            foreach (uint l_uiAddress in new uint[] { TestDevice.ADDRESS, EmbeddedORBClient.EIOP_BROADCAST_ADDRESS })
            {
                ORB_Information l_oInfo = a_oClient.hello(l_uiAddress);
                Assert.Equal(TestDevice.ADDRESS, l_oInfo.a_uiAddress);
                Assert.Equal(TestDevice.IDENTIFICATION, l_oInfo.a_osIdentification);
            }
            // No device answers 0x99, so hello throws instead of returning empty information.
            Assert.Throws<RemoteORBNotFoundException>(() => a_oClient.hello(0x99));
        }

        [Fact]
        public void LocateReturnsTheCallersStubOrThrows()
        {
            Assert.IsType<ValueStub>(a_oClient.locate(TestDevice.ADDRESS, "Values", typeof(ValueStub)));
            // The unknown name shows up as an EIOP_Exception with OBJECT_NOT_FOUND, kept as the
            // inner exception.
            Exception l_oNotFound = Assert.Throws<RemoteObjectNotFoundException>(() => a_oClient.locate(TestDevice.ADDRESS, "Nothing", typeof(ValueStub)));
            Assert.Equal(eEIOP_Error.eEIOP_ERROR_OBJECT_NOT_FOUND, Assert.IsType<EIOP_Exception>(l_oNotFound.InnerException).EIOP_ErrorCode);
            // The object exists, but a stub type it does not match is refused with the same
            // exception.
            Assert.Throws<RemoteObjectNotFoundException>(() => a_oClient.locate(TestDevice.ADDRESS, "Values", typeof(OtherStub)));
        }

        [Fact]
        public void StubGettersAndSettersRoundTripThroughTheDevice()
        {
            ValueStub l_oStub = (ValueStub)a_oClient.locate(TestDevice.ADDRESS, "Values", typeof(ValueStub));
            // Each setter is a remote call. The 16-character and 64-character strings fill their
            // fields exactly, so no character may be lost at full width.
            l_oStub.IntValue = -42;
            l_oStub.FloatValue = 2.5f;
            l_oStub.DoubleValue = -1e100;
            l_oStub.BoolValue = true;
            l_oStub.ByteValue = 200;
            l_oStub.String8Value = "eight";
            l_oStub.String16Value = "sixteen chars!!!";
            l_oStub.String32Value = "thirty-two";
            l_oStub.String64Value = new string('x', 64);

            Assert.Equal(-42, l_oStub.IntValue);
            Assert.Equal(2.5f, l_oStub.FloatValue);
            Assert.Equal(-1e100, l_oStub.DoubleValue);
            Assert.True(l_oStub.BoolValue);
            Assert.Equal(200, l_oStub.ByteValue);
            Assert.Equal("eight", l_oStub.String8Value);
            Assert.Equal("sixteen chars!!!", l_oStub.String16Value);
            Assert.Equal("thirty-two", l_oStub.String32Value);
            Assert.Equal(new string('x', 64), l_oStub.String64Value);

            // A property the device does not serve throws EIOP_Exception directly, with
            // FUNCTION_NOT_FOUND.
            EIOP_Exception l_oError = Assert.Throws<EIOP_Exception>(() => l_oStub.Missing);
            Assert.Equal(eEIOP_Error.eEIOP_ERROR_FUNCTION_NOT_FOUND, l_oError.EIOP_ErrorCode);
        }

        [Fact]
        public void LostOrCorruptedRequestIsSentAgainWhileRetriesLast()
        {
            DroppingLink l_oLossy = new DroppingLink(a_oLink);
            EmbeddedORBClient l_oClient = new EmbeddedORBClient(l_oLossy, TestDevice.LOCAL_ADDRESS);
            // One retry covers one lost or corrupted exchange, and the short latency keeps the
            // waits brief.
            l_oClient.Retries = 1;
            l_oClient.RetryLatencyTime = 10;
            ValueStub l_oStub = (ValueStub)l_oClient.locate(TestDevice.ADDRESS, "Values", typeof(ValueStub));

            l_oLossy.Drops = 1;
            // One dropped send is covered by the single retry, for a setter as well as a getter.
            l_oStub.IntValue = 5;
            l_oLossy.Drops = 1;
            Assert.Equal(5, l_oStub.IntValue);

            l_oLossy.Corruptions = 1;
            l_oStub.IntValue = 6;
            Assert.Equal(6, l_oStub.IntValue);

            // The resend after a lost request fails once, which spends the last retry.
            l_oLossy.Drops = 1;
            l_oLossy.Failures = 1;
            Assert.Equal(6, l_oStub.IntValue);

            // With no retries, a single drop fails the call.
            l_oClient.Retries = 0;
            l_oLossy.Drops = 1;
            Assert.Throws<ORBCommException>(() => l_oStub.IntValue);
            l_oLossy.Corruptions = 1;
            Exception l_oError = Assert.Throws<ORBCommException>(() => l_oStub.IntValue);
            // A corrupted answer shows up with this message on the inner exception.
            Assert.Equal("Transmission error", l_oError.InnerException.Message);
        }

        [Fact]
        public void LateAnswerIsDiscardedAfterTheRequestIdWraps()
        {
            // 260 hellos take the request id counter past its wrap point, so id 250 has already
            // been used.
            for (int i = 0; i < 260; i++)
                a_oClient.hello(TestDevice.ADDRESS);
            // Makes the device answer with request id 250, which the next hello has not sent and
            // must throw away.
            TestDevice.sendHello(a_oLink, 250);
            Assert.Equal(TestDevice.IDENTIFICATION, a_oClient.hello(TestDevice.ADDRESS).a_osIdentification);
        }

        [Fact]
        public void AnswersThatArriveBeforeReceiveAreEachRead()
        {
            ORB_Communication l_oUdpLink = ORB_CommunicationFactory.createUDP("127.0.0.1", a_oDevice.UdpPort);
            foreach (ORB_Communication l_oLink in new[] { a_oLink, l_oUdpLink })
            {
                TestDevice.sendHello(l_oLink, 1);
                TestDevice.sendHello(l_oLink, 2);
                // Both answers arrive before the first receive, so one read may pick up both; the
                // second must be kept for the next receive.
                Thread.Sleep(200);
                Assert.Equal(1, l_oLink.receive(300).RequestId);
                Assert.Equal(2, l_oLink.receive(300).RequestId);
            }
            l_oUdpLink.close();
        }

        [Fact]
        public void SameJobsRunOverUDP()
        {
            ORB_Communication l_oLink = ORB_CommunicationFactory.createUDP("127.0.0.1", a_oDevice.UdpPort);
            TestDevice.assertWorks(l_oLink);
            l_oLink.close();
        }
    }
}

/*
 * Tests the serial half-duplex, USB and inter-core channel links against a device test server
 * reached through a pty cable. xUnit builds a new instance for each test, so each test gets its
 * own device and cable. The USB device list and the channel ports are read from environment
 * variables, which each test sets before it opens a link. Disposal closes the cable before the
 * device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Selrelix.EROA.EmbeddedORB.Communication;
using Selrelix.EROA.EmbeddedORB.Communication.USB;
using Selrelix.EROA.Stubs.Device;
using Xunit;

namespace Selrelix.EROA.Tests
{
    /// <summary>
    /// The links on the native stand-ins, over a pty cable to the device stand-in.
    /// </summary>
    public class NativeLinkTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor, so the device's TCP port exists when
        /// the cable is built on it.
        /// </summary>
        private EmbeddedDevice a_oDevice = TestDevice.start();
        private PtyCable a_oCable;

        public NativeLinkTests()
        {
            a_oCable = new PtyCable(a_oDevice.TcpPort);
        }

        public void Dispose()
        {
            a_oCable.Dispose();
            a_oDevice.Dispose();
        }

        [Fact]
        public void HalfDuplexSerialLinkWorks()
        {
            // A baudrate the port refuses leaves it free for the next open.
            Assert.Throws<ApplicationException>(() => ORB_CommunicationFactory.createSerialHalfDuplex(a_oCable.PortPath, 12345));
            ORB_Communication l_oLink = ORB_CommunicationFactory.createSerialHalfDuplex(a_oCable.PortPath, 115200);
            TestDevice.assertWorks(l_oLink);
            l_oLink.close();
            Assert.False(l_oLink.isOpen());
        }

        [Fact]
        public void UsbLinkWorksWithAndWithoutSyncBytes()
        {
            // The USB device list comes from this variable, and the cable's port path becomes its
            // only entry.
            Environment.SetEnvironmentVariable("FTD2XX_DEVICES", a_oCable.PortPath);
            ORB_Communication l_oLink = ORB_CommunicationFactory.createUSB(D2XX_Driver.listAvailableDevices()[0], 115200);
            TestDevice.assertWorks(l_oLink);
            ((ORBCommUSB)l_oLink).Synchronization = 3;
            TestDevice.assertWorks(l_oLink);
            l_oLink.close();
        }

        [Fact]
        public void InterCoreChannelLinkWorks()
        {
            // Channel 3 finds its port through the variable named after its number.
            Environment.SetEnvironmentVariable("ICC3", a_oCable.PortPath);
            ORB_Communication l_oLink = ORB_CommunicationFactory.createICC(3);
            TestDevice.assertWorks(l_oLink);
            l_oLink.close();
            Assert.False(l_oLink.isOpen());
        }

        [Fact]
        public void UsbDevicesComeFromTheSettingAndAMissingOneFailsToOpen()
        {
            // Paths are separated by ';'; listing them does not check that they exist.
            Environment.SetEnvironmentVariable("FTD2XX_DEVICES", a_oCable.PortPath + ";/nonexistent/tty");
            List<D2XX_DeviceInformation> l_oDevices = D2XX_Driver.listAvailableDevices();

            // Entries keep the order of the setting: serial numbers count up from 0, and the
            // second entry's location id is 2.
            Assert.Equal(2, l_oDevices.Count);
            Assert.Equal("USB stand-in", l_oDevices[1].Description);
            Assert.Equal(new[] { "STANDIN0", "STANDIN1" }, l_oDevices.ConvertAll(d => d.SerialNumber));
            Assert.Equal(2u, l_oDevices[1].LocationId);
            // The missing path only fails when it is opened.
            Assert.Throws<IOException>(() => new D2XX_Driver().open(l_oDevices[1]));
        }

        [Fact]
        public void MissingSerialPortOrChannelThrows()
        {
            Assert.Throws<ApplicationException>(() => ORB_CommunicationFactory.createSerialHalfDuplex("/nonexistent/tty", 115200));
            // Clearing the variable leaves channel 9 with no port, so creating it throws.
            Environment.SetEnvironmentVariable("ICC9", null);
            Assert.ThrowsAny<Exception>(() => ORB_CommunicationFactory.createICC(9));
        }
    }
}

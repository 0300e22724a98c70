using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Selrelix.EROA.EmbeddedORB;
using Selrelix.EROA.EmbeddedORB.Communication;
using Selrelix.EROA.GUI.ConnectionWindow;
using Selrelix.EROA.Stubs.Device;
using Xunit;

namespace Selrelix.EROA.Tests
{
    /// <summary>
    /// Both dialogs, shown on the display, against the device stand-in over TCP, UDP and the FTD2XX
    /// stand-in's one device, whose cable holds a second device stand-in's one TCP connection.
    /// </summary>
    public class ConnectionWindowTests : IDisposable
    {
        private EmbeddedDevice a_oDevice = TestDevice.start();
        private EmbeddedDevice a_oUsbDevice = TestDevice.start();
        private PtyCable a_oCable;

        public ConnectionWindowTests()
        {
            a_oCable = new PtyCable(a_oUsbDevice.TcpPort);
            Environment.SetEnvironmentVariable("FTD2XX_DEVICES", a_oCable.PortPath);
        }

        public void Dispose()
        {
            // The cable goes first, so socat's connection ends before the device it is joined to
            // stops.
            a_oCable.Dispose();
            a_oUsbDevice.Dispose();
            a_oDevice.Dispose();
        }

        private static Form show(Type p_oDialog)
        {
            Form l_oDialog = (Form)Activator.CreateInstance(p_oDialog);
            l_oDialog.Show();
            // Pumps the messages queued by showing the dialog, so the test reads a dialog that has
            // handled them.
            Application.DoEvents();
            return l_oDialog;
        }

        private static T find<T>(Form p_oDialog, string p_osName) where T : Control
        {
            // Searches child controls at every depth and takes the first match; a name that is not
            // found makes the empty result throw IndexOutOfRangeException.
            return (T)p_oDialog.Controls.Find(p_osName, true)[0];
        }

        /// <summary>
        /// The first control of a type on a tab (0 Serial, 1 USB, 2 TCP/IP), such as its Connect button.
        /// </summary>
        private static T onTab<T>(Form p_oDialog, int p_iTab) where T : Control
        {
            // The tab control is found by name and the page by index, so reordering the tabs
            // breaks these lookups. First throws InvalidOperationException when the page has no
            // control of that type.
            return find<TabControl>(p_oDialog, "guiTC_ConnectionModes").TabPages[p_iTab].Controls.OfType<T>().First();
        }

        private static void assertHello(ORB_Communication p_oLink)
        {
            // The link is closed here, so callers must not use it afterwards.
            Assert.Equal(TestDevice.IDENTIFICATION, new EmbeddedORBClient(p_oLink, TestDevice.LOCAL_ADDRESS).hello(TestDevice.ADDRESS).a_osIdentification);
            p_oLink.close();
        }

        [Theory, InlineData(typeof(ConnectionWindow)), InlineData(typeof(KryptonConnectionWindow))]
        public void LoadFillsTheListsAndEnablesConnectWhereThereAreEntries(Type p_oDialog)
        {
            Form l_oDialog = show(p_oDialog);
            // dynamic reaches members such as initUsb that Form does not declare, and the same
            // call works on both dialog types.
            dynamic l_oCalls = l_oDialog;
            Assert.Equal(8, find<ComboBox>(l_oDialog, "guiCB_SerialSelectBaudrate").Items.Count);
            Assert.Equal(8, find<ComboBox>(l_oDialog, "guiCB_UsbSelectBaudrate").Items.Count);
            Assert.Equal(new object[] { "USB stand-in [STANDIN0 @ 1]" }, find<ComboBox>(l_oDialog, "guiCB_UsbSelectDevice").Items.Cast<object>());
            // The serial Connect button must be enabled exactly when the machine has serial ports,
            // so this check holds with or without them.
            Assert.Equal(SerialPort.GetPortNames().Length > 0, onTab<Button>(l_oDialog, 0).Enabled);
            Assert.True(onTab<Button>(l_oDialog, 1).Enabled);

            // With the variable cleared, calling initUsb again rebuilds the USB tab without a
            // device, and its Connect button must turn off.
            Environment.SetEnvironmentVariable("FTD2XX_DEVICES", null);
            l_oCalls.initUsb();
            Assert.False(onTab<Button>(l_oDialog, 1).Enabled);
            l_oDialog.Close();
        }

        [Theory, InlineData(typeof(ConnectionWindow)), InlineData(typeof(KryptonConnectionWindow))]
        public void DialogShownASecondTimeLoadsAgain(Type p_oDialog)
        {
            Form l_oDialog = (Form)Activator.CreateInstance(p_oDialog);
            int l_iLoads = 0;
            l_oDialog.Load += (s, e) => l_iLoads++;
            // The timer closes whichever showing is current every 200 ms, which ends each modal
            // ShowDialog. Without it the first call would block the test.
            Timer l_oCloser = new Timer { Interval = 200 };
            l_oCloser.Tick += (s, e) => l_oDialog.Close();
            l_oCloser.Start();
            l_oDialog.ShowDialog();
            // A modal dialog that is closed is hidden, not disposed, so the same object can be
            // shown again and must raise Load a second time.
            l_oDialog.ShowDialog();
            l_oCloser.Dispose();
            Assert.Equal(2, l_iLoads);
            l_oDialog.Dispose();
        }

        [Theory, InlineData(typeof(ConnectionWindow)), InlineData(typeof(KryptonConnectionWindow))]
        public void ConnectOpensTcpUdpAndUsbLinksAndAFailureOpensNone(Type p_oDialog)
        {
            // The first pass uses TCP and the second UDP, each on a new dialog against the
            // matching port of the first device.
            foreach (bool l_bUDP in new[] { false, true })
            {
                Form l_oDialog = show(p_oDialog);
                dynamic l_oCalls = l_oDialog;
                int l_iPort = l_bUDP ? a_oDevice.UdpPort : a_oDevice.TcpPort;
                // Tab 2 is TCP/IP, and its check box selects UDP.
                find<TabControl>(l_oDialog, "guiTC_ConnectionModes").SelectedIndex = 2;
                find<TextBox>(l_oDialog, "guiTB_IP_Address").Text = "127.0.0.1";
                find<TextBox>(l_oDialog, "guiTB_Port").Text = l_iPort.ToString();
                onTab<CheckBox>(l_oDialog, 2).Checked = l_bUDP;
                find<Button>(l_oDialog, "guiB_ConnectTCP").PerformClick();

                Assert.Equal("127.0.0.1[" + l_iPort + "]" + (l_bUDP ? " - UDP" : ""), l_oCalls.ConnectionInformation);
                assertHello(l_oCalls.CommunicationInterface);
            }

            dynamic l_oUsbDialog = show(p_oDialog);
            l_oUsbDialog.connectUsb(l_oUsbDialog.USB_Devices[0], 115200);
            Assert.Equal("USB stand-in[1]", l_oUsbDialog.ConnectionInformation);
            assertHello(l_oUsbDialog.CommunicationInterface);
            l_oUsbDialog.Close();

            dynamic l_oFailing = show(p_oDialog);
            // A non-numeric port fails with FormatException and a closed port with
            // SocketException. After both failures the dialog must hold no link.
            Assert.Throws<FormatException>(() => { l_oFailing.createCommandLineConnection(new[] { "program", "-ip", "127.0.0.1", "port" }); });
            Assert.Throws<SocketException>(() => { l_oFailing.connectTCP_IP("127.0.0.1", TestDevice.closedPort(), false); });
            Assert.Null(l_oFailing.CommunicationInterface);
            l_oFailing.Close();
        }

        [Theory, InlineData(typeof(ConnectionWindow)), InlineData(typeof(KryptonConnectionWindow))]
        public void CommandLineOpensTheLinkAndReturnsThePath(Type p_oDialog)
        {
            dynamic l_oDialog = Activator.CreateInstance(p_oDialog);
            // An unknown switch opens nothing and returns null.
            Assert.Null(l_oDialog.createCommandLineConnection(new[] { "program", "-x", "127.0.0.1" }));
            Assert.Null(l_oDialog.CommunicationInterface);

            string[][] l_aaosArgs = {
                new[] { "program", "-ip", "127.0.0.1", a_oDevice.TcpPort.ToString(), "tcp.prg" },
                new[] { "program", "-udp", "127.0.0.1", a_oDevice.UdpPort.ToString(), "udp.prg" },
                new[] { "program", "-u", "115200", "usb.prg" } };
            foreach (string[] l_aosArgs in l_aaosArgs)
            {
                // Each command line returns its last argument, the path after the connection
                // settings; with -u only the baud rate comes before the path.
                Assert.Equal(l_aosArgs.Last(), l_oDialog.createCommandLineConnection(l_aosArgs));
                assertHello(l_oDialog.CommunicationInterface);
            }
            // An unknown switch after a connection leaves none.
            l_oDialog.createCommandLineConnection(new[] { "program", "-x" });
            Assert.Null(l_oDialog.CommunicationInterface);
            l_oDialog.Dispose();
        }

        [Theory, InlineData(typeof(ConnectionWindow)), InlineData(typeof(KryptonConnectionWindow))]
        public void CloseConnectionClosesTheLinkAndResetsTheInformation(Type p_oDialog)
        {
            dynamic l_oDialog = Activator.CreateInstance(p_oDialog);
            // The text shown before any connection is the value closeConnection must restore.
            string l_osNoConnection = l_oDialog.ConnectionInformation;
            l_oDialog.connectTCP_IP("127.0.0.1", a_oDevice.TcpPort, false);
            ORB_Communication l_oLink = l_oDialog.CommunicationInterface;
            Assert.True(l_oLink.isOpen());

            l_oDialog.closeConnection();
            Assert.False(l_oLink.isOpen());
            Assert.Equal(l_osNoConnection, l_oDialog.ConnectionInformation);
            l_oDialog.Dispose();
        }

        [Theory, InlineData(typeof(ConnectionWindow)), InlineData(typeof(KryptonConnectionWindow))]
        public void ChoicesAreSavedOnCloseAndShownByTheNextDialog(Type p_oDialog)
        {
            // A random port keeps a value saved by an earlier run from passing the test by chance.
            string l_osPort = new Random().Next(1000, 60000).ToString();
            Form l_oDialog = show(p_oDialog);
            TextBox l_oAddress = find<TextBox>(l_oDialog, "guiTB_IP_Address");
            // The settings object is taken from the address box's Text binding, so the test needs
            // no reference to the settings class.
            ApplicationSettingsBase l_oSettings = (ApplicationSettingsBase)l_oAddress.DataBindings["Text"].DataSource;
            find<TabControl>(l_oDialog, "guiTC_ConnectionModes").SelectedIndex = 2;
            l_oAddress.Text = "127.0.0.2";
            find<TextBox>(l_oDialog, "guiTB_Port").Text = l_osPort;
            onTab<CheckBox>(l_oDialog, 2).Checked = true;
            l_oDialog.Close();

            // Read back what the closing dialog saved.
            l_oSettings.Reload();
            Form l_oNext = show(p_oDialog);
            // Tab index 2, the TCP/IP tab, was the one selected before closing.
            Assert.Equal(2, find<TabControl>(l_oNext, "guiTC_ConnectionModes").SelectedIndex);
            Assert.Equal("127.0.0.2", find<TextBox>(l_oNext, "guiTB_IP_Address").Text);
            Assert.Equal(l_osPort, find<TextBox>(l_oNext, "guiTB_Port").Text);
            Assert.True(onTab<CheckBox>(l_oNext, 2).Checked);
            l_oNext.Close();
        }
    }
}

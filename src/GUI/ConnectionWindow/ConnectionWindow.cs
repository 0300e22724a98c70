/*
 * Lets the user choose a serial, USB or TCP/UDP link, builds it through ORB_CommunicationFactory
 * and keeps the resulting ORB_Communication and a text description for the calling code to read
 * once the form has closed. On Load the port, device and baudrate lists are filled first, and then
 * the tab choice, combo box indices, address, port and UDP flag are bound to
 * ConnectionWindowSettings.Default, which is saved when the form closes. Every connect method
 * first closes any current connection and then asks the factory for a new one. The button handlers
 * call these methods, close the form on success and show the error in a message box on failure.
 * createCommandLineConnection follows the same connect path without any UI, driven by the option
 * given in the arguments.
 */
using Selrelix.EROA.EmbeddedORB.Communication;
using Selrelix.EROA.EmbeddedORB.Communication.USB;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Windows.Forms;

namespace Selrelix.EROA.GUI.ConnectionWindow
{
    /// <summary>
    /// Provides the main interface for setting up a new device connection.
    /// </summary>
    public partial class ConnectionWindow : Form
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:ConnectionWindow"/> class.
        /// </summary>
        public ConnectionWindow()
        {
            // Only builds the controls; the port, device and baudrate lists stay empty until the
            // Load handler runs.
            InitializeComponent();
        }

        /// <summary>
        /// Gets the list of all available FTDI USB devices.
        /// </summary>
        public List<D2XX_DeviceInformation> USB_Devices
        {
            // Filled by initUsb. Entry i matches item i of the USB device combo box, and the USB
            // click handler relies on that.
            get { return a_oUsbDeviceList; }
        }

        /// <summary>
        /// Gets the connection information.
        /// </summary>
        public string ConnectionInformation
        {
            // Holds "no connection" whenever no connection exists, because every path that clears
            // or fails a connection resets it.
            get { return a_osConnectionInformation; }
        }

        /// <summary>
        /// Gets the communication interface which will be created when a valid 
        /// connection selected.
        /// </summary>
        public ORB_Communication CommunicationInterface
        {
            // Null until a connect call succeeds and null again after closeConnection.
            get { return a_oOrbCommunication; }
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void closeConnection()
        {
            // The field is cleared, so CommunicationInterface returns null after this call.
            if (a_oOrbCommunication != null)
            {
                // Runs only when a connection exists, so the description and the interface are
                // reset together.
                a_osConnectionInformation = "no connection";
                a_oOrbCommunication.close();
                a_oOrbCommunication = null;
            }
        }

        /// <summary>
        /// Initializes the serial connection settings.
        /// </summary>
        public void initSerial()
        {
            // detect available COM ports
            guiCB_SerialSelectPort.Items.Clear();
            // The combo box has Sorted set, so ports are listed alphabetically whatever order the
            // system reports them in.
            foreach (string osPortName in SerialPort.GetPortNames())
            {
                guiCB_SerialSelectPort.Items.Add(osPortName);
            }

            guiCB_SerialSelectBaudrate.Items.Clear();
            // Items are boxed ints, which is why the serial click handler casts SelectedItem back
            // to int.
            foreach (int i in as_aiBaudrates)
            {
                guiCB_SerialSelectBaudrate.Items.Add(i);
            }

            // enable/disable GUI elements
            if (SerialPort.GetPortNames().Length > 0)
            {
                // Connect is enabled only when at least one port name is reported.
                guiB_SerialConnect.Enabled = true;
            }
            else
            {
                guiB_SerialConnect.Enabled = false;
            }
        }

        /// <summary>
        /// Connects to a serial device.
        /// </summary>
        /// <param name="p_osPortName">Name of the p_os port.</param>
        /// <param name="p_iBaudrate">The p_i baudrate.</param>
        public void connectSerial(string p_osPortName, int p_iBaudrate)
        {
            // Because the old connection is closed first, a failed attempt leaves no connection at
            // all rather than the previous one.
            closeConnection();

            try
            {
                // The description is set only after the factory returns, so on a throw it keeps
                // "no connection".
                a_oOrbCommunication = ORB_CommunicationFactory.createSerial(p_osPortName, p_iBaudrate);
                a_osConnectionInformation = p_osPortName;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Initializes the USB connection settings.
        /// </summary>
        public void initUsb()
        {
            try
            {
                // get all devices
                guiCB_UsbSelectDevice.Items.Clear();
                // Any exception in this block, such as one from device listing, is handled by
                // removing the USB tab.
                a_oUsbDeviceList = D2XX_Driver.listAvailableDevices();

                foreach (D2XX_DeviceInformation i in a_oUsbDeviceList)
                {
                    // Shows, for example, "Desc [SN1 @ 5]". The combo box is not sorted, so its
                    // indices stay aligned with a_oUsbDeviceList.
                    guiCB_UsbSelectDevice.Items.Add(i.Description + " [" + i.SerialNumber + " @ " + i.LocationId + "]");
                }

                // enable/disable GUI elements
                guiCB_UsbSelectBaudrate.Items.Clear();
                foreach (int i in as_aiBaudrates)
                {
                    guiCB_UsbSelectBaudrate.Items.Add(i);
                }

                if (a_oUsbDeviceList.Count > 0)
                {
                    guiB_UsbConnect.Enabled = true;
                }
                else
                {
                    guiB_UsbConnect.Enabled = false;
                }
            }
            catch
            {
                // Hides the USB option entirely instead of showing an empty or broken tab.
                guiTC_ConnectionModes.TabPages.Remove(guiTP_USB);
            }
        }

        /// <summary>
        /// Connects to a USB device.
        /// </summary>
        /// <param name="p_oDeviceInformation">The p_o device information.</param>
        /// <param name="p_iBaudrate">The p_i baudrate.</param>
        public void connectUsb(D2XX_DeviceInformation p_oDeviceInformation, int p_iBaudrate)
        {
            closeConnection();

            try
            {
                a_oOrbCommunication =
                    ORB_CommunicationFactory.createUSB( p_oDeviceInformation, p_iBaudrate);

                // For example "Desc[5]"; unlike the combo text, the serial number is not included.
                a_osConnectionInformation = p_oDeviceInformation.Description + "[" + p_oDeviceInformation.LocationId + "]";
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Connects to TCP/IP device.
        /// </summary>
        /// <param name="p_osAddress">The IP address of the device.</param>
        /// <param name="p_iPort">The TCP/IP port.</param>
        /// <param name="p_bUDP">Define if UDP or TCP protocol to use.</param>
        public void connectTCP_IP(string p_osAddress, int p_iPort, bool p_bUDP)
        {
            closeConnection();

            try
            {
                a_osConnectionInformation = p_osAddress + "[" + p_iPort + "]";

                if (p_bUDP)
                {
                    a_oOrbCommunication = ORB_CommunicationFactory.createUDP(p_osAddress, p_iPort);
                    a_osConnectionInformation += " - UDP";
                }
                else
                {
                    a_oOrbCommunication = ORB_CommunicationFactory.createTCP(p_osAddress, p_iPort);
                }
            }
            catch (Exception exc)
            {
                a_osConnectionInformation = "no connection";
                throw exc;
            }
        }

        /// <summary>
        /// Creates a connection using the command line arguments.
        /// </summary>
        /// <param name="p_aosCommandLineArgs">The command line args passed to this application.</param>
        /// <returns></returns>
        public string createCommandLineConnection(string[] p_aosCommandLineArgs)
        {
            // Stays null when no program path follows the connection arguments or when no option
            // is recognised.
            string rosProgramPath = null;

            closeConnection();

            // Index 0 is never read; the option is expected at index 1. Fewer than two arguments
            // connects nothing and returns null.
            if (p_aosCommandLineArgs.Length > 1)
            {
                // Layout "-s port baud [path]": {x, "-s", "COM3", "115200", "prog"} calls
                // connectSerial("COM3", 115200) and returns "prog".
                if (p_aosCommandLineArgs[1].Equals("-s"))
                {
                    if (p_aosCommandLineArgs.Length < 4)
                    {
                        throw new ArgumentException("-s needs a port and a baudrate.");
                    }

                    // A non-numeric baudrate makes int.Parse throw FormatException before any
                    // connection is attempted.
                    int iBaudrate = int.Parse(p_aosCommandLineArgs[3]);

                    if (p_aosCommandLineArgs.Length > 4)
                    {
                        rosProgramPath = p_aosCommandLineArgs[4];
                    }

                    connectSerial(p_aosCommandLineArgs[2], iBaudrate);
                }
                else if (p_aosCommandLineArgs[1].Equals("-u"))
                {
                    // Layout "-u baud [path]": the USB device is not named but taken from the
                    // device list.
                    int iBaudrate = int.Parse(p_aosCommandLineArgs[2]);

                    if (p_aosCommandLineArgs.Length > 3)
                    {
                        rosProgramPath = p_aosCommandLineArgs[3];
                    }

                    List<D2XX_DeviceInformation> oDevices = D2XX_Driver.listAvailableDevices();
                    if (oDevices.Count == 0)
                    {
                        throw new System.IO.IOException("No USB device found.");
                    }
                    // Always uses the first listed device, so with several devices attached the
                    // choice depends on listing order.
                    connectUsb(oDevices[0], iBaudrate);
                }
                else if (p_aosCommandLineArgs[1].Equals("-ip"))
                {
                    // Layout "-ip address port [path]", which opens a TCP connection.
                    string osIpAddress = p_aosCommandLineArgs[2];
                    int iPort = int.Parse(p_aosCommandLineArgs[3]);

                    if (p_aosCommandLineArgs.Length > 4)
                    {
                        rosProgramPath = p_aosCommandLineArgs[4];
                    }

                    connectTCP_IP(osIpAddress, iPort, false);
                }
                else if (p_aosCommandLineArgs[1].Equals("-udp"))
                {
                    // Same layout as "-ip", but the connection uses UDP.
                    string osIpAddress = p_aosCommandLineArgs[2];
                    int iPort = int.Parse(p_aosCommandLineArgs[3]);

                    if (p_aosCommandLineArgs.Length > 4)
                    {
                        rosProgramPath = p_aosCommandLineArgs[4];
                    }

                    connectTCP_IP(osIpAddress, iPort, true);
                }
            }

            return rosProgramPath;
        }

        #region UI methods

        /// <summary>
        /// With nothing selected, SelectedItem is null and unboxing it to int throws; the catch
        /// below shows that error instead of crashing.
        /// </summary>
        private void guiB_SerialConnect_Click(object sender, EventArgs e)
        {
            try
            {
                connectSerial(
                    (string)guiCB_SerialSelectPort.SelectedItem,
                    (int)guiCB_SerialSelectBaudrate.SelectedItem);

                // The form is closed only on success, so the caller finds CommunicationInterface
                // set once the form has closed.
                Close();
            }
            catch (Exception exc)
            {
                MessageBox.Show(
                    exc.Message, "Connection error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void guiB_UsbConnect_Click(object sender, EventArgs e)
        {
            try
            {
                // SelectedIndex is -1 when no device is chosen, so the list indexer throws and the
                // error is shown in the message box.
                connectUsb(
                    a_oUsbDeviceList[guiCB_UsbSelectDevice.SelectedIndex],
                    (int)guiCB_UsbSelectBaudrate.SelectedItem);

                Close();
            }
            catch (Exception exc)
            {
                MessageBox.Show(
                    exc.Message, "Connection error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void guiB_ConnectTCP_Click(object sender, EventArgs e)
        {
            try
            {
                connectTCP_IP(
                    guiTB_IP_Address.Text,
                    int.Parse(guiTB_Port.Text),
                    guiCB_UDP.Checked);

                Close();
            }
            catch (Exception exc)
            {
                MessageBox.Show(
                    exc.Message, "Connection error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ConnectionWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Persists the values the bindings wrote, so the next opening restores the last tab,
            // selections, address, port and UDP flag.
            ConnectionWindowSettings.Default.Save();
        }

        /// <summary>
        /// Constant array with all commonly used baudrates.
        /// </summary>
        private static int[] as_aiBaudrates = 
            new int[] { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 } ;

        /// <summary>
        /// The lists are filled before binding, so the saved indices refer to items that already
        /// exist when the bindings apply them.
        /// </summary>
        private void ConnectionWindow_Load(object sender, EventArgs e)
        {
            initSerial();
            initUsb();

            // Guards against adding the same bindings a second time.
            if (guiTC_ConnectionModes.DataBindings.Count == 0)
            {
                // OnPropertyChanged writes each setting as soon as its control changes, not only
                // when the control loses focus.
                guiTC_ConnectionModes.DataBindings.Add(new Binding(
                    "SelectedIndex",
                    ConnectionWindowSettings.Default,
                    "TabIndex",
                    true,
                    DataSourceUpdateMode.OnPropertyChanged));

                // The stored value is an index into the sorted port list, so it can select a
                // different port if the set of ports changes.
                guiCB_SerialSelectPort.DataBindings.Add(new Binding(
                    "SelectedIndex",
                    ConnectionWindowSettings.Default,
                    "SerialPortIndex",
                    true,
                    DataSourceUpdateMode.OnPropertyChanged));

                // The stored value is an index into as_aiBaudrates, so reordering that array
                // changes which rate a saved index selects.
                guiCB_SerialSelectBaudrate.DataBindings.Add(new Binding(
                    "SelectedIndex",
                    ConnectionWindowSettings.Default,
                    "SerialBaudrateIndex",
                    true,
                    DataSourceUpdateMode.OnPropertyChanged));

                guiCB_UsbSelectDevice.DataBindings.Add(new Binding(
                    "SelectedIndex",
                    ConnectionWindowSettings.Default,
                    "USB_PortIndex",
                    true,
                  DataSourceUpdateMode.OnPropertyChanged));

                guiCB_UsbSelectBaudrate.DataBindings.Add(new Binding("SelectedIndex",
                    ConnectionWindowSettings.Default,
                    "USB_BaudrateIndex",
                    true,
                    DataSourceUpdateMode.OnPropertyChanged));

                guiTB_IP_Address.DataBindings.Add(new Binding(
                    "Text",
                    ConnectionWindowSettings.Default,
                    "IP_Address",
                    true,
                    DataSourceUpdateMode.OnPropertyChanged));

                // The port is stored as text; parsing happens only in the TCP click handler.
                guiTB_Port.DataBindings.Add(new Binding(
                    "Text",
                    ConnectionWindowSettings.Default,
                    "Port",
                    true,
                    DataSourceUpdateMode.OnPropertyChanged));

                guiCB_UDP.DataBindings.Add(new Binding(
                    "Checked",
                    ConnectionWindowSettings.Default,
                    "UDP",
                    true,
                    DataSourceUpdateMode.OnPropertyChanged));
            }
        }

        #endregion

        /// <summary>
        /// Available FTDI usb devices.
        /// </summary>
        private List<D2XX_DeviceInformation> a_oUsbDeviceList = new List<D2XX_DeviceInformation>();

        /// <summary>
        /// Detailed information about the current connection.
        /// </summary>
        private string a_osConnectionInformation = "no connection";

        /// <summary>
        /// Communication interface to pass back to the main application.
        /// </summary>
        private ORB_Communication a_oOrbCommunication = null;
    }
}

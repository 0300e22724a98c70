/*
 * Lets the user pick a serial port, a D2XX USB device or an IP endpoint, and builds the matching
 * ORB_Communication through ORB_CommunicationFactory, which callers read from
 * CommunicationInterface once the form has closed. Load fills the serial and USB lists, binds the
 * inputs to ConnectionWindowSettings.Default and restores the last tab; FormClosed stores the tab
 * and saves the settings. Every connect method first closes the current link, so the window holds
 * at most one. The button handlers close the form only on success and otherwise show the exception
 * text. createCommandLineConnection builds a link from program arguments without using the
 * controls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Selrelix.EROA.EmbeddedORB.Communication;
using Selrelix.EROA.EmbeddedORB.Communication.USB;
using System.IO.Ports;
using ComponentFactory.Krypton.Toolkit;
using ComponentFactory.Krypton.Navigator;


namespace Selrelix.EROA.GUI.ConnectionWindow
{
  public partial class KryptonConnectionWindow: KryptonForm
  {
    #region Attributes

      /// <summary>
      /// Shared by the serial and USB baud rate combo boxes, which are filled in this order, so a
      /// stored SelectedIndex is a position in this array: index 3 selects 9600, and reordering the
      /// array changes what saved settings select.
      /// </summary>
      private static int[] as_aiBaudrates = { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };

    #endregion

    #region Constructor

    public KryptonConnectionWindow()
    {
      InitializeComponent();

      // With AlwaysActive off, these inputs show their active palette state, whose border the
      // palette sets to orange, only while focused or hovered.
      guiCB_SerialSelectPort.AlwaysActive = false;
      guiCB_SerialSelectBaudrate.AlwaysActive = false;
      guiCB_UsbSelectDevice.AlwaysActive = false;
      guiCB_UsbSelectBaudrate.AlwaysActive = false;
      guiTB_IP_Address.AlwaysActive = false;
      guiTB_Port.AlwaysActive = false;
    }

    #endregion

    #region Close

    /// <summary>
    /// Replaced by each initUsb call; the combo box items are built from it in the same order, so
    /// guiB_ConnectUSB_Click can map the selected index straight back to an entry.
    /// </summary>
    private List<D2XX_DeviceInformation> a_oUsbDeviceList = new List<D2XX_DeviceInformation>();
    /// <summary>
    /// Text shown to callers for the current link; reset to "No Connection" whenever the link is
    /// closed.
    /// </summary>
    private string a_osConnectionInformation = "No Connection";
    /// <summary>
    /// Null until a connect call succeeds, and again after closeConnection.
    /// </summary>
    private ORB_Communication a_oOrbCommunication;

    public List<D2XX_DeviceInformation> USB_Devices
    {
      get { return a_oUsbDeviceList; }
    }

    public string ConnectionInformation
    {
      get { return a_osConnectionInformation; }
    }

    public ORB_Communication CommunicationInterface
    {
      get { return a_oOrbCommunication; }
    }

    /// <summary>
    /// Does nothing when no link was ever created; the object is dropped after closing.
    /// </summary>
    public void closeConnection()
    {
      if(a_oOrbCommunication != null)
      {
        a_osConnectionInformation = "No Connection";
        a_oOrbCommunication.close();
        a_oOrbCommunication = null;
      }// if
    }

    #endregion

    #region Serial

    /// <summary>
    /// Clears both lists before refilling, so a repeated Load does not duplicate items; the Connect
    /// button stays usable only while at least one port name exists.
    /// </summary>
    public void initSerial()
    {
      guiCB_SerialSelectPort.Items.Clear();
      foreach(string osPort in SerialPort.GetPortNames())
      {
        guiCB_SerialSelectPort.Items.Add(osPort);
      }//foreach

      guiCB_SerialSelectBaudrate.Items.Clear();
      foreach(int iBaudrate in as_aiBaudrates)
      {
        guiCB_SerialSelectBaudrate.Items.Add(iBaudrate);
      }

      if(SerialPort.GetPortNames().Length > 0)
      {
        guiB_ConnectSerial.Enabled = true;
      }
      else
      {
        guiB_ConnectSerial.Enabled = false;
      }// if
    }//initSerial

    public void connectSerial(string p_osPortName, int p_iBaudrate)
    {
      // The previous link is closed first, so a failed connect leaves no link;
      // CommunicationInterface then returns null.
      closeConnection();
      try
      {
        a_oOrbCommunication = ORB_CommunicationFactory.createSerial(p_osPortName, p_iBaudrate);
        a_osConnectionInformation = p_osPortName;
      }
      catch(Exception e)
      {
        throw e;
      }//try 
    }//connect

    #endregion

    #region Usb

    /// <summary>
    /// Any exception here, for example from the driver listing, removes the whole USB page, leaving
    /// only the serial and TCP / IP pages.
    /// </summary>
    public void initUsb()
    {
      try
      {
        guiCB_UsbSelectDevice.Items.Clear();
        a_oUsbDeviceList = D2XX_Driver.listAvailableDevices();
        foreach(D2XX_DeviceInformation oDeviceInformation in a_oUsbDeviceList)
        {
          // Display text "Description [SerialNumber @ LocationId]"; only the index of the choice
          // is used when connecting.
          guiCB_UsbSelectDevice.Items.Add(oDeviceInformation.Description + " [" + oDeviceInformation.SerialNumber + " @ " + oDeviceInformation.LocationId + "]");
        }//foreach

        guiCB_UsbSelectBaudrate.Items.Clear();
        foreach(int iBaudrate in as_aiBaudrates)
        {
          guiCB_UsbSelectBaudrate.Items.Add(iBaudrate);
        }// foreach

        // Without a listed device the USB Connect button is disabled.
        if(a_oUsbDeviceList.Count > 0)
        {
          guiB_ConnectUSB.Enabled = true;
        }
        else
        {
          guiB_ConnectUSB.Enabled = false;
        }// if
      }
      catch
      {
        guiTC_ConnectionModes.Pages.Remove(guiTP_USB);
      }// try
    }//initUsb

    /// <summary>
    /// Closes any existing link first; the information text is set only after the factory returns,
    /// so a failure leaves "No Connection" from closeConnection.
    /// </summary>
    public void connectUsb(D2XX_DeviceInformation p_oDeviceInformation, int p_iBaudrate)
    {
      closeConnection();
      try
      {
        a_oOrbCommunication = ORB_CommunicationFactory.createUSB(p_oDeviceInformation, p_iBaudrate);
        a_osConnectionInformation = p_oDeviceInformation.Description + "[" + p_oDeviceInformation.LocationId + "]";
      }
      catch(Exception e)
      {
        throw e;
      }//try 
    }//connect

    #endregion

    #region TCP/IP

    /// <summary>
    /// Closes any existing link first; UDP is chosen when p_bUDP is true, TCP otherwise.
    /// </summary>
    public void connectTCP_IP(string p_osAddress, int p_iPort, bool p_bUDP)
    {
      closeConnection();
      try
      {
        a_osConnectionInformation = p_osAddress + "[" + p_iPort + "]";
        if(p_bUDP == true)
        {
          a_oOrbCommunication = ORB_CommunicationFactory.createUDP(p_osAddress, p_iPort);
          a_osConnectionInformation += " - UDP";
        }//if
        else
        {
          a_oOrbCommunication = ORB_CommunicationFactory.createTCP(p_osAddress, p_iPort);
        }//if
      }
      catch(Exception e)
      {
        a_osConnectionInformation = "No Connection";
        throw e;
      }//try 
    }//connect

    #endregion

    #region Command line

    public string createCommandLineConnection(string[] p_aosCommandLineArgs)
    {
      string osPath_CMD_Param = null;
      closeConnection();
      if(p_aosCommandLineArgs.Length > 1)
      {
        if(p_aosCommandLineArgs[1].Equals("-s"))
        {
          // Expects "-s <port> <baudrate> [path]"; a missing argument throws ArgumentException
          // and a non-numeric baudrate throws FormatException.
          if(p_aosCommandLineArgs.Length < 4)
          {
            throw new ArgumentException("-s needs a port and a baudrate.");
          }//if
          int iBaudrate = int.Parse(p_aosCommandLineArgs[3]);
          if(p_aosCommandLineArgs.Length > 4)
          {
            osPath_CMD_Param = p_aosCommandLineArgs[4];
          }//if
          connectSerial(p_aosCommandLineArgs[2], iBaudrate);
        }
        else if(p_aosCommandLineArgs[1].Equals("-u"))
        {
          // Expects "-u <baudrate> [path]" and always connects to the first listed device; with no
          // devices it throws IOException.
          int iBaudrate = int.Parse(p_aosCommandLineArgs[2]);
          if(p_aosCommandLineArgs.Length > 3)
          {
            osPath_CMD_Param = p_aosCommandLineArgs[3];
          }//if
          List<D2XX_DeviceInformation> oDevices = D2XX_Driver.listAvailableDevices();
          if(oDevices.Count == 0)
          {
            throw new System.IO.IOException("No USB device found.");
          }//if
          connectUsb(oDevices[0], iBaudrate);
        }
        else if(p_aosCommandLineArgs[1].Equals("-ip"))
        {
          // Expects "-ip <address> <port> [path]"; a missing address or port throws
          // IndexOutOfRangeException, and a non-numeric port throws FormatException.
          string osAddress = p_aosCommandLineArgs[2];
          int iPort = int.Parse(p_aosCommandLineArgs[3]);
          if(p_aosCommandLineArgs.Length > 4)
          {
            osPath_CMD_Param = p_aosCommandLineArgs[4];
          }//if
          connectTCP_IP(osAddress, iPort, false);
        }
        else if(p_aosCommandLineArgs[1].Equals("-udp"))
        {
          // Same layout as "-ip", but connects over UDP.
          string osAddress = p_aosCommandLineArgs[2];
          int iPort = int.Parse(p_aosCommandLineArgs[3]);
          if(p_aosCommandLineArgs.Length > 4)
          {
            osPath_CMD_Param = p_aosCommandLineArgs[4];
          }//if
          connectTCP_IP(osAddress, iPort, true);
        }// if
      }//if
      return osPath_CMD_Param;
    }//createCommandLineConnection
    #endregion

    #region Button

    private void guiB_ConnectSerial_Click(object sender, EventArgs e)
    {
      try
      {
        // With no selection SelectedItem is null, and unboxing it to int throws, which ends up in
        // the message box; the form stays open for another try.
        connectSerial((string)guiCB_SerialSelectPort.SelectedItem, (int)guiCB_SerialSelectBaudrate.SelectedItem);
        this.Close();
      }
      catch(Exception ex)
      {
        KryptonMessageBox.Show(ex.Message, "Connection error", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }//try
    }//guiB_ConnectSerial_Click

    private void guiB_ConnectUSB_Click(object sender, EventArgs e)
    {
      try
      {
        // With no device selected SelectedIndex is -1 and the list indexer throws, reported like a
        // failed connect.
        connectUsb(a_oUsbDeviceList[guiCB_UsbSelectDevice.SelectedIndex], (int)guiCB_UsbSelectBaudrate.SelectedItem);
        this.Close();
      }
      catch(Exception ex)
      {
        KryptonMessageBox.Show(ex.Message, "Connection error", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }//try
    }//guiB_ConnectUSB_Click

    private void guiB_ConnectTCP_Click(object sender, EventArgs e)
    {
      try
      {
        // A non-numeric port makes int.Parse throw FormatException before any connect attempt, so
        // the existing link is kept.
        connectTCP_IP(guiTB_IP_Address.Text, int.Parse(guiTB_Port.Text), guiCHB_UDP.Checked);
        this.Close();
      }
      catch(Exception ex)
      {
        KryptonMessageBox.Show(ex.Message, "Connection error", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }//try
    }//guiB_ConnectTCP_Click

    #endregion

    #region Window

    private void NewConnectionWindow_Load(object sender, EventArgs e)
    {
      // The lists are filled before the bindings below are added, so restored indexes refer to the
      // freshly listed items.
      initSerial();
      initUsb();

      // The bindings are only added when the first combo box has none, so a second Load does not
      // add them again.
      if(guiCB_SerialSelectPort.DataBindings.Count == 0)
      {
        guiCB_SerialSelectPort.DataBindings.Add("SelectedIndex", ConnectionWindowSettings.Default, "SerialPortIndex", true, DataSourceUpdateMode.OnPropertyChanged);
        guiCB_SerialSelectBaudrate.DataBindings.Add("SelectedIndex", ConnectionWindowSettings.Default, "SerialBaudrateIndex", true, DataSourceUpdateMode.OnPropertyChanged);
        guiCB_UsbSelectDevice.DataBindings.Add("SelectedIndex", ConnectionWindowSettings.Default, "USB_PortIndex", true, DataSourceUpdateMode.OnPropertyChanged);
        guiCB_UsbSelectBaudrate.DataBindings.Add("SelectedIndex", ConnectionWindowSettings.Default, "USB_BaudrateIndex", true, DataSourceUpdateMode.OnPropertyChanged);
        guiTB_IP_Address.DataBindings.Add("Text", ConnectionWindowSettings.Default, "IP_Address", true, DataSourceUpdateMode.OnPropertyChanged);
        guiTB_Port.DataBindings.Add("Text", ConnectionWindowSettings.Default, "Port", true, DataSourceUpdateMode.OnPropertyChanged);
        guiCHB_UDP.DataBindings.Add("Checked", ConnectionWindowSettings.Default, "UDP", true, DataSourceUpdateMode.OnPropertyChanged);
      }

      try
      {
        // When the stored index is rejected, for example 2 after initUsb has removed the USB page
        // and left two pages, the first page is shown instead.
        guiTC_ConnectionModes.SelectedIndex = ConnectionWindowSettings.Default.TabIndex;
      }
      catch
      {
        guiTC_ConnectionModes.SelectedIndex = 0;
      }//try
    }//NewConnectionWindow_OnLoad

    private void NewConnectionWindow_FormClosed(object sender, FormClosedEventArgs e)
    {
      // Saves the tab index together with the values the bindings have pushed into the settings on
      // each property change.
      ConnectionWindowSettings.Default.TabIndex = guiTC_ConnectionModes.SelectedIndex;
      ConnectionWindowSettings.Default.Save();
    }//onFormClosed

    #endregion
  }//class
}//namespace

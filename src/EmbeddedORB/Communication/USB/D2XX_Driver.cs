/*
 * Drives a USB-serial device through P/Invoke calls into the D2XX library: it lists attached
 * devices, opens one by its list index, applies the cached line settings and reads or writes raw
 * bytes. Each setting is kept in a field, and its property setter pushes it to the device through
 * an update method that ignores the native status. Modem lines and the receive queue count are
 * queried anew on every read of their properties. open must run first: it gets the port handle,
 * purges both buffers, sends every cached setting and registers a Win32 event for
 * waitReceptionEvent; close releases both.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;

namespace Selrelix.EROA.EmbeddedORB.Communication.USB
{

    //**************************************************************************
    // Helper class for device information
    #region helper class for device information

    public class D2XX_DeviceInformation
    {
        /// <summary>
        /// Index in the driver's device information list; open passes it straight to FT_Open.
        /// </summary>
        public uint DeviceNumber = 0;
        /// <summary>
        /// Filled by FT_GetDeviceInfoDetail in listAvailableDevices and left at 0 if that call
        /// fails.
        /// </summary>
        public uint DeviceId = 0;
        public uint DeviceType = 0;
        public uint LocationId = 0;
        /// <summary>
        /// Filled from a 16-byte buffer cut at its first zero byte; it is also used in the message
        /// when open fails.
        /// </summary>
        public String SerialNumber = "";
        /// <summary>
        /// Filled the same way from a 64-byte buffer.
        /// </summary>
        public String Description = "";
    }
    
    #endregion
    // Helper class for device information
    //
    //**************************************************************************


    public class D2XX_Driver
    {


        //**************************************************************************
        // References to FT dependent functions
        #region references to FT dependent functions

        // ListDevices (serial number)
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_ListDevices(
            ref UInt32 pvArg1,
            [MarshalAs(UnmanagedType.LPArray)] byte[] pvArg2,
            UInt32 dwFlags);
        // ListDevices (device number)
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_ListDevices(
           UInt32 pvArg1,
           [MarshalAs(UnmanagedType.LPArray)] byte[] pvArg2,
           UInt32 dwFlags);

        /// <summary>
        /// Builds the driver's internal list of attached devices and returns how many there are;
        /// per-device queries by index rely on this list.
        /// </summary>
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_CreateDeviceInfoList(ref UInt32 lpdwNumDevs);
        /// <summary>
        /// Serial number and description are written into the caller's byte buffers; the final ref
        /// parameter receives a handle, which listAvailableDevices puts into a scratch variable.
        /// </summary>
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_GetDeviceInfoDetail(UInt32 dwIndex,
            ref UInt32 lpdwFlags, ref UInt32 lpdwType, ref UInt32 lpdwID, ref UInt32 lpdwLocId,
            [MarshalAs(UnmanagedType.LPArray)] byte[] pcSerialNumber,
            [MarshalAs(UnmanagedType.LPArray)] byte[] pcDescription, ref UInt32 ftHandle);



        // Open via device number
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_Open(UInt32 uiPort, ref UInt32 ftHandle);
        // Open via serial
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_OpenEx(
            [MarshalAs(UnmanagedType.LPArray)] byte[] pvArg1, UInt32 dwFlags,
            ref UInt32 ftHandle);

        /// <summary>
        /// Releases the handle obtained from FT_Open; close calls it first.
        /// </summary>
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_Close(UInt32 ftHandle);
        /// <summary>
        /// Reports through the last parameter how many bytes actually arrived, which read compares
        /// against the request.
        /// </summary>
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_Read(UInt32 ftHandle,
               [MarshalAs(UnmanagedType.LPArray)] byte[] lpBuffer, UInt32 dwBytesToRead,
               ref UInt32 lpdwBytesReturned);

        /// <summary>
        /// Reports through the last parameter how many bytes were actually sent, which write
        /// compares against the request.
        /// </summary>
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_Write(UInt32 ftHandle,
            [MarshalAs(UnmanagedType.LPArray)] byte[] lpBuffer, UInt32 dwBytesToRead,
            ref UInt32 lpdwBytesWritten);

        // COM port handling
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetBaudRate(UInt32 ftHandle, UInt32 dwBaudRate);
        /// <summary>
        /// Takes word length, stop bits and parity as single bytes, matching the enum casts in
        /// updateDataCharacteristics.
        /// </summary>
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetDataCharacteristics(UInt32 ftHandle, byte uWordLength, byte uStopBits, byte uParity);
        /// <summary>
        /// The two trailing bytes are the XON and XOFF characters; updateFlowControl passes 0 for
        /// both.
        /// </summary>
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetFlowControl(UInt32 ftHandle, UInt16 usFlowControl, byte uXon, byte uXoff);
        // DTR / RTS
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetDtr(UInt32 ftHandle);
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_ClrDtr(UInt32 ftHandle);
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetRts(UInt32 ftHandle);
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_ClrRts(UInt32 ftHandle);

        /// <summary>
        /// Returns the modem line states as a bit mask that updateModemStatus splits with the
        /// FT_MODEM_STATUS flags.
        /// </summary>
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_GetModemStatus(UInt32 ftHandle, ref UInt32 lpdwModemStatus);

        // Wiat handle
        [DllImport("kernel32.dll")]
        private static extern IntPtr CreateEvent(
            IntPtr lpEventAttributes,
            bool bManualReset,
            bool bInitialState,
            string lpName);
        /// <summary>
        /// Returns WAIT_OBJECT_0 when the handle was signalled within the timeout; other results
        /// mean the wait ran out or failed.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int WaitForSingleObject(IntPtr handle, int milliseconds);
        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetChars(UInt32 ftHandle, byte uEventCh,
            byte uEventChEn, byte uErrorCh, byte uErrorChEn);
        /// <summary>
        /// The mask selects which buffers to clear; purge combines the RX and TX flags.
        /// </summary>
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_Purge(UInt32 ftHandle, UInt32 dwMask);
        /// <summary>
        /// Both timeouts are sent together, which is why changing either property resends both.
        /// </summary>
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetTimeouts(UInt32 ftHandle, UInt32 dwReadTimeout, UInt32 dwWriteTimeout);
        /// <summary>
        /// Gives the number of bytes waiting in the receive queue, read fresh by the BytesToRead
        /// property.
        /// </summary>
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_GetQueueStatus(UInt32 ftHandle, ref UInt32 lpdwAmountInRxQueue);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetBreakOn(UInt32 ftHandle);
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetBreakOff(UInt32 ftHandle);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_GetStatus(UInt32 ftHandle,
            ref UInt32 lpdwAmountInRxQueue, ref UInt32 lpdwAmountInTxQueue, ref UInt32 lpdwEventStatus);
        /// <summary>
        /// Makes the driver signal the given event handle when one of the masked events occurs;
        /// open asks for RX_CHAR only.
        /// </summary>
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetEventNotification(UInt32 ftHandle, UInt32 dwEventMask, IntPtr pvArg);
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_ResetDevice(UInt32 ftHandle);

        // divisor setzen...
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetDivisor(UInt32 ftHandle, Char usDivisor);

        // latency setzen
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_GetLatencyTimer(UInt32 ftHandle, ref byte pucTimer);
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetLatencyTimer(UInt32 ftHandle, byte ucTimer);

        // USB Parameters setzen...
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_GetBitMode(UInt32 ftHandle, ref byte pucMode);
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetBitMode(UInt32 ftHandle, byte ucMask, byte ucEnable);
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetUSBParameters(UInt32 ftHandle,
            UInt32 dwInTransferSize, UInt32 dwOutTransferSize);
        #endregion
        // References to FT dependent functions
        //
        //**************************************************************************


        //*******************************************************
        // Fields
        #region fields

        protected uint a_PortHandle = 0;
        /***/
        protected FT_BAUD_RATES a_enBaudRate = FT_BAUD_RATES.FT_BAUD_9600;
        /// <summary>
        /// Baud rate and word length start at 9600 and 8 bits; the remaining line settings start at
        /// their enum's zero value.
        /// </summary>
        protected FT_WORD_LENGTH a_enWordLength = FT_WORD_LENGTH.FT_BITS_8;
        protected FT_FLOW_CONTROL a_enFlowControl;
        protected FT_PARITY a_enParity;
        protected FT_STOP_BITS a_enStopBits;
        /***/
        protected bool a_bDTR;
        /// <summary>
        /// DTR and RTS are outputs written by their setters; CTS, DSR, RI and DCD are inputs that
        /// only updateModemStatus writes.
        /// </summary>
        protected bool a_bRTS;
        protected bool a_bCTS;
        protected bool a_bDSR;
        protected bool a_bRI;
        protected bool a_bDCD;
        /***/
        protected uint a_uiBytesToRead = 0;
        /***/
        protected bool a_bIsOpen = false;
        /// <summary>
        /// Both timeouts default to 100 and reach the device when open calls updateTimeouts.
        /// </summary>
        protected uint a_uiReadTimeOut = 100;
        protected uint a_uiWriteTimeOut = 100;
        /***/
        protected D2XX_DeviceInformation a_stDeviceInformation;
        /***/
        private IntPtr a_oReceptionEvent;
        #endregion
        // Fields
        //
        //*******************************************************

        //**************************************************************************
        // Helper methods
        #region helper methods

        public static List<D2XX_DeviceInformation> listAvailableDevices()
        {
            List<D2XX_DeviceInformation> oDeviceList = new List<D2XX_DeviceInformation>();
            FT_STATUS enState = FT_STATUS.FT_OTHER_ERROR;
            UInt32 uiNumDevices = 0;
            // uiFlags and uiLocationId receive values that are not kept in the device information.
            UInt32 uiFlags = 0;
            UInt32 uiLocationId = 0;
            // Buffers are reused for every device and cleared before each query, and each string
            // is cut at its first zero byte.
            byte[] pvSerial = new byte[16];
            byte[] pvDescription = new byte[64];

            // Create the device information list
            enState = FT_CreateDeviceInfoList(ref uiNumDevices);

            // anything OK?
            if (enState == FT_STATUS.FT_OK)
            {
                // list all available devices
                for (uint uiIndex = 0; uiIndex < uiNumDevices; uiIndex++)
                {
                    // create information object
                    D2XX_DeviceInformation oDeviceInformation = new D2XX_DeviceInformation();

                    // flag-dependent information... is ignored...
                    oDeviceInformation.DeviceNumber = uiIndex;
                    // The status is ignored; on failure the fields keep their defaults and the
                    // cleared buffers give empty strings.
                    Array.Clear(pvSerial, 0, pvSerial.Length);
                    // Clearing both buffers makes each query start from zeros, so a shorter string
                    // does not keep the tail of the previous device's one.
                    Array.Clear(pvDescription, 0, pvDescription.Length);
                    FT_GetDeviceInfoDetail(uiIndex, ref uiFlags, ref oDeviceInformation.DeviceType,
                        ref oDeviceInformation.DeviceId, ref oDeviceInformation.LocationId,
                        pvSerial, pvDescription, ref uiLocationId);

                    // convert serial to string
                    oDeviceInformation.SerialNumber =
                        new ASCIIEncoding().GetString(pvSerial, 0, pvSerial.Length);
                    // Keeps only the text before the first zero byte; for buffer bytes 'A', 'B',
                    // 0, 0 the result is "AB".
                    oDeviceInformation.SerialNumber =
                        oDeviceInformation.SerialNumber.Remove(oDeviceInformation.SerialNumber.IndexOf('\0'));

                    // convert description to string
                    oDeviceInformation.Description =
                        new ASCIIEncoding().GetString(pvDescription, 0, pvDescription.Length);
                    oDeviceInformation.Description =
                        oDeviceInformation.Description.Remove(oDeviceInformation.Description.IndexOf('\0'));

                    // append to list...
                    oDeviceList.Add(oDeviceInformation);
                }
            }

            // return the list of devices
            return oDeviceList;
        }
        #endregion
        //
        //**************************************************************************

        //*******************************************************
        // Properties
        #region properties

        public FT_BAUD_RATES BaudRate { get { return a_enBaudRate; } set { a_enBaudRate = value; updateBaudRate(); } }
        /// <summary>
        /// Parity, StopBits and DataBits share one native call, so setting any one resends all
        /// three.
        /// </summary>
        public FT_PARITY Parity { get { return a_enParity; } set { a_enParity = value; updateDataCharacteristics(); } }
        public FT_FLOW_CONTROL FlowControl { get { return a_enFlowControl; } set { a_enFlowControl = value; updateFlowControl(); } }
        public FT_STOP_BITS StopBits { get { return a_enStopBits; } set { a_enStopBits = value; updateDataCharacteristics(); } }
        public FT_WORD_LENGTH DataBits { get { return a_enWordLength; } set { a_enWordLength = value; updateDataCharacteristics(); } }

        /// <summary>
        /// Before open the handle is still 0; the native call's status is ignored, and open sends
        /// the cached value anyway.
        /// </summary>
        public uint ReadTimeout { get { return a_uiReadTimeOut; } set { a_uiReadTimeOut = value; updateTimeouts(); } }
        public uint WriteTimeout { get { return a_uiWriteTimeOut; } set { a_uiWriteTimeOut = value; updateTimeouts(); } }

        /// <summary>
        /// Setting true raises the line and false clears it, through separate native calls.
        /// </summary>
        public bool DTR { get { return a_bDTR; } set { a_bDTR = value; updateDTR(); } }
        public bool RTS { get { return a_bRTS; } set { a_bRTS = value; updateRTS(); } }

        /// <summary>
        /// Each read of CTS, DSR, RI or DCD queries the device and refreshes all four cached flags
        /// at once.
        /// </summary>
        public bool CTS { get { updateModemStatus(); return a_bCTS; } }
        public bool DSR { get { updateModemStatus(); return a_bDSR; } }
        public bool RI { get { updateModemStatus(); return a_bRI; } }
        public bool DCD { get { updateModemStatus(); return a_bDCD; } }

        /// <summary>
        /// Queried on every read; it is 0 when the query throws.
        /// </summary>
        public uint BytesToRead { get { updateBytesToRead(); return a_uiBytesToRead; } }
        /// <summary>
        /// Tracks only the calls to open and close, not whether the device is still attached.
        /// </summary>
        public bool isOpen { get { return a_bIsOpen; } }
        public D2XX_DeviceInformation DeviceInformation { get { return a_stDeviceInformation; } }
        #endregion
        //
        //
        //*******************************************************

        //*******************************************************
        // Updating
        #region updating

        /// <summary>
        /// update serial parameter of baudrate
        /// </summary>
        private void updateBaudRate()
        {
            try
            {
                // The enum's numeric value is passed as the rate; the empty catch traps only
                // managed exceptions, such as the library failing to load, because native failures
                // come back as an ignored status.
                FT_SetBaudRate(a_PortHandle, (uint)a_enBaudRate);
            }
            catch { }
        }


        /// <summary>
        /// update serial parameter for data, parity and stop bits
        /// </summary>
        private void updateDataCharacteristics()
        {
            try
            {
                // Arguments follow the native order: word length, stop bits, then parity.
                FT_SetDataCharacteristics(a_PortHandle,
                    (byte)a_enWordLength, (byte)a_enStopBits, (byte)a_enParity);
            }
            catch { }
        }


        /// <summary>
        /// update serial parameter for flow control
        /// </summary>
        private void updateFlowControl()
        {
            try
            {
                // The flow-control enum is cast to 16 bits, and the XON and XOFF characters are
                // passed as 0.
                FT_SetFlowControl(a_PortHandle, (UInt16)a_enFlowControl, 0, 0);
            }
            catch { }
        }


        /// <summary>
        /// update serial parameters for read and write timeout
        /// </summary>
        private void updateTimeouts()
        {
            try
            {
                FT_SetTimeouts(a_PortHandle, a_uiReadTimeOut, a_uiWriteTimeOut);
            }
            catch { }
        }


        /// <summary>
        /// update RTS signal
        /// </summary>
        private void updateRTS()
        {
            try
            {
                // The cached flag decides between the set and clear calls, so the device follows
                // the property's last value.
                if (a_bRTS)   // set RTS
                {
                    FT_SetRts(a_PortHandle);
                }
                else         // clear RTS
                {
                    FT_ClrRts(a_PortHandle);
                }
            }
            catch { }
        }


        /// <summary>
        /// update DTR signal
        /// </summary>
        private void updateDTR()
        {
            try
            {
                if (a_bDTR)   // set DTR
                {
                    FT_SetDtr(a_PortHandle);
                }
                else         // clear DTR
                {
                    FT_ClrDtr(a_PortHandle);
                }
            }
            catch { }
        }


        /// <summary>
        /// update modem status signals
        /// </summary>
        private void updateModemStatus()
        {
            try
            {
                uint uiModemStatus = 0;
                // uiModemStatus starts at 0, so if the call writes nothing all four flags read
                // false.
                FT_GetModemStatus(a_PortHandle, ref uiModemStatus);

                // Each flag is true exactly when its bit is set in the status mask.
                a_bCTS = ((uiModemStatus & (uint)FT_MODEM_STATUS.CTS) != 0);
                a_bDSR = ((uiModemStatus & (uint)FT_MODEM_STATUS.DSR) != 0);
                a_bRI = ((uiModemStatus & (uint)FT_MODEM_STATUS.RI) != 0);
                a_bDCD = ((uiModemStatus & (uint)FT_MODEM_STATUS.DCD) != 0);
            }
            catch { }
        }


        /// <summary>
        /// update serial parameters bytes to read
        /// </summary>
        private void updateBytesToRead()
        {
            // Reset first so that a failing query leaves 0 rather than a stale count.
            a_uiBytesToRead = 0;
            try
            {
                FT_GetQueueStatus(a_PortHandle, ref a_uiBytesToRead);
            }
            catch { }
        }


        #endregion
        //
        //*******************************************************

        //*******************************************************
        // Methods
        #region methods

        /// <summary>
        /// Open a fixed device
        /// </summary>
        /// <param name="p_stDeviceInformation"></param>
        public void open(D2XX_DeviceInformation p_stDeviceInformation)
        {
            // create state
            FT_STATUS enState = FT_STATUS.FT_OTHER_ERROR;

            // open the device
            enState = FT_Open(p_stDeviceInformation.DeviceNumber, ref a_PortHandle);

            // check...
            if (enState != FT_STATUS.FT_OK)
            {
                // The handle is not kept as open and a_bIsOpen stays false, so no setting is
                // pushed after a failed open.
                throw new IOException("Cannot open " + p_stDeviceInformation.SerialNumber
                    + " @ " + p_stDeviceInformation.LocationId + " [ " + enState.ToString() + "]");
            }

            // set flags to open...
            a_bIsOpen = true;
            // Stored before the settings are applied, so DeviceInformation is available as soon as
            // the handle is valid.
            a_stDeviceInformation = p_stDeviceInformation;

            // eventually purge the device buffer...
            purge();

            // update the device...
            updateBaudRate();
            // Pushes every cached setting in turn, so values set on the properties before open
            // take effect now.
            updateDataCharacteristics();
            updateFlowControl();
            updateTimeouts();
            updateDTR();
            updateRTS();

            // create event handling for reception handling
            a_oReceptionEvent = CreateEvent(System.IntPtr.Zero, false, false, "");
            // The event is auto-reset and starts unsignalled; the driver signals it when
            // characters arrive, and waitReceptionEvent waits on it.
            FT_SetEventNotification(a_PortHandle, (uint)FT_EVENTS.RX_CHAR, a_oReceptionEvent);
        }


        /// <summary>
        /// Close the device
        /// </summary>
        public void close()
        {
            try
            {
                // The reception event handle is closed, and the port handle keeps its old value.
                FT_Close(a_PortHandle);
                CloseHandle(a_oReceptionEvent);
                // Zeroed so the old event handle is not kept after it has been closed.
                a_oReceptionEvent = IntPtr.Zero;

                // set flags to close and clear values...
                a_bIsOpen = false;
                // After close, DeviceInformation returns null.
                a_stDeviceInformation = null;
            }
            catch { }
        }


        /// <summary>
        /// The Win32 wait result that means the waited-on object was signalled.
        /// </summary>
        private const int WAIT_OBJECT_0 = 0;
        /// <summary>
        /// wiat for non blocking
        /// </summary>
        /// <param name="p_iTimeout">maximum wiating time in milliseconds</param>
        /// <returns>reception of data or not</returns>
        public bool waitReceptionEvent(int p_iTimeout)
        {
            // Because the event resets automatically, one successful wait consumes the signal;
            // characters that arrived before the call still make it return true at once.
            return (WaitForSingleObject(a_oReceptionEvent, p_iTimeout) == WAIT_OBJECT_0);
        }


        /// <summary>
        /// clean all internal buffer
        /// </summary>
        public void purge()
        {
            try
            {
                // Both directions are cleared in a single call.
                FT_Purge(a_PortHandle, (uint)(FT_PURGE_MODE.FT_PURGE_RX | FT_PURGE_MODE.FT_PURGE_TX));
            }
            catch { }
        }


        /// <summary>
        /// Read data
        /// </summary>
        /// <param name="p_abtBuffer">byte array</param>
        /// <param name="p_iBytesToRead">bytes to read</param>
        public void read(byte[] p_abtBuffer, int p_iBytesToRead)
        {
            // create state
            FT_STATUS enState = FT_STATUS.FT_OTHER_ERROR;
            UInt32 uiBytesReturned = 0;

            // read bytes
            enState = FT_Read(a_PortHandle, p_abtBuffer, (uint)p_iBytesToRead, ref uiBytesReturned);
            // Any status other than FT_OK is reported as "Read error!" without looking at the byte
            // count.
            if (enState == FT_STATUS.FT_OK)
            {
                // Example: asking for 4 bytes and getting 3 is FT_OK but still throws "Read
                // timeout!", although those 3 bytes are already in the buffer.
                if (uiBytesReturned != p_iBytesToRead)
                {
                    throw new IOException("Read timeout!");
                }
            }
            else
            {
                throw new IOException("Read error!");
            }
        }


        /// <summary>
        /// Read one byte
        /// </summary>
        /// <returns>read byte</returns>
        public byte readByte()
        {
            // bytes to read
            byte[] abtBuffer = new byte[1];
            // A single byte read goes through read, so a timeout throws the same IOException.
            read(abtBuffer, 1);

            // return tehe byte
            return abtBuffer[0];
        }


        /// <summary>
        /// Write an array of bytes
        /// </summary>
        /// <param name="p_abtBuffer">bytes to send</param>
        public void write(byte[] p_abtBuffer)
        {
            // Sends the whole array.
            write(p_abtBuffer, p_abtBuffer.Length);
        }


        /// <summary>
        /// Write bytes
        /// </summary>
        /// <param name="p_abtBuffer">byte buffer</param>
        /// <param name="p_iBytesToWrite">number of bytes to write</param>
        public void write(byte[] p_abtBuffer, int p_iBytesToWrite)
        {
            // create state
            FT_STATUS enState = FT_STATUS.FT_OTHER_ERROR;
            UInt32 uiBytesWritten = 0;

            // write bytes
            enState = FT_Write(a_PortHandle, p_abtBuffer, (uint)p_iBytesToWrite, ref uiBytesWritten);
            // Any status other than FT_OK is reported as "Write error!" without looking at the
            // byte count.
            if (enState == FT_STATUS.FT_OK)
            {
                // A partial write within the write timeout, such as 5 of 8 bytes, throws "Write
                // timeout!".
                if (uiBytesWritten != p_iBytesToWrite)
                {
                    throw new IOException("Write timeout!");
                }
            }
            else
            {
                throw new IOException("Write error!");
            }
        }
        #endregion
        //
        //*******************************************************
    }
}

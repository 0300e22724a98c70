/*
 * Opens and configures a serial port through kernel32 calls and reads and writes raw bytes on it.
 * Settings live in fields with defaults (9600 baud, 8 data bits, 1 stop bit, no parity) and take
 * effect only when open runs, so changing them while the port is open does not affect the handle.
 * open creates the handle, then sets the timeouts, the buffer sizes and the DCB in that order.
 * read, readByte and write use the handle synchronously. close releases it, and isOpen derives the
 * open state from the handle field alone.
 */
using System;
using System.Runtime.InteropServices;


namespace Selrelix.EROA.EmbeddedORB.Communication.SerialInterface
{
    public class NativeSerialPort
    {
        #region Constants
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const int OPEN_EXISTING = 3;
        private const int INVALID_HANDLE_VALUE = -1;

        #endregion

        #region Attributes
        protected string a_osPortName = "COM1";
        protected NS_BAUD_RATES a_enBaudRate = NS_BAUD_RATES.CBR_9600;
        protected NS_WORD_LENGTH a_enWordLength = NS_WORD_LENGTH.BITS_8;  //8 Bits
        protected NS_STOP_BITS a_enStopBits = NS_STOP_BITS.STOP_BITS_1; //1 Stopbit
        protected NS_PARITY a_enParity = NS_PARITY.NONE;
        protected NS_DTR_CONTROL a_enDTR_Control = NS_DTR_CONTROL.CONTROL_DISABLE;
        protected NS_RTS_CONTROL a_enRTS_Control = NS_RTS_CONTROL.CONTROL_DISABLE;
        protected int a_iReadTimeOut = 100;
        protected int a_iWriteTimeOut = 100;
        protected int a_iInputBufferSize = 128;
        protected int a_iOutputBufferSize = 128;
        /// <summary>
        /// The Win32 handle stored as an int. INVALID_HANDLE_VALUE (-1) marks the closed state,
        /// which isOpen and close test and which a failed open leaves in place.
        /// </summary>
        protected int a_oHandle = INVALID_HANDLE_VALUE;
        #endregion

        #region Imports
        [DllImport("kernel32.dll")]
        private static extern int CreateFile(string FileName,
            uint dwDesiredAccess, uint dwShareMode, int SecurityAttributes,
            uint dwCreationDisposition, uint dwFlagsAndAttributes, int hTemplateFile);

        /// <summary>
        /// Mirrors the native DCB for GetCommState and SetCommState, which marshal it by reference.
        /// The field order and sizes must match the native layout. Flags carries the packed
        /// bitfield members of the native structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DCB
        {
            public int DCBlength;
            public int BaudRate;
            public uint Flags;
            public UInt16 wReserved;
            public UInt16 XonLim;
            public UInt16 XoffLim;
            public byte ByteSize;
            public byte Parity;
            public byte StopBits;
            public Char XonChar;
            public Char XoffChar;
            public Char ErrorChar;
            public Char EofChar;
            public Char EvtChar;
            public UInt16 wReserved1;
        };

        [DllImport("kernel32.dll")]
        private static extern bool GetCommState(int hFile, ref DCB lpDCB);

        [DllImport("kernel32.dll")]
        private static extern bool BuildCommDCB(string lpDef, ref DCB lpDCB);

        [DllImport("kernel32.dll")]
        private static extern bool SetCommState(int hFile, ref DCB lpDCB);

        /// <summary>
        /// Mirrors the native COMMTIMEOUTS structure, in milliseconds. A total timeout is the
        /// multiplier times the byte count plus the constant.
        /// </summary>
        private struct COMMTIMEOUTS
        {
            public int ReadIntervalTimeout;
            public int ReadTotalTimeoutMultiplier;
            public int ReadTotalTimeoutConstant;
            public int WriteTotalTimeoutMultiplier;
            public int WriteTotalTimeoutConstant;
        }

        [DllImport("kernel32.dll")]
        private static extern bool GetCommTimeouts(int hFile, ref COMMTIMEOUTS lpCommTimeouts);

        [DllImport("kernel32.dll")]
        private static extern bool SetCommTimeouts(int hFile, ref COMMTIMEOUTS lpCommTimeouts);

        [DllImport("kernel32.dll")]
        private static extern bool SetupComm(int hFile, int dwInputBuffer, int dwOutputBuffer);

        /// <summary>
        /// Passed zeroed only because the import signatures take it. The handle is opened without
        /// the overlapped flag, so ReadFile and WriteFile complete synchronously.
        /// </summary>
        private struct OVERLAPPED
        {
            public int Internal;
            public int InternalHigh;
            public int Offset;
            public int OffsetHigh;
            public int hEvent;
        }

        [DllImport("kernel32.dll")]
        private static extern bool ReadFile(int hFile, byte[] lpBuffer, int nNumberOfBytesToRead, ref int lpNumberOfBytesRead, ref OVERLAPPED lpOverlapped);

        [DllImport("kernel32.dll")]
        private static extern bool WriteFile(int hFile, byte[] lpBuffer, int nNumberOfBytesToWrite, ref int lpNumberOfBytesWritten, ref OVERLAPPED lpOverlapped);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(int hObject);

        [DllImport("kernel32.dll")]
        private static extern uint GetLastError();
        #endregion

        #region Properties
        public string PortName { get { return a_osPortName; } set { a_osPortName = value; } }

        public NS_BAUD_RATES BaudRate { get { return a_enBaudRate; } set { a_enBaudRate = value; } }

        public NS_PARITY Parity { get { return a_enParity; } set { a_enParity = value; } }

        public NS_STOP_BITS StopBits { get { return a_enStopBits; } set { a_enStopBits = value; } }

        public NS_WORD_LENGTH DataBits { get { return a_enWordLength; } set { a_enWordLength = value; } }

        public NS_DTR_CONTROL DtrControl { get { return a_enDTR_Control; } set { a_enDTR_Control = value; } }

        public NS_RTS_CONTROL RtsControl { get { return a_enRTS_Control; } set { a_enRTS_Control = value; } }

        public int ReadTimeout { get { return a_iReadTimeOut; } set { a_iReadTimeOut = value; } }

        public int WriteTimeout { get { return a_iWriteTimeOut; } set { a_iWriteTimeOut = value; } }

        public bool isOpen { get { return (a_oHandle != INVALID_HANDLE_VALUE); } }
        #endregion

        #region Methods
        /// <summary>
        /// Must run before read, readByte or write, which use the handle without checking it. Reads
        /// get a fixed total limit: the constant is the read timeout and the multiplier is 0, so
        /// any read waits at most 100 ms by default. Writes get a per-byte limit: the multiplier is
        /// the write timeout and the constant is 0, so writing 10 bytes with the default 100 may
        /// take up to 1000 ms.
        /// </summary>
        public void open()
        {
            DCB l_structControlSetting = new DCB();
            COMMTIMEOUTS l_structTimeoutSetting = new COMMTIMEOUTS();

            // Share mode 0 requests exclusive access, and OPEN_EXISTING makes the call fail rather
            // than create anything when the port is absent. The name gets a trailing colon, so
            // "COM1" is opened as "COM1:".
            a_oHandle = CreateFile(a_osPortName + ":", GENERIC_READ | GENERIC_WRITE, 0, 0, OPEN_EXISTING, 0, 0);

            if (a_oHandle == INVALID_HANDLE_VALUE)
                throw new ApplicationException("Comm Port Can Not Be Opened");

            // Starts from the current timeouts, so ReadIntervalTimeout keeps whatever value the
            // driver already has.
            GetCommTimeouts(a_oHandle, ref l_structTimeoutSetting);
            l_structTimeoutSetting.ReadTotalTimeoutConstant = a_iReadTimeOut;
            l_structTimeoutSetting.ReadTotalTimeoutMultiplier = 0;
            l_structTimeoutSetting.WriteTotalTimeoutMultiplier = a_iWriteTimeOut;
            l_structTimeoutSetting.WriteTotalTimeoutConstant = 0;

            SetCommTimeouts(a_oHandle, ref l_structTimeoutSetting);
            SetupComm(a_oHandle, a_iInputBufferSize, a_iOutputBufferSize);

            //Werte zuweisen
            GetCommState(a_oHandle, ref l_structControlSetting);
            // Starts from the driver's current DCB, so fields not assigned here keep their values.
            // The enum values are cast straight into the native fields, so each enum's numbers
            // must be the ones the DCB expects.
            l_structControlSetting.BaudRate = (int)a_enBaudRate;

            //Koppeln des Parity-Datenbyte
            l_structControlSetting.Parity = (byte)a_enParity;

            //Die Anzahl der Datenbits
            l_structControlSetting.ByteSize = (byte)a_enWordLength;

            //Die Anzahl der Stopbits
            l_structControlSetting.StopBits = (byte)a_enStopBits;

            //das Flag mit den restlichen Einstellungen
            l_structControlSetting.Flags = 0;

            // falls Parität benutzt wird, dann aktivieren
            if (a_enParity > 0)
                l_structControlSetting.Flags |= 0x0002;

            // DTT Einstellungen
            l_structControlSetting.Flags |= (uint)a_enDTR_Control;

            // RTS Einstellungen
            l_structControlSetting.Flags |= (uint)a_enRTS_Control;

            // Flags are rebuilt from zero. Bit 0x0002 is set when the parity enum value is above
            // zero, and the DTR and RTS enum values are ORed in as they are, so they must already
            // sit in their DCB bit positions. GetLastError is read before close so that
            // CloseHandle cannot replace the error code that goes into the message.
            if (!SetCommState(a_oHandle, ref l_structControlSetting))
            {
                uint l_uiErrorNumber = GetLastError();
                // The port is closed again, so a later open is not locked out.
                close();
                throw new ApplicationException("Comm Port Can Not Be Configured" + l_uiErrorNumber);
            }
        }

        /// <summary>
        /// Does nothing when already closed, so a second call, or a call after a failed open,
        /// leaves the state unchanged.
        /// </summary>
        public void close()
        {
            if (isOpen)
            {
                CloseHandle(a_oHandle);
                a_oHandle = INVALID_HANDLE_VALUE;
            }
        }

        /// <summary>
        /// Returns only the bytes that arrived before the read timeout, copied into an array of
        /// that exact length. Asking for 10 bytes when 3 arrive in time gives 3, and asking when
        /// nothing arrives gives an empty array rather than an exception.
        /// </summary>
        public byte[] read(int p_iBytesToRead)
        {
            byte[] l_raBuffer = new byte[p_iBytesToRead];
            byte[] l_raIncomeBytes;

            int lpNumberOfBytesRead = 0;

            OVERLAPPED l_stOverlapped = new OVERLAPPED();

            ReadFile(a_oHandle, l_raBuffer, p_iBytesToRead, ref lpNumberOfBytesRead, ref l_stOverlapped);
            l_raIncomeBytes = new byte[lpNumberOfBytesRead];

            Array.Copy(l_raBuffer, l_raIncomeBytes, lpNumberOfBytesRead);

            return l_raIncomeBytes;
        }

        /// <summary>
        /// Reads exactly one byte. An empty read after the total read timeout set in open becomes
        /// an exception, so callers can treat the throw as the timeout.
        /// </summary>
        public byte readByte()
        {
            byte[] l_btBuffer = new byte[1];

            int lpNumberOfBytesRead = 0;

            OVERLAPPED l_stOverlapped = new OVERLAPPED();

            ReadFile(a_oHandle, l_btBuffer, 1, ref lpNumberOfBytesRead, ref l_stOverlapped);

            if (lpNumberOfBytesRead == 0)
                throw new Exception("Byte read timeout.");

            return l_btBuffer[0];
        }

        /// <summary>
        /// The whole array goes out in one WriteFile call. Its time limit grows with the array
        /// length, through the per-byte multiplier set in open.
        /// </summary>
        public void write(byte[] p_abtWriteBytes)
        {
            int lpNumberOfBytesWritten = 0;

            OVERLAPPED l_stOverlapped = new OVERLAPPED();

            // A failed or short write throws, as a read that gets no byte does.
            if (!WriteFile(a_oHandle, p_abtWriteBytes, p_abtWriteBytes.Length, ref lpNumberOfBytesWritten, ref l_stOverlapped)
                || (lpNumberOfBytesWritten != p_abtWriteBytes.Length))
                throw new Exception("Byte write timeout.");
        }
        #endregion
    }
}

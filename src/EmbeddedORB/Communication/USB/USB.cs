/*
 * Enumerations of the codes used by a USB serial device driver interface: list/open modes, baud
 * rates, event and modem-status bits, flow control, line settings, purge flags and status results.
 * The explicit values are what the driver expects, so they must not be renumbered. Several groups
 * are bit flags meant to be OR-ed together, while others are sequential codes.
 */
namespace Selrelix.EROA.EmbeddedORB.Communication.USB
{
    enum FT_ACCESS_PARAMETER : uint
    {
        /// <summary>
        /// Cast to uint because 1 &lt;&lt; 31 as an int is negative; the list flags in the high
        /// bits combine with an open mode in the low bits.
        /// </summary>
        FT_LIST_NUMBER_ONLY = (uint)1 << 31,
        FT_LIST_BY_INDEX = 1 << 30,
        FT_LIST_ALL = 1 << 29,
        FT_OPEN_BY_SERIAL_NUMBER = 1,
        FT_OPEN_BY_DESCRIPTION = 2,
        FT_OPEN_BY_LOCATION = 4
    }

    public enum FT_BAUD_RATES : uint
    {
        FT_BAUD_300    =    300,
        FT_BAUD_600    =    600,
        FT_BAUD_1200   =   1200,
        FT_BAUD_2400   =   2400,
        FT_BAUD_4800   =   4800,
        FT_BAUD_9600   =   9600,
        FT_BAUD_14400  =  14400,
        FT_BAUD_19200  =  19200,
        FT_BAUD_38400  =  38400,
        FT_BAUD_57600  =  57600,
        FT_BAUD_115200 = 115200,
        FT_BAUD_230400 = 230400,
        FT_BAUD_460800 = 460800,
        FT_BAUD_921600 = 921600
    }

    enum FT_EVENTS : uint
    {
        /// <summary>
        /// MODEM_STATUS takes the implicit value 2, so the two events form separate bits, and 3
        /// means both.
        /// </summary>
        RX_CHAR = 1,
        MODEM_STATUS
    }

    enum FT_MODEM_STATUS : uint
    {
        /// <summary>
        /// Single bits to test in a modem status word, e.g. status &amp; 0x10 is nonzero when CTS
        /// is set.
        /// </summary>
        CTS     = 0x10,
        DSR     = 0x20,
        RI      = 0x40,
        DCD     = 0x80,
    }

    public enum FT_FLOW_CONTROL : uint
    {
        FT_FLOW_NONE     = 0x0000,
        FT_FLOW_RTS_CTS  = 0x0100,
        FT_FLOW_DTR_DSR  = 0x0200,
        FT_FLOW_XON_XOFF = 0x0400,
    }

    public enum FT_PARITY : byte
    {
        FT_PARITY_NONE  = 0,
        FT_PARITY_ODD,
        FT_PARITY_EVEN,
        FT_PARITY_MARK,
        FT_PARITY_SPACE,
    }

    /// <summary>
    /// Each member's value equals its bit count, so the value can be passed straight through.
    /// </summary>
    public enum FT_WORD_LENGTH : byte { FT_BITS_8 = 8, FT_BITS_7 = 7, FT_BITS_6 = 6, FT_BITS_5 = 5 }

    public enum FT_STOP_BITS : byte { FT_STOP_BITS_1 = 0, FT_STOP_BITS_1_5, FT_STOP_BITS_2 }

    /// <summary>
    /// Separate bits; 3 purges both directions.
    /// </summary>
    enum FT_PURGE_MODE : byte { FT_PURGE_RX = 1, FT_PURGE_TX = 2 }

    /// <summary>
    /// Numbered implicitly from FT_OK = 0, so the order is the meaning: FT_INVALID_BAUD_RATE is 7
    /// and FT_OTHER_ERROR is 17, and inserting a member shifts every later code.
    /// </summary>
    enum FT_STATUS : int
    {
        FT_OK = 0,
        FT_INVALID_HANDLE,
        FT_DEVICE_NOT_FOUND,
        FT_DEVICE_NOT_OPENED,
        FT_IO_ERROR,
        FT_INSUFFICIENT_RESOURCES,
        FT_INVALID_PARAMETER,
        FT_INVALID_BAUD_RATE,

        FT_DEVICE_NOT_OPENED_FOR_ERASE,
        FT_DEVICE_NOT_OPENED_FOR_WRITE,
        FT_FAILED_TO_WRITE_DEVICE,
        FT_EEPROM_READ_FAILED,
        FT_EEPROM_WRITE_FAILED,
        FT_EEPROM_ERASE_FAILED,
        FT_EEPROM_NOT_PRESENT,
        FT_EEPROM_NOT_PROGRAMMED,
        FT_INVALID_ARGS,
        FT_OTHER_ERROR
    }
}

namespace Selrelix.EROA.EmbeddedORB.Communication.SerialInterface
{
    /// <summary>
    /// Values run from 5 to 8 and match the data-bit count directly.
    /// </summary>
    public enum NS_WORD_LENGTH : byte { BITS_5 = 5, BITS_6, BITS_7, BITS_8 }

    /// <summary>
    /// These are codes, not counts: 0 means 1 stop bit, 1 means 1.5 and 2 means 2.
    /// </summary>
    public enum NS_STOP_BITS : byte { STOP_BITS_1 = 0, STOP_BITS_1_5, STOP_BITS_2 }

    public enum NS_PARITY : byte { NONE = 0, ODD, EVEN, MARK, SPACE }

    public enum NS_BAUD_RATES : uint
    {
        CBR_300    =  300,
        CBR_600    =  600,
        CBR_1200   = 1200,
        CBR_2400   = 2400,
        CBR_4800   = 4800,
        CBR_9600   = 9600,
        CBR_14400  = 14400,
        CBR_19200  = 19200,
        CBR_38400  = 38400,
        CBR_57600  = 57600,
        CBR_115200 = 115200,
        CBR_128000 = 128000,
        CBR_256000 = 256000
    }

    /// <summary>
    /// Shifted by 12 so each value lands on its bit field inside a packed control word. The DTR
    /// values below use a shift of 4.
    /// </summary>
    public enum NS_RTS_CONTROL : uint
    {
        CONTROL_DISABLE = 0 << 12,
        CONTROL_ENABLE = 1 << 12,
        CONTROL_HANDSHAKE = 2 << 12,
        CONTROL_TOGGLE = 3 << 12,
    }

    public enum NS_DTR_CONTROL : uint
    {
        CONTROL_DISABLE = 0 << 4,
        CONTROL_ENABLE = 1 << 4,
        CONTROL_HANDSHAKE = 2 << 4,
    }
}

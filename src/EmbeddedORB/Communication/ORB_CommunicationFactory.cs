/*
 * Builds ready-to-use ORB_Communication transports for serial, half-duplex native serial, USB
 * through the D2XX driver, TCP, UDP and inter-core channels. Each method configures and opens its
 * device before wrapping it, so an error from opening surfaces here and not on first use.
 */
using System;
using Selrelix.EROA.EmbeddedORB.Communication.SerialInterface;
using Selrelix.EROA.EmbeddedORB.Communication.USB;

namespace Selrelix.EROA.EmbeddedORB.Communication
{
    public class ORB_CommunicationFactory
    {
        public static ORB_Communication createSerial(String p_osPortName, int p_iBaudRate)
        {
            // open serial port
            System.IO.Ports.SerialPort oSerial = new System.IO.Ports.SerialPort();
            // Only port name and baud rate come from the caller; 8 data bits, one stop bit, no
            // parity and no handshake are fixed.
            oSerial.BaudRate = p_iBaudRate;
            oSerial.PortName = p_osPortName;
            oSerial.DataBits = 8;
            oSerial.StopBits = System.IO.Ports.StopBits.One;
            oSerial.Parity = System.IO.Ports.Parity.None;
            oSerial.Handshake = System.IO.Ports.Handshake.None;

            oSerial.Open();
            // Discards buffered bytes right after opening so stale input is not parsed as the
            // start of the first packet.
            oSerial.DiscardInBuffer();
            oSerial.DiscardOutBuffer();

            return new ORBCommSerialInterface(oSerial);
        }

        public static ORB_Communication createSerialHalfDuplex(String p_osPortName, int p_iBaudRate)
        {
            // open serial port
            NativeSerialPort oSerial = new NativeSerialPort();
            // The int is cast to the enum without any check.
            oSerial.BaudRate = (NS_BAUD_RATES)p_iBaudRate;
            oSerial.PortName = p_osPortName;
            oSerial.DataBits = NS_WORD_LENGTH.BITS_8;
            oSerial.StopBits = NS_STOP_BITS.STOP_BITS_1;
            oSerial.Parity = NS_PARITY.NONE;
            // Setting RTS control to toggle is the one line setting that differs from
            // createSerial, apart from the port class.
            oSerial.RtsControl = NS_RTS_CONTROL.CONTROL_TOGGLE;

            oSerial.open();

            return new ORBCommNativeSerial(oSerial);
        }

        public static ORB_Communication createUSB(D2XX_DeviceInformation p_oUSB_DeviceInformation, int p_iBaudRate)
        {
            // open USB
            D2XX_Driver oFtdi = new D2XX_Driver();
            
            oFtdi.BaudRate = (FT_BAUD_RATES)p_iBaudRate;
            oFtdi.DataBits = FT_WORD_LENGTH.FT_BITS_8;
            oFtdi.StopBits = FT_STOP_BITS.FT_STOP_BITS_1;
            oFtdi.Parity = FT_PARITY.FT_PARITY_NONE;
            oFtdi.FlowControl = FT_FLOW_CONTROL.FT_FLOW_NONE;

            oFtdi.open(p_oUSB_DeviceInformation);
            // Purged after opening, for the same reason the serial buffers are discarded.
            oFtdi.purge();

            return new Selrelix.EROA.EmbeddedORB.Communication.USB.ORBCommUSB(oFtdi);
        }

        public static ORB_Communication createTCP(String p_osAddress, int p_iPort)
        {
            // This TcpClient constructor connects at once, so an unreachable host throws here.
            System.Net.Sockets.TcpClient oTcpClient = new System.Net.Sockets.TcpClient(p_osAddress, p_iPort);
            // Disables Nagle's algorithm so small request packets go out without delay.
            oTcpClient.Client.NoDelay = true;

            // Only the connected socket is handed on, not the TcpClient.
            return new Selrelix.EROA.EmbeddedORB.Communication.Sockets.ORBCommSocket(oTcpClient.Client);
        }

        public static ORB_Communication createUDP(String p_osAddress, int p_iPort)
        {
            // UDP has no connection; this constructor only fixes the default remote endpoint.
            System.Net.Sockets.UdpClient oUdpSocket = new System.Net.Sockets.UdpClient(p_osAddress, p_iPort);

            return new Selrelix.EROA.EmbeddedORB.Communication.Sockets.ORBCommUDP(oUdpSocket);
        }

        public static ORB_Communication createICC(int p_iChannel)
        {
            // Throws from the ICC constructor if the channel cannot be opened.
            return new Selrelix.EROA.EmbeddedORB.Communication.ICC.ORBCommICC(p_iChannel);
        }
    }
}

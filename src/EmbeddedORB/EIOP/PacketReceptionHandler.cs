/*
 * Assembles EIOP packets from a byte stream with a state machine: Preamble, Header, Data, CRC,
 * then Finished. The Data stage is skipped when the header gives a data length of zero. The
 * preamble is found by sliding the last four bytes through a 32-bit buffer. After that, fixed-size
 * buffers for the header, the data and the CRC are filled and handed to the packet. Reading
 * ReceivedDataPacket once Finished returns the packet and resets the machine.
 */
using System;

namespace Selrelix.EROA.EmbeddedORB.EIOP
{
    public class PacketReceptionHandler
    {
        #region Attributes
        /// <summary>
        /// Holds the last four bytes seen while searching for the preamble, with the newest byte in
        /// the top eight bits.
        /// </summary>
        protected uint a_uiEIOP_Identifier_Buffer;
        protected ReceptionMode a_enReceptionMode;
        /// <summary>
        /// Write index into a_btInputStream, set back to zero at each stage change.
        /// </summary>
        protected byte a_btActualPosition;
        protected byte[] a_btInputStream;
        protected EIOP_DataPacket a_oReceptionPacket;
        #endregion

        #region Properties
        public ReceptionMode Mode { get { return a_enReceptionMode; } }

        /// <summary>
        /// Reading this has a side effect. When Finished, it returns the packet and resets the
        /// handler, so a second read returns null.
        /// </summary>
        public EIOP_DataPacket ReceivedDataPacket { get { if (a_enReceptionMode == ReceptionMode.Finished) { EIOP_DataPacket l_oPacket = a_oReceptionPacket; reset(); return l_oPacket; } else return null; } }
        #endregion

        #region Methods
        public void reset()
        {
            a_uiEIOP_Identifier_Buffer = 0;
            a_btActualPosition = 0;
            a_oReceptionPacket = null;
            a_enReceptionMode = ReceptionMode.Preamble;
        }

        /// <summary>
        /// In Finished mode no case matches, so bytes are ignored until reset is called.
        /// </summary>
        public void receiveByte(byte p_btByte)
        {
            switch (a_enReceptionMode)
            {
                case ReceptionMode.Preamble:
                {
                    // After bytes A, B, C and D arrive in that order, the buffer holds D<<24 |
                    // C<<16 | B<<8 | A. The four bytes are therefore matched against EIOP_PREAMBLE
                    // as a little-endian value, and any junk before them simply shifts out.
                    a_uiEIOP_Identifier_Buffer >>= 8;
                    a_uiEIOP_Identifier_Buffer |= ((uint)p_btByte << 24);

                    if (a_uiEIOP_Identifier_Buffer == EIOP_DataPacket.EIOP_PREAMBLE)
                    {
                        a_uiEIOP_Identifier_Buffer = 0;
                        a_btActualPosition = 0;
                        a_oReceptionPacket = new EIOP_DataPacket();

                        a_btInputStream = new byte[EIOP_DataPacket.EIOP_HEADER_LENGTH];
                        a_enReceptionMode = ReceptionMode.Header;
                    }
                } break;
                case ReceptionMode.Header:
                {
                    a_btInputStream[a_btActualPosition++] = p_btByte;
                    //wait until EIOP_Identifier + EIOP_Version + PayloadLength is reached...
                    if (a_btActualPosition >= EIOP_DataPacket.EIOP_HEADER_LENGTH)
                    {
                        // Handing over the header lets the packet decode DataLength, which chooses
                        // between the Data stage and going straight to CRC.
                        a_oReceptionPacket.HeaderStream = a_btInputStream;

                        a_btActualPosition = 0;
                        if (a_oReceptionPacket.DataLength > 0)
                        {
                            a_btInputStream = new byte[a_oReceptionPacket.DataLength];
                            a_enReceptionMode = ReceptionMode.Data;
                        }
                        else
                        {
                            a_btInputStream = new byte[EIOP_DataPacket.EIOP_CRC_LENGTH];
                            a_enReceptionMode = ReceptionMode.CRC;
                        }
                    }
                } break;
                case ReceptionMode.Data:
                {
                    a_btInputStream[a_btActualPosition++] = p_btByte;
                    if ((a_btActualPosition >= a_oReceptionPacket.DataLength))
                    {
                        a_oReceptionPacket.DataPacketStream = a_btInputStream;
                        a_btInputStream = new byte[EIOP_DataPacket.EIOP_CRC_LENGTH];
                        a_btActualPosition = 0;
                        a_enReceptionMode = ReceptionMode.CRC;
                    }
                } break;
                case ReceptionMode.CRC:
                {
                    a_btInputStream[a_btActualPosition++] = p_btByte;
                    if (a_btActualPosition >= EIOP_DataPacket.EIOP_CRC_LENGTH)
                    {
                        // The two CRC bytes are combined with BitConverter, so they use the host
                        // byte order. The value is only stored on the packet here.
                        a_oReceptionPacket.CRC = BitConverter.ToUInt16(a_btInputStream, 0);
                        a_btActualPosition = 0;
                        a_enReceptionMode = ReceptionMode.Finished;
                    }
                } break;
            }
        }
        #endregion
    }
}

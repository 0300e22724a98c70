/*
 * Models one EIOP frame: header fields, a payload buffer, and a stored CRC. On the wire the frame
 * is a 4-byte preamble, an 11-byte header (destination, source, request id, message type, data
 * length), up to 128 payload bytes and a 2-byte CRC. Typed write methods append to the payload,
 * and typed read methods consume it from a cursor in the same order. Multi-byte values use host
 * byte order through BitConverter. A sender writes the header and payload, calls calculateCRC and
 * then takes PacketStream; a receiver fills HeaderStream, DataPacketStream and CRC, then calls
 * checkCRC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Selrelix.EROA.EmbeddedORB.EIOP
{
    public class EIOP_DataPacket
    {
        public static readonly UInt16 EIOP_PREAMBLE_LENGTH = 4;
        public const UInt32 EIOP_PREAMBLE = 0x504F4945;

        public static readonly UInt16 EIOP_HEADER_LENGTH = 11;

        public static readonly UInt16 EIOP_DATA_PACKET_LENGTH = 128;

        public static readonly UInt16 EIOP_CRC_LENGTH = 2;

        /// <summary>
        /// Maximum frame size: 4 + 11 + 128 + 2 = 145 bytes; actual frames are shorter when the
        /// payload is.
        /// </summary>
        public static readonly UInt16 EIOP_PACKET_LENGTH = (UInt16)(EIOP_PREAMBLE_LENGTH
                                                                  + EIOP_HEADER_LENGTH
                                                                  + EIOP_DATA_PACKET_LENGTH
                                                                  + EIOP_CRC_LENGTH);

        // Instances of header parts
        byte  a_btActualReadPosition = 0;
        /// <summary>
        /// Header fields; DataLength is kept equal to the buffer count by writeData and the
        /// DataPacketStream setter.
        /// </summary>
        UInt32 a_uiDestinationAddress = 0;
        UInt32 a_uiSourceAddress = 0;
        byte  a_btRequestId          = 0;
        byte  a_btMessageType        = 0;
        byte  a_btDataLength         = 0;
        /// <summary>
        /// Either computed by calculateCRC or set from received bytes; PacketStream emits it
        /// without recomputing.
        /// </summary>
        UInt16 a_usCRC                = 0;

        // Instance of CRC calculator
        CRC_Calculator a_oCRC_Calculator = new CRC_Calculator( CRC_Calculator.CRC_POLY_CCITT,    // BV(15) + BV(12) + BV(5) + BV(0)
                                                               CRC_Calculator.CRC_REM_CCITT,
                                                               CRC_Calculator.CRC_XOR_CCITT );

        // Creation of data packet buffer
        List<byte> a_oDataPacketBuffer = new List<byte>();
        /// <summary>
        /// Byte widths on the wire: byte and bool take 1, int and float take 4, and double takes 8;
        /// strings are fixed-width, zero-padded fields.
        /// </summary>
        static byte EIOP_DATA_TYPE_SIZE_BYTE   = sizeof(Byte);
        static byte EIOP_DATA_TYPE_SIZE_INT    = sizeof(Int32);
        static byte EIOP_DATA_TYPE_SIZE_FLOAT  = sizeof(float);
        static byte EIOP_DATA_TYPE_SIZE_DOUBLE = sizeof(double);
        static byte EIOP_DATA_TYPE_SIZE_BOOL   = sizeof(bool);
        static byte EIOP_DATA_TYPE_SIZE_STRING8  =  8;
        static byte EIOP_DATA_TYPE_SIZE_STRING16 = 16;
        static byte EIOP_DATA_TYPE_SIZE_STRING32 = 32;
        static byte EIOP_DATA_TYPE_SIZE_STRING64 = 64;

        /// <summary>
        /// ASCII only; characters outside it are encoded as '?'.
        /// </summary>
        static ASCIIEncoding as_oEncoding = new ASCIIEncoding();

        public UInt32 DestinationAddress
        {
            get
            {
                return a_uiDestinationAddress;
            }
            set
            {
                a_uiDestinationAddress = value;
            }
        }

        public UInt32 SourceAddress
        {
            get
            {
                return a_uiSourceAddress;
            }
            set
            {
                a_uiSourceAddress = value;
            }
        }

        public byte RequestId
        {
            get
            {
                return a_btRequestId;
            }
            set
            {
                a_btRequestId = value;
            }
        }

        public eEIOP_MessageType MessageType
        {
            get
            {
                // Any header byte is accepted, so values outside eEIOP_MessageType pass through as
                // undefined enum values.
                return (eEIOP_MessageType)a_btMessageType;
            }
            set
            {
                a_btMessageType = (byte)value;
            }
        }

        public byte DataLength
        {
            get
            {
                return a_btDataLength;    
            }
            set
            {
                // Does not touch the buffer, yet PacketStream sizes the frame by this value and
                // copies the whole buffer, so the two must agree.
                a_btDataLength = value;
            }
        }

        /// <summary>
        /// Layout: bytes 0-3 are the destination, 4-7 the source, 8 the request id, 9 the message
        /// type and 10 the data length.
        /// </summary>
        public byte[] HeaderStream
        {
            get
            {
                byte[] abtHeaderStream = new byte[EIOP_HEADER_LENGTH];

                BitConverter.GetBytes(a_uiDestinationAddress).CopyTo(abtHeaderStream, 0);
                BitConverter.GetBytes(a_uiSourceAddress).CopyTo(abtHeaderStream, 4);

                abtHeaderStream[8] = a_btRequestId;
                abtHeaderStream[9] = a_btMessageType;
                abtHeaderStream[10] = a_btDataLength;

                return abtHeaderStream;
            }
            set
            {

                // The setter needs at least 11 bytes and leaves the payload and the read cursor
                // unchanged.
                a_uiDestinationAddress = BitConverter.ToUInt32(value, 0);
                a_uiSourceAddress = BitConverter.ToUInt32(value, 4);

                a_btRequestId = value[8];
                a_btMessageType = value[9];
                a_btDataLength = value[10];
            }
        }

        public byte[] DataPacketStream
        {
            get
            {
                 // ToArray returns a new array, so changing it does not affect the packet.
                 return a_oDataPacketBuffer.ToArray();
            }
            set
            {
                // Replacing the payload rewinds reading to its start; unlike writeData, no
                // 128-byte limit is checked, and the byte cast keeps only the low 8 bits of the
                // count.
                a_btActualReadPosition = 0;

                a_oDataPacketBuffer.Clear();
                a_oDataPacketBuffer.AddRange(value);

                a_btDataLength = (byte)a_oDataPacketBuffer.Count;
            }
        }

        public byte[] PacketStream
        {
            get
            {
                // Example: an 8-byte payload gives 4 + 11 + 8 + 2 = 25 bytes, with the payload at
                // offsets 15-22 and the CRC at 23-24.
                byte[] abtPacketStream = new byte[EIOP_PREAMBLE_LENGTH
                                                + EIOP_HEADER_LENGTH
                                                + a_btDataLength
                                                + EIOP_CRC_LENGTH];

                BitConverter.GetBytes(EIOP_PREAMBLE).CopyTo(abtPacketStream, 0);
                BitConverter.GetBytes(a_uiDestinationAddress).CopyTo(abtPacketStream, EIOP_PREAMBLE_LENGTH);
                BitConverter.GetBytes(a_uiSourceAddress).CopyTo(abtPacketStream, EIOP_PREAMBLE_LENGTH + 4);

                abtPacketStream[EIOP_PREAMBLE_LENGTH + 8] = a_btRequestId;
                abtPacketStream[EIOP_PREAMBLE_LENGTH + 9] = a_btMessageType;
                abtPacketStream[EIOP_PREAMBLE_LENGTH + 10] = a_btDataLength;

                a_oDataPacketBuffer.CopyTo(abtPacketStream, EIOP_PREAMBLE_LENGTH + EIOP_HEADER_LENGTH);
                BitConverter.GetBytes(a_usCRC).CopyTo(abtPacketStream, EIOP_PREAMBLE_LENGTH + EIOP_HEADER_LENGTH + a_btDataLength);

                return abtPacketStream;
            }
        }

        public UInt16 CRC
        {
            get
            {
                return a_usCRC;
            }
            set
            {
                a_usCRC = value;
            }
        }

        public EIOP_DataPacket()
        {
        }

        public void calculateCRC()
        {
            // Covers the header and then the payload, not the preamble; because the header
            // contains DataLength, this must run after the last write. The lock serializes
            // concurrent CRC work on the same packet's calculator.
            lock (a_oCRC_Calculator)
            {
                a_oCRC_Calculator.reset();
                a_oCRC_Calculator.addStream(HeaderStream, EIOP_HEADER_LENGTH);
                a_oCRC_Calculator.addStream(DataPacketStream, DataLength);
                a_usCRC = a_oCRC_Calculator.CRCValue;
            }
        }

        /// <summary>
        /// Recomputes the CRC exactly as calculateCRC does and compares it to the stored value,
        /// e.g. the CRC taken from a received frame.
        /// </summary>
        public bool checkCRC()
        {

            lock (a_oCRC_Calculator)
            {
                a_oCRC_Calculator.reset();
                a_oCRC_Calculator.addStream(HeaderStream, EIOP_HEADER_LENGTH);
                a_oCRC_Calculator.addStream(DataPacketStream, DataLength);
                return (a_usCRC == a_oCRC_Calculator.CRCValue);
            }
        }

        /// <summary>
        /// Appends the bytes; if the total passes 128, it truncates to 128 and throws. Example:
        /// with 126 bytes present, writeInt makes 130, two of the int's bytes are kept, and the
        /// exception follows.
        /// </summary>
        private void writeData(byte[] p_abtData)
        {
            a_oDataPacketBuffer.AddRange(p_abtData);

            if (a_oDataPacketBuffer.Count > EIOP_DATA_PACKET_LENGTH)
            {
                a_btDataLength = (byte)EIOP_DATA_PACKET_LENGTH;

                a_oDataPacketBuffer.RemoveRange(EIOP_DATA_PACKET_LENGTH, (a_oDataPacketBuffer.Count - EIOP_DATA_PACKET_LENGTH));

                throw new EIOP_DataPacketException("To much data for EIOP packet!");
            }

            a_btDataLength = (byte)a_oDataPacketBuffer.Count;
        }

        /// <summary>
        /// Returns the next p_iCount bytes and advances the cursor only on success; a short buffer
        /// makes GetRange throw, and that error is rewrapped as EIOP_DataPacketException.
        /// </summary>
        private byte[] readData(int p_iCount)
        {
            try
            {
                byte[] abtData = a_oDataPacketBuffer.GetRange(a_btActualReadPosition, p_iCount).ToArray();
                a_btActualReadPosition += (byte)p_iCount;

                return abtData;
            }
            catch(Exception e)
            {
                throw new EIOP_DataPacketException("Not enough data available in EIOP packet!", e);
            }
        }

        public byte readByte()
        {
            return readData(EIOP_DATA_TYPE_SIZE_BYTE)[0];
        }

        public void writeByte(byte p_btByte)
        {
            writeData(new byte[1] { p_btByte });
        }

        /// <summary>
        /// Reads the elements one at a time; if it fails midway, the cursor stays after the
        /// elements already read.
        /// </summary>
        public byte[] readByteArray(byte p_btSize)
        {
            byte[] abtByteArray = new byte[p_btSize];

            for (int x = 0; x < p_btSize; x++)
            {
                abtByteArray[x] = this.readByte();
            }

            return abtByteArray;
        }

        /// <summary>
        /// Writes the first p_btSize elements whatever the array length; a shorter array throws
        /// after the earlier elements are already appended.
        /// </summary>
        public void writeByteArray(byte[] p_abtByteArray, byte p_btSize)
        {
            for (int x = 0; x < p_btSize; x++)
            {
                this.writeByte(p_abtByteArray[x]);
            }
        }


        public int readInt()
        {
            // Reads 4 bytes in host byte order, matching writeInt.
            return BitConverter.ToInt32(readData(EIOP_DATA_TYPE_SIZE_INT), 0);
        }

        public void writeInt(int p_iInt)
        {
            writeData(BitConverter.GetBytes(p_iInt));
        }

        public int[] readIntArray(byte p_btSize)
        {
            int[] aiIntArray = new int[p_btSize];

            for (int x = 0; x < p_btSize; x++)
            {
                aiIntArray[x] = this.readInt();
            }

            return aiIntArray;
        }

        /// <summary>
        /// Each element takes 4 bytes, e.g. 5 ints use 20 payload bytes, and at most 32 fit.
        /// </summary>
        public void writeIntArray(int[] p_aiIntArray, byte p_btSize)
        {
            for (int x = 0; x < p_btSize; x++)
            {
                this.writeInt(p_aiIntArray[x]);
            }
        }

        public float readFloat()
        {
            return BitConverter.ToSingle(readData(EIOP_DATA_TYPE_SIZE_FLOAT), 0);
        }

        public void writeFloat(float p_fFloat)
        {
            writeData(BitConverter.GetBytes(p_fFloat));
        }

        public float[] readFloatArray(byte p_btSize)
        {
            float[] afFloatArray = new float[p_btSize];

            for (int x = 0; x < p_btSize; x++)
            {
                afFloatArray[x] = this.readFloat();
            }

            return afFloatArray;
        }

        public void writeFloatArray(float[] p_afFloatArray, byte p_btSize)
        {
            for (int x = 0; x < p_btSize; x++)
            {
                this.writeFloat(p_afFloatArray[x]);
            }
        }

        public double readDouble()
        {
            // Each double takes 8 bytes, so at most 16 fit in one payload.
            return BitConverter.ToDouble(readData(EIOP_DATA_TYPE_SIZE_DOUBLE), 0);
        }

        public void writeDouble(double p_dDouble)
        {
            writeData(BitConverter.GetBytes(p_dDouble));
        }

        public double[] readDoubleArray(byte p_btSize)
        {
            double[] adDoubleArray = new double[p_btSize];

            for (int x = 0; x < p_btSize; x++)
            {
                adDoubleArray[x] = this.readDouble();
            }

            return adDoubleArray;
        }

        public void writeDoubleArray(double[] p_adDoubleArray, byte p_btSize)
        {
            for (int x = 0; x < p_btSize; x++)
            {
                this.writeDouble(p_adDoubleArray[x]);
            }
        }

        public bool readBool()
        {
            // Any nonzero byte reads as true; writeBool writes 1 or 0.
            return BitConverter.ToBoolean(readData(EIOP_DATA_TYPE_SIZE_BOOL), 0);
        }

        public void writeBool(bool p_bBool)
        {
            writeData(BitConverter.GetBytes(p_bBool));
        }

        public bool[] readBoolArray(byte p_btSize)
        {
            bool[] abBoolArray = new bool[p_btSize];

            for (int x = 0; x < p_btSize; x++)
            {
                abBoolArray[x] = this.readBool();
            }

            return abBoolArray;
        }

        public void writeBoolArray(bool[] p_abBoolArray, byte p_btSize)
        {
            for (int x = 0; x < p_btSize; x++)
            {
                this.writeBool(p_abBoolArray[x]);
            }
        }

        public String readString(byte p_bStringSize)
        {
            // Reads exactly p_bStringSize bytes; the appended '\0' makes IndexOf always succeed,
            // so a field with no NUL returns all its characters. Example: "ab" followed by six
            // zeros in an 8-byte field gives "ab".
            String psString = as_oEncoding.GetString(readData(p_bStringSize), 0, p_bStringSize) + '\0';  // add a '\0' at the end for the substring method
            // break at first occurance of '\0'
            psString = psString.Substring(0, psString.IndexOf('\0'));

            return psString;
        }

        /// <summary>
        /// Always writes exactly p_bStringSize bytes: the string's bytes first and zeros after,
        /// with longer strings cut off. Example: "Hello" in an 8-byte field gives H e l l o 0 0 0,
        /// and a string of exactly 8 characters has no terminator.
        /// </summary>
        public void writeString(String p_osString, byte p_bStringSize)
        {
            // Initialise the data array by '\0'
            byte[] abtEmptyString = as_oEncoding.GetBytes(new string('\0', p_bStringSize));
            // Convert the string to a byte array
            byte[] abtString = as_oEncoding.GetBytes(p_osString);

            for (int x = 0; x < p_bStringSize && x < abtString.Length; x++)
            {
                abtEmptyString[x] = abtString[x];
            }

            writeData(abtEmptyString);
        }

        public String readString8()
        {
            // Fixed 8-byte field; the 16-, 32- and 64-byte variants below work the same way with
            // their own widths.
            return this.readString(EIOP_DATA_TYPE_SIZE_STRING8);
        }

        public void writeString8(String p_osString)
        {
            this.writeString(p_osString, EIOP_DATA_TYPE_SIZE_STRING8);
        }

        public void writeString8Array(String[] p_aosStringArray, byte p_btSize)
        {
            // Writes the first p_btSize strings as 8-byte fields, so 16 is the most that fit.
            for (int x = 0; x < p_btSize; x++)
            {
                this.writeString8(p_aosStringArray[x]);
            }
        }

        public String[] readString8Array(byte p_btSize)
        {
            String[] aosStringArray = new String[p_btSize];

            for (int x = 0; x < p_btSize; x++)
            {
                aosStringArray[x] = this.readString8();
            }

            return aosStringArray;
        }

        public String readString16()
        {
            return this.readString(EIOP_DATA_TYPE_SIZE_STRING16);
        }

        public void writeString16(String p_osString)
        {
            this.writeString(p_osString, EIOP_DATA_TYPE_SIZE_STRING16);
        }
        public void writeString16Array(String[] p_aosStringArray, byte p_btSize)
        {
            // Writes the first p_btSize strings as 16-byte fields, so at most 8 fit in one
            // payload.
            for (int x = 0; x < p_btSize; x++)
            {
                this.writeString16(p_aosStringArray[x]);
            }
        }

        public String[] readString16Array(byte p_btSize)
        {
            String[] aosStringArray = new String[p_btSize];

            for (int x = 0; x < p_btSize; x++)
            {
                aosStringArray[x] = this.readString16();
            }

            return aosStringArray;
        }

        public String readString32()
        {
            return this.readString(EIOP_DATA_TYPE_SIZE_STRING32);
        }

        public void writeString32(String p_osString)
        {
            this.writeString(p_osString, EIOP_DATA_TYPE_SIZE_STRING32);
        }
        public void writeString32Array(String[] p_aosStringArray, byte p_btSize)
        {
            // Writes the first p_btSize strings as 32-byte fields, so at most 4 fit.
            for (int x = 0; x < p_btSize; x++)
            {
                this.writeString32(p_aosStringArray[x]);
            }
        }
        public String[] readString32Array(byte p_btSize)
        {
            String[] aosStringArray = new String[p_btSize];

            for (int x = 0; x < p_btSize; x++)
            {
                aosStringArray[x] = this.readString32();
            }

            return aosStringArray;
        }

        public String readString64()
        {
            return this.readString(EIOP_DATA_TYPE_SIZE_STRING64);
        }

        public void writeString64(String p_osString)
        {
            this.writeString(p_osString, EIOP_DATA_TYPE_SIZE_STRING64);
        }

        public void writeString64Array(String[] p_aosStringArray, byte p_btSize)
        {
            // Writes the first p_btSize strings as 64-byte fields, so only 2 fit in a 128-byte
            // payload.
            for (int x = 0; x < p_btSize; x++)
            {
                this.writeString64(p_aosStringArray[x]);
            }
        }

        public String[] readString64Array(byte p_btSize)
        {
            String[] aosStringArray = new String[p_btSize];

            for (int x = 0; x < p_btSize; x++)
            {
                aosStringArray[x] = this.readString64();
            }

            return aosStringArray;
        }
    } // class EIOP_DataPacket
}

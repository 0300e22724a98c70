/*
 * Tests the EIOP packet layer: typed field encoding with fixed-width strings and a 128-byte
 * payload limit, the CRC over header and payload, the byte-wise reception handler, and address
 * parsing. A local bitwise CRC routine serves as the reference that packet CRCs are compared
 * against. samplePacket builds a packet with a checksum already set, which the CRC and reception
 * tests share.
 */
using System;
using System.Linq;
using System.Text;
using Selrelix.EROA.EmbeddedORB;
using Selrelix.EROA.EmbeddedORB.EIOP;
using Selrelix.EROA.GUI.Util;
using Xunit;

namespace Selrelix.EROA.Tests
{
    public class EIOP_Tests
    {
        /// <summary>
        /// Bitwise CRC-16, polynomial 0x1021, initial value 0xFFFF, no reflection and no final XOR.
        /// </summary>
        static ushort referenceCRC(byte[] p_abtData)
        {
            // For each byte, the byte is XORed into the high half, then shifted out one bit at a
            // time. For example, byte 0x00 leaves 0xFFFF, and the first shift gives 0x1FFFE ^
            // 0x1021 = 0x1EFDF, which the ushort cast cuts to 0xEFDF.
            ushort l_usCRC = 0xFFFF;
            foreach (byte l_btByte in p_abtData)
            {
                l_usCRC ^= (ushort)(l_btByte << 8);
                for (int i = 0; i < 8; i++)
                    l_usCRC = (ushort)(((l_usCRC & 0x8000) != 0) ? ((l_usCRC << 1) ^ 0x1021) : (l_usCRC << 1));
            }
            return l_usCRC;
        }

        /// <summary>
        /// Builds a 12-byte payload: a 4-byte int and an 8-byte string field. The CRC is set last
        /// because it covers the header and payload as they stand at that call.
        /// </summary>
        static EIOP_DataPacket samplePacket()
        {
            EIOP_DataPacket l_oPacket = new EIOP_DataPacket();
            l_oPacket.DestinationAddress = 0x12345678;
            l_oPacket.SourceAddress = 7;
            l_oPacket.RequestId = 42;
            l_oPacket.MessageType = eEIOP_MessageType.eEIOP_MESSAGE_DATA_REQUEST;
            l_oPacket.writeInt(-5);
            l_oPacket.writeString8("abc");
            l_oPacket.calculateCRC();
            return l_oPacket;
        }

        [Fact]
        public void TypedValuesAndFixedWidthStringsReadBack()
        {
            EIOP_DataPacket l_oPacket = new EIOP_DataPacket();
            l_oPacket.writeByte(0xAB);
            l_oPacket.writeInt(-123456);
            l_oPacket.writeFloat(1.5f);
            l_oPacket.writeDouble(-2.25);
            l_oPacket.writeBool(true);
            l_oPacket.writeString8("abc");
            l_oPacket.writeString8("123456789");
            l_oPacket.writeString16("sixteen");

            // Adds up to 50, so each string method writes its full field width whatever the text
            // length.
            Assert.Equal(1 + 4 + 4 + 8 + 1 + 8 + 8 + 16, l_oPacket.DataLength);
            // The short string is padded with zero bytes up to its field.
            Assert.Equal(new byte[] { 0x61, 0x62, 0x63, 0, 0, 0, 0, 0 }, l_oPacket.DataPacketStream.Skip(18).Take(8).ToArray());

            // Reads start again from the first payload byte and return values in write order, so
            // the read position is kept apart from the write end.
            Assert.Equal(0xAB, l_oPacket.readByte());
            Assert.Equal(-123456, l_oPacket.readInt());
            Assert.Equal(1.5f, l_oPacket.readFloat());
            Assert.Equal(-2.25, l_oPacket.readDouble());
            Assert.True(l_oPacket.readBool());
            Assert.Equal("abc", l_oPacket.readString8());
            // Nine characters written into an 8-byte field come back cut to the first eight.
            Assert.Equal("12345678", l_oPacket.readString8());
            Assert.Equal("sixteen", l_oPacket.readString16());
            // All 50 written bytes have been read, so one more read is past the end.
            Assert.Throws<EIOP_DataPacketException>(() => l_oPacket.readByte());
        }

        [Fact]
        public void WritingPast128PayloadBytesThrows()
        {
            EIOP_DataPacket l_oPacket = new EIOP_DataPacket();
            l_oPacket.writeString64("a");
            l_oPacket.writeString64("b");

            // Two 64-byte string fields fill the 128-byte payload, so even one more byte is
            // refused, and the length stays 128 after the failed write.
            Assert.Throws<EIOP_DataPacketException>(() => l_oPacket.writeByte(1));
            Assert.Equal(128, l_oPacket.DataLength);
        }

        [Fact]
        public void CRCMatchesCcittOverHeaderAndPayload()
        {
            // Checks the reference routine itself against a known check value first, so that the
            // packet comparison below rests on it.
            Assert.Equal(0x29B1, referenceCRC(Encoding.ASCII.GetBytes("123456789")));

            EIOP_DataPacket l_oPacket = samplePacket();
            // The stored CRC matches the reference over the header bytes followed by the payload
            // bytes.
            Assert.Equal(referenceCRC(l_oPacket.HeaderStream.Concat(l_oPacket.DataPacketStream).ToArray()), l_oPacket.CRC);
            Assert.True(l_oPacket.checkCRC());

            byte[] l_abtPayload = l_oPacket.DataPacketStream;
            // Flipping one bit of the first payload byte and assigning the array back makes the
            // content differ from the stored CRC.
            l_abtPayload[0] ^= 1;
            l_oPacket.DataPacketStream = l_abtPayload;
            Assert.False(l_oPacket.checkCRC());
        }

        [Fact]
        public void ReceptionHandlerFindsFramesAndHandsThemOutOnce()
        {
            EIOP_DataPacket l_oSent = samplePacket();
            // A header-only frame with no payload checks that the handler finishes a frame of zero
            // data length.
            EIOP_DataPacket l_oEmpty = new EIOP_DataPacket();
            l_oEmpty.MessageType = eEIOP_MessageType.eEIOP_MESSAGE_HELLO_REQUEST;
            l_oEmpty.RequestId = 3;
            l_oEmpty.calculateCRC();

            PacketReceptionHandler l_oHandler = new PacketReceptionHandler();
            // The four leading bytes are not a frame and must be skipped before the packet is
            // found.
            foreach (byte l_btByte in new byte[] { 0xFF, 0x45, 0x49, 0x00 }.Concat(l_oSent.PacketStream))
                l_oHandler.receiveByte(l_btByte);

            Assert.Equal(ReceptionMode.Finished, l_oHandler.Mode);
            EIOP_DataPacket l_oReceived = l_oHandler.ReceivedDataPacket;
            Assert.Equal(l_oSent.PacketStream, l_oReceived.PacketStream);
            Assert.True(l_oReceived.checkCRC());
            Assert.Equal(-5, l_oReceived.readInt());
            // A finished packet is handed out only once; the next read gives null.
            Assert.Null(l_oHandler.ReceivedDataPacket);

            // The same handler takes a second frame without being reset.
            foreach (byte l_btByte in l_oEmpty.PacketStream)
                l_oHandler.receiveByte(l_btByte);
            l_oReceived = l_oHandler.ReceivedDataPacket;
            Assert.Equal(0, l_oReceived.DataLength);
            Assert.Equal(3, l_oReceived.RequestId);
            Assert.True(l_oReceived.checkCRC());
        }

        [Fact]
        public void AddressParserReadsHexAndDecimal()
        {
            // A "0x" prefix selects hex and plain digits are decimal, so both give 31; other text
            // throws FormatException.
            Assert.Equal(31u, AddressParser.parseAddress("0x1F"));
            Assert.Equal(31u, AddressParser.parseAddress("31"));
            Assert.Throws<FormatException>(() => AddressParser.parseAddress("zz"));
        }
    }
}

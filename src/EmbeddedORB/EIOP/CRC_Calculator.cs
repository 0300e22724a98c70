namespace Selrelix.EROA.EmbeddedORB.EIOP
{
	/// <summary>
	/// Calculating the checksum of the ORB packets
	/// </summary>
	internal class CRC_Calculator
	{
		/// <summary>
		/// CRC polynom for CCITT
		/// </summary>
		public const ushort CRC_POLY_CCITT = 0x1021;

		/// <summary>
		/// CRC initial remainder for CCITT
		/// </summary>
		public const ushort CRC_REM_CCITT = 0xffff;

		/// <summary>
		/// crc XOR for CCITT
		/// </summary>
		public const ushort CRC_XOR_CCITT = 0x0;

		private ushort a_usCRCValue;

		private ushort a_usPolynom;

		private ushort a_usInitialRemainder;
  
		private ushort a_usFinalXORValue;

		private ushort[] a_ausLookUpTable;

		/// <summary>
		/// Current CRC
		/// </summary>
		public ushort CRCValue
		{
			get
			{
				// The final XOR is applied on read only, so the running remainder stays unchanged
				// for further addStream calls.
				return (ushort)(a_usCRCValue ^ a_usFinalXORValue);
			}
		}

		/// <summary>
		/// Ininitalisation of the lookup table and creates empty CRC.
		/// </summary>
		/// <param name="p_usPolynom">CRC polynom</param>
		/// <param name="p_usInitialRemainder">CRC remainder</param>
		/// <param name="p_usFinalXORValue">CRC xor</param>
		public CRC_Calculator(ushort p_usPolynom, ushort p_usInitialRemainder, ushort p_usFinalXORValue)
		{
			a_usPolynom = p_usPolynom;
			a_usInitialRemainder = p_usInitialRemainder;
			a_usFinalXORValue = p_usFinalXORValue;
			a_ausLookUpTable = new ushort[256];
			byte i;
			for(ushort usActual = 0; usActual < 256; usActual++)
			{
				// The table entry for a byte is that byte shifted into the high half and run
				// through eight shift-and-XOR steps of the polynomial.
				ushort usRemainder = (ushort) (usActual << 8);
				for( i= 0; i < 8;i++)
				{
					if((usRemainder & 0x8000)>0)
					{
						usRemainder = (ushort)((usRemainder << 1) ^ a_usPolynom);
					}
					else
					{
						usRemainder = (ushort)(usRemainder << 1);
					}
				}
				a_ausLookUpTable[usActual] = usRemainder;
			}
			a_usCRCValue = a_usInitialRemainder;
		}

		/// <summary>
		/// Adds a stream to the crc.
		/// E.g. packet data or packet header.
		/// </summary>
		/// <param name="p_abtStream">Stream to be added</param>
		/// <param name="p_iCount">Number of bytes to be added</param>
		public void addStream(byte[] p_abtStream, int p_iCount)
		{
			for(int iActual = 0; iActual < p_iCount; iActual++)
			{
				// The index combines the top byte of the running remainder with the next input
				// byte, processing data most significant bit first with no bit reflection.
				byte btTemp = (byte)((a_usCRCValue >> 8) ^ p_abtStream[iActual]);
				// Only the first p_iCount bytes are used; p_iCount above the array length throws.
				a_usCRCValue = (ushort)((a_usCRCValue << 8) ^ (a_ausLookUpTable[btTemp]));
			}
		}

		/// <summary>
		/// Resets the CRC to inital values.
		/// </summary>
		public void reset()
		{
			a_usCRCValue = a_usInitialRemainder;
		}
	}
}

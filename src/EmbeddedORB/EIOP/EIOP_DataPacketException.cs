/*
 * Exception type with the usual empty, message, and message-plus-inner constructors, adding no
 * members.
 */
using System;

namespace Selrelix.EROA.EmbeddedORB.EIOP
{
	public class EIOP_DataPacketException : Exception
	{
		public EIOP_DataPacketException() { }
		public EIOP_DataPacketException(string message) : base(message) { }
		public EIOP_DataPacketException(string message, Exception inner) : base(message, inner) { }
	}
}

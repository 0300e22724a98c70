using Selrelix.EROA.EmbeddedORB.EIOP;

namespace Selrelix.EROA.EmbeddedORB.Communication
{
	/// <summary>
	/// Generic interface for a medium supporting the exchange of EIOP messages.
	/// This interface is an abstract definition for concepts such as a serial connection or a socket.
	/// </summary>
	public interface ORB_Communication
	{
		/// <summary>
		/// Gets or sets the time out in milliseconds to wait for data.
		/// </summary>
		int ReadTimeout	{get; set;}

		/// <summary>
		/// Gets or sets the time out in milliseconds to wait for the transmission of a packet.
		/// </summary>
		int WriteTimeout {get; set;}

		/// <summary>
		/// Test if the communication medium is open.
		/// </summary>
		/// <returns>True if the medium is open for an orb session.</returns>
		bool isOpen();
   
		/// <summary>
		/// Close the communication session.
		/// </summary>
		void close();

		/// <summary>
		/// Sends an orb packet.
		/// </summary>
		/// <param name="p_oEIOP_Packet">The packet to send.</param>
		void send(EIOP_DataPacket p_oEIOP_Packet);

		/// <summary>
		/// Receives an orb packet.
		/// </summary>
		/// <returns>The received eiop packet.</returns>
		EIOP_DataPacket receive(int p_iTimeout);
	}

	/// <summary>
	/// Adds a Synchronization setting on top of the base communication contract.
	/// </summary>
	public interface ORB_CommunicationSync : ORB_Communication
	{
		int Synchronization { get; set; }
	}
}

using Selrelix.EROA.EmbeddedORB.EIOP;

namespace Selrelix.EROA.EmbeddedORB.Communication
{
    public interface ORB_Communication
    {
 

        bool isOpen();


        void close();

        int ReadTimeout { get; set; }
        int WriteTimeout { get; set; }

        EIOP_DataPacket receive(int p_iTimeout);
        
        void send(EIOP_DataPacket p_oEIOP_Packet);


    } // interface ORB_Communication


    /// <summary>
    /// Adds a Synchronization setting on top of the base communication contract.
    /// </summary>
    public interface ORB_CommunicationSync : ORB_Communication
    {
        int Synchronization { get; set; }

    }
}

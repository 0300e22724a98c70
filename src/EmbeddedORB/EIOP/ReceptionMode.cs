/*
 * Frame-assembly stages in wire order; ORBCommSocket queues a packet once its handler reaches
 * Finished.
 */
namespace Selrelix.EROA.EmbeddedORB.EIOP
{
    public enum ReceptionMode
    {
        Preamble,
        Header,
        Data,
        CRC,
        Finished
    }
}

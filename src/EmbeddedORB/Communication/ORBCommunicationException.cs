/*
 * Exception type the transports throw when a channel is not open or a receive times out.
 */
using System;

namespace Selrelix.EROA.EmbeddedORB.Communication
{
    public class ORBCommunicationException : Exception
    {
        public ORBCommunicationException() { }
        public ORBCommunicationException(string message) : base(message) { }
        public ORBCommunicationException(string message, Exception inner) : base(message, inner) { }
    }
}

/*
 * Defines the exceptions the embedded ORB raises. EIOP_Exception derives from EmbeddedORBException
 * and carries an EIOP error code. EIOP_ExecException narrows it to skeleton execution failures by
 * fixing that code and adding the skeleton's own error code. ORBCommException stands outside this
 * hierarchy, which lets the client rethrow errors reported by the remote ORB unchanged while
 * wrapping and retrying communication failures.
 */
using System;

namespace Selrelix.EROA.EmbeddedORB
{
    /// <summary>
    /// EmbeddedORBClient.hello throws this for any failure, with the original exception as inner.
    /// </summary>
    public class RemoteORBNotFoundException : Exception
    {
        #region Constructors
        public RemoteORBNotFoundException() { }

        public RemoteORBNotFoundException(string message)
            : base(message) { }

        public RemoteORBNotFoundException(string message, Exception inner)
            : base(message, inner) { }
        #endregion
    }

    /// <summary>
    /// EmbeddedORBClient.locate throws this for a failed lookup or stub creation, and for a stub
    /// whose data type does not match.
    /// </summary>
    public class RemoteObjectNotFoundException : Exception
    {
        #region Constructors
        public RemoteObjectNotFoundException() { }

        public RemoteObjectNotFoundException(string message)
            : base(message) { }

        public RemoteObjectNotFoundException(string message, Exception inner)
            : base(message, inner) { }
        #endregion
    }

    /// <summary>
    /// Base for errors reported by the remote ORB and for unexpected message types.
    /// receiveEIOP_Packet rethrows this family without wrapping it.
    /// </summary>
    public class EmbeddedORBException : Exception
    {
        #region Constructors
        public EmbeddedORBException() { }

        public EmbeddedORBException(string message)
            : base(message) { }

        public EmbeddedORBException(string message, Exception inner)
            : base(message, inner) { }
        #endregion
    }
    /// <summary>
    /// Marks transport failures and timeouts. locate retries only on this type, and
    /// receiveEIOP_Packet turns other exceptions into it.
    /// </summary>
    public class ORBCommException : Exception
    {
        #region Constructors
        public ORBCommException() { }

        public ORBCommException(string message)
            : base(message) { }

        public ORBCommException(string message, Exception inner)
            : base(message, inner) { }
        #endregion
    }

    /// <summary>
    /// Each constructor stores the error code. The one without a message uses the base constructor
    /// that takes no arguments.
    /// </summary>
    public class EIOP_Exception : EmbeddedORBException
    {
        #region Attributes
        protected eEIOP_Error a_enEIOP_ErrorCode;
        #endregion

        #region Properties
        public eEIOP_Error EIOP_ErrorCode { get { return a_enEIOP_ErrorCode; } }
        #endregion

        #region Constructors
        public EIOP_Exception(eEIOP_Error p_enErrorCode)
        { a_enEIOP_ErrorCode = p_enErrorCode; }

        public EIOP_Exception(string message, eEIOP_Error p_enErrorCode)
            : base(message) { a_enEIOP_ErrorCode = p_enErrorCode; }

        public EIOP_Exception(string message, Exception inner, eEIOP_Error p_enErrorCode)
            : base(message, inner) { a_enEIOP_ErrorCode = p_enErrorCode; }
        #endregion
    }

    /// <summary>
    /// Every constructor passes eEIOP_ERROR_SKELETON_EXECUTION as the EIOP code, so the detail
    /// lives in SkeletonExecutionErrorCode.
    /// </summary>
    public class EIOP_ExecException : EIOP_Exception
    {
        #region Attributes
        protected eSkeletonExecutionError a_enSkeletonExecutionErrorCode;
        #endregion

        #region Properties
        public eSkeletonExecutionError SkeletonExecutionErrorCode { get { return a_enSkeletonExecutionErrorCode; } }
        #endregion

        #region Constructors
        public EIOP_ExecException(eSkeletonExecutionError p_enSkeletonExecutionErrorCode)
            : base(eEIOP_Error.eEIOP_ERROR_SKELETON_EXECUTION)
        { a_enSkeletonExecutionErrorCode = p_enSkeletonExecutionErrorCode; }

        public EIOP_ExecException(string message, eSkeletonExecutionError p_enSkeletonExecutionErrorCode)
            : base(message, eEIOP_Error.eEIOP_ERROR_SKELETON_EXECUTION)
        { a_enSkeletonExecutionErrorCode = p_enSkeletonExecutionErrorCode; }

        public EIOP_ExecException(string message, Exception inner, eSkeletonExecutionError p_enSkeletonExecutionErrorCode)
            : base(message, inner, eEIOP_Error.eEIOP_ERROR_SKELETON_EXECUTION)
        { a_enSkeletonExecutionErrorCode = p_enSkeletonExecutionErrorCode; }
        #endregion
    }
}

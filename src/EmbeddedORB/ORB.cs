/*
 * Shared ORB data types: an ORB's address and identification, a located object's id and type,
 * skeleton execution error flags, EIOP error codes, and the message types carried in header byte
 * 9.
 */
using System;

namespace Selrelix.EROA.EmbeddedORB
{
    public struct ORB_Information
    {
        public UInt32 a_uiAddress;
        public String a_osIdentification;
    }

    public struct LocateInformation
    {
        public byte a_btRemoteObjectId;
        public UInt32 a_uiRemoteObjectType;
    }

    /// <summary>
    /// Power-of-two flags that can be combined, e.g. READ_ERROR | OUT_OF_RANGE is 10;
    /// NOT_IMPLEMENTED uses the top bit.
    /// </summary>
    public enum eSkeletonExecutionError : UInt32
    {
        eEAO_OK                 = 0,
        eEAO_ERROR_UNKNOWN      = 1,
        eEAO_READ_ERROR         = 2,
        eEAO_WRITE_ERROR        = 4,
        eEAO_OUT_OF_RANGE       = 8,
        eEAO_OUT_OF_UPPER_BOUNDARY=16,
        eEAO_OUT_OF_LOWER_BOUNDARY=32,
        eEAO_HARDWARE_ERROR     = 64,
        eEAO_NOT_IMPLEMENTED    = 0x80000000,
    }

    public enum eEIOP_Error
    {
        eEIOP_ERROR_TRANSMISSION = 0,
        eEIOP_ERROR_INVALID_REQUEST = 1,
        eEIOP_ERROR_OBJECT_NOT_FOUND = 2,
        eEIOP_ERROR_FUNCTION_NOT_FOUND = 3,
        eEIOP_ERROR_DATA_ORGANISATION = 4,
        eEIOP_ERROR_SKELETON_EXECUTION = 5,
        eEIOP_ERROR_FORWARDING = 6
    }

    /// <summary>
    /// Each response is its request plus one (hello 0/1, locate 2/3, data 4/5); 6 is not defined,
    /// and the header stores these values as one byte.
    /// </summary>
    public enum eEIOP_MessageType
    {
        eEIOP_MESSAGE_HELLO_REQUEST = 0,
        eEIOP_MESSAGE_HELLO_RESPONSE = 1,
        eEIOP_MESSAGE_LOCATE_REQUEST = 2,
        eEIOP_MESSAGE_LOCATE_RESPONSE = 3,
        eEIOP_MESSAGE_DATA_REQUEST = 4,
        eEIOP_MESSAGE_DATA_RESPONSE = 5,
        eEIOP_MESSAGE_ERROR = 7
    }
}

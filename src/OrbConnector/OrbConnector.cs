/*
 * Wraps one EmbeddedORBClient built over a given transport, a serial port or a USB device. Its
 * timeout and retry properties pass straight through to that client. connectOrb greets a remote
 * ORB, checks its identification string, then locates each named stub type on it and returns the
 * stubs by key. disconnectOrb closes the client's transport. A location prefix, when set, is sent
 * with the greeting and joined to every object name.
 */
using System;
using System.Collections.Generic;
using Selrelix.EROA.EmbeddedORB;
using Selrelix.EROA.EmbeddedORB.Communication;
using Selrelix.EROA.EmbeddedORB.Communication.SerialInterface;
using Selrelix.EROA.EmbeddedORB.Communication.USB;
using Selrelix.EROA.EmbeddedORB.Communication.Sockets;

/// ************************************************************************
///
/// This class provides a connector to the embedded ORB for easy usage.
///
/// ************************************************************************

namespace Selrelix.EROA.OrbConnector
{
    public class OrbConnector
    {
        protected EmbeddedORBClient a_oOrb;
        protected string a_osLocationPrefix = "";

        public string LocationPrefix
        {
            get
            {
                return a_osLocationPrefix;
            }
            set
            {
                a_osLocationPrefix = value;
            }
        }

        /// <summary>
        /// All five of these settings live only in the ORB client; the connector stores none of
        /// them.
        /// </summary>
        public int Timeout
        {
            get
            {
                return a_oOrb.Timeout;
            }
            set
            {
                a_oOrb.Timeout = value;
            }
        }

        public int InterfaceTimeout
        {
            get
            {
                return a_oOrb.InterfaceTimeout;
            }
            set
            {
                a_oOrb.InterfaceTimeout = value;
            }
        }

        public bool InterfaceTimeoutRelay
        {
            get
            {
                return a_oOrb.InterfaceTimeoutRelay;
            }
            set
            {
                a_oOrb.InterfaceTimeoutRelay = value;
            }
        }

        public int Retries
        {
            get
            {
                return a_oOrb.Retries;
            }
            set
            {
                a_oOrb.Retries = value;
            }
        }

        public int RetryLatencyTime
        {
            get
            {
                return a_oOrb.RetryLatencyTime;
            }
            set
            {
                a_oOrb.RetryLatencyTime = value;
            }
        }

        protected string FullLocationPrefix
        {
            get
            {
                // A prefix of "Motor" gives "Motor::", while an empty prefix gives "" so names
                // stay unqualified.
                if (!a_osLocationPrefix.Equals(""))
                {
                    return a_osLocationPrefix + "::";
                }
                else
                {
                    return "";
                }
            }
        }

        public OrbConnector(ORB_Communication p_oCommunicationInterface, uint p_uiLocalAddress)
        {
            a_oOrb = new EmbeddedORBClient(p_oCommunicationInterface, p_uiLocalAddress);
        }

        /// <summary>
        /// Opens the serial port at once through the factory, with 8 data bits, no parity and no
        /// handshake.
        /// </summary>
        public OrbConnector(string p_osComPortName, int p_iBaudRate, uint p_uiLocalAddress)
        {
            ORB_Communication oCommunication = ORB_CommunicationFactory.createSerial(p_osComPortName, p_iBaudRate);
            a_oOrb = new EmbeddedORBClient(oCommunication, p_uiLocalAddress);
        }

        public OrbConnector(D2XX_DeviceInformation p_oUSB_DeviceInformation, int p_iBaudRate, uint p_uiLocalAddress)
        {
            ORB_Communication oCommunication = ORB_CommunicationFactory.createUSB(p_oUSB_DeviceInformation, p_iBaudRate);
            a_oOrb = new EmbeddedORBClient(oCommunication, p_uiLocalAddress);
        }

        public Dictionary<string, RemoteStub> connectOrb(uint p_uiRemoteAddress, string p_osRemoteOrbIdentification, Dictionary<string, Type> p_oRemoteOrbStubObjectList)
        {
            // Strict by default, so any object that cannot be located fails the whole call.
            return connectOrb(p_uiRemoteAddress, p_osRemoteOrbIdentification, p_oRemoteOrbStubObjectList, true);
        }

        public Dictionary<string, RemoteStub> connectOrb(uint p_uiRemoteAddress, string p_osRemoteOrbIdentification, Dictionary<string, Type> p_oRemoteOrbStubObjectList, bool p_bStrict)
        {
            ORB_Information oRemoteOrbInfo;
            Dictionary<string, RemoteStub> oRemoteOrbStubObjects = new Dictionary<string,RemoteStub>();

            // The raw prefix goes to hello, while the object names below use the "::"-joined form.
            oRemoteOrbInfo = a_oOrb.hello(p_uiRemoteAddress, a_osLocationPrefix);
            // The identification strings must match exactly, including case.
            if (!oRemoteOrbInfo.a_osIdentification.Equals(p_osRemoteOrbIdentification))
            {
                throw new Exception("Invalid Remote ORB found! [expected: " + p_osRemoteOrbIdentification
                                    + " - found: " + oRemoteOrbInfo.a_osIdentification + "]");
            }

            foreach (String sKey in p_oRemoteOrbStubObjectList.Keys)
            {
                Type oRemoteObjectType = p_oRemoteOrbStubObjectList[sKey];

                try
                {
                    // Locates each object at the address hello reported, not the one passed in;
                    // with prefix "A" and key "Led", the name sent is "A::Led".
                    RemoteStub oRemoteObject = a_oOrb.locate(oRemoteOrbInfo.a_uiAddress,
                                                             FullLocationPrefix + sKey,
                                                             oRemoteObjectType);
                    oRemoteOrbStubObjects.Add(sKey, oRemoteObject);
                }
                catch (Exception e)
                {
                    // Non-strict mode drops the failed key, so the result can hold fewer entries
                    // than the input list.
                    if (p_bStrict)
                    {
                        throw e;
                    }
                }

            }

            return oRemoteOrbStubObjects;
        }

        public void disconnectOrb()
        {
            // Only the transport is closed; the client object itself stays in place.
            a_oOrb.CommunicationInterface.close();
        }
    }
}

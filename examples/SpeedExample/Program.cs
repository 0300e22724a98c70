using System;
using System.Collections.Generic;
using Selrelix.EROA.EmbeddedORB;
using Selrelix.EROA.GUI.ConnectionWindow;
using Selrelix.EROA.GUI.Util;

namespace Selrelix.EROA.Examples
{
    /// <summary>
    /// The device's "Demo::Speed" object: function 0 reads the speed, function 1 sets it.
    /// </summary>
    public class SpeedStub : RemoteStub
    {
        public SpeedStub(EmbeddedORBClient p_oORB, uint p_uiRemoteORBAddress, byte p_btRemoteObjectId)
            : base(p_oORB, p_uiRemoteORBAddress, p_btRemoteObjectId, 1) { }

        public int Speed { get { return getIntValue(0); } set { setIntValue(value, 1); } }
    }

    /// <summary>
    /// Opens the link given on the command line (-ip, -udp, -s or -u, as the connection dialog
    /// reads them) or else picked in the dialog, sets the device's speed and reads it back.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main()
        {
            ConnectionWindow l_oWindow = new ConnectionWindow();
            l_oWindow.createCommandLineConnection(Environment.GetCommandLineArgs());
            if (l_oWindow.CommunicationInterface == null)
                l_oWindow.ShowDialog();
            if (l_oWindow.CommunicationInterface == null)
                return 1;

            OrbConnector.OrbConnector l_oConnector = new OrbConnector.OrbConnector(
                l_oWindow.CommunicationInterface, AddressParser.parseAddress("0x01"));
            l_oConnector.LocationPrefix = "Demo";
            Dictionary<string, RemoteStub> l_oObjects = l_oConnector.connectOrb(
                AddressParser.parseAddress("0x10"), "Demo Board", new Dictionary<string, Type> { { "Speed", typeof(SpeedStub) } });

            SpeedStub l_oSpeed = (SpeedStub)l_oObjects["Speed"];
            l_oSpeed.Speed = 42;
            Console.WriteLine("Speed: " + l_oSpeed.Speed);

            l_oConnector.disconnectOrb();
            return 0;
        }
    }
}

/*
 * Turns a typed address into a UInt32, as hex when it contains 0x and as decimal otherwise.
 */
using System;

namespace Selrelix.EROA.GUI.Util
{
    public class AddressParser
    {
        public static UInt32 parseAddress(String p_osAddressString)
        {
            UInt32 uiAddress;

            // parse ORB address
            String osAddressString = p_osAddressString.ToUpper();
            // The match is case-insensitive because of ToUpper, and every "0X" is removed, so
            // "0x1F" parses as 31 and "42" as 42. Bad or too large input makes Parse throw.
            if (osAddressString.Contains("0X"))
            {
                osAddressString = osAddressString.Replace("0X", "");
                uiAddress = UInt32.Parse(osAddressString, System.Globalization.NumberStyles.HexNumber);
            }
            else
            {
                uiAddress = UInt32.Parse(osAddressString);
            }
            return uiAddress;
        }
    }
}

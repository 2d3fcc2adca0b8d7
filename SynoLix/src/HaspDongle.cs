using System;
using System.Globalization;
using DongleDriver;

namespace SynoLix
{
    public partial class Hasp
    {
        /**
        * Returns the serial of the plugged-in dongle in decimal. On failure returns "" and getLastError tells why.
        **/
        public string getSerial()
        {
            return this.callDongle(Dongle.ReadSerial);
        }

        /**
        * Returns the license text stored in the dongle's memory. On failure returns "" and getLastError tells why.
        **/
        public string getLicense()
        {
            return this.callDongle(Dongle.ReadMemory);
        }

        /**
        * Writes the license text to the dongle's memory. On failure getLastError tells why.
        **/
        public void setLicense(string license)
        {
            this.callDongle(() => { Dongle.WriteMemory(license); return ""; });
        }

        /**
        * Returns the Host ID of a serial: its number in upper-case hexadecimal. On failure returns "" and getLastError tells why.
        **/
        public string hostIdFromSerial(string serial)
        {
            this.error = string.Empty;

            ulong number;
            if (!ulong.TryParse(serial, NumberStyles.None, CultureInfo.InvariantCulture, out number))
            {
                this.error = "Dongle serial is not a number: " + serial;
                return "";
            }

            return number.ToString("X", CultureInfo.InvariantCulture);
        }

        private string callDongle(Func<string> call)
        {
            this.error = string.Empty;

            try
            {
                return call();
            }
            catch (Exception e)
            {
                this.error = e.Message;
                return "";
            }
        }
    }
}

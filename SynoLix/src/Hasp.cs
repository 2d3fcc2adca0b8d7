using System;
using System.Runtime.InteropServices;

namespace SynoLix
{
    public partial class Hasp : IDisposable
    {
        protected string error = "";

        public Hasp()
        {
        }

        private void release()
        {
        }

        public string getLastError()
        {
            return this.error;
        }

        /**
        * Returns true if license is valid for this computer. If false, getLastError can be used to get an error message.
        **/
        [return: MarshalAs(UnmanagedType.U1)]
        public bool checkLicenseAgreesWithSerial(string license, string serial)
        {
            bool valid = true;
            bool hasSerial = !string.IsNullOrEmpty(serial);

            // Splitting on CR and LF separately leaves an empty entry inside each CRLF pair. The
            // loop skips empty entries, so blank lines pass. A null license throws here.
            string[] licenses = license.Split(new char[] { '\r', '\n' });

            foreach (string tok in licenses)
            {
                // With an empty serial no line can match it, so only empty lines and lines
                // starting with "DCI" pass.
                bool matchesSerial = hasSerial && tok.StartsWith(serial, StringComparison.Ordinal);

                if (!string.IsNullOrEmpty(tok) && !matchesSerial && !tok.StartsWith("DCI", StringComparison.Ordinal))
                {
                    valid = false;
                    break;
                }
            }

            // Reset so a message from an earlier call cannot outlive a passing check.
            this.error = string.Empty;

            if (!valid)
            {
                this.error = "License does not match dongle.";
            }

            return valid;
        }

        public void checkAndSetLicense(string license)
        {
            string serial = this.getSerial();

            if (string.IsNullOrEmpty(this.error))
            {
                // The outcome is read back through error rather than the return value.
                this.checkLicenseAgreesWithSerial(license, serial);
            }

            if (string.IsNullOrEmpty(this.error))
            {
                this.setLicense(license);
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        public void Dispose()
        {
            // Call the protected Dispose(bool) helper and indicate
            // that we are explicitly disposing
            this.Dispose(true);

            // Take yourself off of the finalization queue
            // to prevent finalization code from executing twice
            GC.SuppressFinalize(this);
        }
    }
}

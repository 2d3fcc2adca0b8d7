// Stand-in for the USB licence dongle and its driver, a device that can't be had here.
// The plugged-in dongle is the folder named by the environment variable DONGLE_DIR: its file
// "serial" holds the dongle's serial, its file "memory" the text stored in the dongle (absent
// means empty). No variable, no folder or no "serial" file means that no dongle is plugged in.
using System;
using System.IO;

namespace DongleDriver
{
    public static class Dongle
    {
        private static string file(string name)
        {
            string dir = Environment.GetEnvironmentVariable("DONGLE_DIR");
            if (string.IsNullOrEmpty(dir) || !File.Exists(Path.Combine(dir, "serial")))
            {
                throw new IOException("No USB dongle found.");
            }
            return Path.Combine(dir, name);
        }

        public static string ReadSerial()
        {
            return File.ReadAllText(file("serial")).Trim();
        }

        public static string ReadMemory()
        {
            string memory = file("memory");
            return File.Exists(memory) ? File.ReadAllText(memory) : "";
        }

        public static void WriteMemory(string text)
        {
            File.WriteAllText(file("memory"), text);
        }
    }
}

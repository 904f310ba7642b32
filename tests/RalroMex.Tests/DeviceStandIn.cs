/*
 * Gives each test its own Python device process and a serial port opened to it, with the same
 * settings the main window uses. xUnit builds a new instance for each test and calls Dispose after
 * it. Communication is static and shared, so the assembly runs its tests one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using RalroMex.classes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalroMex.Tests
{
    /// <summary>
    /// A fresh device stand-in (stubs/device/ixrivio426.py) for each test, connected as the main window connects
    /// </summary>
    public abstract class DeviceStandIn : IDisposable
    {
        protected readonly Process standIn;
        protected readonly IXRIVIO_426 device = new IXRIVIO_426();

        protected DeviceStandIn()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder until the folder holding the script is found.
            while (!File.Exists(Path.Combine(dir, "stubs/device/ixrivio426.py")))
                dir = Path.GetDirectoryName(dir);
            standIn = Process.Start(new ProcessStartInfo("python3", Path.Combine(dir, "stubs/device/ixrivio426.py"))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            // The script's first output line is the name of the port to open.
            string portName = standIn.StandardOutput.ReadLine();
            Assert.Equal(0, Communication.OpenPort(portName, 115200, Parity.None, 8, StopBits.One));
            device.MB_ADDR = 255;
        }

        /// <summary>
        /// The two Float overloads reinterpret the 32 bits between float and uint, the form in
        /// which the registers hold floats.
        /// </summary>
        protected static uint Float(float value) => BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);

        protected static float Float(uint value) => BitConverter.ToSingle(BitConverter.GetBytes(value), 0);

        public void Dispose()
        {
            Communication.ClosePort();
            // Closing the script's input comes after closing the port; the process then gets up to
            // two seconds to exit.
            standIn.StandardInput.Close();
            standIn.WaitForExit(2000);
        }
    }
}

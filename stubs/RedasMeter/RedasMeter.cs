// Stand-in for the RF adapter's communication library (the maker's library and the adapter
// itself can't be had here). It holds only the members the program calls; see README.
// It opens no serial port. Its input comes from two environment variables:
//   REDAS_STUB_METERS - folder with one text file per meter, named "<RF address>.txt" (the
//                       address in decimal), holding the readout that meter sends;
//   REDAS_STUB_PORT   - port name the adapter sits on (default COM1).
// With no folder set the adapter does not answer on any port.
using System;
using System.IO;
using System.Collections.Generic;

namespace Redas.All.ClassLibrary.Comunication
{
    public class RedasMeter
    {
        const string ENV_METERS = "REDAS_STUB_METERS";
        const string ENV_PORT = "REDAS_STUB_PORT";
        const string DEFAULT_PORT = "COM1";
        /// <summary>ASCII ACK, the answer to a command that carries no data back.</summary>
        const string ACK = "\u0006";

        public enum eCommand
        {
            CMD_ODECET = 0x01,
            CMD_RYCHLODECET = 0x02,
            CMD_GET_FAC_SET = 0x10,
            CMD_GET_FAC_SET_RF = 0x11,
            CMD_PING = 0x12,
            CMD_SET_TIMEOUT = 0x13,
            CMD_SETIM = 0x1B,
            SetRozsireny_1Bh = CMD_SETIM,
            CMD_NULOVANI_MAX_S1 = 0x21,
            CMD_CLRTAM = 0x31
        }

        public struct STR_DEVICE
        {
            /// <summary>RF address of the meter.</summary>
            public uint adresa;
            public bool no_open;
            public bool no_close;
        }

        public struct STR_PARAM
        {
            public eCommand command;
            public string heslo;
            public STR_DEVICE str_device;
            /// <summary>Command data: the timeout (2 hex digits) or the time to set.</summary>
            public string data;
        }

        string portName;

        public RedasMeter(string portName)
        {
            this.portName = portName;
        }

        /// <summary>
        /// The serial ports of the machine, and the adapter's port if it is not among them.
        /// </summary>
        public static string[] getPortNames()
        {
            List<string> ports = new List<string>();
            try
            {
                ports.AddRange(System.IO.Ports.SerialPort.GetPortNames());
            }
            catch (Exception)
            {
            }
            string adapterPort = getAdapterPort();
            if (!ports.Exists(p => string.Compare(p, adapterPort, true) == 0))
            {
                ports.Add(adapterPort);
            }
            return ports.ToArray();
        }

        /// <summary>
        /// Sends one command and returns the answer, or null when nothing answers. Adapter commands
        /// (version, timeout, ping) are answered by the adapter; a reading returns the meter's
        /// readout; a service command is acknowledged by a meter that answers.
        /// </summary>
        public string sendCommand(STR_PARAM param)
        {
            string metersDir = Environment.GetEnvironmentVariable(ENV_METERS);
            if (string.IsNullOrEmpty(metersDir) || !Directory.Exists(metersDir)
                || portName == null || string.Compare(portName.Trim(), getAdapterPort(), true) != 0)
            {
                return null;
            }

            switch (param.command)
            {
                case eCommand.CMD_GET_FAC_SET:
                    return "RedasMeter stand-in " + typeof(RedasMeter).Assembly.GetName().Version;
                case eCommand.CMD_PING:
                    return ACK;
                case eCommand.CMD_SET_TIMEOUT:
                    return validTimeout(param.data) ? ACK : null;
                case eCommand.CMD_ODECET:
                case eCommand.CMD_RYCHLODECET:
                    return readMeterFile(metersDir, param.str_device.adresa);
                case eCommand.CMD_SETIM:
                case eCommand.CMD_NULOVANI_MAX_S1:
                case eCommand.CMD_CLRTAM:
                    return readMeterFile(metersDir, param.str_device.adresa) != null ? ACK : null;
                default:
                    return null;
            }
        }

        static string getAdapterPort()
        {
            string port = Environment.GetEnvironmentVariable(ENV_PORT);
            return string.IsNullOrEmpty(port) ? DEFAULT_PORT : port.Trim();
        }

        /// <summary>
        /// The adapter takes a timeout of two hex digits, 01 to FE.
        /// </summary>
        static bool validTimeout(string data)
        {
            int timeout;
            return data != null && data.Length == 2
                && int.TryParse(data, System.Globalization.NumberStyles.HexNumber, null, out timeout)
                && timeout > 0 && timeout < 0xFF;
        }

        static string readMeterFile(string metersDir, uint address)
        {
            string path = Path.Combine(metersDir, address + ".txt");
            if (!File.Exists(path))
            {
                return null;
            }
            try
            {
                return File.ReadAllText(path);
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}

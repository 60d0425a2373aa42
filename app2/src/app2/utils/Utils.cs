using System;
using System.Collections;
using System.Globalization;
using System.IO;
using AppContext = app2.contextContr.AppContext;
using Redas.All.ClassLibrary.Comunication;

namespace app2.utils
{
    /// <summary>
    /// Helpers for the adapter port, the saved-state file names and the values of a reading.
    /// </summary>
    class Utils
    {
        static Utils instance = null;

        private Utils()
        {
        }

        public static Utils Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Utils();
                }
                return instance;
            }
        }

        /// <summary>
        /// Asks every port for the adapter's version. Each port is added as "port ok" when the
        /// adapter answered on it, else as "port fail".
        /// </summary>
        public void detectComPortsConnected(ArrayList comPortsDetectedAl)
        {
            RedasMeter.STR_PARAM param = new RedasMeter.STR_PARAM();
            param.command = RedasMeter.eCommand.CMD_GET_FAC_SET;
            param.heslo = AppContext.DEFAULT_PASS_STAR;

            foreach (string port in RedasMeter.getPortNames())
            {
                if (new RedasMeter(port).sendCommand(param) != null)
                {
                    comPortsDetectedAl.Add(port + " " + AppContext.STRING_OK);
                }
                else
                {
                    comPortsDetectedAl.Add(port + " " + AppContext.STRING_FAIL);
                }
            }
        }

        /// <summary>
        /// The device count is the number storeAppStatus appends to the saved-state file name.
        /// Returns -1 when the name ends with no digits.
        /// </summary>
        public static int getDevCount(string saveStateFilePath)
        {
            string name = Path.GetFileName(saveStateFilePath);
            int start = name.Length;
            while (start > 0 && char.IsDigit(name[start - 1]))
            {
                start--;
            }
            int count;
            if (start == name.Length || !int.TryParse(name.Substring(start), out count))
            {
                return -1;
            }
            return count;
        }

        /// <summary>
        /// The C.3.8 value is a time as [[[days:]hours:]minutes:]seconds, for example "0001:02:03"
        /// is 3723 seconds. A value that is not such a time throws a FormatException.
        /// </summary>
        public static int getSecondsFrom_C38(string value)
        {
            string[] parts = value.Trim().Split(':');
            int[] factors = { 1, 60, 3600, 86400 };
            if (parts.Length > factors.Length)
            {
                throw new FormatException("C.3.8: " + value);
            }
            int seconds = 0;
            for (int i = 0; i < parts.Length; i++)
            {
                seconds += Int32.Parse(parts[parts.Length - 1 - i].Trim(), NumberStyles.None) * factors[i];
            }
            return seconds;
        }

        /// <summary>
        /// The adapter timeout is a hex number from TIMEOUT_MIN to TIMEOUT_MAX, returned as two
        /// hex digits ("5" gives "05"). Anything else returns null, so the default is used.
        /// </summary>
        public static string validateTimeout(string value)
        {
            uint timeout;
            if (value == null || !UInt32.TryParse(value.Trim(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out timeout))
            {
                return null;
            }
            if (timeout < AppContext.TIMEOUT_MIN || timeout > AppContext.TIMEOUT_MAX)
            {
                return null;
            }
            return timeout.ToString("X2");
        }
    }
}

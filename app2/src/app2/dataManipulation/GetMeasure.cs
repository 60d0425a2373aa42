using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using app2.contextContr;
using AppContext = app2.contextContr.AppContext;
using Redas.All.ClassLibrary.Comunication;
using storageUtils;

namespace app2.dataManipulation
{
    /// <summary>
    /// Reads the meters of an address list through the RF adapter. The reading runs on its own
    /// thread, so that "recordStop" works; every call to ControllContext is made on the UI thread
    /// through MainPanel.Invoke.
    /// </summary>
    class GetMeasure
    {
        const string CODE_TIME = "C.43";
        const string CODE_DATE = "C.44";

        enum ReadResult { Failed, Stored, Refused }

        MainPanel mainPanel;
        ControllContext controllContext;

        ArrayList originalIDAddrL = null;
        string originalIDStored = null;

        public GetMeasure(MainPanel mainPanel, ControllContext controllContext)
        {
            this.mainPanel = mainPanel;
            this.controllContext = controllContext;
        }

        /// <summary>
        /// Remembers the hand-addressed device for the list that AdapterCheck passes on to
        /// measureContext once the adapter has answered.
        /// </summary>
        public void setOriginalID(ArrayList addrRFList, string originalID)
        {
            originalIDAddrL = addrRFList;
            originalIDStored = originalID;
        }

        /// <summary>
        /// Starts reading the list of RF addresses (decimal strings). Settings are taken here, on
        /// the UI thread; the reading itself runs on a background thread.
        /// </summary>
        public void measureContext(ArrayList addrRFList, string originalID)
        {
            if (originalID == null && addrRFList == originalIDAddrL)
            {
                originalID = originalIDStored;
            }
            originalIDAddrL = null;
            originalIDStored = null;

            ArrayList addrL = new ArrayList(addrRFList);
            string measureOriginalID = originalID;
            string port = AppContext.InstanceAC.CommPort;
            bool shortCmdOn = (bool)AppContext.InstanceAC.ShortCmdOn;
            int repeatMeasure = AppContext.InstanceAC.RepeatMeasure;

            Thread measureThread = new Thread(delegate()
                {
                    measureAll(addrL, measureOriginalID, port, shortCmdOn, repeatMeasure);
                });
            measureThread.IsBackground = true;
            measureThread.Start();
        }

        /// <summary>
        /// Reads the list, then offers to repeat the devices that failed, at most repeatMeasure
        /// times. It always ends with the toolbar enabled again.
        /// </summary>
        private void measureAll(ArrayList addrL, string originalID, string port, bool shortCmdOn, int repeatMeasure)
        {
            try
            {
                RedasMeter redas = new RedasMeter(port);
                ArrayList toReadL = addrL;
                int repeatToGo = repeatMeasure;

                while (true)
                {
                    ArrayList failedL = measureRound(redas, toReadL, originalID, shortCmdOn);
                    if (failedL.Count == 0 || repeatToGo <= 0 || !controllContext.MeasureInProgress)
                    {
                        break;
                    }

                    ArrayList devFailedAL = new ArrayList();
                    foreach (string addr in failedL)
                    {
                        devFailedAL.Add(Convert.ToUInt32(addr));
                    }
                    int repeatToGoNow = repeatToGo;
                    bool repeat = (bool)mainPanel.Invoke(new Func<bool>(delegate()
                        {
                            return controllContext.repeatMeasureDialog(repeatToGoNow, devFailedAL, addrL.Count);
                        }));
                    if (!repeat)
                    {
                        break;
                    }
                    repeatToGo--;
                    toReadL = failedL;
                }
            }
            catch (Exception e)
            {
                FileUtilsLib.logMeasureApp("GM.measureAll: " + e.Message + ", ST: " + e.StackTrace);
            }
            finally
            {
                try
                {
                    mainPanel.Invoke((MethodInvoker)delegate
                        {
                            controllContext.displayMeasureDone();
                            controllContext.addToInfoWindow(AppContext.BOTTON_INFO_REC_STOP);
                            controllContext.enableButtons();
                        });
                }
                catch (Exception e)
                {
                    FileUtilsLib.logMeasureApp("GM.measureAll end: " + e.Message);
                }
            }
        }

        /// <summary>
        /// One pass over the list. The quick reading is used when it is switched on and at least
        /// COUNT_MIN_FOR_QUICK_MEASURE devices are read. A stop request ends the pass after the
        /// current device. Returns the addresses that did not give a reading.
        /// </summary>
        private ArrayList measureRound(RedasMeter redas, ArrayList toReadL, string originalID, bool shortCmdOn)
        {
            ArrayList failedL = new ArrayList();
            RedasMeter.STR_PARAM param = new RedasMeter.STR_PARAM();
            param.command = (shortCmdOn && toReadL.Count >= AppContext.COUNT_MIN_FOR_QUICK_MEASURE)
                ? RedasMeter.eCommand.CMD_RYCHLODECET : RedasMeter.eCommand.CMD_ODECET;
            param.heslo = AppContext.DEFAULT_PASS_STAR;

            string roundInfo = AppContext.RedasCmdDesc[param.command] + ", počet zařízení: " + toReadL.Count;
            mainPanel.Invoke((MethodInvoker)delegate { controllContext.addToInfoWindow(roundInfo); });

            foreach (string addrDec in toReadL)
            {
                uint addr = Convert.ToUInt32(addrDec);
                string addrHex = addr.ToString("x");

                mainPanel.Invoke((MethodInvoker)delegate
                    {
                        controllContext.markDeviceTempInit(addrHex);
                        controllContext.incrementDeviceReadAttemptByRFAddr(addrHex);
                    });

                param.str_device.adresa = addr;
                if (measureDevice(redas, param, originalID, addr, addrHex) == ReadResult.Failed)
                {
                    failedL.Add(addrDec);
                }

                mainPanel.Invoke((MethodInvoker)delegate { controllContext.markDeviceTempDone(addrHex); });

                if (!controllContext.MeasureInProgress)
                {
                    break;
                }
            }
            return failedL;
        }

        /// <summary>
        /// Reads one meter. No answer leaves the device Attempted; an answer that holds no
        /// identification or no values makes it NotCompleted. A stored reading is followed by the
        /// device clock check and the configured service commands.
        /// </summary>
        private ReadResult measureDevice(RedasMeter redas, RedasMeter.STR_PARAM param, string originalID, uint addr, string addrHex)
        {
            string readout = redas.sendCommand(param);
            if (readout == null)
            {
                return ReadResult.Failed;
            }

            Dictionary<string, string> values = new Dictionary<string, string>();
            string deviceType = parseReadout(readout, values);
            if (deviceType == null || values.Count == 0)
            {
                mainPanel.Invoke((MethodInvoker)delegate { controllContext.setStatusNotCompleted(addrHex); });
                return ReadResult.Failed;
            }

            ReadResult result = (ReadResult)mainPanel.Invoke(new Func<ReadResult>(delegate()
                {
                    return storeMeasure(values, deviceType, originalID, addr, addrHex);
                }));

            if (result == ReadResult.Stored)
            {
                sendDeviceCommands(redas, param.command, values, addr, addrHex);
            }
            return result;
        }

        /// <summary>
        /// Runs on the UI thread. The reading counts as stored when the device at the address was
        /// not read before and is read now; setPerformedMeasure decides that, including the ID
        /// mismatch cases.
        /// </summary>
        private ReadResult storeMeasure(Dictionary<string, string> values, string deviceType, string originalID, uint addr, string addrHex)
        {
            DeviceMO dmo = (DeviceMO)controllContext.AllDevicesAddr_HT[addr.ToString()];
            MeasureStatus statusBefore = dmo != null ? dmo.MeasureStatus : MeasureStatus.NotDefined;
            try
            {
                controllContext.setPerformedMeasure(values, deviceType, originalID, addrHex);
            }
            catch (Exception e)
            {
                FileUtilsLib.logMeasureApp("GM.storeMeasure " + addr + ": " + e.Message + ", ST: " + e.StackTrace);
                controllContext.setStatusNotCompleted(addrHex);
                return ReadResult.Failed;
            }
            if (dmo != null && (int)statusBefore > (int)MeasureStatus.Exported && (int)dmo.MeasureStatus < (int)MeasureStatus.Exported)
            {
                return ReadResult.Stored;
            }
            return ReadResult.Refused;
        }

        /// <summary>
        /// Compares the device clock with now. Beyond SettingTimeWarning the device is marked with
        /// a great time difference and its time is left to be set separately; beyond
        /// SettingTimeMaxSet (with the Tmout flag) the time is set. Clear maxima and clear RITN
        /// removal go with the Clrmx and ClrRemRitn flags. Only the commands configured for the
        /// device type are sent; the first one that fails ends the batch, and the result goes to
        /// serviceCmdResult.
        /// </summary>
        private void sendDeviceCommands(RedasMeter redas, RedasMeter.eCommand measureCmd, Dictionary<string, string> values, uint addr, string addrHex)
        {
            bool setTime = false;
            bool timeGreatDifference = false;
            int timeDifference = 0;
            DateTime deviceClock;
            if (getDeviceClock(values, out deviceClock))
            {
                double minutes = Math.Abs((DateTime.Now - deviceClock).TotalMinutes);
                if (minutes > AppContext.InstanceAC.SettingTimeWarning.ActualVal)
                {
                    timeGreatDifference = true;
                    timeDifference = (int)minutes;
                }
                else if (minutes > AppContext.InstanceAC.SettingTimeMaxSet.ActualVal)
                {
                    setTime = AppContext.InstanceAC.SettingTimeMaxSet.Tmout;
                }
            }

            bool failedBefore = false;
            RedasMeter.eCommand[] deviceCmds = (RedasMeter.eCommand[])mainPanel.Invoke(new Func<RedasMeter.eCommand[]>(delegate()
                {
                    DeviceMO dmo = (DeviceMO)controllContext.AllDevicesAddr_HT[addr.ToString()];
                    dmo.TimeGreatDifference = timeGreatDifference;
                    dmo.TimeGreatDifferenceVal = timeDifference;
                    failedBefore = dmo.FailCmdD != null && dmo.FailCmdD.Count > 0;
                    try
                    {
                        return controllContext.checkAndUpdateDeviceCommandMapping(addrHex);
                    }
                    catch (Exception)
                    {
                        return new RedasMeter.eCommand[0];
                    }
                }));

            ArrayList cmdAL2 = new ArrayList();
            foreach (RedasMeter.eCommand cmd in deviceCmds)
            {
                if (cmd == RedasMeter.eCommand.CMD_SETIM && setTime)
                {
                    cmdAL2.Add(AppContext.InstanceAC.ParamTime);
                }
                else if (cmd == RedasMeter.eCommand.CMD_NULOVANI_MAX_S1 && AppContext.InstanceAC.SettingTimeMaxSet.Clrmx)
                {
                    cmdAL2.Add(AppContext.InstanceAC.ParamClrmx);
                }
                else if (cmd == RedasMeter.eCommand.CMD_CLRTAM && AppContext.InstanceAC.SettingTimeMaxSet.ClrRemRitn)
                {
                    cmdAL2.Add(AppContext.InstanceAC.ParamClrTam);
                }
            }

            bool succ = true;
            RedasMeter.eCommand resultCmd = measureCmd;
            for (int i = 0; i < cmdAL2.Count; i++)
            {
                RedasMeter.STR_PARAM sp = (RedasMeter.STR_PARAM)cmdAL2[i];
                sp.str_device.adresa = addr;
                if (sp.command == RedasMeter.eCommand.CMD_SETIM)
                {
                    sp.data = string.Format(AppContext.PARSE_DATE_TIME_DEVICE, DateTime.Now);
                }
                cmdAL2[i] = sp;

                string cmdDesc = AppContext.RedasCmdDesc[sp.command];
                mainPanel.Invoke((MethodInvoker)delegate { controllContext.displayMeasureProcessing(cmdDesc + "..."); });
                if (redas.sendCommand(sp) == null)
                {
                    succ = false;
                    resultCmd = sp.command;
                    break;
                }
            }

            // A batch that went through on a device with no failed commands and no great time
            // difference changes nothing; reporting it would only let serviceCmdResult turn the
            // ErrValueOK of error codes into Ok.
            if (!succ || timeGreatDifference || failedBefore)
            {
                bool succNow = succ;
                RedasMeter.eCommand resultCmdNow = resultCmd;
                mainPanel.Invoke((MethodInvoker)delegate { controllContext.serviceCmdResult(cmdAL2, addrHex, resultCmdNow, succNow); });
            }
        }

        /// <summary>
        /// The device clock is the date in C.44 and the time in C.43, read as the digits of
        /// PARSE_DATE_TIME_DEVICE, for example C.44(14-12-26) and C.43(12:38:05).
        /// </summary>
        private static bool getDeviceClock(Dictionary<string, string> values, out DateTime deviceClock)
        {
            deviceClock = DateTime.MinValue;
            if (!values.ContainsKey(CODE_DATE) || !values.ContainsKey(CODE_TIME))
            {
                return false;
            }
            string format = AppContext.PARSE_DATE_TIME_DEVICE.Substring(3, AppContext.PARSE_DATE_TIME_DEVICE.Length - 4);
            string digits = onlyDigits(values[CODE_DATE].Split('*')[0]) + onlyDigits(values[CODE_TIME].Split('*')[0]);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < digits.Length; i += 2)
            {
                sb.Append(i > 0 ? " " : "").Append(digits.Substring(i, Math.Min(2, digits.Length - i)));
            }
            return DateTime.TryParseExact(sb.ToString(), format, CultureInfo.InvariantCulture, DateTimeStyles.None, out deviceClock);
        }

        private static string onlyDigits(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                if (char.IsDigit(c))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parses a readout (IEC 62056-21 style) into code -> value and returns the device type
        /// from the identification line, or null when there is none. "/RED4WM010.v20_001" gives
        /// the type "RED4WM010.v20_001"; "1.8.0(00012.345*m3)" gives "1.8.0" -> "00012.345*m3".
        /// The value runs from the first '(' to the last ')' of its line, so it may hold brackets
        /// itself. The line "!" ends the data.
        /// </summary>
        internal static string parseReadout(string readout, Dictionary<string, string> values)
        {
            string deviceType = null;
            foreach (string lineRaw in readout.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string line = lineRaw.Trim(new char[] { ' ', '\t', '\u0002', '\u0003' });
                if (line.Equals("!"))
                {
                    break;
                }
                if (line.StartsWith("/"))
                {
                    if (deviceType == null)
                    {
                        deviceType = line.Substring(1).Trim();
                    }
                    continue;
                }
                int open = line.IndexOf('(');
                int close = line.LastIndexOf(')');
                if (open > 0 && close > open)
                {
                    values[line.Substring(0, open).Trim()] = line.Substring(open + 1, close - open - 1);
                }
            }
            return string.IsNullOrEmpty(deviceType) ? null : deviceType;
        }
    }
}

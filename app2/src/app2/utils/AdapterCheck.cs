using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;

using app2.contextContr;
using AppContext = app2.contextContr.AppContext;
using Redas.All.ClassLibrary.Comunication;
using storageUtils;

namespace app2.utils
{
    /// <summary>
    /// Finds the RF adapter's port, checks the adapter (or sets its timeout) before a reading, and
    /// sends the service commands of the menu.
    /// </summary>
    class AdapterCheck
    {
        static AdapterCheck instanceAC = null;

        private AdapterCheck()
        {
        }

        public static AdapterCheck InstanceAC
        {
            get
            {
                if (instanceAC == null)
                {
                    instanceAC = new AdapterCheck();
                }
                return instanceAC;
            }
        }

        /// <summary>
        /// Tries every port; the result goes to the port menu, where the answering port becomes
        /// the one that readings use. Runs on the UI thread, as it also runs while MainPanel is
        /// being built.
        /// </summary>
        public void detectAdapter(Panel centerPanel)
        {
            ArrayList comPortsDetectedAl = new ArrayList();
            ControllContext.InstanceCC.checkComPorts(comPortsDetectedAl);
            ControllContext.InstanceCC.comPortsChecked(comPortsDetectedAl);
        }

        /// <summary>
        /// Starts the reading when the adapter answers on the chosen port; otherwise it says so
        /// and gives the toolbar back.
        /// </summary>
        public void initCheckAdapter(Panel centerPanel, ArrayList addrRFList)
        {
            string port = AppContext.InstanceAC.CommPort;
            if (new RedasMeter(port).sendCommand(adapterParam(RedasMeter.eCommand.CMD_PING, null)) != null)
            {
                ControllContext.InstanceCC.startMeasure(addrRFList);
            }
            else
            {
                ControllContext.InstanceCC.addToInfoWindow("RF adaptér neodpovídá (port " + port + ")");
                ControllContext.InstanceCC.enableButtons();
            }
        }

        /// <summary>
        /// Sets the adapter timeout and starts the reading without checking the adapter.
        /// </summary>
        public void initTimoutCommAdaptSet(ArrayList addrRFList)
        {
            if (!setTimeout(new RedasMeter(AppContext.InstanceAC.CommPort)))
            {
                ControllContext.InstanceCC.addToInfoWindow("Nastavení timeoutu RF adaptéru se nezdařilo");
            }
            ControllContext.InstanceCC.startMeasure(addrRFList);
        }

        /// <summary>
        /// Sends one service command to each listed device (decimal RF addresses) on a background
        /// thread, checking the adapter first (or setting its timeout, as for a reading). Each
        /// result goes to serviceSingleCmdResult; every call to ControllContext is made on the UI
        /// thread.
        /// </summary>
        public void initServiceCmd(RedasMeter.eCommand cmd, Panel centerPanel, ArrayList addrRFList)
        {
            RedasMeter.STR_PARAM param;
            if (cmd == RedasMeter.eCommand.CMD_SETIM)
            {
                param = AppContext.InstanceAC.ParamTime;
            }
            else if (cmd == RedasMeter.eCommand.CMD_NULOVANI_MAX_S1)
            {
                param = AppContext.InstanceAC.ParamClrmx;
            }
            else
            {
                param = AppContext.InstanceAC.ParamClrTam;
            }
            // Sent on its own, the command opens the channel to the meter.
            param.str_device.no_open = false;

            ArrayList addrL = new ArrayList(addrRFList);
            RedasMeter redas = new RedasMeter(AppContext.InstanceAC.CommPort);
            bool checkAdapter = AppContext.InstanceAC.CheckComPorts;
            MainPanel mainPanel = ControllContext.InstanceCC.MainPanel;

            Thread cmdThread = new Thread(delegate()
                {
                    runServiceCmd(redas, param, addrL, checkAdapter, mainPanel);
                });
            cmdThread.IsBackground = true;
            cmdThread.Start();
        }

        private void runServiceCmd(RedasMeter redas, RedasMeter.STR_PARAM param, ArrayList addrL, bool checkAdapter, MainPanel mainPanel)
        {
            ControllContext cc = ControllContext.InstanceCC;
            string cmdDesc = AppContext.RedasCmdDesc[param.command];
            try
            {
                if (checkAdapter && redas.sendCommand(adapterParam(RedasMeter.eCommand.CMD_PING, null)) == null)
                {
                    mainPanel.Invoke((MethodInvoker)delegate { cc.addToInfoWindow("RF adaptér neodpovídá, " + cmdDesc + " neproběhlo"); });
                    return;
                }
                if (!checkAdapter && !setTimeout(redas))
                {
                    mainPanel.Invoke((MethodInvoker)delegate { cc.addToInfoWindow("Nastavení timeoutu RF adaptéru se nezdařilo"); });
                }

                foreach (string addrDec in addrL)
                {
                    uint addr = Convert.ToUInt32(addrDec);
                    string addrHex = addr.ToString("x");
                    mainPanel.Invoke((MethodInvoker)delegate { cc.markDeviceTempInit(addrHex); });

                    param.str_device.adresa = addr;
                    if (param.command == RedasMeter.eCommand.CMD_SETIM)
                    {
                        param.data = string.Format(AppContext.PARSE_DATE_TIME_DEVICE, DateTime.Now);
                    }
                    bool succ = redas.sendCommand(param) != null;

                    mainPanel.Invoke((MethodInvoker)delegate
                        {
                            cc.serviceSingleCmdResult(addrHex, param.command, succ);
                            cc.markDeviceTempDone(addrHex);
                        });
                    if (!cc.MeasureInProgress)
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                FileUtilsLib.logMeasureApp("AC.runServiceCmd: " + e.Message + ", ST: " + e.StackTrace);
            }
            finally
            {
                try
                {
                    mainPanel.Invoke((MethodInvoker)delegate
                        {
                            cc.addToInfoWindow(cmdDesc + " dokončeno");
                            cc.enableButtons();
                        });
                }
                catch (Exception e)
                {
                    FileUtilsLib.logMeasureApp("AC.runServiceCmd end: " + e.Message);
                }
            }
        }

        private bool setTimeout(RedasMeter redas)
        {
            return redas.sendCommand(adapterParam(RedasMeter.eCommand.CMD_SET_TIMEOUT, AppContext.InstanceAC.TimeoutCommAdapter)) != null;
        }

        private RedasMeter.STR_PARAM adapterParam(RedasMeter.eCommand cmd, string data)
        {
            RedasMeter.STR_PARAM param = new RedasMeter.STR_PARAM();
            param.command = cmd;
            param.heslo = AppContext.DEFAULT_PASS_STAR;
            param.data = data;
            return param;
        }
    }
}

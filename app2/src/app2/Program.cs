/*
 * Calls the working-directory, log-structure and controller setup in that order, then runs the
 * message loop on a LoginScreen until that form closes.
 */
using System;
using System.Windows.Forms;
using app2.contextContr;
using app2.loginProcess;
using storageUtils;

namespace app2
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            ControllContext.setCurrentWorkingDirectory();
            FileUtilsLib.prepareLogStructure();
            ControllContext.InstanceCC.initControllContext();
            Application.Run(new LoginScreen());
        }
    }
}

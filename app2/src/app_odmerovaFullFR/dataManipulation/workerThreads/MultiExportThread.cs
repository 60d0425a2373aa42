/*
 * Runs a list of export jobs in order on one background thread and reports on them through a
 * shared state holder. launchSingleExport only wraps its item in a one-item list. For each job,
 * runExports marks the job started and has the display redraw. It then calls the job's delegate
 * with the holder, treating a thrown exception or a false result as a failure. After the last job
 * it marks the run done and has the display draw its final report.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

using app2.contextContr;
using app2.dataManipulation;
using storageUtils;
using AppContext = app2.contextContr.AppContext;

namespace app_odmerovaFullFR.dataManipulation.workerThreads{

    /// <summary>
    /// Runs the chosen exports one after another on a background thread, so the form stays
    /// responsive. Progress goes to the display through its Invoke, which blocks until the UI
    /// thread has drawn it; the last step hands the run over to setFinalReport.
    /// </summary>
    class MultiExportThread{
        /// <summary>
        /// Written by launchMultipleExports before the thread starts; after that, only the worker
        /// thread reads them.
        /// </summary>
        List<AppContext.ExportSettingItem> items;
        DisplayStateMyI display;
        StateHolderMy stateHolderMy;

        public void launchMultipleExports(List<AppContext.ExportSettingItem> items, DisplayStateMyI display, StateHolderMy stateHolderMy){
            this.items = items;
            this.display = display;
            this.stateHolderMy = stateHolderMy;

            Thread thread = new Thread(new ThreadStart(runExports));
            thread.IsBackground = true;
            thread.Start();
        }

        public void launchSingleExport(AppContext.ExportSettingItem item, DisplayStateMyI display, StateHolderMy stateHolderMy){
            launchMultipleExports(new List<AppContext.ExportSettingItem>(){item}, display, stateHolderMy);
        }

        private void runExports(){
            bool done;
            for(int i = 0; i < items.Count; i++){
                stateHolderMy.startJob(i, items[i].Message);
                updateDisplay();
                try{
                    // The job gets the same holder the display reads, so it can set its own
                    // report; its bool result decides success.
                    done = items[i].getExportDelegate().Invoke(stateHolderMy);
                }catch(Exception e){
                    FileUtilsLib.logMeasureApp("export " + items[i].Message + ": " + e.Message + " " + e.StackTrace);
                    done = false;
                }
                // A report the job set itself is kept; only a failure that left none gets the
                // general failure text.
                if(!done && string.IsNullOrEmpty(stateHolderMy.getReport())){
                    stateHolderMy.setReport(AppContext.SAY_EXPORT_FAIL);
                }
                updateDisplay();
            }
            // Set before the final Invoke, so the last redraw and the final report both see the
            // whole run as finished.
            stateHolderMy.IsAllDone = true;
            try{
                display.Invoke(new MethodInvoker(delegate{
                    display.updateMy(stateHolderMy);
                    display.setFinalReport(stateHolderMy);
                }));
            }catch(Exception e){
                FileUtilsLib.logMeasureApp("export, final report: " + e.Message);
            }
        }

        /// <summary>
        /// A failing Invoke is logged and swallowed, so one lost redraw does not stop the remaining
        /// jobs.
        /// </summary>
        private void updateDisplay(){
            try{
                display.Invoke(new MethodInvoker(delegate{
                    display.updateMy(stateHolderMy);
                }));
            }catch(Exception e){
                FileUtilsLib.logMeasureApp("export, progress display: " + e.Message);
            }
        }
    }
}

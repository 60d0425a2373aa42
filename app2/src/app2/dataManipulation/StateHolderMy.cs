using System;
using System.Text;

namespace app2.dataManipulation{

    /// <summary>
    /// Progress of one export run, with one slot per job: its name, devices walked, devices
    /// written, devices in the list and the output file (or the error text). The worker thread
    /// writes it; the display reads it only inside Invoke, while the worker waits.
    /// </summary>
    public class StateHolderMy{
        int totalJobs;
        int currentJob;
        bool isAllDone;
        string[] message;
        int[] currentCount;
        int[] exportedCount;
        int[] totalCount;
        string[] report;
        DateTime started;

        public StateHolderMy(int totalJobs, int currentJob){
            this.totalJobs = totalJobs;
            this.currentJob = currentJob;
            message = new string[totalJobs];
            currentCount = new int[totalJobs];
            exportedCount = new int[totalJobs];
            totalCount = new int[totalJobs];
            report = new string[totalJobs];
            started = DateTime.Now;
        }

        public int TotalJobs{
            get{
                return totalJobs;
            }
        }

        public int CurrentJob{
            get{
                return currentJob;
            }
        }

        public bool IsAllDone{
            get{
                return isAllDone;
            }
            set{
                isAllDone = value;
            }
        }

        public object Message{
            get{
                return message;
            }
        }

        public object CurrentCount{
            get{
                return currentCount;
            }
        }

        public object ExportedCount{
            get{
                return exportedCount;
            }
        }

        public object TotalCount{
            get{
                return totalCount;
            }
        }

        public object Report{
            get{
                return report;
            }
        }

        public void startJob(int job, string jobMessage){
            currentJob = job;
            message[job] = jobMessage;
        }

        public void setTotalCount(int count){
            totalCount[currentJob] = count;
        }

        public void incCurrentCount(){
            currentCount[currentJob]++;
        }

        public void incExportedCount(){
            exportedCount[currentJob]++;
        }

        public string getReport(){
            return report[currentJob];
        }

        public void setReport(string text){
            report[currentJob] = text;
        }

        /// <summary>
        /// One line per started job, as the info list shows it: "name: walked/written/total -
        /// file or error".
        /// </summary>
        public string dumpReportToString(){
            StringBuilder sb = new StringBuilder();
            sb.Append("Uložení dat ").Append(started.ToString("dd.MM.yyyy HH:mm:ss"));
            for(int i = 0; i <= currentJob && i < totalJobs; i++){
                sb.Append("\r\n");
                sb.Append(message[i]).Append(": ");
                sb.Append(currentCount[i]).Append("/").Append(exportedCount[i]).Append("/").Append(totalCount[i]);
                sb.Append(" - ").Append(report[i]);
            }
            return sb.ToString();
        }
    }
}

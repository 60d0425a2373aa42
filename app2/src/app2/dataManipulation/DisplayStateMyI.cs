using System;

namespace app2.dataManipulation{

    /// <summary>
    /// Shows the progress of an export run. MultiExportThread calls it from its worker thread, so
    /// updateMy and setFinalReport are always passed through Invoke onto the UI thread.
    /// </summary>
    public interface DisplayStateMyI{

        object Invoke(Delegate method);

        void updateMy(StateHolderMy info);

        void setFinalReport(StateHolderMy info);
    }
}

using System;
using System.Windows.Forms;

namespace app_odmerovaFullFR.customGui.doubleBufControl{

    /// <summary>
    /// Label painted through a back buffer, so frequent text updates do not flicker.
    /// </summary>
    class DoubleBufferLabel : Label{

        public DoubleBufferLabel(){
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.UserPaint, true);
        }
    }
}

using System;
using System.Windows.Forms;

namespace app_odmerovaFullFR.customGui.doubleBufControl{

    /// <summary>
    /// Panel painted through a back buffer. Subclasses draw in OnPaintBuffer, whose Graphics is
    /// the buffer.
    /// </summary>
    class DoubleBufferPanel : Panel{

        public DoubleBufferPanel(){
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.UserPaint, true);
        }

        protected override void OnPaint(PaintEventArgs e){
            base.OnPaint(e);
            OnPaintBuffer(e);
        }

        protected virtual void OnPaintBuffer(PaintEventArgs args){
        }
    }
}

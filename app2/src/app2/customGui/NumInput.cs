using System;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace app2.customGui{

    /// <summary>
    /// Entry field of a fixed number of digit cells, filled from the left. The digits are typed
    /// on the keyboard or with the on-screen keys (NumButtons). The last "decimals" digits
    /// entered are the decimal places of the value.
    /// </summary>
    class NumInput : Control{
        private int maxDigits;
        private int cellWidth;
        private int decimals;
        private MainPanel owner;
        private StringBuilder digits;

        public NumInput(int maxDigits, int cellWidth, int height, int decimals, MainPanel owner){
            this.maxDigits = maxDigits;
            this.cellWidth = cellWidth;
            this.decimals = decimals;
            this.owner = owner;
            this.digits = new StringBuilder();

            this.SetStyle(ControlStyles.Selectable | ControlStyles.UserPaint
                | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.TabStop = true;
            this.Size = new Size(maxDigits * cellWidth + 1, height);
            this.Font = new Font(FontFamily.GenericMonospace, 16, FontStyle.Bold);
            this.BackColor = Color.White;
        }

        /// <summary>
        /// Puts a digit into the next free cell; ignored once all cells are filled.
        /// </summary>
        public void addDigit(char digit){
            if(digits.Length < maxDigits && Char.IsDigit(digit)){
                digits.Append(digit);
                owner.valueBTClicked(digit.ToString());
                Invalidate();
            }
        }

        public void deleteLast(){
            if(digits.Length > 0){
                digits.Remove(digits.Length - 1, 1);
                Invalidate();
            }
        }

        public void deleteAll(){
            digits.Remove(0, digits.Length);
            Invalidate();
        }

        /// <summary>
        /// The number the digits make (0 with no digits), e.g. "00120" gives 120; with 2
        /// decimals "12345" gives 123.45.
        /// </summary>
        public object getValue(){
            string text = digits.Length > 0 ? digits.ToString() : "0";
            if(decimals > 0){
                text = text.PadLeft(decimals + 1, '0');
                text = text.Insert(text.Length - decimals, ".");
            }
            return Decimal.Parse(text, CultureInfo.InvariantCulture);
        }

        protected override void OnMouseDown(MouseEventArgs e){
            base.OnMouseDown(e);
            Focus();
        }

        protected override void OnKeyPress(KeyPressEventArgs e){
            base.OnKeyPress(e);
            if(Char.IsDigit(e.KeyChar)){
                addDigit(e.KeyChar);
                e.Handled = true;
            }else if(e.KeyChar == '\b'){
                deleteLast();
                e.Handled = true;
            }
        }

        protected override void OnGotFocus(EventArgs e){
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e){
            base.OnLostFocus(e);
            Invalidate();
        }

        /// <summary>
        /// One framed cell per digit; the cell the next digit goes to is highlighted while the
        /// field has the focus.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e){
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;
            Rectangle cell;
            for(int i = 0; i < maxDigits; i++){
                cell = new Rectangle(i * cellWidth, 0, cellWidth, Height - 1);
                if(Focused && i == digits.Length){
                    g.FillRectangle(Brushes.LightSkyBlue, cell);
                }
                g.DrawRectangle(Pens.Black, cell);
                if(i < digits.Length){
                    g.DrawString(digits[i].ToString(), Font, Brushes.Black, cell, sf);
                }
            }
            sf.Dispose();
        }
    }
}

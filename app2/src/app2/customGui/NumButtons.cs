using System;
using System.Drawing;
using System.Windows.Forms;

namespace app2.customGui{

    /// <summary>
    /// On-screen digit keys 0-9 and a delete key. A key goes to the digit field that last had
    /// the focus (the first field after setFirstFocused).
    /// </summary>
    class NumButtons : Panel{
        private const string DELETE_KEY = "<-";

        private NumInput[] numInputs;
        private NumInput focusedInput;

        public NumButtons(int buttonWidth, int buttonHeight, int gap){
            Button bt;
            string[] keys = new string[]{"1", "2", "3", "4", "5", "6", "7", "8", "9", "0", DELETE_KEY};

            for(int i = 0; i < keys.Length; i++){
                bt = new Button();
                bt.Text = keys[i];
                bt.Size = new Size(buttonWidth, buttonHeight);
                bt.Location = new Point(gap + i * (buttonWidth + gap), gap);
                bt.TabStop = false;
                bt.Click += new EventHandler(key_Click);
                this.Controls.Add(bt);
            }
            this.Height = buttonHeight + 2 * gap;
            this.BackColor = Color.Bisque;
        }

        /// <summary>
        /// The fields the keys fill, e.g. after the device type of the manual reading changed.
        /// </summary>
        public void setNumInputs(NumInput[] inputs){
            numInputs = inputs;
            focusedInput = null;
            foreach(NumInput numInput in inputs){
                numInput.GotFocus += new EventHandler(numInput_GotFocus);
            }
            if(inputs.Length > 0){
                focusedInput = inputs[0];
            }
        }

        public void setFirstFocused(){
            if(numInputs != null && numInputs.Length > 0){
                focusedInput = numInputs[0];
                focusedInput.Focus();
            }
        }

        private void numInput_GotFocus(object sender, EventArgs e){
            focusedInput = (NumInput)sender;
        }

        private void key_Click(object sender, EventArgs e){
            if(focusedInput == null){
                return;
            }
            string key = ((Button)sender).Text;
            if(key.Equals(DELETE_KEY)){
                focusedInput.deleteLast();
            }else{
                focusedInput.addDigit(key[0]);
            }
            focusedInput.Focus();
        }
    }
}

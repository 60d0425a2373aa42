/*
 * Builds a label, a text field and two buttons into a panel that fills its parent. The owner sets
 * DeviceID before the user saves. Both buttons end by clearing the field and asking MainPanel to
 * remove the panel, but save does so only after ControllContext accepts the address.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using app2.contextContr;
using AppContext = app2.contextContr.AppContext;

namespace app2.customGui{

    /// <summary>
    /// One labelled text field with save and cancel, for the RF address typed by hand for the
    /// device DeviceID. Save hands the address to ControllContext.saveManulAddress; its refusal
    /// goes to the info window and the panel stays open.
    /// </summary>
    class SingleInputPanel : Panel{
        private ControllContext controllContext;
        private TextBox textBox;
        /// <summary>
        /// Stays null until the DeviceID setter runs, and save_Click passes it on unchanged.
        /// </summary>
        private string deviceID;

        public SingleInputPanel(string labelText, ControllContext controllContext){
            this.controllContext = controllContext;

            Label label = new Label();
            label.Text = labelText;
            label.Font = AppContext.FONT2;
            label.Height = 50;
            label.Dock = DockStyle.Top;
            label.BackColor = Color.Bisque;

            textBox = new TextBox();
            textBox.Font = AppContext.FONT2;
            textBox.Dock = DockStyle.Top;

            Button saveBT = new Button();
            saveBT.Text = AppContext.SAVE_BT;
            saveBT.Font = AppContext.FONT1;
            saveBT.BackColor = Color.Aqua;
            // The buttons are not docked, so they keep these fixed positions below the docked
            // label and text box.
            saveBT.Size = new Size(200, 80);
            saveBT.Location = new Point(240, 120);
            saveBT.Click += new EventHandler(save_Click);

            Button cancelBT = new Button();
            cancelBT.Text = AppContext.STR_CANCEL;
            cancelBT.Font = AppContext.FONT1;
            cancelBT.BackColor = Color.Aqua;
            cancelBT.Size = new Size(200, 80);
            cancelBT.Location = new Point(20, 120);
            cancelBT.Click += new EventHandler(cancel_Click);

            // Docked controls added last sit on top.
            this.Controls.Add(textBox);
            this.Controls.Add(label);
            this.Controls.Add(saveBT);
            this.Controls.Add(cancelBT);
            this.BackColor = Color.LightGray;
            this.Dock = DockStyle.Fill;
        }

        public string DeviceID{
            set{
                deviceID = value;
            }
        }

        /// <summary>
        /// Limits what the user can type into the address field.
        /// </summary>
        public void setTextBoxMaxLength(int max){
            textBox.MaxLength = max;
        }

        private void save_Click(object sender, EventArgs e){
            // Trim makes a blank entry count as empty: "   " gives length 0, so nothing is saved
            // or reported and the panel stays open.
            string addr = textBox.Text.Trim();
            if(addr.Length == 0){
                return;
            }
            // A null result means the address was accepted; any other string is the message to
            // show.
            string err = controllContext.saveManulAddress(addr, deviceID);
            if(err != null){
                controllContext.addToInfoWindow(err);
                return;
            }
            // The text is cleared only on success, so after a refusal the user can correct the
            // rejected text.
            textBox.Text = "";
            controllContext.MainPanel.removeManulAddress();
        }

        private void cancel_Click(object sender, EventArgs e){
            // Cancel discards the text without calling saveManulAddress.
            textBox.Text = "";
            controllContext.MainPanel.removeManulAddress();
        }
    }
}

/*
 * A modal settings dialog in which five rows of controls are built in a loop, one row per error
 * threshold, with three check boxes for the commands sent after a reading below them. Each row's
 * text box, range label and buttons share one index that also selects the setting object from
 * getSettings, and the "-", "+" and "výchozí" buttons find their row through that index in Tag.
 * The controls are filled from the current AppContext values, and saving writes them back,
 * refreshes the dialog, rechecks the loaded devices and closes it with OK.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using app2.contextContr;
using AppContext = app2.contextContr.AppContext;

namespace app2.dataManipulation{

    /// <summary>
    /// Dialog for the error thresholds (AppContext.Setting*) and the commands sent after a
    /// reading. A value is stepped within Min/Max by Step with "-"/"+", "výchozí" puts back the
    /// default. Saving stores every value (a value outside Min/Max becomes the default), stores
    /// the command flags and checks the read devices again with the new values.
    /// </summary>
    class SettngsWindow : Form{
        /// <summary>
        /// SETTING_NAMES, SETTING_TEXTS and the array from getSettings are parallel: index i names
        /// row i, labels it and selects its setting. The loops use SETTING_NAMES.Length for the
        /// controls but settings.Length in updateMaxReset and save_Click, so all three must keep
        /// the same length and order.
        /// </summary>
        static readonly string[] SETTING_NAMES = {"timeMaxSet", "timeWarning", "backFlow", "consumpDiff", "wmRemoved"};
        static readonly string[] SETTING_TEXTS = {"Rozdíl času pro nastavení hodin (min)", "Rozdíl času pro varování (min)",
            "Zpětný průtok (l)", "Rozdíl spotřeby (l)", "Doba sejmutí vodoměru (s)"};

        private TextBox[] valueTBs;
        private Label[] rangeLBs;
        private CheckBox clrmxCB, tmoutCB, clrRemRitnCB;

        public SettngsWindow(){
            // initWindow must run first, because updateMaxReset writes into the arrays and check
            // boxes it creates.
            initWindow();
            updateMaxReset();
        }

        /// <summary>
        /// Looked up on each use, as loading the config replaces the objects.
        /// </summary>
        private AppContext.SettingsData[] getSettings(){
            // The order must match SETTING_NAMES. Index 0, SettingTimeMaxSet, is also the object
            // that holds the three command flags.
            return new AppContext.SettingsData[]{AppContext.InstanceAC.SettingTimeMaxSet, AppContext.InstanceAC.SettingTimeWarning,
                AppContext.InstanceAC.SettingBackFlow, AppContext.InstanceAC.SettingConsumpDiff, AppContext.InstanceAC.SettingWmRemoved};
        }

        private void initWindow(){
            this.SuspendLayout();
            this.Text = "Nastavení hodnot chyb";
            this.ClientSize = new Size(470, 560);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            valueTBs = new TextBox[SETTING_NAMES.Length];
            rangeLBs = new Label[SETTING_NAMES.Length];
            Label label;
            int top;

            for(int i = 0; i < SETTING_NAMES.Length; i++){
                // Each row is 75 px high. With five rows the check boxes start at 10 + 5 * 75 =
                // 385 and the Save and Cancel buttons at 485. With a height of 50 they end at 535,
                // inside the 560 px client area.
                top = 10 + i * 75;

                label = new Label();
                label.Text = SETTING_TEXTS[i];
                label.Location = new Point(10, top);
                label.Size = new Size(280, 20);
                this.Controls.Add(label);

                rangeLBs[i] = new Label();
                rangeLBs[i].Location = new Point(290, top);
                rangeLBs[i].Size = new Size(170, 20);
                this.Controls.Add(rangeLBs[i]);

                // Tag holds the boxed row index, which stepValue and default_Click cast back to
                // int to reach the text box and setting of that row.
                addButton("-", "down_" + SETTING_NAMES[i], 10, top + 25, 45, 35, minus_Click).Tag = i;

                valueTBs[i] = new TextBox();
                valueTBs[i].Name = SETTING_NAMES[i];
                valueTBs[i].Location = new Point(60, top + 30);
                valueTBs[i].Size = new Size(120, 25);
                this.Controls.Add(valueTBs[i]);

                addButton("+", "up_" + SETTING_NAMES[i], 185, top + 25, 45, 35, plus_Click).Tag = i;
                addButton("výchozí", "default_" + SETTING_NAMES[i], 240, top + 25, 100, 35, default_Click).Tag = i;
            }

            top = 10 + SETTING_NAMES.Length * 75;
            clrmxCB = new CheckBox();
            clrmxCB.Text = "Po odečtu nulovat maxima";
            clrmxCB.Location = new Point(10, top);
            clrmxCB.Size = new Size(450, 25);
            this.Controls.Add(clrmxCB);

            tmoutCB = new CheckBox();
            tmoutCB.Text = "Po odečtu nastavit čas";
            tmoutCB.Location = new Point(10, top + 30);
            tmoutCB.Size = new Size(450, 25);
            this.Controls.Add(tmoutCB);

            clrRemRitnCB = new CheckBox();
            clrRemRitnCB.Text = "Po odečtu nulovat sejmutí indikátoru RITN";
            clrRemRitnCB.Location = new Point(10, top + 60);
            clrRemRitnCB.Size = new Size(450, 25);
            this.Controls.Add(clrRemRitnCB);

            addButton("Uložit", "save", 250, top + 100, 200, 50, save_Click);
            addButton(AppContext.STR_CANCEL, "cancel", 10, top + 100, 200, 50, cancel_Click);

            this.ResumeLayout(false);
        }

        private Button addButton(string text, string name, int x, int y, int width, int height, EventHandler click){
            Button bt = new Button();
            bt.Text = text;
            bt.Name = name;
            bt.Location = new Point(x, y);
            bt.Size = new Size(width, height);
            bt.Click += click;
            this.Controls.Add(bt);
            return bt;
        }

        /// <summary>
        /// Shows the current values and flags, and lets "Nulování maxim" run exactly when the
        /// clear-max flag is on.
        /// </summary>
        public void updateMaxReset(){
            AppContext.SettingsData[] settings = getSettings();
            for(int i = 0; i < settings.Length; i++){
                rangeLBs[i].Text = formatVal(settings[i].Min) + " - " + formatVal(settings[i].Max) + ", krok " + formatVal(settings[i].Step);
                valueTBs[i].Text = formatVal(settings[i].ActualVal);
            }
            // The flags are read from, and saved to, settings[0] only.
            // GetMeasure.sendDeviceCommands reads them through SettingTimeMaxSet.
            clrmxCB.Checked = settings[0].Clrmx;
            tmoutCB.Checked = settings[0].Tmout;
            clrRemRitnCB.Checked = settings[0].ClrRemRitn;

            // Set from the check box after it has been loaded, so the permission follows the
            // stored clear-max flag.
            AppContext.InstanceAC.AllowMaxResetCMD = clrmxCB.Checked;
        }

        private string formatVal(float val){
            return val.ToString(AppContext.InstanceAC.NFI);
        }

        /// <summary>
        /// NaN for text that is not a number, which no range holds.
        /// </summary>
        private float parseVal(string text){
            float val;
            // Uses the same NFI as formatVal, so a displayed value parses back unchanged. Empty or
            // other non-numeric text yields NaN.
            if(float.TryParse(text.Trim(), NumberStyles.Float, AppContext.InstanceAC.NFI, out val)){
                return val;
            }
            return float.NaN;
        }

        private void stepValue(object sender, int direction){
            int i = (int)((Button)sender).Tag;
            AppContext.SettingsData sd = getSettings()[i];
            float val = parseVal(valueTBs[i].Text);
            // Text that is not a number makes the step start from the default, not from the text
            // box.
            if(float.IsNaN(val)){
                val = sd.DefVal;
            }
            // The result is clamped to Min/Max after the step. For example, with 9.5 shown, Step 1
            // and Max 10, "+" gives 10.5, which is clamped to 10.
            val += direction * sd.Step;
            if(val < sd.Min){
                val = sd.Min;
            }else if(val > sd.Max){
                val = sd.Max;
            }
            valueTBs[i].Text = formatVal(val);
        }

        private void minus_Click(object sender, EventArgs e){
            stepValue(sender, -1);
        }

        private void plus_Click(object sender, EventArgs e){
            stepValue(sender, 1);
        }

        private void default_Click(object sender, EventArgs e){
            int i = (int)((Button)sender).Tag;
            valueTBs[i].Text = formatVal(getSettings()[i].DefVal);
        }

        private void save_Click(object sender, EventArgs e){
            AppContext.SettingsData[] settings = getSettings();
            for(int i = 0; i < settings.Length; i++){
                // ActualVal keeps the default for a value outside Min/Max and stores the value.
                settings[i].ActualVal = parseVal(valueTBs[i].Text);
            }
            // These flags decide, in sendDeviceCommands, whether the clear maxima, set time and
            // clear RITN removal commands are sent after a stored reading.
            settings[0].Clrmx = clrmxCB.Checked;
            settings[0].Tmout = tmoutCB.Checked;
            settings[0].ClrRemRitn = clrRemRitnCB.Checked;

            // Reloads the text boxes from the values as stored, so the user sees what ActualVal
            // kept, and updates AllowMaxResetCMD from the new clear-max flag.
            updateMaxReset();

            // The read devices are checked again only once a list is loaded.
            if(ControllContext.InstanceCC.AllDevicesDMO_HT != null){
                ControllContext.InstanceCC.recheckAll();
            }
            // Setting DialogResult closes a form shown with ShowDialog and returns OK to the
            // caller.
            this.DialogResult = DialogResult.OK;
        }

        private void cancel_Click(object sender, EventArgs e){
            // Leaves every setting and flag unchanged, because nothing is written back before
            // save_Click.
            this.DialogResult = DialogResult.Cancel;
        }
    }
}

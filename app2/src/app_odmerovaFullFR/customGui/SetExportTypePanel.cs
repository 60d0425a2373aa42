/*
 * Form with one checkbox per export setting item, each supplied by the item itself, and a button
 * that saves a property and closes the form. Checkboxes are stacked 40 pixels apart from the top,
 * so the item at position n sits at y = 40·n; the third item, for example, is at y = 80.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using app2.contextContr;
using AppContext = app2.contextContr.AppContext;




namespace app_odmerovaFullFR.customGui
{

    class SetExportTypePanel : System.Windows.Forms.Form
    {
        System.Collections.Generic.List<AppContext.ExportSettingItem> exportIconSettingsL;
        Button closeB;

        public SetExportTypePanel(
            System.Collections.Generic.List<AppContext.ExportSettingItem> exportIconSettingsL)
        {
            this.exportIconSettingsL = exportIconSettingsL;
            initPanel();
        }

        private void initPanel()
        {
            int marginX = 10;
            int marginY = 40;
            int cntr = 0;
            int x = 280; //of the big button
            int y = 30;

            int xCheckbox = 460;
            int yCheckbox = 35;

            this.Bounds.Offset(5, 5);
            this.Height = 400;
            this.Width = 480;

            // Close button, 280 by 30 pixels, at (10, 280); its size comes from x and y.
            closeB = new Button();
            closeB.Text = "Zavřít a Uložit";
            closeB.Click += new EventHandler(saveAndCloseB_Click);
            closeB.Size = new System.Drawing.Size(x, y);
            closeB.Location = new System.Drawing.Point(10, 280);
            this.Controls.Add(closeB);

            CheckBox chbox;

            // The checkboxes belong to the items, so ticking one changes that item's own control,
            // and no state is copied into this form.
            foreach (AppContext.ExportSettingItem item in exportIconSettingsL)
            {
                chbox = item.getCheckBox();
                chbox.Location = new System.Drawing.Point(marginX, (cntr++) * marginY);
                chbox.Size = new System.Drawing.Size(xCheckbox, yCheckbox);
                this.Controls.Add(chbox);
            }
        }

        /// <summary>
        /// Writes the list's ToString result under the exportsForIcon property, then closes the
        /// form.
        /// </summary>
        private void saveAndCloseB_Click(object sender, EventArgs e)
        {
            ControllContext.InstanceCC.Properties.setProperty("exportsForIcon", exportIconSettingsL.ToString());
            this.Close();
            return;
        }
    }
}

/*
 * Drives the program's real windows from the test thread. TestApp.Start hands back the shared
 * ControllContext, and state in AppContext.InstanceAC and the context lasts from one test to the
 * next. For that reason loadList gives every load new device ids, RF addresses and a new user, and
 * tests that change settings put them back in finally blocks. The helpers walk the control and
 * menu trees to find buttons, lists and the info window by text or name. waitUntil keeps messages
 * flowing while background readings and exports finish.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using app2.contextContr;
using app2.customGui;
using app2.dataManipulation;
using app_odmerovaFullFR.customGui;
using storageUtils;
using Xunit;
using AppContext = app2.contextContr.AppContext;

namespace app2.Tests
{
    /// <summary>
    /// The custom controls as the user meets them: a list is opened the way the login does it
    /// (shown main window), then the toolbar, lists, menus and panels are clicked.
    /// </summary>
    public class ControlsTests
    {
        /// <summary>
        /// Static, so it counts loads across every test in the class; the third load makes ids C3d1
        /// to C3d3 and addresses 880031 to 880033.
        /// </summary>
        static int loads;

        /// <summary>Device ids of the last list: flat 1 holds [0] and [1], flat 2 holds [2].</summary>
        string[] ids;

        /// <summary>
        /// Depth first: each control comes before its own children, at every level of nesting.
        /// </summary>
        static IEnumerable<Control> allControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control inner in allControls(c))
                {
                    yield return inner;
                }
            }
        }

        /// <summary>
        /// First throws when no control of that type has that text, which fails the test at the
        /// lookup.
        /// </summary>
        static T find<T>(Control parent, string text) where T : Control
        {
            return allControls(parent).OfType<T>().First(c => c.Text == text);
        }

        /// <summary>
        /// Checks each item before its submenu and returns the first match in that order, or null;
        /// click then throws on a null item.
        /// </summary>
        static MenuItem menu(Menu parent, string text)
        {
            foreach (MenuItem mi in parent.MenuItems)
            {
                MenuItem found = mi.Text == text ? mi : menu(mi, text);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        static void click(ControllContext cc, string menuText)
        {
            menu(cc.MainPanel.Menu, menuText).PerformClick();
        }

        /// <summary>
        /// Matches on Name and gives null when the button is not in the tree at that moment, as
        /// with one half of a swapped pair.
        /// </summary>
        static MyImageButton button(ControllContext cc, string name)
        {
            return allControls(cc.MainPanel).OfType<MyImageButton>().FirstOrDefault(b => b.Name == name);
        }

        static string lastInfo(ControllContext cc)
        {
            // The first ListBox in depth-first order is taken as the info window, and its last
            // item as the latest message.
            ListBox info = allControls(cc.MainPanel).OfType<ListBox>().First();
            return info.Items[info.Items.Count - 1].ToString();
        }

        static MyListView1 centerList(ControllContext cc)
        {
            // Single throws unless the center panel holds exactly one list view.
            return cc.MainPanel.getCenterPanel().Controls.OfType<MyListView1>().Single();
        }

        static void select(MyListView1 lv, string text)
        {
            foreach (ListViewItem lvi in lv.Items)
            {
                // Every row is set, so at most the matching rows stay selected; "" matches no
                // device id or list row, so it clears the selection.
                lvi.Selected = lvi.Text == text;
            }
        }

        static DeviceMO device(ControllContext cc, string id)
        {
            // The table is keyed by device id; the cast of a missing entry gives null.
            return (DeviceMO)cc.AllDevicesDMO_HT[id];
        }

        static void waitUntil(Func<bool> done)
        {
            // Up to 60 seconds. DoEvents lets the Invoke calls of the reading and export threads
            // run here, since those threads wait for them. The final Assert checks once more, so a
            // result that arrives right at the end still passes.
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done());
        }

        /// <summary>
        /// Logs a fresh user in with a plain list file (new ids each time: the context keeps the
        /// ids and addresses it has seen) and shows the main window on the address filter.
        /// </summary>
        ControllContext loadList()
        {
            // Each call starts or reuses the program through TestApp.Start, and the counter moves
            // on, so the ids and addresses below differ from those of any earlier load.
            ControllContext cc = TestApp.Start();
            loads++;
            ids = new[] { "C" + loads + "d1", "C" + loads + "d2", "C" + loads + "d3" };
            string device = "<device id=\"{0}\" addressRF=\"{1}\" measureType=\"WM\" note=\"\" readPlace=\"koupelna\"/>";
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><measureList>");
            sb.Append("<address town=\"Brno\" street=\"Lipová\" houseNumber=\"12\" flat=\"1\" floor=\"0\" firstName=\"Jan\" lastName=\"Novák\">");
            // Flat 1 gets the first two devices and flat 2 the third, with addresses 880000 +
            // loads × 10 + 1 to 3.
            sb.AppendFormat(device, ids[0], 880000 + loads * 10 + 1).AppendFormat(device, ids[1], 880000 + loads * 10 + 2);
            sb.Append("</address><address town=\"Brno\" street=\"Lipová\" houseNumber=\"12\" flat=\"2\" floor=\"1\" firstName=\"Eva\" lastName=\"Malá\">");
            sb.AppendFormat(device, ids[2], 880000 + loads * 10 + 3).Append("</address></measureList>");

            // A new folder per load, so list files of different tests never meet.
            string dir = Path.Combine(Path.GetTempPath(), "app2_controls_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The user name mixes the load count with six random hex digits, so a login never
            // finds an earlier user's saved state.
            string user = "ctl" + loads + Guid.NewGuid().ToString("N").Substring(0, 6);
            string listFile = Path.Combine(dir, user + "_ML.xml");
            File.WriteAllText(listFile, sb.ToString());

            // The login name is the list file's name without ".xml"; a null document means the
            // login was refused.
            XmlDocument doc = cc.loginPass(user + "_ML", "heslo", listFile);
            Assert.NotNull(doc);
            cc.launchMainPanel(doc);
            return cc;
        }

        /// <summary>Down from the filter to the devices of one flat, one selected row a level.</summary>
        static MyListView1 openFlat(ControllContext cc, string flat)
        {
            // Each press goes one level down from the selected row: filter, street, house number,
            // flat, and then the devices of that flat.
            MyImageButton down = button(cc, "goDown");
            down.PerformClick();
            select(centerList(cc), "Lipová");
            down.PerformClick();
            select(centerList(cc), "12");
            down.PerformClick();
            select(centerList(cc), flat);
            down.PerformClick();
            Assert.Equal(StateScreen.MeasureDevices, AppContext.InstanceAC.StateCurrent);
            return centerList(cc);
        }

        [Fact]
        public void ToolbarIsDisabledUntilAListIsLoadedAndSwapsItsPairs()
        {
            // MainPanel is still null only before the first test in the run has started the
            // program.
            bool started = ControllContext.InstanceCC.MainPanel != null;
            ControllContext cc = TestApp.Start();
            // Sorted, so the comparison does not depend on the order of the buttons in the
            // toolbar.
            string[] shown = { "export", "goDown", "goUp", "notFilled", "record" };
            Func<string[]> names = () => allControls(cc.MainPanel).OfType<MyImageButton>().Select(b => b.Name).OrderBy(n => n).ToArray();
            Assert.Equal(shown, names());
            Assert.All(allControls(cc.MainPanel).OfType<MyImageButton>(), b => Assert.NotNull(b.Image));
            if (!started)
            {
                // Only the first test to start the program sees it before any list was loaded.
                Assert.All(allControls(cc.MainPanel).OfType<MyImageButton>(), b => Assert.False(b.Enabled));
            }

            // Loading a list enables the whole toolbar, and the same five buttons are present.
            loadList();
            Assert.Equal(shown, names());
            Assert.All(allControls(cc.MainPanel).OfType<MyImageButton>(), b => Assert.True(b.Enabled));

            // "not filled" swaps in "filled", and back.
            button(cc, "notFilled").PerformClick();
            Assert.Equal(new[] { "export", "filled", "goDown", "goUp", "record" }, names());
            button(cc, "filled").PerformClick();
            Assert.Equal(shown, names());

            // While a reading runs only "stop" is there to press, in record's place.
            cc.MainPanel.disableButtons();
            // Only the one enabled button is checked here; the disabled ones may still be in the
            // tree.
            Assert.Equal(new[] { "recordStop" }, allControls(cc.MainPanel).OfType<MyImageButton>().Where(b => b.Enabled).Select(b => b.Name));
            Assert.Equal(new System.Drawing.Point(141, 5), button(cc, "recordStop").Location);
            cc.MainPanel.enableButtons();
            Assert.Equal(shown, names());
        }

        [Fact]
        public void ListRowsAreColouredAndCheckedOrSelectedRowsAreTaken()
        {
            ControllContext cc = loadList();
            button(cc, "goDown").PerformClick();
            // Nothing in the new list has been read, so the street row has the colour for no
            // readings.
            Assert.Equal(AppContext.COLOR_MEASURE_EMPTY, centerList(cc).Items.Cast<ListViewItem>().Single(i => i.Text == "Lipová").BackColor);
            select(centerList(cc), "Lipová");
            button(cc, "goDown").PerformClick();
            select(centerList(cc), "12");
            button(cc, "goDown").PerformClick();

            // Flats: a checked row with nothing selected opens that flat.
            MyListView1 flats = centerList(cc);
            Assert.True(flats.CheckBoxes);
            // Row "2" is checked while nothing is selected, so going down opens that flat and
            // shows only its one device.
            flats.Items.Cast<ListViewItem>().Single(i => i.Text == "2").Checked = true;
            button(cc, "goDown").PerformClick();
            MyListView1 devices = centerList(cc);
            Assert.Equal(new[] { ids[2] }, devices.Items.Cast<ListViewItem>().Select(i => i.Text));

            // The test goes on using the list views it took earlier, so it relies on the program
            // refilling those same views when a level is shown again.
            button(cc, "goUp").PerformClick();
            flats.Items.Cast<ListViewItem>().Single(i => i.Text == "2").Checked = false;
            select(flats, "1");
            button(cc, "goDown").PerformClick();
            Assert.Equal(new[] { ids[0], ids[1] }, devices.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(s => s));
            // None of the flat's devices has been read, so every row has the empty colour.
            Assert.All(devices.Items.Cast<ListViewItem>(), i => Assert.Equal(AppContext.COLOR_MEASURE_EMPTY, i.BackColor));

            // A selected row is taken before the checked ones.
            devices.Items.Cast<ListViewItem>().Single(i => i.Text == ids[1]).Checked = true;
            select(devices, ids[0]);
            click(cc, "Manuální odečet");
            Assert.Equal(ids[0], AppContext.InstanceAC.DeviceNumber);
            // Cancel closes the manual form, so the next menu click starts from the device list
            // again.
            find<Button>(cc.MainPanel.getCenterPanel(), AppContext.STR_CANCEL).PerformClick();

            // With nothing selected the checked device is the one.
            select(devices, "");
            click(cc, "Manuální odečet");
            Assert.Equal(ids[1], AppContext.InstanceAC.DeviceNumber);
            find<Button>(cc.MainPanel.getCenterPanel(), AppContext.STR_CANCEL).PerformClick();

            // The reading takes the checked device only.
            File.WriteAllText(Path.Combine(TestApp.MetersDir, device(cc, ids[1]).AddressRF + ".txt"),
                "/RED4WM010.v20_001\r\nC.1(" + ids[1] + ")\r\n1.8.0(00012.345*m3)\r\n");
            // Only the checked device is read; the selection was cleared above.
            button(cc, "record").PerformClick();
            Assert.Equal(new[] { ids[1] }, centerList(cc).Items.Cast<ListViewItem>().Select(i => i.Text));
            // The reading runs on its own thread, so the test waits for it to end before checking
            // the device that was not read.
            waitUntil(() => !cc.MeasureInProgress);
            Assert.Equal(MeasureStatus.NotMeasured, device(cc, ids[0]).MeasureStatus);
        }

        [Fact]
        public void ManualReadingStoresTheKeyedDigitsOrLeavesTheDeviceAsItWas()
        {
            ControllContext cc = loadList();
            MyListView1 devices = openFlat(cc, "1");
            Panel center = cc.MainPanel.getCenterPanel();

            // Cancelled: nothing changes.
            select(devices, ids[1]);
            click(cc, "Manuální odečet");
            // A digit is keyed before cancelling, to show that keyed digits are dropped with the
            // form.
            find<Button>(allControls(center).OfType<NumButtons>().Single(), "7").PerformClick();
            find<Button>(center, AppContext.STR_CANCEL).PerformClick();
            Assert.Empty(allControls(center).OfType<NumInput>());
            Assert.Equal(MeasureStatus.NotMeasured, device(cc, ids[1]).MeasureStatus);
            Assert.Empty(device(cc, ids[1]).MeasureValues);

            // Saved: one digit field per code of the chosen type, filled by the digit keys.
            select(devices, ids[0]);
            click(cc, "Manuální odečet");
            // The type combo is the one offering VIP4RTN010; choosing that type makes one digit
            // field, 6.8.5.
            ComboBox typeCB = allControls(center).OfType<ComboBox>().Single(c => c.Items.Contains("VIP4RTN010"));
            typeCB.SelectedItem = "VIP4RTN010";
            Assert.Equal(new[] { "6.8.5" }, allControls(center).OfType<NumInput>().Select(n => n.Name));
            NumButtons keys = allControls(center).OfType<NumButtons>().Single();
            // The keys give 0, 04, 042, 0429, then "<-" removes the 9 and 5 makes 0425; the stored
            // value is "425".
            foreach (string key in new[] { "0", "4", "2", "9", "<-", "5" })
            {
                find<Button>(keys, key).PerformClick();
            }
            find<Button>(center, AppContext.SAVE_BT).PerformClick();

            DeviceMO saved = device(cc, ids[0]);
            Assert.Equal(MeasureStatus.Manual, saved.MeasureStatus);
            Assert.Equal("VIP4RTN010", saved.DeviceType);
            Assert.Equal("425", saved.MeasureValues["6.8.5"]);

            // The device list shows it as entered by hand, and its main values show the value.
            select(centerList(cc), "1");
            button(cc, "goDown").PerformClick();
            ListViewItem row = centerList(cc).Items.Cast<ListViewItem>().Single(i => i.Text == ids[0]);
            // The third column holds the reading state, here the text for a value entered by hand.
            Assert.Equal("Ručně", row.SubItems[2].Text);
            select(centerList(cc), ids[0]);
            // Going down from a device lists its values as "code(description)" with the value in
            // the second column.
            button(cc, "goDown").PerformClick();
            Assert.Contains(centerList(cc).Items.Cast<ListViewItem>(), i => i.Text == "6.8.5(Aktuální náměr)" && i.SubItems[1].Text == "425");

            // A read device is refused.
            button(cc, "goUp").PerformClick();
            // The status is set directly so that the device counts as read without a reading.
            device(cc, ids[1]).MeasureStatus = MeasureStatus.Ok;
            select(centerList(cc), ids[1]);
            click(cc, "Manuální odečet");
            Assert.Equal("Není možné ručně odečíst odečtené čí vyexportované zařízení", lastInfo(cc));
        }

        [Fact]
        public void ManualRfAddressRefusesAnAddressInUseAndReaddressesToAFreeOne()
        {
            ControllContext cc = loadList();
            MyListView1 devices = openFlat(cc, "1");
            select(devices, ids[0]);
            click(cc, "Ruční zadání RF adresy");
            SingleInputPanel panel = cc.MainPanel.getCenterPanel().Controls.OfType<SingleInputPanel>().Single();
            TextBox addrTB = allControls(panel).OfType<TextBox>().Single();
            // The address box takes at most nine characters.
            Assert.Equal(9, addrTB.MaxLength);

            // The address of the other device in flat 1 is refused: the panel stays and no new
            // address is recorded.
            string taken = device(cc, ids[1]).AddressRF;
            addrTB.Text = taken;
            find<Button>(panel, AppContext.SAVE_BT).PerformClick();
            Assert.Equal("adresa je jiz obsazena", lastInfo(cc));
            Assert.Contains(panel, cc.MainPanel.getCenterPanel().Controls.OfType<Control>());
            Assert.Null(device(cc, ids[0]).NewAddrRF);

            // A free address: the device gets it and its reading starts at once.
            string free = (990000 + loads).ToString();
            // The meter at the new address gets a readout first, because saving the new address
            // starts a reading of it.
            File.WriteAllText(Path.Combine(TestApp.MetersDir, free + ".txt"),
                "/RED4WM010.v20_001\r\nC.1(" + ids[0] + ")\r\n1.8.0(00012.345*m3)\r\n");
            addrTB.Text = free;
            find<Button>(panel, AppContext.SAVE_BT).PerformClick();
            Assert.DoesNotContain(panel, cc.MainPanel.getCenterPanel().Controls.OfType<Control>());
            Assert.Equal(free, device(cc, ids[0]).NewAddrRF);
            // The address table now leads from the new address to the same device object.
            Assert.Same(device(cc, ids[0]), cc.AllDevicesAddr_HT[free]);
            Assert.Equal(new[] { ids[0] }, centerList(cc).Items.Cast<ListViewItem>().Select(i => i.Text));
            // Waiting here keeps the reading from running into the next test.
            waitUntil(() => !cc.MeasureInProgress);
        }

        [Fact]
        public void ErrorSettingsAreShownKeptAndRecheckTheReadDevices()
        {
            ControllContext cc = loadList();
            // The device is made to look read, with a back flow of 0.5 m3 in its 1.8.2 value, so
            // that saving the settings checks it again.
            DeviceMO read = device(cc, ids[0]);
            read.DeviceType = "RED4WM010";
            read.MeasureValues["1.8.2"] = "00000.500*m3";
            read.MeasureStatus = MeasureStatus.Ok;
            // The settings object is shared through AppContext; its clear-max flag is restored in
            // finally for the tests that follow.
            AppContext.SettingsData backFlow = AppContext.InstanceAC.SettingBackFlow;
            bool clrmx = backFlow.Clrmx;

            SettngsWindow window = new SettngsWindow();
            window.Show();
            try
            {
                window.updateMaxReset();
                TextBox backFlowTB = (TextBox)window.Controls.Find("backFlow", true).Single();
                // The first check box in the window is taken as the clear-max switch.
                CheckBox clrmxCB = allControls(window).OfType<CheckBox>().First();
                Assert.Equal(backFlow.ActualVal.ToString(CultureInfo.InvariantCulture), backFlowTB.Text);
                Assert.Equal(clrmx, clrmxCB.Checked);

                // 0.5 m3 back flow is over a 200 l threshold; clear-max off bars "Nulování maxim".
                backFlowTB.Text = "300";
                ((Button)window.Controls.Find("down_backFlow", true).Single()).PerformClick();
                Assert.Equal("200", backFlowTB.Text);
                clrmxCB.Checked = false;
                find<Button>(window, "Uložit").PerformClick();
                Assert.Equal(200f, AppContext.InstanceAC.SettingBackFlow.ActualVal);
                Assert.Equal(MeasureStatus.ErrUserManipValueOK, read.MeasureStatus);
                Assert.False(AppContext.InstanceAC.AllowMaxResetCMD);

                // Kept for the next start: a fresh read of the configuration files.
                string cfg = "measureAppCfg.xml";
                // New AppProperties read from the two configuration files show that the values
                // were written out, not only kept in memory.
                AppProperties next = new AppProperties(new FileInfo(Path.Combine(FileUtilsContext.CurrentWorkingFolder, cfg)),
                    new FileInfo(Path.Combine(FileUtilsContext.AppWorkingDir, cfg)));
                Assert.Equal("200", next.getProperty("backFlow_actual"));
                // The switched-off clear-max flag is stored as "0".
                Assert.Equal("0", next.getProperty("clrmx_cmd_actual"));

                // Back to the default, and the device is no longer flagged.
                ((Button)window.Controls.Find("default_backFlow", true).Single()).PerformClick();
                clrmxCB.Checked = true;
                find<Button>(window, "Uložit").PerformClick();
                Assert.Equal(backFlow.DefVal, AppContext.InstanceAC.SettingBackFlow.ActualVal);
                Assert.Equal(MeasureStatus.Ok, read.MeasureStatus);
                Assert.True(AppContext.InstanceAC.AllowMaxResetCMD);
            }
            finally
            {
                AppContext.InstanceAC.SettingBackFlow.Clrmx = clrmx;
                window.Dispose();
            }
        }

        [Fact]
        public void SettingOutsideItsRangeFallsBackToTheDefault()
        {
            TestApp.Start();
            SettngsWindow window = new SettngsWindow();
            window.Show();
            try
            {
                AppContext.SettingsData wm = AppContext.InstanceAC.SettingWmRemoved;
                TextBox wmTB = (TextBox)window.Controls.Find("wmRemoved", true).Single();
                // One step above the maximum is out of range, so saving puts the default both in
                // the setting and in the box.
                wmTB.Text = (wm.Max + wm.Step).ToString(CultureInfo.InvariantCulture);
                find<Button>(window, "Uložit").PerformClick();
                Assert.Equal(wm.DefVal, AppContext.InstanceAC.SettingWmRemoved.ActualVal);
                Assert.Equal(wm.DefVal.ToString(CultureInfo.InvariantCulture), wmTB.Text);
            }
            finally
            {
                window.Dispose();
            }
        }

        [Fact]
        public void ExportTypesForTheIconAreStoredAndTheExportButtonRunsThem()
        {
            ControllContext cc = loadList();
            List<AppContext.ExportSettingItem> items = AppContext.InstanceAC.ExportIconSettingsList;
            // The window is built from the shared item list, so the check boxes it shows belong to
            // those items.
            SetExportTypePanel panel = new SetExportTypePanel(items);
            // The check boxes belong to the items and outlive the window, which the program only
            // hides (ShowDialog); closing this shown one must not dispose them.
            panel.FormClosing += delegate { foreach (var item in items) { panel.Controls.Remove(item.getCheckBox()); } };
            panel.Show();
            try
            {
                CheckBox[] boxes = panel.Controls.OfType<CheckBox>().ToArray();
                Assert.Equal(6, boxes.Length);
                Assert.Equal(items.Select(i => i.Message), boxes.Select(b => b.Text));
                for (int i = 0; i < boxes.Length; i++)
                {
                    // Boxes 0 and 3 are checked; the stored property has one digit per item in
                    // list order, "100100".
                    boxes[i].Checked = i == 0 || i == 3;
                }
                find<Button>(panel, "Zavřít a Uložit").PerformClick();
                Assert.Equal("100100", cc.Properties.getProperty("exportsForIcon"));

                // Cleared first, so the wait below ends only on the report of this export.
                AppContext.InstanceAC.LastExportReport = null;
                button(cc, "export").PerformClick();
                waitUntil(() => AppContext.InstanceAC.LastExportReport != null);
                // The first line of the report is skipped; each later line begins with a job's
                // message before ':', so the jobs come out in the order they ran.
                string[] jobs = AppContext.InstanceAC.LastExportReport.Split(new[] { "\r\n" }, StringSplitOptions.None).Skip(1)
                    .Select(l => l.Substring(0, l.IndexOf(':'))).ToArray();
                Assert.Equal(new[] { items[0].Message, items[3].Message }, jobs);
            }
            finally
            {
                // Only item 2 is left checked and written back, so later tests start from one
                // fixed choice and not from this test's one.
                for (int i = 0; i < items.Count; i++)
                {
                    items[i].getCheckBox().Checked = i == 2;
                }
                cc.Properties.setProperty("exportsForIcon", AppContext.InstanceAC.ExportIconSettingsList.ToString());
                panel.Dispose();
            }
        }

        [Fact]
        public void ProgressPanelShowsEveryJobOfALaterRunWithMoreJobs()
        {
            MainPanel mp = TestApp.Start().MainPanel;
            // One panel is used for two runs, and the second run has one more job than the first.
            DisplayStateMyI panel = mp.createProgressDisplayPanel_old();
            try
            {
                StateHolderMy first = new StateHolderMy(2, 0);
                mp.setProgressDisplayPanel_old(first);
                first.startJob(1, "první");
                panel.updateMy(first);

                StateHolderMy second = new StateHolderMy(3, 0);
                mp.setProgressDisplayPanel_old(second);
                for (int i = 0; i < 3; i++)
                {
                    second.startJob(i, "druhý" + i);
                }
                panel.updateMy(second);

                // The panel's private labelA array holds one row of labels per job; its first
                // label shows the job's message.
                Label[][] rows = (Label[][])panel.GetType().GetField("labelA", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
                // All three jobs of the second run have rows, so the panel grew beyond the first
                // run's two rows.
                Assert.Equal(new[] { "druhý0", "druhý1", "druhý2" }, rows.Select(r => r[0].Text));
            }
            finally
            {
                mp.removeProgressDisplayPanel();
            }
        }

        [Fact]
        public void CheckedItemsAreTheIndexesOfTheCheckedRows()
        {
            TestApp.Start();
            MyListView1 lv = new MyListView1("a", "b", 1, true);
            for (int i = 0; i < 4; i++)
            {
                lv.AddData("r" + i, null);
            }
            lv.Items[1].Checked = true;
            lv.Items[3].Checked = true;
            // The indexes come back as boxed ints; Cast lets them be compared with an object
            // array.
            Assert.Equal(new object[] { 1, 3 }, lv.CheckedItemsMy.Cast<object>());
            lv.Items[1].Checked = false;
            // Unchecking a row removes its index at once.
            Assert.Equal(new object[] { 3 }, lv.CheckedItemsMy.Cast<object>());
        }

        [Fact]
        public void NumInputValueIsTheNumberOfItsDigitsAndDeleteAllClearsIt()
        {
            ControllContext cc = TestApp.Start();
            NumInput input = new NumInput(4, 25, 60, 0, cc.MainPanel);
            foreach (char c in "00705")
            {
                input.addDigit(c);
            }
            // Five digits are keyed but the value is 70, the number formed by the first four,
            // 0070; the fifth digit is not counted.
            Assert.Equal("70", input.getValue().ToString());
            input.deleteAll();
            Assert.Equal("0", input.getValue().ToString());
        }
    }
}

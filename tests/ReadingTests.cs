/*
 * Runs whole reading runs through ControllContext. Each test loads a one-house list with
 * launchMainPanel and walks down to its flats. It then writes a meter answer file per RF address,
 * presses record and pumps the UI thread until the toolbar comes back. A static counter gives each
 * load its own street, device ids, RF addresses and user name, so devices of earlier tests never
 * collide. The constructor and Dispose set and restore the shared settings in
 * AppContext.InstanceAC. Smaller tests call GetMeasure, Utils and CheckErrs directly for parsing,
 * number helpers and manipulation checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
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
using app2.utils;
using Redas.All.ClassLibrary.Comunication;
using Xunit;
using AppContext = app2.contextContr.AppContext;

namespace app2.Tests
{
    /// <summary>
    /// Readings over the RF adapter stand-in: meter files in TestApp.MetersDir answer, a device
    /// without a file does not. A list is loaded as the login does, the user's steps go through
    /// ControllContext, and the UI thread is pumped until the reading thread is done.
    /// RepeatMeasure is 0, so a device that does not answer leads to no repeat question.
    /// </summary>
    public class ReadingTests : IDisposable
    {
        /// <summary>
        /// This is the type line every written answer starts with; the device later keeps only the
        /// part before the dot.
        /// </summary>
        const string WM = "RED4WM010.v20_001";
        /// <summary>
        /// xUnit makes a new instance per test, so the counter is static to span the whole run. For
        /// example, the third load gives street "Čtecí3", ids "R3d0" and onward and addresses from
        /// 4100300.
        /// </summary>
        static int loads;

        readonly ControllContext cc;
        /// <summary>
        /// These are the values found before the test, put back in Dispose.
        /// </summary>
        readonly int repeatMeasure;
        readonly string commPort;

        public ReadingTests()
        {
            cc = TestApp.Start();
            repeatMeasure = AppContext.InstanceAC.RepeatMeasure;
            commPort = AppContext.InstanceAC.CommPort;
            AppContext.InstanceAC.RepeatMeasure = 0;
            // With the port check on, the adapter on CommPort is checked before a reading starts.
            AppContext.InstanceAC.CheckComPorts = true;
        }

        public void Dispose()
        {
            AppContext.InstanceAC.RepeatMeasure = repeatMeasure;
            // CheckComPorts is set back to true, the same as the constructor sets it, not to the
            // value it had before.
            AppContext.InstanceAC.CheckComPorts = true;
            AppContext.InstanceAC.CommPort = commPort;
            // Quick reading is switched off and the two thresholds that tests change go back to
            // their defaults.
            shortCmdMI().Checked = false;
            AppContext.InstanceAC.SettingBackFlow.ActualVal = AppContext.InstanceAC.SettingBackFlow.DefVal;
            AppContext.InstanceAC.SettingConsumpDiff.ActualVal = AppContext.InstanceAC.SettingConsumpDiff.DefVal;
        }

        /// <summary>A device of the list: its RF address and id are unique over the run.</summary>
        class Dev
        {
            /// <summary>
            /// Type is the measureType written into the list and defaults to "WM".
            /// </summary>
            public string Id, Addr, Flat, Type = "WM";
            /// <summary>
            /// The device is looked up by id in the context each time, so it always reflects the
            /// latest loaded list.
            /// </summary>
            public DeviceMO Mo { get { return (DeviceMO)ControllContext.InstanceCC.AllDevicesDMO_HT[Id]; } }
        }

        /// <summary>
        /// Loads a list of one house (street "Čtecí&lt;n&gt;", house 1) with the devices of the given
        /// flats, as the login does, and moves down to the house's flats.
        /// </summary>
        Dev[] login(params string[] flats)
        {
            // The counter is raised first, so every value of this load uses the new number.
            loads++;
            // For example, the second load with flats "1", "1", "2" gives ids R2d0, R2d1, R2d2 and
            // addresses 4100200 to 4100202.
            Dev[] devs = flats.Select((f, i) => new Dev { Id = "R" + loads + "d" + i, Addr = (4100000 + loads * 100 + i).ToString(), Flat = f }).ToArray();
            StringBuilder sb = new StringBuilder("<measureList>");
            // One address element per distinct flat, in first-seen order, holding all devices of
            // that flat; the flat number is added to the last name so the households differ.
            foreach (string flat in flats.Distinct())
            {
                sb.AppendFormat("<address town=\"Náchod\" street=\"Čtecí{0}\" houseNumber=\"1\" flat=\"{1}\" floor=\"1\" firstName=\"Jan\" lastName=\"Novák{1}\">", loads, flat);
                foreach (Dev d in devs.Where(d => d.Flat == flat))
                {
                    sb.AppendFormat("<device id=\"{0}\" addressRF=\"{1}\" measureType=\"{2}\"/>", d.Id, d.Addr, d.Type);
                }
                sb.Append("</address>");
            }
            sb.Append("</measureList>");
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sb.ToString());

            // Only the file's name is used; the list is handed over as a parsed document and
            // nothing is written to this path.
            string dir = Path.Combine(Path.GetTempPath(), "app2_reading_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            cc.MeasureListFI = new FileInfo(Path.Combine(dir, "cteni" + loads + "_ML.xml"));
            // A random suffix keeps each load's user name unique.
            AppContext.InstanceAC.LOGIN_USERNAME = "cteni" + loads + "x" + Guid.NewGuid().ToString("N").Substring(0, 6);
            AppContext.InstanceAC.LOGIN_PASSWORD = "heslo";
            // The selection left by the previous test is cleared so the walk starts clean.
            AppContext.InstanceAC.setSelectedObjectNull();
            cc.launchMainPanel(doc);

            // From the filter screen, goDown shows the streets; the street and then house 1 are
            // chosen, ending on the house's flats.
            press("goDown");
            down("Čtecí" + loads);
            down("1");
            return devs;
        }

        static void meter(Dev d, params string[] lines)
        {
            // This writes the default answer of a list device under its own RF address and id.
            meter(d.Addr, WM, d.Id, lines);
        }

        /// <summary>Writes the readout the meter at addr sends.</summary>
        static void meter(string addr, string type, string id, params string[] lines)
        {
            // The file name is the decimal RF address plus ".txt". The answer holds the type line,
            // the id, F.F 00, 1.8.0, the extra lines and a closing "!".
            File.WriteAllText(Path.Combine(TestApp.MetersDir, addr + ".txt"),
                "/" + type + "\r\nC.1(" + id + ")\r\nF.F(00)\r\n1.8.0(00012.345*m3)\r\n" + string.Join("\r\n", lines) + "\r\n!\r\n");
        }

        static string clock(DateTime t)
        {
            // C.44 carries the meter date as dd-MM-yy and C.43 the time as HH:mm:ss.
            return "C.44(" + t.ToString("dd-MM-yy") + ")\r\nC.43(" + t.ToString("HH:mm:ss") + ")";
        }

        static IEnumerable<Control> all(Control parent)
        {
            // Yields every control below parent depth-first, each parent before its children.
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control inner in all(c))
                {
                    yield return inner;
                }
            }
        }

        MyImageButton button(string name)
        {
            // This is the first control with that name anywhere under the main panel; if there is
            // none, indexing the empty array throws.
            return (MyImageButton)cc.MainPanel.Controls.Find(name, true)[0];
        }

        /// <summary>The toolbar is back: "record" is in place and enabled.</summary>
        bool recordReady()
        {
            Control[] found = cc.MainPanel.Controls.Find("record", true);
            // All three conditions must hold before the run counts as done: record exists, it is
            // enabled, and no measurement is in progress.
            return found.Length > 0 && found[0].Enabled && !cc.MeasureInProgress;
        }

        void press(string name)
        {
            // processButtonEvent is called directly, with the button as the sender.
            cc.processButtonEvent(button(name), EventArgs.Empty);
        }

        ListView shown()
        {
            // The last ListView in the centre panel is taken as the list on screen.
            return cc.MainPanel.getCenterPanel().Controls.OfType<ListView>().Last();
        }

        /// <summary>Selects the rows of the shown list whose first column is one of texts.</summary>
        void select(params string[] texts)
        {
            foreach (ListViewItem lvi in shown().Items)
            {
                // Called with no texts, it clears every selection; record then acts on the whole
                // level, as the adapter test relies on.
                lvi.Selected = texts.Contains(lvi.Text);
            }
        }

        void down(string text)
        {
            select(text);
            press("goDown");
        }

        /// <summary>The status column of the reading list, by device id.</summary>
        Dictionary<string, string> rows()
        {
            // Maps device id to the third column, which holds the status text; a repeated id would
            // throw in ToDictionary.
            return shown().Items.Cast<ListViewItem>().ToDictionary(l => l.Text, l => l.SubItems[2].Text);
        }

        string[] info()
        {
            // Collects every line of every list box under the main panel, in control order and
            // then item order.
            return all(cc.MainPanel).OfType<ListBox>().SelectMany(l => l.Items.Cast<object>()).Select(o => o.ToString()).ToArray();
        }

        string[][] mainValues()
        {
            // Each entry is the row text without surrounding spaces, with the second column or ""
            // when the row has none.
            return cc.getMainValLV().Items.Cast<ListViewItem>().Select(l => new[] { l.Text.Trim(), l.SubItems.Count > 1 ? l.SubItems[1].Text : "" }).ToArray();
        }

        MenuItem shortCmdMI()
        {
            // First throws if no menu item has this text.
            return menuItems(cc.MainPanel.Menu.MenuItems).First(m => m.Text == "Použít rychloodečet");
        }

        static IEnumerable<MenuItem> menuItems(Menu.MenuItemCollection items)
        {
            foreach (MenuItem mi in items)
            {
                yield return mi;
                foreach (MenuItem inner in menuItems(mi.MenuItems))
                {
                    yield return inner;
                }
            }
        }

        /// <summary>
        /// Pumps the UI thread until the reading thread has given the toolbar back.
        /// </summary>
        void waitDone()
        {
            // Waits at most 30 seconds, pumping messages so the reading thread's calls onto the UI
            // thread can run.
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!recordReady() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            // An extra pause and pump lets the last updates land after the toolbar returns. The
            // assert then fails the test if the wait timed out.
            Thread.Sleep(50);
            Application.DoEvents();
            Assert.True(recordReady());
        }

        void record()
        {
            press("record");
            waitDone();
        }

        [Fact]
        public void RecordOnAHouseReadsEachDeviceStoresItAndUpdatesEveryLevel()
        {
            Dev[] d = login("1", "1", "2", "2");
            // d[0] and d[1] answer with an extra line each, while d[2] has no file and does not
            // answer at all.
            meter(d[0], "1.8.2(0.000*m3)");
            meter(d[1], "C.47(3.6*V)");
            // An answer without the identification line: the connection was not completed.
            File.WriteAllText(Path.Combine(TestApp.MetersDir, d[3].Addr + ".txt"), "C.1(" + d[3].Id + ")\r\n");

            // With nothing selected on the flat level, record reads every device of the house.
            record();

            Dictionary<string, string> r = rows();
            Assert.Equal("Ano", r[d[0].Id]);
            Assert.Equal("Ano", r[d[1].Id]);
            // The device that did not answer and the one with an incomplete answer get different
            // status texts.
            Assert.Equal("Spoj. nenavázáno(1/0)", r[d[2].Id]);
            Assert.Equal("Spoj. nedokončeno(1/1)", r[d[3].Id]);
            // The second column holds the street, the house number, the flat and the household's
            // name.
            Assert.Equal("Čtecí" + loads + " 1, 2, Jan Novák2", shown().Items.Cast<ListViewItem>().First(l => l.Text == d[2].Id).SubItems[1].Text);
            Assert.Equal("00012.345*m3", d[0].Mo.MeasureValues["1.8.0"]);
            // The stored type is the part of the type line before the dot.
            Assert.Equal("RED4WM010", d[0].Mo.DeviceType);
            Assert.False(string.IsNullOrEmpty(d[0].Mo.FileName));
            Assert.Contains(AppContext.BOTTON_INFO_REC_STOP, info());

            // Back on the house's flats: counts and colours.
            press("goUp");
            ListViewItem[] flats = shown().Items.Cast<ListViewItem>().OrderBy(l => l.Text).ToArray();
            // Flat 1 has both devices read, "2 / 2", and the done colour. Flat 2 has neither read,
            // "0 / 2", and the empty colour.
            Assert.Equal("2 / 2", flats[0].SubItems[3].Text);
            Assert.Equal(AppContext.COLOR_MEASURE_DONE, flats[0].BackColor);
            Assert.Equal("0 / 2", flats[1].SubItems[3].Text);
            Assert.Equal(AppContext.COLOR_MEASURE_EMPTY, flats[1].BackColor);

            // "Uložení stavu" keeps the readings.
            Assert.True(cc.saveMeasures());
            string saved = FileUtils.getFile(AppContext.InstanceAC.SaveStateFI);
            Assert.Contains("id=\"" + d[0].Id + "\"", saved);
            // The saved file's name carries the count of read devices, 2.
            Assert.Equal(2, Utils.getDevCount(AppContext.InstanceAC.SaveStateFI.FullName));
        }

        [Fact]
        public void RecordStopEndsAfterTheCurrentDeviceAndAReadDeviceIsNotReadAgain()
        {
            Dev[] d = login("1", "1", "1");
            foreach (Dev dev in d)
            {
                meter(dev);
            }

            // setMeasureEnd is called at once while the thread runs.
            press("record");
            // What "recordStop" does once the user confirms.
            cc.setMeasureEnd();
            waitDone();

            // The device being read finishes, and the next one is only marked Attempted with no
            // attempt counted.
            Assert.Equal(MeasureStatus.Ok, d[0].Mo.MeasureStatus);
            Assert.Equal(MeasureStatus.Attempted, d[1].Mo.MeasureStatus);
            Assert.Equal(0u, d[1].Mo.AttemptsNumber);
            // After the stop, the record button is back on the toolbar.
            Assert.Contains(button("record"), button("goUp").Parent.Controls.Cast<Control>());

            // The read device, selected again: nothing to read.
            press("goUp");
            down("1");
            select(d[0].Id);
            press("record");
            waitDone();
            // Recording the already read device again adds no attempt and writes that there is
            // nothing to read.
            Assert.Equal(1u, d[0].Mo.AttemptsNumber);
            Assert.Equal("V kontextu nejsou žádná měřidla", info().Last());
        }

        [Fact]
        public void StoredReadingIsCheckedForErrorCodesBatteryManipulationAndClock()
        {
            Dev[] d = login("1", "1", "1", "1");
            File.WriteAllText(Path.Combine(TestApp.MetersDir, d[0].Addr + ".txt"),
                "/" + WM + "\r\nC.1(" + d[0].Id + ")\r\nF.F(04)\r\n1.8.0(00012.345*m3)\r\nC.47(2.4*V)\r\n!\r\n");
            // The threshold is compared as setting/1000: 1000 gives 1.0 m3, which the backflow of
            // 1.500 m3 exceeds.
            AppContext.InstanceAC.SettingBackFlow.ActualVal = 1000;
            meter(d[1], "1.8.2(1.500*m3)");
            AppContext.InstanceAC.SettingTimeWarning.ActualVal = 1200;
            // With the time warning at 1200, a meter clock three days behind is flagged as a large
            // time difference.
            meter(d[2], clock(DateTime.Now.AddDays(-3)));
            // Only answering meters are selected; d[3] stays unread.
            down("1");
            select(d[0].Id, d[1].Id, d[2].Id);

            record();

            Dictionary<string, string> r = rows();
            Assert.Equal("Ano(Err)", r[d[0].Id]);
            Assert.Equal(new[] { "C.47", "F.F" }, d[0].Mo.ErrCodesD.Keys.OrderBy(k => k));
            Assert.Equal("Ano(Ovlivnění)", r[d[1].Id]);
            Assert.Equal("Ano(Err)", r[d[2].Id]);
            Assert.True(d[2].Mo.TimeGreatDifference);
            Assert.Equal(MeasureStatus.NotMeasured, d[3].Mo.MeasureStatus);

            select(d[0].Id);
            press("goDown");
            // The detail of the error device lists an error section with the battery entry.
            Assert.Contains(mainValues(), v => v[0] == "CHYBY");
            Assert.Contains(mainValues(), v => v[0] == "C.47 Nízké napětí baterie");
            press("goUp");
            select(d[2].Id);
            press("goDown");
            Assert.Contains(mainValues(), v => v[0] == "Velký časový rozdíl");
        }

        [Fact]
        public void QuickReadingIsUsedWhenSwitchedOnForEnoughDevices()
        {
            int n = AppContext.COUNT_MIN_FOR_QUICK_MEASURE;
            Dev[] d = login(Enumerable.Repeat("1", n + 1).ToArray());
            foreach (Dev dev in d)
            {
                meter(dev);
            }
            shortCmdMI().Checked = true;
            down("1");
            select(d.Take(n).Select(x => x.Id).ToArray());
            record();
            Assert.Contains("Rychloodečet, počet zařízení: " + n, info());
            Assert.Equal(MeasureStatus.Ok, d[0].Mo.MeasureStatus);

            press("goUp");
            select(d[n].Id);
            record();
            Assert.Contains("Odečet, počet zařízení: 1", info());
            Assert.Equal(MeasureStatus.Ok, d[n].Mo.MeasureStatus);
        }

        [Fact]
        public void GoodReadingSendsTheConfiguredCommandsTheFlagsAndTheClockCallFor()
        {
            Dev[] d = login("1", "1");
            // d[0]'s clock is 30 minutes behind and d[1]'s is current.
            meter(d[0], clock(DateTime.Now.AddMinutes(-30)));
            meter(d[1], clock(DateTime.Now));
            // TimeMaxSet, together with its Tmout and Clrmx flags, decides which commands a good
            // reading sends.
            AppContext.InstanceAC.SettingTimeMaxSet.ActualVal = 10;
            AppContext.InstanceAC.SettingTimeWarning.ActualVal = 1200;
            AppContext.InstanceAC.SettingTimeMaxSet.Tmout = true;
            AppContext.InstanceAC.SettingTimeMaxSet.Clrmx = true;
            // Failed commands kept from before: a command sent now and acknowledged clears its own.
            foreach (Dev dev in d)
            {
                dev.Mo.addToFailCmdD(RedasMeter.eCommand.CMD_SETIM, "");
                dev.Mo.addToFailCmdD(RedasMeter.eCommand.CMD_NULOVANI_MAX_S1, "");
            }

            record();

            // d[0] took the time setting and the maxima clear, so both old failures are cleared.
            Assert.Empty(d[0].Mo.FailCmdD);
            // d[1]'s clock was close enough, so no time command was sent and its old CMD_SETIM
            // failure stays.
            Assert.Equal(new[] { RedasMeter.eCommand.CMD_SETIM }, d[1].Mo.FailCmdD.Keys.ToArray());
            Assert.Equal("Ano", rows()[d[0].Id]);
            // A kept failed command shows d[1] as read with error.
            Assert.Equal("Ano(Err)", rows()[d[1].Id]);
            select(d[1].Id);
            press("goDown");
            Assert.Contains(mainValues(), v => v[0] == "Selhané povely");
            Assert.Contains(mainValues(), v => v[0] == "Nastavení času");
        }

        [Fact]
        public void ServiceCommandGoesToTheReadSelectedDevicesAndAMeterThatDoesNotAnswerKeepsItFailed()
        {
            Dev[] d = login("1", "1", "1");
            meter(d[0]);
            meter(d[1]);
            // The first record reads d[0] and d[1]; d[2] has no file.
            record();
            // d[1] now has no answer file, so it cannot answer the service command.
            File.Delete(Path.Combine(TestApp.MetersDir, d[1].Addr + ".txt"));

            press("goUp");
            down("1");
            select(d[0].Id, d[1].Id, d[2].Id);
            // The devices the code allows (read ones), then what the confirmation's "Yes" runs.
            MethodInfo forService = typeof(ControllContext).GetMethod("setArrayListForService", BindingFlags.NonPublic | BindingFlags.Instance);
            // Only devices that have been read are allowed, so d[2] is left out.
            ArrayList cmdAL2 = (ArrayList)forService.Invoke(cc, new object[] { shown() });
            Assert.Equal(new[] { d[0].Addr, d[1].Addr }, cmdAL2.Cast<string>().OrderBy(a => a));
            cc.MainPanel.disableButtons();
            // measureInProgress is set by reflection so that waitDone waits until the command
            // thread clears it.
            typeof(ControllContext).GetField("measureInProgress", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cc, true);
            AdapterCheck.InstanceAC.initServiceCmd(RedasMeter.eCommand.SetRozsireny_1Bh, cc.MainPanel.getCenterPanel(), cmdAL2);
            cc.setTempValLV(cmdAL2);
            waitDone();

            Assert.Empty(d[0].Mo.FailCmdD);
            Assert.Equal(MeasureStatus.Ok, d[0].Mo.MeasureStatus);
            // d[1] did not answer and gets CMD_SETIM in its failed commands.
            Assert.True(d[1].Mo.FailCmdD.ContainsKey(RedasMeter.eCommand.CMD_SETIM));
            Assert.Equal("Ano(Err)", rows()[d[1].Id]);
            Assert.Contains("Nastavení času dokončeno", info());
        }

        [Fact]
        public void DetectionMakesTheAnsweringPortTheReadingPortAndTimeoutSetReadsWithoutCheck()
        {
            Dev[] d = login("1", "1");
            meter(d[0]);

            // There is no adapter on COM99; detection settles on COM7, where one answers.
            AppContext.InstanceAC.CommPort = "COM99";
            cc.comPortDetect_Click(null, EventArgs.Empty);
            Assert.Equal("COM7", AppContext.InstanceAC.CommPort);
            MenuItem[] ports = menuItems(cc.MainPanel.Menu.MenuItems).First(m => m.Text == "Dostupné COM porty").MenuItems.Cast<MenuItem>().ToArray();
            // The port menu lists the answering port as "COM7 ok", and clicking it sets that port.
            Assert.Contains(ports, m => m.Text == "COM7 ok");
            MenuItem com7 = ports.First(m => m.Text == "COM7 ok");
            AppContext.InstanceAC.CommPort = "COM99";
            com7.PerformClick();
            Assert.Equal("COM7", AppContext.InstanceAC.CommPort);
            // Opening the first menu lists the ports again and keeps the choice.
            typeof(MenuItem).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(cc.MainPanel.Menu.MenuItems[0], new object[] { EventArgs.Empty });
            Assert.True(menuItems(cc.MainPanel.Menu.MenuItems).First(m => m.Text == "COM7").Checked);
            Assert.Equal("COM7", AppContext.InstanceAC.CommPort);

            // No adapter on the chosen port: the check stops the reading.
            AppContext.InstanceAC.CommPort = "COM99";
            // With COM99 chosen again, the port check fails before any device is tried, so no
            // attempt is counted.
            select();
            record();
            Assert.Equal("RF adaptér neodpovídá (port COM99)", info().Last());
            Assert.Equal(0u, d[0].Mo.AttemptsNumber);

            // Without the check: the adapter timeout is set and the reading goes on.
            AppContext.InstanceAC.CommPort = "COM7";
            AppContext.InstanceAC.CheckComPorts = false;
            // "1A" is the adapter timeout in hex, as validateTimeout formats it.
            AppContext.InstanceAC.TimeoutCommAdapter = "1A";
            press("goUp");
            select();
            record();
            Assert.DoesNotContain("Nastavení timeoutu RF adaptéru se nezdařilo", info());
            Assert.Equal("Ano", rows()[d[0].Id]);
            // d[1] has no answer file and is only marked Attempted.
            Assert.Equal(MeasureStatus.Attempted, d[1].Mo.MeasureStatus);
        }

        [Fact]
        public void DeviceGivenANewRFAddressByHandIsReadThereAndShowsTheChange()
        {
            Dev[] d = login("1");
            // The new address uses this load's range with offset 50.
            string newAddr = (4100000 + loads * 100 + 50).ToString();
            down("1");
            select(d[0].Id);

            // No meter answers at the new address yet; recorded again, it is read there.
            Assert.Null(cc.saveManulAddress(newAddr, d[0].Id));
            waitDone();
            // A meter answer file now exists at the new address with the same id.
            meter(newAddr, WM, d[0].Id);
            select(d[0].Id);
            record();

            Assert.Equal(MeasureStatus.Ok, d[0].Mo.MeasureStatus);
            // NewAddrRF holds the new address while DeviceID stays unchanged.
            Assert.Equal(newAddr, d[0].Mo.NewAddrRF);
            Assert.Equal(d[0].Id, d[0].Mo.DeviceID);
            select(d[0].Id);
            press("goDown");
            Assert.Contains(mainValues(), v => v[0] == "Ostatní");
            // The detail view shows the new address under "Ostatní", marked as an RF address
            // change.
            Assert.Contains(mainValues(), v => v[0] == newAddr && v[1] == "Změna RF adresy");

            // A service command goes to the new address too.
            press("goUp");
            select(d[0].Id);
            MethodInfo forService = typeof(ControllContext).GetMethod("setArrayListForService", BindingFlags.NonPublic | BindingFlags.Instance);
            // The service command list holds the new address instead of the list's address.
            Assert.Equal(new[] { newAddr }, ((ArrayList)forService.Invoke(cc, new object[] { shown() })).Cast<string>());
        }

        [Fact]
        public void ReadingWithAnIdNotInTheListIsKeptWithoutId()
        {
            Dev[] d = login("1");
            // The device took the unknown id its meter sent (what the mismatch dialog's OK does).
            d[0].Mo.setNewID("N" + d[0].Id);
            string measures = storageUtils.FileUtilsContext.MeasureDataMeasures;
            // Files are counted before the reading; when the folder is missing yet, the count
            // starts at zero.
            int noId = Directory.Exists(measures) ? Directory.GetFiles(measures, "*_noID_*").Length : 0;

            // Its next reading, as the reading worker hands it over.
            Dictionary<string, string> values = new Dictionary<string, string> { { "C.1", "N" + d[0].Id }, { "F.F", "00" }, { "1.8.0", "00012.345*m3" } };
            // The address is passed as hex, the same form the reading uses elsewhere.
            cc.setPerformedMeasure(values, "RED4WM010", null, Convert.ToUInt32(d[0].Addr).ToString("x"));

            // Exactly one new file with "_noID_" in its name is written for this reading.
            Assert.Equal(noId + 1, Directory.GetFiles(measures, "*_noID_*").Length);
        }

        [Fact]
        public void ReadoutParsingKeepsUnitsAndBracketsInsideAValue()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            // The readout is framed by STX and ETX characters, and the type comes from the line
            // starting with "/".
            string type = GetMeasure.parseReadout("\u0002/RED4WM010.v20_001\r\nC.1(12345678)\r\n1.8.0(00012.345*m3)\r\nC.50(A(1)*x)\r\n!\r\nX.1(9)\u0003", values);

            Assert.Equal("RED4WM010.v20_001", type);
            Assert.Equal("00012.345*m3", values["1.8.0"]);
            // Nested brackets survive: "C.50(A(1)*x)" gives "A(1)*x".
            Assert.Equal("A(1)*x", values["C.50"]);
            // Lines after the closing "!" are ignored.
            Assert.False(values.ContainsKey("X.1"));
            // Without a type line, parsing gives null.
            Assert.Null(GetMeasure.parseReadout("C.1(1)", new Dictionary<string, string>()));
        }

        [Fact]
        public void SecondsFromC38()
        {
            // "0001:02:03" is 1×3600 + 2×60 + 3 = 3723 seconds, and a plain number is taken as
            // seconds. A decimal point throws FormatException.
            Assert.Equal(3723, Utils.getSecondsFrom_C38("0001:02:03"));
            Assert.Equal(45, Utils.getSecondsFrom_C38("45"));
            Assert.Throws<FormatException>(() => Utils.getSecondsFrom_C38("1.5"));
        }

        [Fact]
        public void ValidateTimeout()
        {
            // "00" and "FF" are rejected with null. A single digit is padded, "5" becomes "05",
            // and lowercase is raised to upper case.
            Assert.Null(Utils.validateTimeout("00"));
            Assert.Null(Utils.validateTimeout("FF"));
            Assert.Equal("05", Utils.validateTimeout("5"));
            Assert.Equal("1A", Utils.validateTimeout("1a"));
        }

        [Fact]
        public void DevCountOfANameWithoutCount()
        {
            // A name ending with "_" has no count and gives -1; otherwise the trailing number is
            // the count.
            Assert.Equal(-1, Utils.getDevCount(Path.Combine("x", "measureSave_novak_")));
            Assert.Equal(12, Utils.getDevCount(Path.Combine("x", "measureSave_novak_12")));
        }

        /// <summary>
        /// Runs the manipulation checks of CheckErrs on a device with the given values; true when
        /// they flag it.
        /// </summary>
        bool manipulated(DeviceMO dmo, string type, params string[] codeValues)
        {
            dmo.DeviceType = type;
            // The values are cleared so codes from the previous call do not carry over.
            dmo.MeasureValues.Clear();
            // The arguments come in pairs of code and value.
            for (int i = 0; i < codeValues.Length; i += 2)
            {
                dmo.MeasureValues[codeValues[i]] = codeValues[i + 1];
            }
            // The status is reset to Ok first, so only the manipulation status set by the check
            // counts as flagged.
            dmo.MeasureStatus = MeasureStatus.Ok;
            CheckErrs.InstaceChE.checkAndSetUserManErrs(dmo);
            return dmo.MeasureStatus == MeasureStatus.ErrUserManipValueOK;
        }

        [Fact]
        public void ManipulationChecksFlagOnlyBeyondTheirThresholds()
        {
            Dev[] d = login("1", "1", "1", "1", "1");
            // Each threshold is set here and compared in the checks below.
            AppContext.InstanceAC.SettingConsumpDiff.ActualVal = 500;
            AppContext.InstanceAC.SettingBackFlow.ActualVal = 200;
            AppContext.InstanceAC.SettingWmRemoved.ActualVal = 20;

            // Consumption jump between 1.8.99.x values over setting/1000.
            Assert.False(manipulated(d[0].Mo, "RED4WM010", "1.8.99.1", "10.0*m3", "1.8.99.2", "10.5*m3"));
            Assert.True(manipulated(d[0].Mo, "RED4WM010", "1.8.99.1", "10.0*m3", "1.8.99.2", "10.75*m3"));
            // Backflow 1.8.2 over setting/1000.
            Assert.False(manipulated(d[1].Mo, "RED4WM010", "1.8.2", "0.2*m3"));
            Assert.True(manipulated(d[1].Mo, "RED4WM010", "1.8.2", "0.25*m3"));
            // Sensor removed (C.3.8) longer than the setting in seconds.
            Assert.False(manipulated(d[2].Mo, "RED4WM010", "C.3.8", "00:00:20"));
            Assert.True(manipulated(d[2].Mo, "RED4WM010", "C.3.8", "00:00:21"));
            // Any magnetic-field time (C.3.9).
            Assert.False(manipulated(d[3].Mo, "RED4WM010", "C.3.9", "0000:00:00"));
            Assert.True(manipulated(d[3].Mo, "RED4WM010", "C.3.9", "0000:00:01"));
            // RTN removal bit (8) in F.F.
            Assert.False(manipulated(d[4].Mo, "VIP4RTN010", "F.F", "7"));
            Assert.True(manipulated(d[4].Mo, "VIP4RTN010", "F.F", "8"));
        }

        [Fact]
        public void ServiceCommandsThatDoNotFitTheDeviceTypeCountAsDone()
        {
            Dev[] d = login("1", "1", "1");
            d[0].Mo.DeviceType = "VIP4RTN010";
            d[1].Mo.DeviceType = "RED4WM010";
            d[2].Mo.DeviceType = "RED4RITN050.c10_001";
            // Each command is given its parameter list as the service call passes it.
            ArrayList clrmx = new ArrayList { AppContext.InstanceAC.ParamClrmx };
            ArrayList clrtam = new ArrayList { AppContext.InstanceAC.ParamClrTam };
            // The hex address is the form serviceCmdResult matches devices by.
            string hex(Dev x) => Convert.ToUInt32(x.Addr).ToString("x");

            // Clear maxima on an RTN type, clear removal on a non-RITN type: not kept as failed.
            cc.serviceCmdResult(clrmx, hex(d[0]), RedasMeter.eCommand.CMD_NULOVANI_MAX_S1, false);
            cc.serviceCmdResult(clrtam, hex(d[1]), RedasMeter.eCommand.CMD_CLRTAM, false);
            // Clear removal on a RITN type is kept.
            cc.serviceCmdResult(clrtam, hex(d[2]), RedasMeter.eCommand.CMD_CLRTAM, false);

            Assert.Empty(d[0].Mo.FailCmdD);
            Assert.Empty(d[1].Mo.FailCmdD);
            Assert.True(d[2].Mo.FailCmdD.ContainsKey(RedasMeter.eCommand.CMD_CLRTAM));
        }
    }
}

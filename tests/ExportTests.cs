/*
 * Tests the controller's export paths against a fresh temporary data directory. Each test builds a
 * device list through cc.loadData, puts readings on devices with read, and starts an export by the
 * toolbar icon, a menu item, an item's export delegate or a FileUtils method called directly. It
 * then checks the files found by exports() and the report text. Exports started through the
 * controller report back through MainPanel.Invoke, so runAndWait pumps UI messages until
 * AppContext.LastExportReport is set. Settings live on the AppContext and ControllContext
 * singletons, so tests put back check boxes, HideUnitsInExport and SavedStateL in finally blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using app2.contextContr;
using app2.dataManipulation;
using Redas.All.ClassLibrary.Comunication;
using storageUtils;
using Xunit;
using AppContext = app2.contextContr.AppContext;

namespace app2.Tests
{
    /// <summary>
    /// Exports after a reading: a list is loaded the way the login does it, readings are put on
    /// its devices, then the exports run as the toolbar button and the menu run them.
    /// </summary>
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// Login name, and also the file-name prefix that exports() matches, so only files exported
        /// under this login are found.
        /// </summary>
        const string USER = "exporttest";
        /// <summary>
        /// Static, so it keeps counting across test instances; it goes into every device id and RF
        /// address, e.g. the third load gives device 5 the id X3d05 and addressRF 70305.
        /// </summary>
        static int loads;

        readonly ControllContext cc;
        /// <summary>
        /// A copy of the export setting list, indexed by position: 0 and 1 are the one-file and
        /// several-file new readings, 2 and 3 the same for all readings, 4 the manager data and 5
        /// the e-mail export.
        /// </summary>
        readonly List<AppContext.ExportSettingItem> items;
        readonly string dataDir;

        public ExportTests()
        {
            cc = TestApp.Start();
            items = AppContext.InstanceAC.ExportIconSettingsList.ToList();
            AppContext.InstanceAC.LOGIN_USERNAME = USER;
            AppContext.InstanceAC.LOGIN_PASSWORD = "heslo";
            // The "N" format gives 32 hex digits without hyphens; xUnit builds a new instance per
            // test, so each test gets its own folder.
            dataDir = Path.Combine(Path.GetTempPath(), "app2_export_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataDir);
            // Set before any load or save so the controller's data files go into this folder.
            cc.setCurrentDataDirectory(dataDir);
        }

        public void Dispose()
        {
            // Recursive delete, so files saved into the folder do not block removal.
            Directory.Delete(dataDir, true);
        }

        static string ExportDir
        {
            get { return FileUtilsContext.MeasureDataMeasuresExport_NEW; }
        }

        /// <summary>
        /// Loads a fresh list (new device ids each time: the context keeps the ids it has seen)
        /// with count devices over two households, and returns them in order.
        /// </summary>
        List<DeviceMO> loadList(int count, string emailElement = "")
        {
            loads++;
            // The optional e-mail element goes first inside measureList; the default empty string
            // adds nothing.
            StringBuilder sb = new StringBuilder("<measureList>" + emailElement);
            for (int a = 0; a < 2; a++)
            {
                sb.AppendFormat("<address town=\"Náchod\" street=\"Ulice{0}\" houseNumber=\"{1}\" flat=\"{1}\" floor=\"1\" firstName=\"Jan\" lastName=\"Novák\">", a, a + 1);
                // Devices alternate between the two households: with count 3, household 0 gets d00
                // and d02 and household 1 gets d01.
                for (int i = a; i < count; i += 2)
                {
                    // The {1:00} padding must match the i.ToString("00") lookup below, or the
                    // returned list would not find the device.
                    sb.AppendFormat("<device id=\"X{0}d{1:00}\" addressRF=\"{2}\" measureType=\"WM\"/>", loads, i, 70000 + loads * 100 + i);
                }
                sb.Append("</address>");
            }
            sb.Append("</measureList>");
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sb.ToString());
            // No saved state, so loadData offers no restore.
            AppContext.InstanceAC.SavedStateL = null;
            cc.loadData(doc);
            // Returned by index rather than XML order, so d[i] is always device i whatever
            // household holds it.
            return Enumerable.Range(0, count).Select(i => (DeviceMO)cc.AllDevicesDMO_HT["X" + loads + "d" + i.ToString("00")]).ToList();
        }

        /// <summary>
        /// Sets a reading: C.1 gets the device id, and the value goes under 1.8.0 for RED4WM types
        /// and under 6.8.5 otherwise, e.g. VIP4RTN010 gets 6.8.5.
        /// </summary>
        static void read(DeviceMO d, string type, MeasureStatus status, string value)
        {
            d.DeviceType = type;
            d.MeasureValues["C.1"] = d.DeviceID;
            d.MeasureValues[type.StartsWith("RED4WM") ? "1.8.0" : "6.8.5"] = value;
            d.MeasureStatus = status;
        }

        /// <summary>
        /// Starts an export run and pumps the UI thread until MultiExportThread has handed over
        /// its final report.
        /// </summary>
        static string runAndWait(Action start)
        {
            // Cleared so the loop below waits for this run's report and not one left over from an
            // earlier run.
            AppContext.InstanceAC.LastExportReport = null;
            // MultiExportThread reports through MainPanel.Invoke, which needs the form's handle.
            Assert.NotEqual(IntPtr.Zero, ControllContext.InstanceCC.MainPanel.Handle);
            start();
            // Caps the wait at 60 seconds; on timeout the NotNull assertion fails the test.
            DateTime end = DateTime.Now.AddSeconds(60);
            while (AppContext.InstanceAC.LastExportReport == null && DateTime.Now < end)
            {
                // Runs the queued Invoke calls, one of which sets LastExportReport.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.NotNull(AppContext.InstanceAC.LastExportReport);
            return AppContext.InstanceAC.LastExportReport;
        }

        static string[] exports(string fileTypeName, string extension = ".txt")
        {
            // Sorted by name so positions are stable, e.g. the RED4WM010 per-type file comes
            // before the VIP4RTN010 one.
            return Directory.GetFiles(ExportDir, USER + "_" + fileTypeName + "_*" + extension).OrderBy(f => f).ToArray();
        }

        /// <summary>
        /// Depth first through every child control, collecting the text of every ListBox item; the
        /// export report lines show up here.
        /// </summary>
        static string[] infoLines(Control parent)
        {
            List<string> lines = new List<string>();
            foreach (Control c in parent.Controls)
            {
                if (c is ListBox)
                {
                    lines.AddRange(((ListBox)c).Items.Cast<object>().Select(o => o.ToString()));
                }
                lines.AddRange(infoLines(c));
            }
            return lines.ToArray();
        }

        static bool has(string text, DeviceMO d)
        {
            // Matches the id only as a whole semicolon-delimited field, so an id inside another
            // column does not count.
            return text.Contains(";" + d.DeviceID + ";");
        }

        [Fact]
        public void IconExportRunsTheCheckedExportsAndReportsEachJob()
        {
            List<DeviceMO> d = loadList(3);
            read(d[0], "RED4WM010", MeasureStatus.Ok, "00012.345*m3");
            read(d[1], "VIP4RTN010", MeasureStatus.Manual, "00077*kWh");
            // d[2] stays unread, so it has no values in any export.
            for (int i = 0; i < items.Count; i++)
            {
                // Checks items 0 and 2 only, so the icon runs exactly the one-file new readings
                // and the one-file all readings.
                items[i].getCheckBox().Checked = i == 0 || i == 2;
            }
            try
            {
                string report = runAndWait(cc.exportDataFromIcon);

                string newFile = exports("noveOdecty").Single();
                string allFile = exports("vsechnyOdecty").Single();
                string[] lines = infoLines(cc.MainPanel);
                // With three devices of which two were read, the figures read 3/2/3; the other
                // tests follow the same pattern, with the middle figure matching the number of
                // devices written.
                Assert.Contains("nové odečty: 3/2/3 - " + newFile, lines);
                Assert.Contains("všechny odečty: 3/2/3 - " + allFile, lines);
                // The report of the two jobs is what the info list showed.
                string[] reportLines = report.Split(new[] { "\r\n" }, StringSplitOptions.None);
                Assert.Equal(3, reportLines.Length);
                Assert.StartsWith("Uložení dat ", reportLines[0]);
                Assert.Equal("nové odečty: 3/2/3 - " + newFile, reportLines[1]);
                Assert.Equal("všechny odečty: 3/2/3 - " + allFile, reportLines[2]);

                string all = File.ReadAllText(allFile);
                // A row holds the household's address columns, the first and last name joined by a
                // space, the id, the type, the status text for Ok and then the C.1 value.
                Assert.Contains("Náchod;Ulice0;1;1;Jan Novák;" + d[0].DeviceID + ";RED4WM010;Uloženo;" + d[0].DeviceID + ";", all);
                Assert.Contains("obec;ulice;č.p.;č.b.;jméno;id;typ;stav;výrobní číslo;Aktuální náměr", all);
                Assert.False(has(all, d[2]));
            }
            finally
            {
                // The check boxes live on the shared settings, so the state is reset to item 2
                // alone before other tests run.
                for (int i = 0; i < items.Count; i++)
                {
                    items[i].getCheckBox().Checked = i == 2;
                }
            }
        }

        [Fact]
        public void EachMenuExportWritesItsFiles()
        {
            List<DeviceMO> d = loadList(3);
            read(d[0], "RED4WM010", MeasureStatus.Ok, "00012.345*m3");
            read(d[1], "VIP4RTN010", MeasureStatus.ErrValueOK, "00077*kWh");

            // New readings, several files: one per device type, and the devices become Exported.
            runAndWait(() => cc.exportDataSingleFromMenu(items[1]));
            string[] newFiles = exports("noveOdecty");
            Assert.Equal(2, newFiles.Length);
            Assert.Contains("_noveOdecty_RED4WM010_", newFiles[0]);
            Assert.True(has(File.ReadAllText(newFiles[0]), d[0]));
            Assert.True(has(File.ReadAllText(newFiles[1]), d[1]));
            // Exporting new readings moves d[0] from Ok to Exported.
            Assert.Equal(MeasureStatus.Exported, d[0].MeasureStatus);

            // New readings, one file, right after: nothing new is left.
            runAndWait(() => cc.exportDataSingleFromMenu(items[0]));
            // Except drops the two files from the first run; the new file is empty because the
            // devices it would take are now Exported.
            string single = exports("noveOdecty").Except(newFiles).Single();
            Assert.Equal("", File.ReadAllText(single));

            // All readings, one file and several files.
            runAndWait(() => cc.exportDataSingleFromMenu(items[2]));
            string all = File.ReadAllText(exports("vsechnyOdecty").Single());
            // All readings still include Exported devices, so d[0] and d[1] appear, but unread
            // d[2] does not.
            Assert.True(has(all, d[0]) && has(all, d[1]) && !has(all, d[2]));
            runAndWait(() => cc.exportDataSingleFromMenu(items[3]));
            // The several-file run adds one file per type to the single file from item 2, three in
            // total.
            Assert.Equal(3, exports("vsechnyOdecty").Length);

            // The manager application's data: both tables, binary serialized.
            string report = runAndWait(() => cc.exportDataSingleFromMenu(items[4]));
            string bin = exports("spravcovska", ".bin").Single();
            Assert.EndsWith("3/3/3 - " + bin, report);
            Hashtable[] tables;
            using (FileStream fs = File.OpenRead(bin))
            {
                tables = (Hashtable[])new BinaryFormatter().Deserialize(fs);
            }
            // The device table is keyed by id and holds all three devices, read or not.
            Assert.Equal(3, tables[0].Count);
            Assert.Equal("00077*kWh", ((DeviceMO)tables[0][d[1].DeviceID]).MeasureValues["6.8.5"]);
            // The second table holds the two households, with the first one under key 0.
            Assert.Equal(2, tables[1].Count);
            Assert.IsType<AddrMO>(tables[1][0]);
        }

        [Fact]
        public void ExportKindsTakeDevicesBelowTheirLimitAndNotExcluded()
        {
            // One device per MeasureStatus value, so device i carries status all[i].
            MeasureStatus[] all = (MeasureStatus[])Enum.GetValues(typeof(MeasureStatus));
            List<DeviceMO> d = loadList(all.Length);
            Func<int, string[]> run = item =>
            {
                for (int i = 0; i < all.Length; i++)
                {
                    // Readings are reset before every run because a run can change statuses, e.g.
                    // to Exported, and each kind must start from the same statuses.
                    read(d[i], "RED4WM010", all[i], "1");
                }
                StateHolderMy holder = new StateHolderMy(1, 0);
                // The delegate is called directly with its own holder, so no thread or UI pumping
                // is involved.
                Assert.True(items[item].getExportDelegate()(holder));
                // The report's first entry is a ", "-separated list of files; Single asserts that
                // the kind wrote exactly one.
                string file = ((string[])holder.Report)[0].Split(new[] { ", " }, StringSplitOptions.None).Single();
                string text = File.ReadAllText(file);
                File.Delete(file);
                // The first count equals every device in the list, read or not.
                Assert.Equal(all.Length, ((int[])holder.CurrentCount)[0]);
                // Maps each device found in the file back to its status name, in device order and
                // so in enum order.
                return d.Where(x => has(text, x)).Select(x => all[d.IndexOf(x)].ToString()).ToArray();
            };

            string[] read5 = { "Ok", "ChangedRF", "ErrValueOK", "ErrUserManipValueOK", "Manual" };
            Assert.Equal(read5, run(0));
            Assert.Equal(read5, run(1));
            // All readings add Exported to the five read statuses, and the several-file kind adds
            // Attempted and NotCompleted as well.
            Assert.Equal(read5.Concat(new[] { "Exported" }), run(2));
            Assert.Equal(read5.Concat(new[] { "Exported", "Attempted", "NotCompleted" }), run(3));
            // The e-mail kind takes what the single-file "all readings" takes (see the e-mail test).
        }

        [Fact]
        public void HidingUnitsChangesTheNextExportsValues()
        {
            List<DeviceMO> d = loadList(1);
            read(d[0], "RED4WM010", MeasureStatus.Ok, "00012.345*m3");
            // The setting lives on the singleton, so it is saved here and restored in finally.
            bool before = AppContext.InstanceAC.HideUnitsInExport;
            List<MeasureStatus> none = new List<MeasureStatus>();
            try
            {
                AppContext.InstanceAC.HideUnitsInExport = true;
                // Same devices, same status argument, no excluded statuses and no holder; only
                // HideUnitsInExport differs between the two calls.
                string hidden = FileUtils.measuresSimpleToSingleFile(cc.AllDevicesDMO_HT, MeasureStatus.ServiceCmdOK, none, (StateHolderMy)null);
                AppContext.InstanceAC.HideUnitsInExport = false;
                string shown = FileUtils.measuresSimpleToSingleFile(cc.AllDevicesDMO_HT, MeasureStatus.ServiceCmdOK, none, (StateHolderMy)null);

                // With units hidden, the "*m3" suffix is cut off the value.
                Assert.Contains(";" + d[0].DeviceID + ";00012.345;", hidden);
                Assert.Contains(";" + d[0].DeviceID + ";00012.345*m3;", shown);
            }
            finally
            {
                AppContext.InstanceAC.HideUnitsInExport = before;
            }
        }

        [Fact]
        public void DeviceTypeWithoutCodeListExportsEveryValue()
        {
            List<DeviceMO> d = loadList(1);
            read(d[0], "RED4WM010", MeasureStatus.Ok, "00012.345*m3");
            // A type with no code list makes the export fall back to a generic values column.
            d[0].DeviceType = "XYZ99";
            d[0].MeasureValues["9.9.9"] = "5";

            string text = FileUtils.measuresSimpleToSingleFile(cc.AllDevicesDMO_HT, MeasureStatus.ServiceCmdOK, new List<MeasureStatus>(), (StateHolderMy)null);

            Assert.StartsWith("obec;ulice;č.p.;č.b.;jméno;id;typ;stav;hodnoty\r\n", text);
            // The values are written as key=value pairs, starting with C.1 and then 1.8.0.
            Assert.Contains(";XYZ99;Ano;C.1=" + d[0].DeviceID + ";1.8.0=00012.345", text);
            // The extra key written only on this device ends the row.
            Assert.Contains(";9.9.9=5\r\n", text);
        }

        [Fact]
        public void AnalysisExportZipsTheMeasureDataFolders()
        {
            loadList(1);
            // setSaveStateFI picks the state file, and saveMeasures writes it; its name is then
            // looked up inside the zip.
            cc.setSaveStateFI();
            try
            {
                Assert.True(cc.saveMeasures());
                string saved = AppContext.InstanceAC.SaveStateFI.Name;

                // Called as the click handler with no sender; the zip is checked afterwards
                // without pumping the UI.
                cc.exportCompleteForAnalysis_Click(null, EventArgs.Empty);

                string zip = exports("analyza", ".zip").Single();
                using (ZipArchive za = ZipFile.OpenRead(zip))
                {
                    // The saved state file must sit under the measureApp/ folder inside the
                    // archive.
                    Assert.Contains(za.Entries, e => e.FullName.StartsWith("measureApp/") && e.Name == saved);
                }
            }
            finally
            {
                AppContext.InstanceAC.SavedStateL = null;
            }
        }

        [Fact]
        public void ServiceExportListsEachDevicesServiceFindings()
        {
            List<DeviceMO> d = loadList(2);
            read(d[0], "RED4WM010", MeasureStatus.ErrValueOK, "1");
            // Each call below fills one column of the service row checked later: failed commands,
            // error codes, manipulation, time difference and new RF address.
            d[0].addToFailCmdD(RedasMeter.eCommand.CMD_SETIM, "");
            d[0].addErrCodes("F.F", "chyba 4");
            d[0].addErrUserManip("12 (1.8.2)", "Zpětný průtok");
            d[0].TimeGreatDifference = true;
            d[0].TimeGreatDifferenceVal = 42;
            d[0].setNewAddress("123456");

            Assert.True(FileUtils.measuresServiceToSingleFile(cc.AllDevicesDMO_HT, "servisni"));

            string[] lines = File.ReadAllLines(exports("servisni").Single());
            Assert.Equal("obec;ulice;č.p.;č.b.;jméno;id;typ;stav;neúspěšné příkazy;chybové kódy;ovlivnění;rozdíl času;změna RF adresy", lines[0]);
            Assert.Equal("Náchod;Ulice0;1;1;Jan Novák;" + d[0].DeviceID + ";RED4WM010;Ano(Err);Nastavení času;F.F (chyba 4);Zpětný průtok (12 (1.8.2));42;123456", lines[1]);
            // An unread device gets an empty type and an empty cell for every service column.
            Assert.Equal("Náchod;Ulice1;2;2;Jan Novák;" + d[1].DeviceID + ";;Ne;;;;;", lines[2]);
        }

        [Fact]
        public void LastExportReportGoesIntoTheSavedState()
        {
            List<DeviceMO> d = loadList(2);
            read(d[0], "RED4WM010", MeasureStatus.Ok, "1");
            cc.setSaveStateFI();
            try
            {
                string report = runAndWait(() => cc.exportDataSingleFromMenu(items[2]));
                // Two devices, one read: 2/1/2.
                Assert.Contains("všechny odečty: 2/1/2 - ", report);
                Assert.True(cc.saveMeasures());

                // The saved state carries the report; restoreDevicesState reads this element back
                // (it ends in a MessageBox, so it is not run here).
                XmlDocument saved = new XmlDocument();
                saved.LoadXml(FileUtils.getFile(AppContext.InstanceAC.SaveStateFI));
                // Line endings are normalized on both sides because the XML parser turns CRLF into
                // LF when it reads the saved file.
                Assert.Equal(report.Replace("\r\n", "\n"), saved.GetElementsByTagName("lastExportReport")[0].InnerText.Replace("\r\n", "\n"));
            }
            finally
            {
                AppContext.InstanceAC.SavedStateL = null;
            }
        }

        [Fact]
        public void EmailExportSendsTheZippedAllReadingsToTheSmtpServer()
        {
            // Binding to port 0 lets the system pick a free port; it is released so the SMTP
            // server can listen on it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // Without active e-mail settings the export refuses.
            List<DeviceMO> d = loadList(4, "<email smtpHost=\"127.0.0.1\" smtpPort=\"" + port + "\" from=\"reader@example.org\" to=\"office@example.org\" active=\"0\"/>");
            StateHolderMy holder = new StateHolderMy(1, 0);
            Assert.False(items[5].getExportDelegate()(holder));
            Assert.Equal(AppContext.SAY_EXPORTOVEREMAIL_ALL_FAIL, ((string[])holder.Report)[0]);

            // A new list with active="1" turns on both the check box and the e-mail menu entry.
            d = loadList(4, "<email smtpHost=\"127.0.0.1\" smtpPort=\"" + port + "\" from=\"reader@example.org\" to=\"office@example.org\" active=\"1\"/>");
            Assert.True(items[5].getCheckBox().Enabled);
            Assert.True(((MenuItem)AppContext.InstanceAC.EmailGuiElements[1]).Enabled);
            // d[3] stays unread; Attempted is left out and Exported is taken, as in the kinds
            // test.
            read(d[0], "RED4WM010", MeasureStatus.Ok, "1");
            read(d[1], "RED4WM010", MeasureStatus.Attempted, "2");
            read(d[2], "RED4WM010", MeasureStatus.Exported, "3");

            StringBuilder received = new StringBuilder();
            // Runs Python's aiosmtpd, which prints each received message to stdout; -u turns off
            // buffering so lines arrive as soon as they are printed.
            Process smtp = Process.Start(new ProcessStartInfo(File.Exists("/usr/bin/python3") ? "/usr/bin/python3" : "python3",
                "-u -m aiosmtpd -n -l 127.0.0.1:" + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            // The callback runs on another thread, so the builder is shared under a lock.
            smtp.OutputDataReceived += (s, e) => { lock (received) { received.AppendLine(e.Data); } };
            smtp.BeginOutputReadLine();
            try
            {
                DateTime end = DateTime.Now.AddSeconds(20);
                // Polls every 100 ms until a TCP connect succeeds, failing after 20 seconds.
                for (bool up = false; !up; Thread.Sleep(100))
                {
                    Assert.True(DateTime.Now < end, "aiosmtpd did not start");
                    try { using (new TcpClient("127.0.0.1", port)) { up = true; } } catch (SocketException) { }
                }

                string report = runAndWait(() => cc.exportDataSingleFromMenu(items[5]));

                string zip = exports("vsechnyOdecty", ".zip").Single();
                // Four devices with two of them written give 4/2/4.
                Assert.EndsWith("4/2/4 - " + zip, report);
                using (ZipArchive za = ZipFile.OpenRead(zip))
                using (StreamReader sr = new StreamReader(za.Entries.Single().Open()))
                {
                    string text = sr.ReadToEnd();
                    Assert.True(has(text, d[0]) && !has(text, d[1]) && has(text, d[2]) && !has(text, d[3]));
                }
                // The attachment is base64 wrapped into lines, so the received text is compared
                // with all whitespace removed.
                string zipBase64 = Convert.ToBase64String(File.ReadAllBytes(zip));
                // Waits up to 10 seconds for the END MESSAGE marker that aiosmtpd prints after a
                // whole message.
                for (end = DateTime.Now.AddSeconds(10); DateTime.Now < end; Thread.Sleep(100))
                {
                    lock (received)
                    {
                        if (received.ToString().Contains("END MESSAGE")) break;
                    }
                }
                string mail;
                lock (received) { mail = received.ToString(); }
                Assert.Contains("To: office@example.org", mail);
                Assert.Contains(Path.GetFileName(zip), mail);
                Assert.Contains(zipBase64, new string(mail.Where(c => !char.IsWhiteSpace(c)).ToArray()));
            }
            finally
            {
                // The server is stopped whatever the outcome, and the wait lets it exit before the
                // next test.
                smtp.Kill();
                smtp.WaitForExit(5000);
            }
        }
    }
}

/*
 * Tests login and list loading through the real LoginScreen and ControllContext, and reach private
 * controls, fields and methods by reflection where a test needs them. Each test starts the app
 * with TestApp.Start and writes its lists into a new temporary folder. It then drives the screens
 * by clicking buttons and menu items and checks the screen state, list rows, colours and the last
 * info message. Later tests cover encrypted saved-state files, stored device readings, the sweep
 * of old data files and the two-file settings store. Tests that change settings held by the static
 * AppContext.InstanceAC put them back in finally blocks, so later tests start from the same
 * values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using app2;
using app2.contextContr;
using app2.customGui;
using app2.dataManipulation;
using app2.loginProcess;
using storageUtils;
using Xunit;
using AppContext = app2.contextContr.AppContext;

namespace app2.Tests
{
    /// <summary>
    /// Login, the address walk, saved state, clearing old data and the stored settings. The
    /// program logs in once per run; before each login here the per-list tables a fresh start
    /// would have empty are emptied (ResetList).
    /// </summary>
    public class LoginStateTests
    {
        /// <summary>
        /// Matches instance members of any visibility, so the helpers below can reach private
        /// controls and methods. Static members are not matched.
        /// </summary>
        const BindingFlags ANY = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // "<?xml...><measureList><address town="Ves" street="Lipová" houseNumber="7" flat="1" ...>
        // <device id="L1000001" addressRF="4097" .../></address></measureList>" made with
        // openssl enc -aes-128-cbc -K $(printf heslo|md5sum) -iv $(printf heslo|sha1sum, first 32)
        const string OPENSSL_LIST_HESLO = "Ciu+vstXywg932HHKIWnN8nSISgzjsqdXqs7tMBp4nkedGVjI6zlYZ7cYesTB0leYjfN19CuEh8fB2l3aC37DS9t4jglO59IGMs0A1b2noDaQz2mueBGd0z5h9gkpoTfTq9TNrJ71T+bFRXm13lr75Jdqaqa6+tk/kGgXTCzbkKDNWZXa7kjLcYaAhowvNkOdLGKhB+sbiizLnlFnjR7vAo3jCHywKhNE/nO6rrQvynjy5gBcUtd3RsznjnFJAXeRrbja/eAoBjDs/cjaXdSo87v7rSQ3y16rXrSpGW952e8YbHYLETSedC7gek6QdEftACq2iBUe0fTWtjSMstBg8uDzWRoYaAALABDx6ysAyw=";

        // Two streets; house 12 has two flats, flat 1 of it two households.
        const string WALK_LIST = "<?xml version=\"1.0\" encoding=\"utf-8\"?><measureList>"
            + "<address town=\"Ves\" street=\"Dlouhá\" houseNumber=\"12\" flat=\"1\" floor=\"0\" firstName=\"Jan\" lastName=\"Malý\">"
            + "<device id=\"L2000001\" addressRF=\"8193\" measureType=\"WM teplá\" note=\"koupelna\" readPlace=\"byt\"/>"
            + "<device id=\"L2000002\" addressRF=\"8194\" measureType=\"WM studená\" note=\"kuchyň\" readPlace=\"sklep\"/></address>"
            + "<address town=\"Ves\" street=\"Dlouhá\" houseNumber=\"12\" flat=\"1\" floor=\"0\" firstName=\"Eva\" lastName=\"Nová\">"
            + "<device id=\"L2000003\" addressRF=\"8195\" measureType=\"RITN\"/></address>"
            + "<address town=\"Ves\" street=\"Dlouhá\" houseNumber=\"14\" flat=\"2\" floor=\"1\" firstName=\"Petr\" lastName=\"Král\">"
            + "<device id=\"L2000004\" addressRF=\"8196\" measureType=\"WM\"/></address>"
            + "<address town=\"Ves\" street=\"Krátká\" houseNumber=\"3\" flat=\"\" floor=\"\" firstName=\"Ivo\" lastName=\"Lev\">"
            + "<device id=\"L2000005\" addressRF=\"8197\" measureType=\"WM\"/></address></measureList>";

        /// <summary>
        /// Finds the field by its exact name and casts it to T. A wrong name makes GetField return
        /// null and the call throws; a wrong T throws on the cast.
        /// </summary>
        static T Get<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, ANY).GetValue(o);
        }

        /// <summary>
        /// Picks the method by the runtime types of the given arguments, so a null argument cannot
        /// be passed because its GetType call throws.
        /// </summary>
        static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, ANY, null, Array.ConvertAll(args, a => a.GetType()), null).Invoke(o, args);
        }

        /// <summary>
        /// Each call gives a new empty folder with a GUID in its name, so lists and saves of
        /// different tests never meet. The folders are left in place after the test.
        /// </summary>
        static DirectoryInfo NewDir()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "app2_login_" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// Builds the login form without showing it and sets by reflection only the controls that
        /// the tests and loginPerform use.
        /// </summary>
        static LoginScreen NewLoginScreen()
        {
            // The controls InitializeComponent would build after the clock question and the file
            // dialog; loginPerform writes its message into infoLB.
            LoginScreen ls = new LoginScreen();
            typeof(LoginScreen).GetField("infoLB", ANY).SetValue(ls, new Label());
            typeof(LoginScreen).GetField("loginTB", ANY).SetValue(ls, new TextBox());
            return ls;
        }

        /// <summary>
        /// A list loaded earlier in the same run would otherwise leave its devices, street names,
        /// house numbers and tree nodes behind. All six containers are found by field name and
        /// emptied.
        /// </summary>
        static void ResetList(ControllContext cc)
        {
            foreach (string name in new[] { "allDevicesLocationHT", "allDevicesDataHT", "allDevicesAddr_HT" })
            {
                Get<Hashtable>(cc, name).Clear();
            }
            Get<ComboBox>(cc, "streetNameCB").Items.Clear();
            Get<ComboBox>(cc, "streetNumCB").Items.Clear();
            Get<TreeView>(cc, "centerTV").Nodes.Clear();
        }

        /// <summary>Logs in with the list the way LoginScreen does after the file dialog.</summary>
        static LoginScreen Login(ControllContext cc, FileInfo list, string password)
        {
            // The reset has to come before loginPerform, which fills these same tables from the
            // new list.
            ResetList(cc);
            LoginScreen ls = NewLoginScreen();
            // loginPerform is given only the file name, so the full path must already be in
            // MeasureListFI.
            cc.MeasureListFI = list;
            ls.loginPerform(list.Name, password);
            return ls;
        }

        /// <summary>
        /// Returns the newest line of the main panel's info list, or null when nothing has been
        /// written yet.
        /// </summary>
        static string InfoWindow(ControllContext cc)
        {
            ListBox lb = Get<ListBox>(cc.MainPanel, "listBox1");
            return lb.Items.Count > 0 ? lb.Items[lb.Items.Count - 1].ToString() : null;
        }

        /// <summary>
        /// Runs the toolbar button's click handler the way a user click does; the button is found
        /// by its field name on the main panel.
        /// </summary>
        static void Click(ControllContext cc, string button)
        {
            Get<MyImageButton>(cc.MainPanel, button).PerformClick();
        }

        /// <summary>
        /// Selects exactly the rows whose first column equals the text and clears every other
        /// selection; when no row matches, nothing is selected.
        /// </summary>
        static void Select(ListView lv, string firstColumn)
        {
            foreach (ListViewItem item in lv.Items)
            {
                item.Selected = item.Text == firstColumn;
            }
        }

        /// <summary>
        /// Returns the first matching row, or null; tests use null to prove that a row is hidden.
        /// </summary>
        static ListViewItem Row(ListView lv, string firstColumn)
        {
            foreach (ListViewItem item in lv.Items)
            {
                if (item.Text == firstColumn) return item;
            }
            return null;
        }

        /// <summary>A good reading of a RED4WM010 meter as the reading worker reports it.</summary>
        static void Read(ControllContext cc, string id, uint addrRF)
        {
            // C.1 carries the meter id, F.F the status byte and 1.8.0 the main register with its
            // unit; the walk test later looks for these values on screen.
            Dictionary<string, string> values = new Dictionary<string, string> { { "C.1", id }, { "F.F", "00" }, { "1.8.0", "00012.345*m3" } };
            // The RF address is passed as lowercase hex, for example 8193 becomes "2001". The
            // ByRFAddr calls in the save test use the same form.
            cc.setPerformedMeasure(values, "RED4WM010", null, addrRF.ToString("x"));
        }

        [Fact]
        public void UserNameIsTheFileNameWithoutMlSuffixAndExtension()
        {
            ControllContext cc = TestApp.Start();
            // The file exists but holds no list, so each login attempt below fails after the user
            // name has been taken from the name passed in.
            FileInfo notAList = new FileInfo(Path.Combine(NewDir().FullName, "poznamky.txt"));
            File.WriteAllText(notAList.FullName, "nothing to read");
            LoginScreen ls = NewLoginScreen();
            cc.MeasureListFI = notAList;

            // The name passed is only parsed for the user name: "Náchod_ML" loses its "_ML"
            // suffix.
            ls.loginPerform("Náchod_ML", "x");
            Assert.Equal("Náchod", AppContext.InstanceAC.LOGIN_USERNAME);
            // "meter_ml.xml.bin" shows that the lowercase suffix is matched too and that the
            // ".xml.bin" extension is dropped along with it.
            ls.loginPerform("meter_ml.xml.bin", "x");
            Assert.Equal("meter", AppContext.InstanceAC.LOGIN_USERNAME);
            // Both attempts fail to read the file, so the label carries the error message.
            Assert.Equal("Špatné heslo nebo soubor", Get<Label>(ls, "infoLB").Text);
        }

        [Fact]
        public void OpensslEncryptedListOpensOnlyWithItsPassword()
        {
            TestApp.Start();
            FileInfo fi = new FileInfo(Path.Combine(NewDir().FullName, "lipova_ML.xml.bin"));
            File.WriteAllBytes(fi.FullName, Convert.FromBase64String(OPENSSL_LIST_HESLO));

            // A password that differs by one letter gives null both from the plain decrypt and
            // from validateUser, so a wrong key never yields a document.
            AppContext.InstanceAC.LOGIN_PASSWORD = "hesla";
            Assert.Null(FileUtils.getFile(fi));
            Assert.Null(FileUtils.validateUser(fi));

            AppContext.InstanceAC.LOGIN_PASSWORD = "heslo";
            // With the right password, validateUser returns the parsed list; the id of its first
            // device is read from it.
            Assert.Equal("L1000001", FileUtils.validateUser(fi).GetElementsByTagName("device")[0].Attributes["id"].Value);
        }

        [Fact]
        public void LoginWithTheRightPasswordShowsTheFilterScreen()
        {
            ControllContext cc = TestApp.Start();
            FileInfo fi = new FileInfo(Path.Combine(NewDir().FullName, "lipova_ML.xml.bin"));
            File.WriteAllBytes(fi.FullName, Convert.FromBase64String(OPENSSL_LIST_HESLO));

            // Login resets the tables and then fails on the wrong password; the same form is used
            // for the second attempt.
            LoginScreen ls = Login(cc, fi, "spatne");
            Assert.Equal("Špatné heslo nebo soubor", Get<Label>(ls, "infoLB").Text);

            ls.loginPerform(fi.Name, "heslo");
            // On success the login form hides and the main panel shows the filter screen.
            Assert.True(cc.MainPanel.Visible);
            Assert.False(ls.Visible);
            Assert.Equal("lipova", AppContext.InstanceAC.LOGIN_USERNAME);
            Assert.Equal(StateScreen.Filter, AppContext.InstanceAC.StateCurrent);
            Assert.Equal("Seznam plánovaných odečtů byl úspěšně nahrán", InfoWindow(cc));
            // The filter preselects the list's only street, and "Vše" (all) for the house numbers.
            Assert.Equal("Lipová", Get<ComboBox>(cc, "streetNameCB").SelectedItem);
            Assert.Equal("Vše", Get<ComboBox>(cc, "streetNumCB").SelectedItem);
        }

        [Fact]
        public void ParseKeepsTwoHouseholdsOfOneFlatNumberApart()
        {
            TestApp.Start();
            XmlDocument xd = new XmlDocument();
            // An email element is put in front of the addresses so the same parse also fills the
            // mail settings in AppContext.
            xd.LoadXml(WALK_LIST.Replace("<measureList>",
                "<measureList><email smtpHost=\"smtp.example.com\" smtpPort=\"2525\" from=\"a@example.com\" to=\"b@example.com\" active=\"1\"/>"));

            // The result holds one entry per household, not per address text. The two households
            // of house 12, flat 1 stay apart, so the four address elements give four entries.
            Hashtable list = ParseMeasureList.parseFileFromDoc(xd);
            List<AddrMO> flat1 = new List<AddrMO>();
            foreach (AddrMO amo in list.Values)
            {
                if (amo.StreetNumber == "12" && amo.FlatNumber == "1") flat1.Add(amo);
            }
            Assert.Equal(4, list.Count);
            Assert.Equal(2, flat1.Count);
            Assert.NotEqual(flat1[0].LastName, flat1[1].LastName);
            // Three devices in total: two in the first household and one in the second.
            Assert.Equal(3, flat1[0].getDevicesHT().Count + flat1[1].getDevicesHT().Count);
            // The device table is static, is keyed by device id and holds all five devices of the
            // list.
            Assert.Equal(5, ParseMeasureList.getDevicesDMO_HT().Count);
            DeviceMO dmo = (DeviceMO)ParseMeasureList.getDevicesDMO_HT()["L2000002"];
            Assert.Equal("8194", dmo.AddressRF);
            Assert.Equal("kuchyň", dmo.NoteP);
            Assert.Equal("sklep", dmo.ReadPlace);
            // A freshly parsed device starts as NotMeasured.
            Assert.Equal(MeasureStatus.NotMeasured, dmo.MeasureStatus);
            Assert.Equal("smtp.example.com", AppContext.InstanceAC.DestinationEmailInfo.SmtpHost);
            // The port is parsed from the attribute text into a number.
            Assert.Equal(2525, AppContext.InstanceAC.DestinationEmailInfo.SmtpPort);
        }

        [Fact]
        public void WalkThroughStreetsHousesFlatsAndDevices()
        {
            ControllContext cc = TestApp.Start();
            FileInfo fi = new FileInfo(Path.Combine(NewDir().FullName, "walk.xml"));
            File.WriteAllText(fi.FullName, WALK_LIST);
            Login(cc, fi, "x");
            // One device is read before the walk, so house 12 shows as partly read.
            Read(cc, "L2000001", 8193);

            // Filter: street "Dlouhá", all house numbers.
            Get<ComboBox>(cc, "streetNameCB").SelectedItem = "Dlouhá";
            Get<ComboBox>(cc, "streetNumCB").SelectedItem = "Vše";
            Get<Button>(cc, "filterBT").PerformClick();
            Assert.Equal(StateScreen.StreetNumbers, AppContext.InstanceAC.StateCurrent);
            ListView houses = Get<MyListView1>(cc, "streetNumbersLV");
            // House 12 has three devices and one of them is read: "1 / 3" in the second column and
            // the half-done colour. House 14 has no read device and gets the empty colour.
            Assert.Equal("1 / 3", Row(houses, "12").SubItems[1].Text);
            Assert.Equal(AppContext.COLOR_MEASURE_HALF, Row(houses, "12").BackColor);
            Assert.Equal(AppContext.COLOR_MEASURE_EMPTY, Row(houses, "14").BackColor);

            Click(cc, "goUp");
            Assert.Equal(StateScreen.StreetNames, AppContext.InstanceAC.StateCurrent);
            ListView streets = Get<MyListView1>(cc, "streetNamesLV");
            // Street Dlouhá has four devices, three at house 12 and one at house 14, with one
            // read. Column 2 holds the count and column 1 the town.
            Assert.Equal("1 / 4", Row(streets, "Dlouhá").SubItems[2].Text);
            Assert.Equal("Ves", Row(streets, "Krátká").SubItems[1].Text);
            // The street is selected and goDown shows its houses; house 12 is then selected and
            // goDown shows its flats.
            Select(streets, "Dlouhá");
            Click(cc, "goDown");
            Select(houses, "12");
            Click(cc, "goDown");
            Assert.Equal(StateScreen.FlatNumbers, AppContext.InstanceAC.StateCurrent);
            ListView flats = Get<MyListView1>(cc, "flatNumbersLV");
            // Two rows: the two households that share flat number 1.
            Assert.Equal(2, flats.Items.Count);

            // Not-filled hides the finished households only.
            Click(cc, "notFilled");
            // Neither household is fully read (the first has one of its two devices read), so
            // notFilled keeps both rows.
            Assert.Equal(2, flats.Items.Count);
            // filled shows every row again. Both rows show flat 1, so they are told apart by the
            // Tag, which holds the household's last name.
            Click(cc, "filled");
            foreach (ListViewItem item in flats.Items)
            {
                item.Selected = (string)item.Tag == "Malý";
            }
            Click(cc, "goDown");
            Assert.Equal(StateScreen.MeasureDevices, AppContext.InstanceAC.StateCurrent);
            ListView devices = Get<MyListView1>(cc, "devicesLV");
            // A device row has the id, the measure type, the read flag "Ano", the note and the
            // read place.
            Assert.Equal(new[] { "L2000001", "WM teplá", "Ano", "koupelna", "byt" },
                Row(devices, "L2000001").SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text).ToArray());
            Click(cc, "notFilled");
            // Once read, the device is hidden by notFilled.
            Assert.Null(Row(devices, "L2000001"));
            Click(cc, "filled");

            // An unread device has no values to show.
            Select(devices, "L2000002");
            // Going down on an unread device stays on the device list and writes a message in its
            // place.
            Click(cc, "goDown");
            Assert.Equal(StateScreen.MeasureDevices, AppContext.InstanceAC.StateCurrent);
            Assert.Equal("Musíte vybrat jedno odměřené zařízení", InfoWindow(cc));

            Select(devices, "L2000001");
            Click(cc, "goDown");
            Assert.Equal(StateScreen.MeasureMain, AppContext.InstanceAC.StateCurrent);
            // The same list view shows the main values here and, after the next goDown, the detail
            // values including F.F.
            ListView values = Get<MyListView1>(cc, "centerAllValLV");
            Assert.Contains(values.Items.Cast<ListViewItem>(), item => item.SubItems[1].Text == "00012.345*m3");
            Click(cc, "goDown");
            Assert.Equal(StateScreen.MeasureDetail, AppContext.InstanceAC.StateCurrent);
            Assert.Contains(values.Items.Cast<ListViewItem>(), item => item.Text == "F.F" && item.SubItems[1].Text == "00");
            Click(cc, "goUp");
            Assert.Equal(StateScreen.MeasureDevices, AppContext.InstanceAC.StateCurrent);

            // The note and read-place columns and the read-place list follow the menu toggles.
            MenuItem note = Get<MenuItem>(cc.MainPanel, "noteDevice"), place = Get<MenuItem>(cc.MainPanel, "toggleReadPlace");
            // The note column starts hidden, with width 0.
            Assert.Equal(0, devices.Columns[3].Width);
            note.PerformClick();
            place.PerformClick();
            // Each toggle widens its own column: 3 for the note and 4 for the read place.
            Assert.True(devices.Columns[3].Width > 0 && devices.Columns[4].Width > 0);
            // The read-place list fills on the next move (the one shown at the toggle is empty).
            Click(cc, "goUp");
            ComboBox readPlaces = Get<ComboBox>(cc.MainPanel, "listBox");
            Assert.Contains("sklep", readPlaces.Items.Cast<object>().Select(o => o.ToString()));
            // Filling that list reads nothing, so it marks nothing as attempted.
            Assert.Equal(MeasureStatus.NotMeasured, ((DeviceMO)cc.AllDevicesDMO_HT["L2000002"]).MeasureStatus);
            // Clicking both toggles again hides the columns; only column 4 is checked.
            note.PerformClick();
            place.PerformClick();
            Assert.Equal(0, devices.Columns[4].Width);
        }

        [Fact]
        public void SaveStateIsListedAndNeedsTheSamePassword()
        {
            ControllContext cc = TestApp.Start();
            FileInfo fi = new FileInfo(Path.Combine(NewDir().FullName, "stav.xml"));
            File.WriteAllText(fi.FullName, WALK_LIST);
            // "heslo" becomes the login password, and the save is encrypted and read back with it.
            Login(cc, fi, "heslo");
            Read(cc, "L2000004", 8196);
            // 8197 in hex is "2005", the last device. It gets one attempt and the NotCompleted
            // status without being read, and both go into the save.
            cc.incrementDeviceReadAttemptByRFAddr("2005");
            cc.setStatusNotCompleted("2005");

            // "Stav" -> "Uložení stavu" is the menu way to this save.
            Assert.Contains(Get<MenuItem>(cc.MainPanel, "menuMeasuresMI").MenuItems.Cast<MenuItem>(), mi => mi.Text == "Uložení stavu");
            // saveMeasures returns true when the file has been written.
            Assert.True(cc.saveMeasures());

            // One file per list, named with the count of read devices.
            FileInfo[] saved = new DirectoryInfo(FileUtilsContext.MeasureDataMeasuresSave).GetFiles();
            // The file name is built from the list name "stav", "_all_" and the count of read
            // devices. The count is 1, because only L2000004 was read and L2000005 was only
            // attempted.
            Assert.Equal(new[] { "stav_all_1" }, Array.ConvertAll(saved, f => f.Name));
            // getFile decrypts the save into XML with the login password, while the raw bytes do
            // not start with the XML header. So the file on disk is encrypted.
            string state = FileUtils.getFile(saved[0]);
            Assert.StartsWith("<?xml", state);
            Assert.False(Encoding.UTF8.GetString(File.ReadAllBytes(saved[0].FullName)).StartsWith("<?xml"));
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(state);
            XmlElement dev5 = (XmlElement)xd.SelectSingleNode("/backup/devices/device[@id='L2000005']");
            Assert.Equal("1", dev5.GetAttribute("attempts"));
            // The status is stored as the integer value of the enum.
            Assert.Equal(((int)MeasureStatus.NotCompleted).ToString(), dev5.GetAttribute("status"));

            try
            {
                // What the next login with this list offers.
                cc.setSaveStateFI();
                Assert.Equal(saved[0].FullName, AppContext.InstanceAC.getNewestSavedState().FullName);
                // The load submenu gets one item per saved state, and each item's TagMy is the
                // same object as in SavedStateL.
                cc.MainPanel.addSaveStateMIs();
                MenuItem load = Get<MenuItem>(cc.MainPanel, "loadMeasuresMI");
                Assert.Equal("Nahrání staršího stavu", load.Text);
                // The item text ends with the count of read devices from the file.
                Assert.EndsWith(", odečteno 1", load.MenuItems[0].Text);
                Assert.Same(AppContext.InstanceAC.SavedStateL[0], ((MenuItemMy)load.MenuItems[0]).TagMy);

                // With another password the state cannot be read back.
                AppContext.InstanceAC.LOGIN_PASSWORD = "jine";
                // restoreDevicesOffline is private and is called by reflection. With a different
                // password it cannot decrypt the save and returns false.
                Assert.False((bool)Call(cc, "restoreDevicesOffline", saved[0]));

                // A save that cannot be written keeps the one before it.
                Read(cc, "L2000005", 8197);
                Directory.CreateDirectory(Path.Combine(FileUtilsContext.MeasureDataMeasuresSave, "stav_all_2"));
                // The failed save returns false and the earlier file stays in place.
                Assert.False(cc.saveMeasures());
                Assert.True(File.Exists(saved[0].FullName));
            }
            finally
            {
                // A later list load must not offer this state (the restore question is a dialog).
                AppContext.InstanceAC.SavedStateL = null;
                // The password is set back to the one the earlier saves of this run are encrypted
                // with.
                AppContext.InstanceAC.LOGIN_PASSWORD = "heslo";
            }
        }

        [Fact]
        public void ReadingFileRestoresTheDeviceValues()
        {
            TestApp.Start();
            // A new data folder makes storeMeasure write into a place no other test uses.
            FileUtilsContext.CurrentDataFolder = NewDir().FullName;
            AppContext.InstanceAC.LOGIN_USERNAME = "obnova";
            AppContext.InstanceAC.LOGIN_PASSWORD = "heslo";
            DeviceMO dmo = new DeviceMO("L3000001", "12289", "WM", "", "");
            dmo.MeasureValues.Add("1.8.0", "00001.500*m3");
            dmo.MeasureValues.Add("C.1", "L3000001");
            // setNewAddress records a changed RF address, which must come back after the restore.
            dmo.setNewAddress("12290");

            // storeMeasure writes the encrypted file and records its name in dmo.FileName.
            FileUtils.storeMeasure(dmo, null);
            string name = dmo.FileName;
            Dictionary<string, string> values = dmo.MeasureValues;
            // clearData also empties FileName, so the name is put back before all data folders are
            // searched for the file.
            dmo.clearData();
            dmo.FileName = name;
            FileInfo stored = FileUtils.checkAllDirsForFile(dmo.FileName);
            dmo.restore(FileUtils.getFile(stored));

            Assert.EndsWith(".xml.bin", stored.Name);
            // Assert.Same shows that restore refills the device's existing dictionary. The count
            // of 2 shows that nothing left over from before the clear remains in it.
            Assert.Same(values, dmo.MeasureValues);
            Assert.Equal("00001.500*m3", dmo.MeasureValues["1.8.0"]);
            Assert.Equal(2, dmo.MeasureValues.Count);
            Assert.Equal("12290", dmo.NewAddrRF);
        }

        [Fact]
        public void ClearSavedDataDeletesOnlyFilesOlderThan30Months()
        {
            TestApp.Start();
            FileUtilsContext.CurrentDataFolder = NewDir().FullName;
            // These are the three data folders that clearSavedData sweeps; each one gets an old
            // file and a recent file.
            string[] dirs = { FileUtilsContext.MeasureDataMeasures, FileUtilsContext.MeasureDataMeasuresSave, FileUtilsContext.MeasureDataMeasuresExport_NEW };
            List<string> old = new List<string>(), recent = new List<string>();
            foreach (string dir in dirs)
            {
                Directory.CreateDirectory(dir);
                old.Add(Path.Combine(dir, "old"));
                recent.Add(Path.Combine(dir, "recent"));
                File.WriteAllText(old[old.Count - 1], "x");
                File.WriteAllText(recent[recent.Count - 1], "x");
                // The two files sit one day on either side of the 30-month limit, measured by
                // their last write time.
                File.SetLastWriteTime(old[old.Count - 1], DateTime.Now.AddMonths(-30).AddDays(-1));
                File.SetLastWriteTime(recent[recent.Count - 1], DateTime.Now.AddMonths(-30).AddDays(1));
            }

            // It returns true, every old file is gone and every recent file stays.
            Assert.True(FileUtils.clearSavedData());
            Assert.All(old, f => Assert.False(File.Exists(f)));
            Assert.All(recent, f => Assert.True(File.Exists(f)));
        }

        [Fact]
        public void MenuTogglesThresholdsAndExportIconsSurviveARestart()
        {
            ControllContext cc = TestApp.Start();
            MainPanel mp = cc.MainPanel;
            MenuItem quick = Get<MenuItem>(mp, "shortCmdOnMI"), units = Get<MenuItem>(mp, "hideUnitsInExportMI"), failed = Get<MenuItem>(mp, "displayAllFailed");
            // The starting states are kept, so the checks and the finally block work whichever way
            // the toggles started.
            bool[] before = { quick.Checked, units.Checked, failed.Checked };
            float warning = AppContext.InstanceAC.SettingTimeWarning.ActualVal;
            // The icon settings turn into a string of '0' and '1' characters, one per export icon;
            // the first character belongs to the first icon.
            string icons = AppContext.InstanceAC.ExportIconSettingsList.ToString();
            try
            {
                quick.PerformClick();
                units.PerformClick();
                failed.PerformClick();
                AppContext.InstanceAC.SettingTimeWarning.ActualVal = 1500;
                // The first icon's checkbox is flipped. Assigning the list back to itself then
                // goes through the property setter, so the change is stored.
                AppContext.InstanceAC.ExportIconSettingsList[0].getCheckBox().Checked = !AppContext.InstanceAC.ExportIconSettingsList[0].getCheckBox().Checked;
                AppContext.InstanceAC.ExportIconSettingsList = AppContext.InstanceAC.ExportIconSettingsList;

                // A restart reads the same two files again.
                AppProperties restarted = new AppProperties(
                    new FileInfo(FileUtilsContext.CurrentWorkingFolder + Path.DirectorySeparatorChar + "measureAppCfg.xml"),
                    new FileInfo(FileUtilsContext.AppWorkingDir + Path.DirectorySeparatorChar + "measureAppCfg.xml"));
                // Each toggle is stored as "1" for on and "0" for off, the opposite of the value
                // it started with.
                Assert.Equal(before[0] ? "0" : "1", restarted.getProperty("shortCmdOn"));
                Assert.Equal(before[1] ? "0" : "1", restarted.getProperty("hideUnitsInExport"));
                Assert.Equal(before[2] ? "0" : "1", restarted.getProperty("restrictFailedReadings"));
                Assert.Equal("1500", restarted.getProperty("timeWarning_actual"));
                // The expected string has its first character flipped and the rest unchanged; for
                // example "011" becomes "111".
                Assert.Equal((icons[0] == '0' ? "1" : "0") + icons.Substring(1), restarted.getProperty("exportsForIcon"));
            }
            finally
            {
                // Clicking each toggle again flips it back; the threshold and the icon setting get
                // their old values.
                quick.PerformClick();
                units.PerformClick();
                failed.PerformClick();
                AppContext.InstanceAC.SettingTimeWarning.ActualVal = warning;
                AppContext.InstanceAC.ExportIconSettingsList[0].getCheckBox().Checked = icons[0] != '0';
                AppContext.InstanceAC.ExportIconSettingsList = AppContext.InstanceAC.ExportIconSettingsList;
            }
        }

        [Fact]
        public void UserCopyOfTheConfigComesBeforeTheWorkingFolderCopy()
        {
            DirectoryInfo dir = NewDir();
            FileInfo orig = new FileInfo(Path.Combine(dir.FullName, "measureAppCfg.xml"));
            FileInfo user = new FileInfo(Path.Combine(dir.FullName, "user", "measureAppCfg.xml"));
            File.WriteAllText(orig.FullName, "<?xml version=\"1.0\"?><properties><a>orig</a><b>orig</b></properties>");
            Directory.CreateDirectory(user.DirectoryName);
            File.WriteAllText(user.FullName, "<?xml version=\"1.0\"?><properties><a>user</a></properties>");

            // The first argument is the working-folder copy and the second is the user copy.
            AppProperties props = new AppProperties(orig, user);
            // A key present in both files is read from the user copy, a key only in the
            // working-folder copy is read from there, and a missing key gives null.
            Assert.Equal("user", props.getProperty("a"));
            Assert.Equal("orig", props.getProperty("b"));
            Assert.Null(props.getProperty("c"));

            // setProperty writes to the user copy. A new instance reads the new value from it, and
            // the working-folder file stays unchanged.
            props.setProperty("b", "new");
            Assert.Equal("new", new AppProperties(orig, user).getProperty("b"));
            Assert.DoesNotContain("new", File.ReadAllText(orig.FullName));
        }
    }
}

/*
 * Drives the reading screens as one shared instance. loadData turns a parsed measure list into
 * lookup tables: street → number → "flat_lastName" → devices, plus tables by device ID, decimal RF
 * address and location. Each display method draws one level into centerPanel while
 * AppContext.StateCurrent records which. Handlers gather the RF addresses of selected devices for
 * AdapterCheck to read or command, and callbacks keyed by hexadecimal address then update each
 * DeviceMO's status and the progress list. saveMeasures writes an XML backup of all devices,
 * restoreDevicesState reads it back into the existing DeviceMO objects, and the exports hand the
 * device table to FileUtils delegates.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

using System.Reflection;

using app2.dataManipulation;
using app2.customGui;
using app_odmerovaFullFR.dataManipulation.workerThreads;
using System.IO;
using System.Xml;
using System.Text;
using app2.security;
using System.Collections.Generic;
using System.Threading;
using app2.utils;
using Redas.All.ClassLibrary.Comunication;
using app2.loginProcess;
using storageUtils;

namespace app2.contextContr{
        
        class ControllContext{
        const char PROP_SEPARATOR = ';';
        /// <summary>
        /// Aliases for the two service commands that get special handling in serviceCmdResult. The
        /// clear-maxima and tamper menu handlers and the "clrmx"/"clrtam" names in
        /// initDeviceServiceCommandMapping resolve to the same values.
        /// </summary>
        const RedasMeter.eCommand CMD_CLEAR_MAX = RedasMeter.eCommand.CMD_NULOVANI_MAX_S1;
        const RedasMeter.eCommand CMD_CLEAR_TAMPER = RedasMeter.eCommand.CMD_CLRTAM;
        public static int DEF_WIDTH =  440;
        public static int DEF_HEIGHT =  400;       
        /// <summary>
        /// Singleton holder. It is created on the first InstanceCC access and set to this again at
        /// the end of initControllContext.
        /// </summary>
        static ControllContext instance = null;
    
        LoginScreen loginScreen; 
        MainPanel mainPanel;
        ComboBox streetNameCB, streetNumCB;
        Label streetNameLB, emptyLB, streetNumLB;
        Button filterBT ;
        /// <summary>
        /// measureListHT holds the parsed AddrMO records. streetNameHT nests street → street number
        /// → "flat_lastName" → device table. allDevicesLocationHT maps device ID to its AddrMO,
        /// allDevicesDataHT maps device ID to its value dictionary, and allDevicesDMO_HT maps
        /// device ID to DeviceMO. allDevicesAddr_HT maps the decimal RF address, with leading zeros
        /// trimmed, to DeviceMO.
        /// </summary>
        Hashtable measureListHT, streetNameHT, allDevicesLocationHT, allDevicesDataHT, allDevicesDMO_HT, allDevicesAddr_HT;
       
        /// <summary>
        /// One list view per screen: flats, value rows for the main and detail views, devices of
        /// one flat, streets, street numbers, and the progress list shown while devices are read or
        /// commanded.
        /// </summary>
        MyListView1 flatNumbersLV, centerAllValLV, devicesLV, streetNamesLV, streetNumbersLV, measureTempLV;
        TreeView centerTV;
        /// <summary>
        /// Each holds only the node last added by initTreeView. turnOnTV and displayTV work on
        /// centerTV's nodes instead.
        /// </summary>
        TreeNode streetNameTN, streetNumberTN, flatNumberTN, devNumberTN;
        Panel centerPanel;
       
        AppContext appContext = null;
        
        RedasMeter Redas = null;

        GetMeasure gm = null;
        FileInfo measureListFI = null;
        AppProperties properties = null;
        /// <summary>
        /// Number fields of the manual reading panel, registered through
        /// setAndResetNumFieldManualMeasure and addNumFieldManualMeasure. Each field's Name becomes
        /// the value key when saveManualMeasure copies the inputs.
        /// </summary>
        List<NumInput> valuesManualMeasure = null;

        /// <summary>
        /// Handed to the export functions together with a status threshold.
        /// exportDataSimpleComplete_Silent and exportOverEmailComplete_Silent pass the first list.
        /// The exportDataSimple variants pass the second, and exportDataSimpleCompleteMulti_Silent
        /// pairs the second list with the ServiceCmdOK threshold.
        /// </summary>
        readonly List<MeasureStatus> statusListNotReadToExport = new List<MeasureStatus>(){MeasureStatus.Attempted, MeasureStatus.NotCompleted, MeasureStatus.Error_AddrId, MeasureStatus.Error_RfAddr};
        readonly List<MeasureStatus> statusListWErrsToExport = new List<MeasureStatus>(){MeasureStatus.Error_AddrId, MeasureStatus.Error_RfAddr};

        /// <summary>
        /// True shows every row. False hides streets, numbers and flats whose done count equals
        /// their total, and devices whose status is not ordered after Exported.
        /// </summary>
        bool showingAll;
        /// <summary>
        /// Set when a reading or service command run starts. It is cleared by setMeasureEnd, by a
        /// confirmed recordStop, or when a service command has nothing to send. filterItem_Clicked
        /// refuses to navigate while it is set, and testCheckEndReadAndExport polls it.
        /// </summary>
        bool measureInProgress;
        // Set while the read-place list collects addresses, so that nothing is marked Attempted.
        bool collectOnly;

        /// <summary>
        /// The three export strategies: one file, several files, and a zipped file for e-mail.
        /// launchExport invokes them with the device table.
        /// </summary>
        AppContext.ExportSpecificDelegate exportSpecificDelegate_DS = new AppContext.ExportSpecificDelegate(app2.dataManipulation.FileUtils.measuresSimpleToSingleFile);
        AppContext.ExportSpecificDelegate exportSpecificDelegate_DSCM = new AppContext.ExportSpecificDelegate(app2.dataManipulation.FileUtils.measuresSimpleToMultipleFile);
        AppContext.ExportSpecificDelegate exportSpecificDelegate_MSTZFE = new AppContext.ExportSpecificDelegate(app2.dataManipulation.FileUtils.measuresSimpleToZippedFileEmail);
        #region singleton

        /// <summary>
        /// Scratch fields shared by many methods. devMOTemp in particular is overwritten by most
        /// lookups, and searchLviManually reads it, so it must point at the wanted device before
        /// that search runs.
        /// </summary>
        DeviceMO devMOTemp;
        AddrMO tempAMO;
        DialogResult dialogResTemp;
        /// <summary>
        /// Cursor into measureTempLV. It holds the row of the device currently being read and is
        /// kept between markDeviceTempInit_addrDec, displayMeasureProcessing and markDeviceTempDone
        /// calls.
        /// </summary>
        ListViewItem tempLvi;

        /// <summary>
        /// Private, so InstanceCC is the only way to get an instance.
        /// </summary>
        private ControllContext(){
            
        }
        
        /// <summary>
        /// Creates the instance on first access; later calls return the same object.
        /// </summary>
        public static ControllContext InstanceCC{
            get{
                if (instance == null){
                    instance = new ControllContext();
                }
                return instance;
            }
        }
        
        #endregion

        /// <summary>
        /// Config is loaded before the lists are built, because createDeviceList_melbelioCheck
        /// reads the feature flags it sets.
        /// </summary>
        public void initControllContext(){
            loadAppConfigFile();
            // Filled by initHTs during loadData. It must exist before then because initHTs only
            // adds to it.
            allDevicesAddr_HT = new Hashtable();
            showingAll = true;

            centerTV = new TreeView();
            // Anchored on all four sides so the tree follows the center panel's size.
            centerTV.Anchor= (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right);
            centerTV.Size = new System.Drawing.Size(420, 400);
            appContext = AppContext.InstanceAC;
            streetNameCB = new ComboBox();
            streetNumCB = new ComboBox();
            streetNameLB = new Label(); streetNameLB.Text = "Jméno ulice";
            streetNumLB = new Label(); streetNumLB.Text = "Číslo popisné";
            filterBT = new Button();filterBT.Text = "filtruj";
            
            emptyLB = new Label();
            // Changing the street refills the street number box; the filter button runs
            // filterClicked.
            streetNameCB.SelectedIndexChanged += new System.EventHandler(cbStreetNameChanged);
            filterBT.Click += new EventHandler(filterClicked);
            allDevicesLocationHT = new Hashtable();
            allDevicesDataHT = new Hashtable();
            // The leading strings are column headers, and setColumnWidth takes one width per
            // column in the same order.
            flatNumbersLV = new MyListView1("byt č.", "patro", "jméno", "hotovo", 2, true);
            flatNumbersLV.setColumnWidth(85, 45, 230, 80);
            
            centerAllValLV = new MyListView1("položka odečtu", "hodnota", 0, false);
            centerAllValLV.setColumnWidth(240, 240);            
            
            streetNamesLV = new MyListView1("ulice", "oblast", "hotovo", 0, false);
            streetNamesLV.setColumnWidth(210, 180, 80);
            
            streetNumbersLV = new MyListView1("č.p.", "hotovo", 1, true);
            streetNumbersLV.setColumnWidth(210, 80);
            
            measureTempLV = new MyListView1("id zařízení", "ulice, č.p, č.b, jméno příjmení", "odečteno", 1, false);
            measureTempLV.setColumnWidth(85, 195, 140);
            // Assigned through the MainPanel property. createDeviceList_melbelioCheck below uses
            // both this panel and devicesLV, so it must stay after both are created.
            MainPanel = new MainPanel();
            devicesLV = new MyListView1("id zařízení", "typ", "odečteno", "pozn", "O.M.", 1, true);
            createDeviceList_melbelioCheck();
            // Ensures InstanceCC returns this object from now on.
            instance = this;
        }
        
        /// <summary>
        /// Chooses the working folder. On platforms whose name starts with "WinCE" it is the folder
        /// of the calling assembly's CodeBase; elsewhere it is the process's current directory.
        /// </summary>
        public static void setCurrentWorkingDirectory(){
            if(!System.Environment.OSVersion.Platform.ToString().StartsWith("WinCE")){
                
                /* working directory of measure application */
                storageUtils.FileUtilsContext.CurrentWorkingFolder = Directory.GetCurrentDirectory();
            }else{
                string path = Assembly.GetCallingAssembly().GetName().CodeBase;
                path.Substring(0, path.LastIndexOf("\\"));
                // A FileInfo on the assembly path gives its containing folder through Directory.
                FileInfo fi = new FileInfo(path);
                
                storageUtils.FileUtilsContext.CurrentWorkingFolder = fi.Directory.FullName;
            }
            // Runs after the working folder is set; the returned value is not kept here.
            FileUtilsLib.prepareMeasureDataMeasuresExport_NEW();
        }

        #region packs

        public LoginScreen LoginScreen{
            get{
                return loginScreen;
            }
            set{
                loginScreen = value;
            }
        }
        public MainPanel MainPanel{
            get{
                return mainPanel;
            }
            set{
                mainPanel = value;
            }
        }
        #endregion
        /// <summary>
        /// Also reached from the MeasureListFI setter, with the measure list's directory.
        /// </summary>
        public void setCurrentDataDirectory(string directory){
            FileUtilsContext.CurrentDataFolder = directory;
        }

        
        /// <summary>
        /// Docks the street number list over the center panel and records that screen as current.
        /// </summary>
        public void tryDisplayList(){
            mainPanel.SuspendLayout();
            streetNumbersLV.Dock = System.Windows.Forms.DockStyle.Fill;        
            centerPanel.Controls.Add(streetNumbersLV);
            appContext.StateCurrent = StateScreen.StreetNumbers;
        }
        
        /// <summary>
        /// Reads every stored measure file of the logged-in user. Content starting with "&lt;?"
        /// becomes a DeviceMO that replaces any entry with the same device ID, so the last file
        /// read for an ID wins. A DeviceMO without an ID is skipped.
        /// </summary>
        private void experimentXml(){
            ArrayList alAll = FileUtils.loadMeasureFiles(AppContext.InstanceAC.LOGIN_USERNAME);
            
            if(alAll.Count>0){
                DeviceMO dmo ;
                string devID, fileContent;
                foreach(FileInfo fi in alAll){
                    fileContent= FileUtils.getFile(fi) ;
                    if(fileContent != null){
                        if(fileContent.StartsWith("<?")){ 
                            dmo = new DeviceMO(fileContent);
                            devID = dmo.DeviceID;
                            if(devID != null){
                                if(allDevicesDMO_HT.ContainsKey(devID)){
                                    allDevicesDMO_HT.Remove(devID);
                                }
                                allDevicesDMO_HT.Add(devID, dmo);
                            }
                        }
                    }
                }   
            }
        }
        
        
        /// <summary>
        /// Order: show the window, set the save-state base path, build everything from the document
        /// (loadData may offer to restore a saved state), then add the save-state menu items.
        /// </summary>
        public void launchMainPanel(XmlDocument xd){

            mainPanel.Show();
            setSaveStateFI();
            loadData(xd);
            mainPanel.addSaveStateMIs();
        }

        /// <summary>
        /// Takes anything from the first '.' onward off the login, then a suffix "_ML", "_ml" or
        /// "_Ml". For example "novak_ML.xml" becomes "novak". The result names the user's files.
        /// Returns null when validation of the list file throws.
        /// </summary>
        public XmlDocument loginPass(string loginTmp, string passTmp, string filePath){
            // Setting MeasureListFI also points the data folder at the list file's directory.
            InstanceCC.MeasureListFI = new FileInfo(filePath);

            string userName = loginTmp;

            string password = passTmp;
            int indexOf;
            // Only a '.' after the first character cuts the name: ".abc" keeps its leading dot,
            // while "abc.xml" becomes "abc".
            if((indexOf = userName.IndexOf('.'))>0){
                userName = userName.Substring(0, indexOf    );
            }
            if(userName.EndsWith("_ML") || userName.EndsWith("_ml") ||userName.EndsWith("_Ml")){
                // A name that is exactly "_ML" is kept as it is, never reduced to an empty string.
                if(userName.Length > 3){
                    userName = userName.Substring(0, userName.Length-3);
                }
            }
            // The trimmed name is what loadMeasureFiles, getOldesMeasureSaveFI_alternative and the
            // test export file name use.
            AppContext.InstanceAC.LOGIN_USERNAME = userName;
            AppContext.InstanceAC.LOGIN_PASSWORD = password;
            string loginCodedSHA1 = Convert.ToBase64String(CryptoUtils.getSHA1Hash(loginTmp));
            string passwordCodedSHA1 = Convert.ToBase64String(CryptoUtils.getSHA1Hash(passTmp));

            try{
                // Any exception while validating gives null, so a null result covers every kind of
                // failure.
                return FileUtils.validateUser(InstanceCC.MeasureListFI);

            }catch(Exception){
                return null;
            }
        }

        /// <summary>
        /// Stores the per-user base path for save-state files; storeAppStatus appends the device
        /// count to it.
        /// </summary>
        public void setSaveStateFI(){
            AppContext.InstanceAC.SaveStateBasePath = FileUtils.getOldesMeasureSaveFI_alternative(AppContext.InstanceAC.LOGIN_USERNAME);
        }

        /// <summary>
        /// Order matters. Parsing fills measureListHT and allDevicesDMO_HT, and initHTs needs both
        /// to build streetNameHT and the address table. initDevicesDs adds the location and value
        /// tables, and initTreeView reads streetNameHT. displayFilter draws the filter and
        /// updateFilterContext fills its boxes. Only then is a saved state offered, so it restores
        /// into DeviceMO objects that already exist.
        /// </summary>
        public void loadData(XmlDocument xd){
                measureListHT = ParseMeasureList.parseFileFromDoc(xd);
                allDevicesDMO_HT = ParseMeasureList.getDevicesDMO_HT();
                initHTs();
                initDevicesDs();
                initTreeView();
                displayFilter();
                updateFilterContext();

                initRestoreDevicesOffline();
                mainPanel.infoWindowSet(AppContext.BOTTON_INFO_LIST_DOWNLOADED);
                mainPanel.enableButtons();
        }
        
        public void processButtonEvent(object src, EventArgs eb){
            // The sender must be a MyImageButton; any other sender makes the cast throw
            // InvalidCastException.
            string name = ((MyImageButton)src).Name ;
            ArrayList tempAL;
            
            switch (name){
                case "record":
                    mainPanel.disableButtons();
                    // The buttons are disabled before the address list is built; the else branch
                    // below re-enables them when no device qualifies.
                    measureInProgress = true;
                    mainPanel.infoWindowSet(AppContext.BOTTON_INFO_REC_START);
                    
                    
                    // Building the list marks each collected device Attempted, so the progress
                    // list shows them as pending.
                    if((tempAL = setArrayListForMeasure()) != null && tempAL.Count > 0){
                        // With port checking on, AdapterCheck first checks the adapter using the
                        // center panel; otherwise it takes the timeout path. Both branches switch
                        // to InsideMeasure_dev without the usual state update.
                        if(AppContext.InstanceAC.CheckComPorts){
                            AppContext.InstanceAC.setStateCurrent_noUpdate(StateScreen.InsideMeasure_dev);
                            AdapterCheck.InstanceAC.initCheckAdapter(centerPanel, tempAL);
                        }else{
                            AppContext.InstanceAC.setStateCurrent_noUpdate(StateScreen.InsideMeasure_dev);
                            AdapterCheck.InstanceAC.initTimoutCommAdaptSet(tempAL);
                        }
                        // Shows one progress row per collected address, in list order, which
                        // markDeviceTempInit_addrDec expects.
                        setTempValLV(tempAL);
                    }else{
                        mainPanel.enableButtons();
                        mainPanel.infoWindowAdd("V kontextu nejsou žádná měřidla");
                    }
                    break;

                case "recordStop":
                    // The default answer is No. Only the flag is cleared here; nothing else is
                    // stopped by this method.
                    if(measureInProgress && (dialogResTemp=MessageBox.Show("Opravdu si přejete ukončit probíhající odečet(po doběhnutí aktuálního)?", "Ukončení odečtu", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))== DialogResult.Yes){
                        measureInProgress = false;
                        mainPanel.infoWindowAdd("Odečet je právě ukončován...");
                    }
                    break;

                case "filled":
                    showFilled();
                    break;

                case "notFilled":
                    showNotFilled();
                    break;

                case "goDown":
                    moveDown();
                    break;

                case "goUp":
                    moveUp();
                    break;

                case "export":
                    exportDataFromIcon();
                    break;
                default:
                    ((MyImageButton)src).Text = "macknuto";
                    break;
            }
        }

        public void setMeasureEnd(){
            measureInProgress = false;
        }

        public bool MeasureInProgress{
            get{
                return measureInProgress;
            }
        }

        public void setFrameTitle(string title){
            mainPanel.Text =  title;   
        }
        /// <summary>
        /// Ignored while a run is in progress, so the lists are not redrawn under the progress
        /// view.
        /// </summary>
        public void filterItem_Clicked(object src, EventArgs eb){ 
            if(!measureInProgress){
                moveDown();    
            }
        }
        public void ItemCheck_Event(object src, EventArgs eb){
               System.Console.WriteLine("ItemCheck_Event");     
        }
        public void ItemChecked_Event(object src, EventArgs eb){
               System.Console.WriteLine("ItemChecked_Event");     
        }

        /// <summary>
        /// Any list view selection refreshes the read-place list box, whose contents depend on the
        /// current selection.
        /// </summary>
        public void SelectedIndexChanged_Event(object sender, EventArgs e){
            ListView lv = sender as ListView;
            if(lv != null){
                setUniqueNotesListBox();
            }
        }

        /// <summary>
        /// Moves one level deeper from the current screen. It returns false when the step is
        /// refused: no street or number in context on the street number screen, or not exactly one
        /// suitable device on the device screens.
        /// </summary>
        private bool moveDown(){
        switch(appContext.StateCurrent){
            case StateScreen.Downloaded:
                // A freshly loaded list goes to the filter first.
                displayFilter();
                break;
            case StateScreen.Filter:
                displayStreetNames();
                break;

            case StateScreen.StreetNames:
                // Takes the street selected in the list into the context before listing its
                // numbers.
                updateStreetName();
                displayStreetNumbers();
                break;
            case StateScreen.StreetNumbers:
                updateStreetNumber();
                if(appContext.StreetName != null && appContext.StreetNumber !=null){
                    // getAddrMO with a null flat and last name returns every flat under that
                    // street number.
                    displayFlats(getAddrMO(appContext.StreetName, appContext.StreetNumber, null, null));
                }else{
                    return false;
                }
                break;
            case StateScreen.FlatNumbers:
                // Takes the selected flat, with its last name from the row Tag, before listing its
                // devices.
                updateFlatNumber();
                displayDevices2();
                break;
            case StateScreen.MeasureDevices:
                // The first call sets DeviceNumber when exactly one row is selected; the call in
                // the condition repeats it to test the count. Any status other than the four
                // unread ones and the two address/ID errors passes. For example, one selected
                // device with status Ok opens its main values, while Attempted shows the message.
                updateDevicesList(devicesLV);
                if((appContext.DeviceNumber != null && updateDevicesList(devicesLV).Count == 1 && allDevicesDMO_HT.ContainsKey(AppContext.InstanceAC.DeviceNumber) && 
                    ((DeviceMO)allDevicesDMO_HT[appContext.DeviceNumber]).MeasureStatus != MeasureStatus.NotMeasured && 
                    ((DeviceMO)allDevicesDMO_HT[appContext.DeviceNumber]).MeasureStatus != MeasureStatus.NotDefined &&
                    ((DeviceMO)allDevicesDMO_HT[appContext.DeviceNumber]).MeasureStatus != MeasureStatus.Attempted &&
                    ((DeviceMO)allDevicesDMO_HT[appContext.DeviceNumber]).MeasureStatus != MeasureStatus.NotCompleted &&
                    ((DeviceMO)allDevicesDMO_HT[appContext.DeviceNumber]).MeasureStatus != MeasureStatus.Error_AddrId &&
                    ((DeviceMO)allDevicesDMO_HT[appContext.DeviceNumber]).MeasureStatus != MeasureStatus.Error_RfAddr)){
                    displayMainValues();
                }else{
                    mainPanel.infoWindowAdd("Musíte vybrat jedno odměřené zařízení");
                    return false;
                }
                break;
            case StateScreen.MeasureMain:
                displayAllValues();
                break;
            case StateScreen.InsideMeasure_dev:
                updateDevicesList(measureTempLV);
                // Same test for the progress list, except that devices marked Error_AddrId or
                // Error_RfAddr may be opened here.
                if((appContext.DeviceNumber != null && updateDevicesList(measureTempLV).Count == 1 && allDevicesDMO_HT.ContainsKey(AppContext.InstanceAC.DeviceNumber) && 
                    ((DeviceMO)allDevicesDMO_HT[appContext.DeviceNumber]).MeasureStatus != MeasureStatus.NotMeasured && 
                    ((DeviceMO)allDevicesDMO_HT[appContext.DeviceNumber]).MeasureStatus != MeasureStatus.NotDefined &&
                    ((DeviceMO)allDevicesDMO_HT[appContext.DeviceNumber]).MeasureStatus != MeasureStatus.Attempted &&
                    ((DeviceMO)allDevicesDMO_HT[appContext.DeviceNumber]).MeasureStatus != MeasureStatus.NotCompleted)){
                    displayMainValues_FromMeasure();
                }else{
                    mainPanel.infoWindowAdd("Musíte vybrat jedno odměřené zařízení");
                    return false;
                }
                break;
            case StateScreen.InsideMeasure_mainVal:
                displayAllValues_insideMeasure();
                break;
            case StateScreen.InsideMeasure_detail:
                break;
        }
        // The read-place list box follows each successful move.
        setUniqueNotesListBox();
        return true;
    }
    
    /// <summary>
    /// Moves one level up and clears the context field of the level being left, so later reads and
    /// commands are no longer narrowed to it.
    /// </summary>
    private void moveUp(){
        switch(appContext.StateCurrent){
            case StateScreen.StreetNames:
                displayFilter();
                break;
            case StateScreen.StreetNumbers:
                displayStreetNames();
                appContext.StreetName = null;
                break;
            case StateScreen.FlatNumbers:
                displayStreetNumbers();
                appContext.StreetNumber = null;
                break;
            case StateScreen.MeasureDevices:
                // Without a street and number in context, the device screen stays as it is.
                if(appContext.StreetName != null && appContext.StreetNumber !=null){
                    displayFlats(getAddrMO(appContext.StreetName, appContext.StreetNumber, null, null));
                    appContext.FlatNumber = null;
                    appContext.LastName = null;
                }
                break;
            case StateScreen.MeasureMain:
                displayDevices2();
                appContext.DeviceNumber = null;
                break;
            case StateScreen.MeasureDetail:
                displayDevices2();
                appContext.DeviceNumber = null;
                break;
            case StateScreen.InsideMeasure_dev:
                // Leaving the progress list returns, through restoreState, to the screen shown
                // before the run.
                restoreState();
                break;
            case StateScreen.InsideMeasure_mainVal:
                // Puts the progress list back in place of the value list and drops the info line
                // that displayMainValues_continue added.
                centerPanel.Controls.Remove(centerAllValLV);
                measureTempLV.Enabled = true;
                centerPanel.Controls.Add(measureTempLV);
                mainPanel.infoWindowRemLast();
                AppContext.InstanceAC.setStateCurrent_noUpdate(StateScreen.InsideMeasure_dev);
                appContext.DeviceNumber = null;
                break;
            case StateScreen.InsideMeasure_detail:
                // The detail view inside a run goes straight back to the progress list, skipping
                // the main values.
                centerPanel.Controls.Remove(centerAllValLV);
                centerPanel.Controls.Add(measureTempLV);
                mainPanel.infoWindowRemLast();
                AppContext.InstanceAC.setStateCurrent_noUpdate(StateScreen.InsideMeasure_dev);
                appContext.DeviceNumber = null;
                break;
        }
        setUniqueNotesListBox();
    }

        /// <summary>
        /// Creates the progress panel through mainPanel on first use, then reuses the one stored on
        /// AppContext.
        /// </summary>
        private DisplayStateMyI getAndInitDisplayStateMyI(StateHolderMy stateHolderMy){
            if(AppContext.InstanceAC.DisplayStateMyI == null){
                AppContext.InstanceAC.DisplayStateMyI = mainPanel.createProgressDisplayPanel();
            }
            return AppContext.InstanceAC.DisplayStateMyI;
        }
    
        /// <summary>
        /// Same switch as returnFromNotComplete. Street-level screens move one level down, the
        /// filter and value screens show a message, and any other state reports an internal error
        /// code.
        /// </summary>
        private void removeComplete(){
            switch(appContext.StateCurrent){
            case StateScreen.Downloaded:
            case StateScreen.Filter:
                mainPanel.infoWindowSet("V tomto kontextu nelze zobrazit nekompletni odmery");
                break;
            case StateScreen.StreetNames:
                updateStreetName();
                displayStreetNumbers();
                break;
            case StateScreen.StreetNumbers:
                updateStreetNumber();
                if(appContext.StreetName != null && appContext.StreetNumber !=null){
                    displayFlats(getAddrMO(appContext.StreetName, appContext.StreetNumber, null, null));
                }
                break;
            case StateScreen.FlatNumbers:
                updateFlatNumber();
                displayDevices2();
                break;
            case StateScreen.MeasureDevices:
                updateDevicesList(devicesLV);
                displayMainValues();
                break;
            case StateScreen.MeasureMain:
            case StateScreen.MeasureDetail:
                mainPanel.infoWindowSet("V tomto kontextu nelze zobrazit nekompletni odmery");
                break;
            default:
                mainPanel.infoWindowSet("internal error: CC_CC_SNC");
                break;
            }
        }
        
        private void returnFromNotComplete(){
            switch(appContext.StateCurrent){
                case StateScreen.Downloaded:
                case StateScreen.Filter:
                    mainPanel.infoWindowSet("V tomto kontextu nelze zobrazit nekompletni odmery");
                    break;
                case StateScreen.StreetNames:
                    updateStreetName();
                    displayStreetNumbers();
                    break;
                case StateScreen.StreetNumbers:
                    updateStreetNumber();
                    if(appContext.StreetName != null && appContext.StreetNumber !=null){
                        displayFlats(getAddrMO(appContext.StreetName, appContext.StreetNumber, null, null));
                    }
                    break;
                case StateScreen.FlatNumbers:
                    updateFlatNumber();
                    displayDevices2();
                    break;
                case StateScreen.MeasureDevices:
                    updateDevicesList(devicesLV);
                    displayMainValues();
                    break;
                case StateScreen.MeasureMain:
                case StateScreen.MeasureDetail:
                    mainPanel.infoWindowSet("V tomto kontextu nelze zobrazit nekompletni odmery");
                    break;
                default:
                    mainPanel.infoWindowSet("internal error: CC_CC_SNC");
                    break;
            }
        }
        
        
        /// <summary>
        /// By default the reading respects the read-place list box.
        /// </summary>
        private ArrayList setArrayListForMeasure(){
            return setArrayListForMeasure(true);
        }
        /// <summary>
        /// Returns the RF addresses to read for the current screen, or null when there are none.
        /// Every address collected is marked Attempted unless collectOnly is set.
        /// </summary>
        private ArrayList setArrayListForMeasure(bool considerReadPlace){
            ArrayList resultAL = new ArrayList(), tempArrayAL;
            switch(appContext.StateCurrent){
                case StateScreen.StreetNumbers:
                    // Several selected street numbers are read one by one by setting StreetNumber
                    // for each. It is left null afterwards, so the context no longer names a
                    // number.
                    tempArrayAL = updateStreetNumber();
                    if(tempArrayAL != null && tempArrayAL.Count > 1){
                        foreach(string sn in tempArrayAL){
                            AppContext.InstanceAC.StreetNumber = sn;
                            resultAL.AddRange(getAddressForMeasure(considerReadPlace));
                        }
                        AppContext.InstanceAC.StreetNumber = null;
                        return resultAL;
                    }else if(tempArrayAL != null && tempArrayAL.Count == 1){
                        return getAddressForMeasure(considerReadPlace);    
                    }
                    break;
                    
                case StateScreen.FlatNumbers:
                    // Entries are [flat number, last name] pairs, because the flat key in
                    // streetNameHT needs both.
                    tempArrayAL = updateFlatNumber();
                    if(tempArrayAL != null && tempArrayAL.Count > 1){
                        foreach(string[] sn in tempArrayAL){
                            AppContext.InstanceAC.FlatNumber = sn[0];
                            AppContext.InstanceAC.LastName = sn[1];
                            resultAL.AddRange(getAddressForMeasure(considerReadPlace));
                        }
                        // Reset after the loop so the context names no single flat.
                        AppContext.InstanceAC.FlatNumber = null;
                        AppContext.InstanceAC.LastName = null;
                        return resultAL;
                    }else if(tempArrayAL != null && tempArrayAL.Count == 1){
                        return getAddressForMeasure(considerReadPlace);    
                    }else{
                        // Nothing selected: every device in the current context is read, for
                        // example the whole street number when FlatNumber and LastName are null.
                        resultAL = getAddressForMeasure(considerReadPlace);
                        if(resultAL!=null && resultAL.Count>0){
                            return resultAL;
                        }
                    }
                    break;

                case StateScreen.MeasureDevices:
                    // The device screen honours the read-place filter; the progress list does not.
                    return continueDevicesMeasureTry(devicesLV, resultAL, true);
                case StateScreen.InsideMeasure_dev:
                    return continueDevicesMeasureTry(measureTempLV, resultAL, false);
                // These screens return null without a message; any state not listed adds one.
                case StateScreen.StreetNames:
                case StateScreen.MeasureMain:
                case StateScreen.MeasureDetail:
                    break;
                default:
                    mainPanel.infoWindowAdd("nejste v kontextu pro odměr");
                    break;
            }
            
            return null;
        }
        
        /// <summary>
        /// The parameter shadows the devicesLV field. A selected device qualifies when its status
        /// is ordered after Exported, is not an address or ID error, and its read place fits.
        /// </summary>
        private ArrayList continueDevicesMeasureTry(MyListView1 devicesLV, ArrayList resultAL, bool considerReadPlace){
            ArrayList tempArrayAL = updateDevicesList(devicesLV);
            if(tempArrayAL != null && tempArrayAL.Count > 0){
                foreach(string deviceID in tempArrayAL){
                    if(((DeviceMO)allDevicesDMO_HT[deviceID]).MeasureStatus > MeasureStatus.Exported &&
                        ((DeviceMO)allDevicesDMO_HT[deviceID]).MeasureStatus != MeasureStatus.Error_AddrId &&
                        ((DeviceMO)allDevicesDMO_HT[deviceID]).MeasureStatus != MeasureStatus.Error_RfAddr &&
                        checkReadPlaceAvail(deviceID, considerReadPlace)){
                        // NewAddrRF, set by a manual address change, takes precedence over the
                        // address from the list.
                        resultAL.Add(string.IsNullOrEmpty(((DeviceMO)allDevicesDMO_HT[deviceID]).NewAddrRF)?((DeviceMO)allDevicesDMO_HT[deviceID]).AddressRF:((DeviceMO)allDevicesDMO_HT[deviceID]).NewAddrRF);
                        // Skipped while getUniqueNotesUnderAddress only collects, so browsing does
                        // not mark devices Attempted.
                        if(!collectOnly){
                            ((DeviceMO)allDevicesDMO_HT[deviceID]).MeasureStatus = MeasureStatus.Attempted;
                        }
                    }
                }
                // Returned even when empty, which happens when rows were selected but none
                // qualified; callers check Count.
                return resultAL;
            }else{
                // With nothing selected, the progress list retries every row still readable, while
                // the device list falls back to the whole context.
                if(devicesLV==measureTempLV){resultAL = getFailDevForMeasure();}
                else{resultAL = getAddressForMeasure(considerReadPlace);}
                
                if(resultAL!=null && resultAL.Count>0){
                    return resultAL;
                }  
            }
            return null;
        }

        /// <summary>
        /// Collects the addresses of every progress row whose status still allows a reading. The
        /// first sub-item of each row is the device ID. Unlike getAddressForMeasure, it neither
        /// marks devices Attempted nor checks the read place.
        /// </summary>
        private ArrayList getFailDevForMeasure(){
            ArrayList resultAL = new ArrayList();

            foreach(ListViewItem item in measureTempLV.Items){
                devMOTemp = ((DeviceMO)allDevicesDMO_HT[item.SubItems[0].Text]);
                if(checkStateMeasureAvail(devMOTemp.DeviceID)){
                    resultAL.Add(string.IsNullOrEmpty(devMOTemp.NewAddrRF)?devMOTemp.AddressRF:devMOTemp.NewAddrRF);
                }
            }
            return resultAL;
        }
        
        /// <summary>
        /// Collects the readable devices of every AddrMO that matches the context. With StreetName
        /// null no AddrMO matches and the list is empty.
        /// </summary>
        private ArrayList getAddressForMeasure(bool considerReadPlace){
            ArrayList resultAL = new ArrayList();
            List<AddrMO> listTemp = getAddrMO(appContext.StreetName, appContext.StreetNumber, appContext.FlatNumber, appContext.LastName);
            

            foreach(AddrMO amo in listTemp){
                foreach(string s in amo.DevicesHT.Keys){
                    if(checkStateMeasureAvail(s)&& checkReadPlaceAvail(s, considerReadPlace)){
                        resultAL.Add(string.IsNullOrEmpty(((DeviceMO)allDevicesDMO_HT[s]).NewAddrRF)?((DeviceMO)allDevicesDMO_HT[s]).AddressRF:((DeviceMO)allDevicesDMO_HT[s]).NewAddrRF);
                        if(!collectOnly){
                            ((DeviceMO)allDevicesDMO_HT[s]).MeasureStatus = MeasureStatus.Attempted;
                        }
                    }
                }
            }
            return resultAL;
        }

        /// <summary>
        /// Readable means NotMeasured, NotDefined, Attempted or NotCompleted. Failed attempts may
        /// therefore be retried, while read, exported and error states are skipped.
        /// </summary>
        private bool checkStateMeasureAvail(string devId){
            if((((DeviceMO)allDevicesDMO_HT[devId]).MeasureStatus == MeasureStatus.NotMeasured) ||
                (((DeviceMO)allDevicesDMO_HT[devId]).MeasureStatus == MeasureStatus.NotDefined) ||
                (((DeviceMO)allDevicesDMO_HT[devId]).MeasureStatus == MeasureStatus.Attempted) ||
                (((DeviceMO)allDevicesDMO_HT[devId]).MeasureStatus == MeasureStatus.NotCompleted)){
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passes when filtering is off for this call, read places are disabled, the device's read
        /// place equals the selected entry ignoring case, or the first entry (index 0) is selected.
        /// The first entry therefore admits every device.
        /// </summary>
        private bool checkReadPlaceAvail(string devId, bool considerReadPlace){

            string readPlace = mainPanel.getSelectedFromListBox();
            int readPlaceId = mainPanel.getSelectedIndexFromListBox();
            
            if(!considerReadPlace || !AppContext.IS_READPLACE || string.Compare(((DeviceMO)allDevicesDMO_HT[devId]).ReadPlace , readPlace, true)==0 ||  readPlaceId == 0 ){

                return true;
            }

            return false;
        }

        /// <summary>
        /// Passes the list on with a null original ID; saveManulAddress makes the same call with
        /// the device's ID.
        /// </summary>
        public void startMeasure(ArrayList tempAL){
            gm.measureContext(tempAL, null);
        }

        public void enableButtons(){
            mainPanel.enableButtons();
        }
        
        /// <summary>
        /// Both filter buttons only set showingAll, switch the button state and redraw the current
        /// screen.
        /// </summary>
        private void showFilled(){
            showingAll = true;
            mainPanel.enableFilledBT();
            displayCurrent();
        }
        
        private void showNotFilled(){
            showingAll = false;
            mainPanel.enableNotFilledBT();
            displayCurrent();
        }
        
        /// <summary>
        /// Redraws the current level after a filter change. Each case first re-reads the selection
        /// of the level above; for example, the street number screen takes the street from the
        /// street list.
        /// </summary>
        public void displayCurrent(){
            switch(appContext.StateCurrent){
                case StateScreen.StreetNames:
                    displayStreetNames();
                    break;
                case StateScreen.StreetNumbers:
                    updateStreetName();
                    displayStreetNumbers();
                    break;
                case StateScreen.FlatNumbers:
                    updateStreetNumber();
                    if(appContext.StreetName != null && appContext.StreetNumber !=null){
                        displayFlats(getAddrMO(appContext.StreetName, appContext.StreetNumber, null, null));
                    }    
                    break;
                case StateScreen.MeasureDevices:
                    updateFlatNumber();
                    displayDevices2();
                    break;
                case StateScreen.Downloaded:
                case StateScreen.Filter:
                case StateScreen.MeasureMain:
                case StateScreen.MeasureDetail:
                default:            
                    break;
            }
        }
    
        private void filterClicked(object src, EventArgs eb){
            // With the "all" entry chosen, the street's numbers are shown; otherwise the flats of
            // the chosen number. In the first case updateAfterFilterPressed puts the "all" text
            // into StreetNumber until a number is picked.
            if(streetNumCB.SelectedItem.ToString().Equals(AppContext.STRING_ALL)){
                List<AddrMO>l = getAddrMO(streetNameCB.SelectedItem.ToString(), null, null, null);
                updateAfterFilterPressed();
                displayStreetNumbers();
            }else{
                List<AddrMO>l = getAddrMO(streetNameCB.SelectedItem.ToString(), streetNumCB.SelectedItem.ToString(), null, null);
                updateAfterFilterPressed();
                displayFlats(l);
            }
            
        }
    
        /// <summary>
        /// Alternative loader: parses the measure list stored through FileUtils.loadML into
        /// measureListHT and allDevicesDMO_HT. Returns false, with a message, when nothing is
        /// stored.
        /// </summary>
        bool initParse(){
            string s = FileUtils.loadML();
            
            if(s==null){
                mainPanel.infoWindowAdd("seznam odmeru neni ulozen");
                return false;
            }
            measureListHT = ParseMeasureList.parseFile(s);
            
            allDevicesDMO_HT= ParseMeasureList.getDevicesDMO_HT();
            return true;
        }
        
        /// <summary>
        /// Each of these three handlers adds its prefix and the sender's text to the info window.
        /// </summary>
        public void aaa(object obj, EventArgs ea){
            mainPanel.infoWindowAdd("aaa: "+obj.ToString());
        }
        public void bbb(object obj, EventArgs ea){
            mainPanel.infoWindowAdd("bbb: "+obj.ToString());
        }
        public void ccc(object obj, EventArgs ea){
            mainPanel.infoWindowAdd("ccc: "+obj.ToString());
        }


        /// <summary>
        /// Rebuilds the filter form in the center panel. The same control objects are reused, so
        /// the combo box selections survive switching screens.
        /// </summary>
        public void displayFilter(){
            Panel tempP = mainPanel.getCenterPanel();
            tempP.Controls.Clear();
            
            emptyLB.Height = 30;
            streetNameLB.Height = 30;
            // The combo boxes are sized to the panel minus a small margin.
            streetNameCB.Width = tempP.Width-10;
            streetNameCB.DropDownStyle = ComboBoxStyle.DropDownList;
            
            streetNumLB.Height = 30;
            streetNumCB.Width = tempP.Width-10;
            streetNumCB.DropDownStyle = ComboBoxStyle.DropDownList;
            
            filterBT.Height= 40 ;
            
            // Top-docked controls stack in reverse order of adding. The last added, streetNameLB,
            // ends up at the top and filterBT at the bottom.
            streetNameLB.Dock = System.Windows.Forms.DockStyle.Top;
            streetNameCB.Dock = System.Windows.Forms.DockStyle.Top;        
            emptyLB.Dock = System.Windows.Forms.DockStyle.Top;
            streetNumLB.Dock = System.Windows.Forms.DockStyle.Top;
            streetNumCB.Dock = System.Windows.Forms.DockStyle.Top;
            filterBT.Dock = System.Windows.Forms.DockStyle.Top;
            
            tempP.Controls.Add(filterBT);
            tempP.Controls.Add(streetNumCB);
            tempP.Controls.Add(streetNumLB);
            tempP.Controls.Add(emptyLB);
            
            tempP.Controls.Add(streetNameCB);
            tempP.Controls.Add(streetNameLB);
            // Clears the selection held by AppContext before the filter becomes the current
            // screen.
            appContext.setSelectedObjectNull();
            appContext.StateCurrent = StateScreen.Filter;
            
        }
        
        /// <summary>
        /// Asks for confirmation, with Yes as default, then reports whether
        /// FileUtils.clearSavedData removed everything.
        /// </summary>
        public void clearSavedData(object obj, EventArgs ea){
            DialogResult result = MessageBox.Show("Tato akce smaže všecha uložená data starší 30ti měsíců. Přejete si pokračovat?", "Upozornění", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            
            if (result == DialogResult.Yes){
                if(FileUtils.clearSavedData()){
                    MessageBox.Show("Vymazání proběhlo v pořádku");
                }else{
                    MessageBox.Show("Vymazání se nepovedlo kompletně. Máte dostatečné oprávnění?");
                }
            }
        }

        
        /// <summary>
        /// Toggles the tree view. The selected node's path ("street\number\flat\device") fills the
        /// context. A shorter path stops at the missing part through the IndexOutOfRange catch, and
        /// i tells which list to show; with no node selected that is the filter.
        /// </summary>
        public void turnOnTV(object obj, EventArgs ea){
            if(appContext.TreeViewEnabled){
                // FullPath joins node texts with '\', the TreeView default separator. Flat nodes
                // carry the "flat_lastName" key from initHTs, so a flat path puts for example
                // "5_name" into FlatNumber.
                string[] names = centerTV.SelectedNode == null ? new string[0] : centerTV.SelectedNode.FullPath.Split('\\');
                int i = 0;
                try{
                    appContext.StreetName = names[0]; i++;
                    appContext.StreetNumber = names[1]; i++;
                    appContext.FlatNumber = names[2]; i++;
                    appContext.DeviceNumber = names[3];
                }catch(Exception){
                    // i counts the parts read before the failure. The path "Street\12" fails at
                    // names[2] with i == 2 and shows the numbers of "Street", and i == 0 means no
                    // node was selected. A four-part path fails nowhere: it sets DeviceNumber and
                    // redraws nothing here.
                    switch(i){
                        case 1:
                            appContext.StateCurrent = StateScreen.StreetNames;
                            displayStreetNames();
                            break;
                        case 2:
                            appContext.StateCurrent = StateScreen.StreetNumbers;
                            displayStreetNumbers();
                            break;
                        case 3:
                            appContext.StateCurrent = StateScreen.FlatNumbers;
                            displayFlats(getAddrMO(appContext.StreetName, appContext.StreetNumber, null, null));
                            break;
                        default:
                            displayFilter();
                            break;
                        
                    }
                }
                // The next call shows the tree again.
                appContext.TreeViewEnabled=false;
            }else{
                displayTV();
                appContext.TreeViewEnabled=true;
            }
        }
        
        public void displayManualMeasure(object obj, EventArgs ea){

            if(appContext.StateCurrent == StateScreen.InsideMeasure_dev){
                // Reads the selection from the list on screen; a single selected row sets
                // DeviceNumber.
                updateDevicesList(measureTempLV);
            }else{
                updateDevicesList(devicesLV);
            }

            string deviceNumber = AppContext.InstanceAC.DeviceNumber;
            // Manual entry is offered only from the device list or the progress list.
            if(deviceNumber == null || (appContext.StateCurrent != StateScreen.MeasureDevices && appContext.StateCurrent != StateScreen.InsideMeasure_dev)){
                mainPanel.infoWindowAdd("Neni vybran zadny merak");
                return;
            }

            // Statuses up to Exported are refused, except Manual, so a manual reading can be
            // entered again.
            if(((DeviceMO)allDevicesDMO_HT[deviceNumber]).MeasureStatus <= MeasureStatus.Exported &&
                ((DeviceMO)allDevicesDMO_HT[deviceNumber]).MeasureStatus != MeasureStatus.Manual){
                mainPanel.infoWindowAdd("Není možné ručně odečíst odečtené čí vyexportované zařízení");
                return;
            }
            
            // The panel's save and cancel buttons end in saveManualMeasure or cancelManualMeasure.
            mainPanel.setManualMeasurePanel();
            
            
        }
        public void comPortDetect_Click(object obj, EventArgs ea){
            AdapterCheck.InstanceAC.detectAdapter(centerPanel);
        }
        
        /// <summary>
        /// Toggles the menu check mark. The flag decides whether a reading first runs the adapter
        /// check, both for record and for saveManulAddress.
        /// </summary>
        public void comPortCheck_Click(object obj, EventArgs ea){
            ((MenuItem)obj).Checked = !((MenuItem)obj).Checked;
            AppContext.InstanceAC.CheckComPorts = ((MenuItem)obj).Checked;
        }
        
        public void clrmxMI_Click(object obj, EventArgs ea){
            // The clear-maxima command runs only when AllowMaxResetCMD permits it.
            if(AppContext.InstanceAC.AllowMaxResetCMD){
                initServiceCmd(CMD_CLEAR_MAX, "Nulování maxim začíná...");
            }else{
                MessageBox.Show("Funkce není povolena");
            }
        }
        public void setTimeMI_Click(object obj, EventArgs ea){
            initServiceCmd(RedasMeter.eCommand.SetRozsireny_1Bh, "Nastavení času začíná...");
        }

        /// <summary>
        /// Both tamper menu items send the same command and differ only in the start message.
        /// </summary>
        public void clrtamMI_Click(object obj, EventArgs ea){            
            initServiceCmd(CMD_CLEAR_TAMPER, "Nulování sejmutí indikátoru RITN začíná...");            
        }
        
        public void clrRemRitnMI_Click(object obj, EventArgs ea){            
            initServiceCmd(CMD_CLEAR_TAMPER, "Nulování sejmutí indikátoru začíná...");            
        }

        /// <summary>
        /// Service commands go only to devices already read (below Exported) and without address or
        /// ID errors, on the device list or in the main value views. The user confirms with the
        /// device count before the commands are sent.
        /// </summary>
        private void initServiceCmd(RedasMeter.eCommand cmd, string message){
            
            ArrayList cmdAL2 = null;
            
            // On the device lists the selected rows are commanded; on the main value screens only
            // DeviceNumber is. Other screens leave the list null.
            switch(appContext.StateCurrent){
                case StateScreen.MeasureDevices:
                    cmdAL2 = setArrayListForService(devicesLV);
                    break;
                case StateScreen.InsideMeasure_dev:
                    cmdAL2 = setArrayListForService(measureTempLV);
                    break;
                case StateScreen.MeasureMain:
                case StateScreen.InsideMeasure_mainVal:
                    
                    
                    if(AppContext.InstanceAC.DeviceNumber != null){
                        cmdAL2 = new ArrayList();
                        // Only a device whose status is ordered before Exported, and that has no
                        // address or ID error, can take a command.
                        if(((DeviceMO)allDevicesDMO_HT[AppContext.InstanceAC.DeviceNumber]).MeasureStatus < MeasureStatus.Exported &&
                            ((DeviceMO)allDevicesDMO_HT[AppContext.InstanceAC.DeviceNumber]).MeasureStatus != MeasureStatus.Error_AddrId &&
                            ((DeviceMO)allDevicesDMO_HT[AppContext.InstanceAC.DeviceNumber]).MeasureStatus != MeasureStatus.Error_RfAddr){
                            cmdAL2.Add(string.IsNullOrEmpty(((DeviceMO)allDevicesDMO_HT[AppContext.InstanceAC.DeviceNumber]).NewAddrRF)?((DeviceMO)allDevicesDMO_HT[AppContext.InstanceAC.DeviceNumber]).AddressRF:((DeviceMO)allDevicesDMO_HT[AppContext.InstanceAC.DeviceNumber]).NewAddrRF);
                        }
                    }
                    break;
            }
            
            // The buttons are disabled and the flag set before the list is checked; every branch
            // that sends nothing undoes both.
            mainPanel.disableButtons();
            measureInProgress = true;
            mainPanel.infoWindowSet(message);
            if(cmdAL2 != null  && cmdAL2.Count > 0){
                // The dialog names the command through AppContext.RedasCmdDesc and states how many
                // devices are selected.
                dialogResTemp = MessageBox.Show("Opravdu si přejete provézt \""+AppContext.RedasCmdDesc[cmd]+"\"pro "+cmdAL2.Count+" vybrané zařízení?", "Upozornění", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                if(dialogResTemp == DialogResult.Yes){
                    AdapterCheck.InstanceAC.initServiceCmd(cmd, centerPanel, cmdAL2);
                    // The progress list then shows one row per commanded device.
                    setTempValLV(cmdAL2);
                }else{
                    measureInProgress = false;
                    mainPanel.enableButtons();
                }
            }else{
                measureInProgress = false;
                mainPanel.enableButtons();
                mainPanel.infoWindowAdd("V kontextu nejsou žádná měřidla. Servisní povely je možné provádět pouze pro jedno měřidlo, či skupinu měřidel na jedné adrese");
            }
        }
        
        /// <summary>
        /// Returns the addresses of selected devices whose status is ordered before Exported and is
        /// no address or ID error. Null means nothing was selected; an empty list means no selected
        /// device was eligible.
        /// </summary>
        private ArrayList setArrayListForService(MyListView1 devicesLV){
            ArrayList cmdAL2 = new ArrayList();
            ArrayList tempArrayAL = updateDevicesList(devicesLV);
            if(tempArrayAL != null && tempArrayAL.Count > 0){
                foreach(string s in tempArrayAL){
                    if(((DeviceMO)allDevicesDMO_HT[s]).MeasureStatus < MeasureStatus.Exported &&
                        ((DeviceMO)allDevicesDMO_HT[s]).MeasureStatus != MeasureStatus.Error_AddrId &&
                        ((DeviceMO)allDevicesDMO_HT[s]).MeasureStatus != MeasureStatus.Error_RfAddr){
                        cmdAL2.Add(string.IsNullOrEmpty(((DeviceMO)allDevicesDMO_HT[s]).NewAddrRF)?((DeviceMO)allDevicesDMO_HT[s]).AddressRF:((DeviceMO)allDevicesDMO_HT[s]).NewAddrRF);
                    }
                }
                return cmdAL2;
            }
            return null;
        } 

        public void setAddrManual_Click(object obj, EventArgs ea){


            switch(appContext.StateCurrent){
                case StateScreen.MeasureDevices:
                    // Only one selected device on the device list can get a manual address; with
                    // none or several selected, nothing happens on that screen.
                    if(updateDevicesList(devicesLV).Count == 1){
                        if(appContext.DeviceNumber != null){
                            mainPanel.setManualAddress(appContext.DeviceNumber);
                        }else{
                            mainPanel.infoWindowAdd("internal error 1");
                        }
                    }   
                    break;
                case StateScreen.MeasureMain:
                case StateScreen.MeasureDetail:
                    mainPanel.infoWindowAdd("Nelze měnit adresu již odečteného");
                    break;
                default:
                    mainPanel.infoWindowAdd("není vybrán žádný měřák");
                    break;
            }
        }
        
        public void saveMeasures_Click(object obj, EventArgs ea){
            saveMeasuresState();
        }

        
        public bool repeatMeasureDialog(int repeatToGo, ArrayList devFailedAL, int totalDev){
            // Shows the total, the failed count and the failed devices. Returns true when the user
            // chooses Yes, which is the default.
            dialogResTemp = MessageBox.Show(
                            "Celkový počet zařízení vybraných k odečtu bylo: "+totalDev+
                            "\r\nNezdařilo se odečíst: "+devFailedAL.Count+
                            "\r\nPřejete si opakovat odečet pro neodečtená zařízení?"+
                            "\r\nNeodečtená zařízení:\r\n"+listFailedDevInfo(devFailedAL), 
                        "Upozornění", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            
            if(dialogResTemp == DialogResult.Yes){
                return true;
            }
            return false;
        }

        /// <summary>
        /// Failed entries are boxed uint addresses, so ToString gives the decimal key form of
        /// allDevicesAddr_HT. With RestrictFailedReadings, only the first three are listed; for
        /// example, 5 failures give 3 lines followed by ".....".
        /// </summary>
        private string listFailedDevInfo(ArrayList devFailedAL_original){
            StringBuilder sb = new StringBuilder();
            ArrayList devFailedAL;
            if(AppContext.InstanceAC.RestrictFailedReadings){
                devFailedAL= new ArrayList();
                int max = 3;
                for(int i = 0; i < Math.Min(max, devFailedAL_original.Count); i++){
                    devFailedAL.Add( devFailedAL_original[i]);
                }

            }else{
                devFailedAL= devFailedAL_original;
            }
            foreach(uint s  in devFailedAL){
                // An address missing from the table still gets a line, so the count of lines
                // matches the list.
                if(allDevicesAddr_HT.Contains(s.ToString())){ 
                    devMOTemp = ((DeviceMO)allDevicesAddr_HT[s.ToString()]);
                   

                    if(allDevicesLocationHT.Contains(devMOTemp.DeviceID)){
                        tempAMO= (AddrMO)allDevicesLocationHT[devMOTemp.DeviceID];
                        sb.Append("id: ").Append(devMOTemp.DeviceID).Append(": ");
                        sb.Append(tempAMO.StreetName).Append(" ").Append(tempAMO.StreetNumber).Append(", ").Append(tempAMO.FlatNumber).Append("\r\n");
                    }else{
                        sb.Append("id: ").Append(devMOTemp.DeviceID).Append("\r\n");
                    }
                }else{
                    sb.Append("Zařízení nelze identifikovat\r\n");
                }
            }

            if(AppContext.InstanceAC.RestrictFailedReadings && devFailedAL_original.Count>3){
                sb.Append(".....\r\n");
            }

            return sb.ToString();
        }

        #region invoked by code
        /// <summary>Method is called in order to register a read attempt for some device
        /// format of addrRF_hex: 671ae10h 
        /// </summary> 
        /// <param name="addrRF_hex">address of device in hexadecimal format</param>
        public void incrementDeviceReadAttemptByRFAddr(string addrRF_hex){
            // Converts hexadecimal to the decimal key form; for example, "1A" gives "26". An
            // invalid hex string makes Convert.ToUInt32 throw FormatException before any lookup,
            // and an unknown address is ignored.
            string id = Convert.ToUInt32(addrRF_hex, 16).ToString().Trim();
            if(!string.IsNullOrEmpty(id)){
                id = id.Trim();
            
                if(!string.IsNullOrEmpty(id) && allDevicesAddr_HT.Contains(id)){
                    ((DeviceMO)allDevicesAddr_HT[id]).AttemptsNumberInc();
            }
                
            }

        }

        public void setStatusNotCompleted(string addrRF_hex){
            // Same address conversion. Marks the device NotCompleted and counts the incomplete
            // connection, which evalAttemptedStatesInReadingLV shows as the second number.
            string id = Convert.ToUInt32(addrRF_hex, 16).ToString().Trim();
            if(!string.IsNullOrEmpty(id)){
                id = id.Trim();
            
                if(!string.IsNullOrEmpty(id) && allDevicesAddr_HT.Contains(id))
                {
                    DeviceMO dmo = ((DeviceMO)allDevicesAddr_HT[id]);
                    dmo.MeasureStatus = MeasureStatus.NotCompleted;
                    dmo.notCompletedNumberInc();
                }
            }

        }

        #endregion
        /// <summary>
        /// Builds "street number, flat, first name last name" from the device's AddrMO; it is the
        /// address column of the progress rows.
        /// </summary>
        private string getDevAddrInfo(DeviceMO dmo){
            StringBuilder sb = new StringBuilder();
            tempAMO = ((AddrMO)allDevicesLocationHT[dmo.DeviceID]);
            
            sb.Append(tempAMO.StreetName).Append(" ").Append(tempAMO.StreetNumber).Append(", ");
            sb.Append(tempAMO.FlatNumber).Append(", ").Append(tempAMO.FirstName).Append(" ").Append(tempAMO.LastName);
            return sb.ToString();
        }

        public bool confirmExitDialog(){
            dialogResTemp= MessageBox.Show("Přejete si ukončit práci s aplikací?", "Upozornění", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            if(dialogResTemp == DialogResult.Yes){
                return true;
            }
            return false;
        }
        public void saveMeasuresState(){
            // Shows whether saveMeasures wrote the state file.
            if (saveMeasures()){
                MessageBox.Show("uložení proběhlo v pořádku");
            }else{
                MessageBox.Show("uložení se nezdařilo, kontaktujte podporu");
            }
        }
        
        public void loadMeasures_Click(object obj, EventArgs ea){
            // Accepts only a MenuItemMy whose TagMy is a FileInfo listed in SavedStateL. FileInfo
            // does not override Equals, so Contains matches the same object, not merely the same
            // path.
            if(obj is MenuItemMy && ((MenuItemMy)obj).TagMy is FileInfo && AppContext.InstanceAC.SavedStateL.Contains((FileInfo)((MenuItemMy)obj).TagMy)){
                if(restoreDevicesOffline((FileInfo)((MenuItemMy)obj).TagMy)){
                    // After a successful restore the view returns to the filter.
                    displayFilter();
                }else{
                    MessageBox.Show("Nepodařilo se načíst data pro obnovu. Pro provedení obnovy je nutné, aby bylo heslo totožné jako pro obnovovaná data");
                }
            }else{
                // Anything else is logged with the sender's text before the message.
                FileUtilsLib.logMeasureApp("CC.loadMeasures_Click: "+ obj.ToString());
                MessageBox.Show("Nelze identifikovat soubor s daty");
            }
        }
    
    
        /// <summary>
        /// devicesLV has five columns: ID, type, status, note and read place, and a width of 0
        /// hides a column. For example, with only IS_MELBELIO set the note column is 140 wide and
        /// the read place is hidden. The read-place list box is shown only when IS_READPLACE is
        /// set.
        /// </summary>
        public void createDeviceList_melbelioCheck(){
            if(AppContext.IS_MELBELIO && AppContext.IS_READPLACE){
                devicesLV.setColumnWidth(160, 60, 120, 75, 75);
                initialSetUniqueNotesListBox();
            }else if(AppContext.IS_MELBELIO){
                devicesLV.setColumnWidth(160, 60, 130, 140, 0);
                
                mainPanel.disableListBox();
            }else if(AppContext.IS_READPLACE){
                devicesLV.setColumnWidth(160, 60, 130, 0, 140);
                initialSetUniqueNotesListBox();
            }else{
                devicesLV.setColumnWidth(160, 100, 230, 0, 0);
                mainPanel.disableListBox();
            }
        }
        /// <summary>
        /// Fills the read-place list box the first time; setUniqueNotesListBox refreshes it later.
        /// </summary>
        private void initialSetUniqueNotesListBox(){
            if(AppContext.IS_READPLACE){
                ArrayList alNotes = getUniqueNotesUnderAddress();
                mainPanel.enableListBox(alNotes);
            }
                
        }
        private void setUniqueNotesListBox(){
            if(AppContext.IS_READPLACE){
                ArrayList alNotes = getUniqueNotesUnderAddress();
                mainPanel.refreshListBox(alNotes);
            }
        }

        /// <summary>
        /// Collects the distinct read places of the devices under the current context, without
        /// read-place filtering and without marking them Attempted. Returns null when there are
        /// none.
        /// </summary>
        private ArrayList getUniqueNotesUnderAddress(){
            ArrayList addrRFAL, resAL;
            // The finally block resets the flag even if collecting throws, so later reads still
            // mark devices Attempted.
            collectOnly = true;
            try{
                addrRFAL = setArrayListForMeasure(false);
            }finally{
                collectOnly = false;
            }
            if(addrRFAL != null){
                string noteTemp;
Hashtable htNotes = new Hashtable();
                foreach(string addrRF in addrRFAL){
                    // The keys are the collected addresses (NewAddrRF where set), looked up in the
                    // decimal address table.
                    devMOTemp = ((DeviceMO)allDevicesAddr_HT[addrRF]);

                    noteTemp = devMOTemp.ReadPlace;
                    if(!string.IsNullOrEmpty(noteTemp)){
                        if(htNotes.ContainsKey(noteTemp)){
                            // Counts are kept per read place but only the keys are returned.
                            // Hashtable key order is unspecified, so the list order is too.
                            htNotes[noteTemp] = ((int)htNotes[noteTemp])+1;
                        }else{
                            htNotes.Add(noteTemp, 1);
                        }
                    }
                }
                if(htNotes.Count > 0){
                    resAL = new ArrayList();
                    foreach(string key in htNotes.Keys){
                        resAL.Add(key);
                    }
                    return resAL;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Runs every icon export whose check box is both checked and enabled. StateHolderMy gets
        /// the number of exports for the progress display.
        /// </summary>
        public void exportDataFromIcon(){
            MultiExportThread met = new MultiExportThread();

            List<AppContext.ExportSettingItem> tempAl = new List<AppContext.ExportSettingItem>();
            foreach(AppContext.ExportSettingItem esi in AppContext.InstanceAC.ExportIconSettingsList){
                if(esi.getCheckBox().Checked && esi.getCheckBox().Enabled){
                    tempAl.Add(esi);
                }
            }

            if(tempAl.Count > 0){
                StateHolderMy stateHolderMy = new StateHolderMy(tempAl.Count, 0);

                met.launchMultipleExports(tempAl, getAndInitDisplayStateMyI(stateHolderMy), stateHolderMy);
            
            }else{
                // With no export chosen, nothing is started.
                MessageBox.Show("Pro akci není definován žádný typ uložení dat.\r\nNastavení se provádí v menu");
                return;            
            }
   }
        /// <summary>
        /// Runs one chosen export with a progress holder sized for a single item.
        /// </summary>
        public void exportDataSingleFromMenu(AppContext.ExportSettingItem exportSettingItem){
            MultiExportThread met = new MultiExportThread();

            StateHolderMy stateHolderMy = new StateHolderMy(1, 0);

            met.launchSingleExport(exportSettingItem, getAndInitDisplayStateMyI(stateHolderMy), stateHolderMy);
        }
        
        public void exportDataSimple_Click(object obj, EventArgs ea){
        }

        public bool exportDataSimple_Silent(StateHolderMy stateHolderMy){
            // Threshold Exported with the error-status list, written into one file.
            return launchExport(exportSpecificDelegate_DS, MeasureStatus.Exported, statusListWErrsToExport, "noveOdecty", stateHolderMy);
        }

        public void exportDataSimpleMultiFile_Click(object obj, EventArgs ea){
        }

        public bool exportDataSimpleMultiFile_Silent(StateHolderMy stateHolderMy){
            // Same selection as exportDataSimple_Silent, written into several files.
            return launchExport(exportSpecificDelegate_DSCM, MeasureStatus.Exported, statusListWErrsToExport, "noveOdecty", stateHolderMy);
        }


        public void exportDataSimpleComplete_Click(object obj, EventArgs ea){
            exportDataSimpleComplete();
        }
        
        private void exportDataSimpleComplete(){
    
        }
        
        private bool exportDataSimpleComplete_Silent(StateHolderMy stateHolderMy){
            // Threshold ServiceCmdOK with the not-read list, written into one file.
            return launchExport(exportSpecificDelegate_DS, MeasureStatus.ServiceCmdOK, statusListNotReadToExport, "vsechnyOdecty", stateHolderMy);
        }

        public void exportOverEmailComplete_Click(object obj, EventArgs ea){
        }
        public bool exportOverEmailComplete_Silent(StateHolderMy stateHolderMy){
            // Same selection as exportDataSimpleComplete_Silent, zipped for e-mail.
            return launchExport(exportSpecificDelegate_MSTZFE, MeasureStatus.ServiceCmdOK, statusListNotReadToExport, "vsechnyOdecty", stateHolderMy);
        }

        public void exportDataSimpleCompleteMulti_Click(object obj, EventArgs ea){
        }
        private bool exportDataSimpleCompleteMulti_Silent(StateHolderMy stateHolderMy){
            // Several files, with the ServiceCmdOK threshold but the error-status list.
            return launchExport(exportSpecificDelegate_DSCM, MeasureStatus.ServiceCmdOK, statusListWErrsToExport, "vsechnyOdecty", stateHolderMy);
        }
        
        /// <summary>
        /// Writes the device table and the measure list for the management application. Returns
        /// false without a message when no list is loaded.
        /// </summary>
        private bool exportBinarySerialize_Silent(StateHolderMy stateHolderMy){
            bool retVal = false;
            if(appContext.StateCurrent != StateScreen.NotDownloaded){
                retVal = FileUtils.exportBinaryManageApp(allDevicesDMO_HT, measureListHT, stateHolderMy);
            }
            return retVal;
        }
        /// <summary>
        /// Every delegate export goes through here; without a loaded list it only sets an info
        /// message and returns false.
        /// </summary>
        private bool launchExport(AppContext.ExportSpecificDelegate exportSpecificDelegate, MeasureStatus measureStatus, List<MeasureStatus> statusNotReadToExportL, string fileTypeName, StateHolderMy stateHolderMy){
            bool retVal = false;
            if(appContext.StateCurrent != StateScreen.NotDownloaded){
                
                retVal = exportSpecificDelegate.Invoke(allDevicesDMO_HT, measureStatus, statusNotReadToExportL, fileTypeName, stateHolderMy);
            }else{
                mainPanel.infoWindowSet("Pro export je treba nahrat list s odmery");
            }
            return retVal;
        }
        
        public void exportCompleteForAnalysis_Click(object obj, EventArgs ea){
            FileUtils.CompleteDataForAnalysisToZip();
        }

        /// <summary>
        /// Writes service data for all devices into one file, reports the result, then redraws the
        /// screen through restoreState.
        /// </summary>
        public void exportServiceDataComplete(){
            if(appContext.StateCurrent != StateScreen.NotDownloaded){
                if(FileUtils.measuresServiceToSingleFile(allDevicesDMO_HT, "servisni")){
                    MessageBox.Show("Uložení servisních dat bylo úspěšně provedeno");
                }else{
                    MessageBox.Show("Uložení dat se nezdařilo");
                }
                restoreState();
            }else{
                mainPanel.infoWindowSet("Pro export je treba nahrat list s odmery");
            }
        }

        public void showExportReport(object obj, EventArgs ea){
            if(string.IsNullOrEmpty(AppContext.InstanceAC.LastExportReport)){
                MessageBox.Show("Žádné uložení dat nebylo doposud zaznamenáno");
            }else{
                MessageBox.Show(AppContext.InstanceAC.LastExportReport);
            }
            
        }

        /// <summary>
        /// Same loop as experimentXml: stored files starting with "&lt;?" replace the device with
        /// the same ID.
        /// </summary>
        private void offlineDataLoad(){
            string stateStringFromDoc;
            ArrayList alAll = FileUtils.loadMeasureFiles(AppContext.InstanceAC.LOGIN_USERNAME);
            
            if(alAll.Count>0){
                DeviceMO dmo ;
                string devID;
                foreach(FileInfo fi in alAll){
                    stateStringFromDoc = FileUtils.getFile(fi) ;
                    if(stateStringFromDoc != null){
                        if(stateStringFromDoc.StartsWith("<?")){ 
                            dmo = new DeviceMO(stateStringFromDoc);
                            devID = dmo.DeviceID;
                            if(devID != null){
                                if(allDevicesDMO_HT.ContainsKey(devID)){
                                    allDevicesDMO_HT.Remove(devID);
                                }
                                allDevicesDMO_HT.Add(devID, dmo);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Offers the newest saved state, with its time and device count; -1 from getDevCount is
        /// shown as unknown. The default answer is No.
        /// </summary>
        private void initRestoreDevicesOffline(){
            FileInfo fi;
            if((fi = AppContext.InstanceAC.getNewestSavedState())!= null){
                dialogResTemp = MessageBox.Show("Byl nalezen záznam o odměřených datech pro vybraný vstupní soubor.\r\nPoslední záznam pochází z data: "+fi.LastWriteTime.ToString()+
                    " a obsahuje "+(Utils.getDevCount(fi.FullName)==-1?"neznámý počet":Utils.getDevCount(fi.FullName).ToString())+
                    " odečtených zařízení.\r\nPřejete si data obnovit?"+"\r\n\r\n", 
                    "Obnova dat", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                if(dialogResTemp == DialogResult.Yes){
                    if(!restoreDevicesOffline(fi)){
                        MessageBox.Show("Nepodařilo se načíst data pro obnovu. Pro provedení obnovy je nutné, aby bylo heslo totožné jako pro obnovovaná data");
                    }
                }
            }
        }

        /// <summary>
        /// Only content beginning with "&lt;?xml" reaches restoreDevicesState; anything else
        /// returns false.
        /// </summary>
        private bool restoreDevicesOffline(FileInfo fi){
            string doc = FileUtils.getFile(fi);
            if(doc != null){
                if(doc.StartsWith("<?xml")){
                    return restoreDevicesState(doc);
                }
            }
            return false;
        }
        
        public void offlineDataErase_Click(object obj, EventArgs ea){
        }

        /// <summary>
        /// Shows the executing assembly's version.
        /// </summary>
        public void aboutAppMI_Click(object obj, EventArgs ea){
            String version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            MessageBox.Show("\r\nverze:"+version+"\r\n");
        }

        /// <summary>
        /// Shows help for the current screen; states without their own text show the state name.
        /// </summary>
        public void helpScreenMI_Click(object obj, EventArgs ea){

            switch(appContext.StateCurrent){
                case StateScreen.Filter:
                    MessageBox.Show("Obrazovka s filtrem adres:\r\nUmmožňuje přejít na zvolenou adresu.\r\nLze rovněž přejít šipkou dolu na seznam ulic\r\nZde nelze ještě odečítat zařízení");
                    break;
                case StateScreen.StreetNames:
                    MessageBox.Show("Obrazovka se seznamem ulic:\r\nŠipka dolů přesune na seznam č. p. ve zvolené ulici\r\nŠipka nahoru přesune filtr adres\r\nZde nelze ještě odečítat zařízení");
                    break;
                case StateScreen.StreetNumbers:
                    MessageBox.Show("Čísla popisná ve zvolené ulici:\r\nŠipka dolů přesune na seznam bytů ve zvoleném č.p.\r\nŠipka nahoru přesune na seznam ulic\r\nZde již lze odečítat zařízení");
                    break;
                case StateScreen.FlatNumbers:
                    MessageBox.Show("Seznam bytů na vybrané adrese:\r\nŠipka dolů přesune na seznam indikátorů ve zvoleném bytu.\r\nŠipka nahoru přesune na seznam č.p.\r\nZde již lze odečítat zařízení");
                    break;
                case StateScreen.MeasureDevices:
                    MessageBox.Show("Seznam indikátorů na vybrané adrese a bytě:\r\nŠipka dolů přesune na hlavní hodnoty odečtu zařízení. Pouze v případe, že je odečten.\r\nŠipka nahoru přesune na seznam bytů\r\nZde již lze odečítat zařízení");
                    break;
                case StateScreen.MeasureMain:
                    MessageBox.Show("Hlavní hodnoty odečtu:\r\nŠipka dolů přesune na všechny hodnoty odečtu zařízení.\r\nŠipka nahoru přesune na seznam indikátorů\r\nZde nelze odečítat zařízení. Nelze odečíst již odečtené zařízení");
                    break;
                case StateScreen.MeasureDetail:
                    MessageBox.Show("Podrobné hodnoty odečtu:\r\nŠipka dolů zde nemá žádnou funkci\r\nŠipka nahoru přesune hlavní hodnoty odečtu zařízení\r\nZde nelze odečítat zařízení. Nelze odečíst již odečtené zařízení");                
                    break;
                default:
                    MessageBox.Show("Napoveda "+appContext.StateCurrent.ToString()+" (Neznámá obrazovka)");
                    break;
            }


        }
        
        /// <summary>
        /// Expects addr in the decimal key form. Returns a message when another device already owns
        /// the address, and null otherwise. Null is also returned when an exception is caught and
        /// reported in the info window.
        /// </summary>
        public string saveManulAddress(string addr, string deviceID){
            try{
                if(allDevicesAddr_HT.Contains(addr)){
                    return "adresa je jiz obsazena";
                }
                DeviceMO dmo = (DeviceMO)allDevicesDMO_HT[deviceID];
                // Re-keys the address table: the old AddressRF key goes out and the new address
                // comes in for the same DeviceMO.
                allDevicesAddr_HT.Remove(dmo.AddressRF);
                dmo.setNewAddress(addr);
                allDevicesAddr_HT.Add(addr, dmo);

                ArrayList alAddr = new ArrayList(){addr};
                // With port checking on, the original ID is registered and the adapter check
                // starts the reading; otherwise the reading starts at once with the device's ID.
                if(AppContext.InstanceAC.CheckComPorts){
                    
                    gm.setOriginalID(alAddr, dmo.DeviceID);

                    measureInProgress = true;

                    AdapterCheck.InstanceAC.initCheckAdapter(centerPanel, alAddr);
                }else{
                    gm.measureContext(alAddr, dmo.DeviceID);
                }

                // Shows a single-row progress list for the new address.
                setTempValLV(addr);

            }catch(Exception){
                mainPanel.infoWindowAdd("internal error 2");
            }
            return null;
        }
        
        
        /// <summary>
        /// Shows the tree in place of the list. It highlights in blue the node that matches the
        /// context, resetting its siblings to white first.
        /// </summary>
        private void displayTV(){
            centerPanel.Controls.Clear();
            centerPanel.Controls.Add(centerTV);
            
            // Starts collapsed so only the path to the highlighted node matters.
            centerTV.CollapseAll();
            switch (appContext.StateCurrent){
                case StateScreen.StreetNames:
                    updateStreetName();
                    foreach(TreeNode tn in centerTV.Nodes){
                        tn.BackColor = Color.White;
                        if(tn.Text == appContext.StreetName){
                            centerTV.SelectedNode = centerTV.Nodes[tn.Index];
                            centerTV.SelectedNode.BackColor = Color.Blue;
                        }
                    }
                    break;
                case StateScreen.StreetNumbers:
                    updateStreetNumber();
                    foreach(TreeNode tn in centerTV.Nodes){
                        tn.BackColor = Color.White;
                        if(tn.Text == appContext.StreetName){
                            
                            foreach(TreeNode tn2 in centerTV.Nodes[tn.Index].Nodes){
                                tn2.BackColor = Color.White;
                                if(tn2.Text == appContext.StreetNumber){
                                    centerTV.SelectedNode = centerTV.Nodes[tn.Index].Nodes[tn2.Index];
                                    centerTV.SelectedNode.BackColor = Color.Blue;
                                }
                            }
                        }
                    }
                    break;
                case StateScreen.FlatNumbers:
                    updateFlatNumber();
                    foreach(TreeNode tn in centerTV.Nodes){
                        tn.BackColor = Color.White;
                        if(tn.Text == appContext.StreetName){
                            foreach(TreeNode tn2 in centerTV.Nodes[tn.Index].Nodes){
                                tn2.BackColor = Color.White;
                                if(tn2.Text == appContext.StreetNumber){
                                    foreach(TreeNode tn3 in centerTV.Nodes[tn.Index].Nodes[tn2.Index].Nodes){
                                        tn3.BackColor = Color.White;
                                        if(tn3.Text == appContext.FlatNumber){
                                            centerTV.SelectedNode = centerTV.Nodes[tn.Index].Nodes[tn2.Index].Nodes[tn3.Index];
                                            centerTV.SelectedNode.BackColor = Color.Blue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                // The device screen walks all four levels; the flat level compares node text with
                // FlatNumber.
                case StateScreen.MeasureDevices:
                    updateDevicesList(devicesLV);
                    foreach(TreeNode tn in centerTV.Nodes){
                        tn.BackColor = Color.White;
                        if(tn.Text == appContext.StreetName){
                            
                            foreach(TreeNode tn2 in centerTV.Nodes[tn.Index].Nodes){
                                tn2.BackColor = Color.White;
                                if(tn2.Text == appContext.StreetNumber){
                                    
                                    foreach(TreeNode tn3 in centerTV.Nodes[tn.Index].Nodes[tn2.Index].Nodes){
                                        tn3.BackColor = Color.White; 
                                        if(tn3.Text == appContext.FlatNumber){
                                            
                                            foreach(TreeNode tn4 in centerTV.Nodes[tn.Index].Nodes[tn2.Index].Nodes[tn3.Index].Nodes){
                                                tn4.BackColor = Color.White;
                                                if(tn4.Text == appContext.DeviceNumber){
                                                    centerTV.SelectedNode = centerTV.Nodes[tn.Index].Nodes[tn2.Index].Nodes[tn3.Index].Nodes[tn4.Index];
                                                    centerTV.SelectedNode.BackColor = Color.Blue;
                                                }
                                            }
                                        }
                                    }
                                    
                                }
                            }
                        }
                    }
                    break;
                // The value screens switch back to the device list, which replaces the tree in the
                // center panel.
                case StateScreen.MeasureMain:
                    displayDevices2();
                    break;
                case StateScreen.MeasureDetail:
                    displayDevices2();
                break;
            }            
        }
        
    /// <summary>
    /// Fills the combo boxes once, with the first street selected and "all" as the first number
    /// entry. With no streets, setting SelectedIndex to 0 throws ArgumentOutOfRangeException.
    /// </summary>
    private void updateFilterContext(){
        if(streetNameCB.Items.Count==0 && streetNumCB.Items.Count==0){
            
            foreach(string temp in streetNameHT.Keys){
                streetNameCB.Items.Add(temp);
            }
            // Setting SelectedIndex raises SelectedIndexChanged, whose handler already fills the
            // number box; the Clear below keeps a single copy.
            streetNameCB.SelectedIndex = 0;
            Hashtable street_num = (Hashtable)streetNameHT[streetNameCB.SelectedItem.ToString()];
            streetNumCB.Items.Clear();
            streetNumCB.Items.Add(AppContext.STRING_ALL);
            foreach(string temp in street_num.Keys){
                streetNumCB.Items.Add(temp);
            }
            streetNumCB.SelectedIndex = 0;
            
        }else{
            // Later calls only refill the number box if it was emptied.
            if(streetNumCB.Items.Count == 0){
                Hashtable street_num = (Hashtable)streetNameHT[streetNameCB.SelectedItem.ToString()];
                
                streetNumCB.Items.Add(AppContext.STRING_ALL);
                foreach(string temp in street_num.Keys){
                    streetNumCB.Items.Add(temp);
                }
            
            }
        }
    }
    
    /// <summary>
    /// Lists "all" first, then every number of the chosen street, and selects "all".
    /// </summary>
    private void cbStreetNameChanged(object sender, EventArgs e){
        streetNumCB.Items.Clear();
        Hashtable street_num = (Hashtable)streetNameHT[streetNameCB.SelectedItem.ToString()];
        streetNumCB.Items.Add(AppContext.STRING_ALL);
        foreach(string temp in street_num.Keys){
            streetNumCB.Items.Add(temp);
        }
        streetNumCB.SelectedIndex = 0;
    }

        /// <summary>
        /// Fills the value list with every stored value of the current device. The list is already
        /// in the center panel from the main value screen.
        /// </summary>
        private void displayAllValues(){
            if(AppContext.InstanceAC.DeviceNumber != null){
                DeviceMO dmoTemp = (DeviceMO)allDevicesDMO_HT[AppContext.InstanceAC.DeviceNumber];
                
                displayAllValues(dmoTemp.MeasureValues);
                appContext.StateCurrent = StateScreen.MeasureDetail;
            }
        } 

        /// <summary>
        /// Same for the progress flow, switching state without the usual update.
        /// </summary>
        private void displayAllValues_insideMeasure(){
            if(AppContext.InstanceAC.DeviceNumber != null){
                DeviceMO dmoTemp = (DeviceMO)allDevicesDMO_HT[AppContext.InstanceAC.DeviceNumber];
                displayAllValues(dmoTemp.MeasureValues);
                AppContext.InstanceAC.setStateCurrent_noUpdate(StateScreen.InsideMeasure_detail);
            }
        } 

        /// <summary>
        /// ResumeLayout(false) resumes layout without forcing an immediate layout pass.
        /// </summary>
        private void displayAllValues(Dictionary<string, string> valuesD){
            mainPanel.SuspendLayout();
            centerPanel.SuspendLayout();
            flatNumbersLV.SuspendLayout();
            centerAllValLV.Items.Clear();
            foreach(string key in valuesD.Keys){
                centerAllValLV.AddData(key, valuesD[key]);
            }
            
            flatNumbersLV.ResumeLayout(false);
            centerPanel.ResumeLayout(false);
            mainPanel.ResumeLayout(false);
        }
        public ListView getMainValLV(){
            return centerAllValLV;
        }
        /// <summary>
        /// Clears and shows the progress list, then adds one row per address. Every address must be
        /// a key of allDevicesAddr_HT.
        /// </summary>
        public ListView setTempValLV(ArrayList al){
            mainPanel.SuspendLayout();    
            measureTempLV.SuspendLayout();
            setTempLV();

            foreach(string addr in al){
                displayStatusForDevice(addr);
            }
            measureTempLV.ResumeLayout(false);

            mainPanel.ResumeLayout(false);
            return measureTempLV;
        }
        
        /// <summary>
        /// Single-address variant, used after a manual address change.
        /// </summary>
        public ListView setTempValLV(string addr){
                mainPanel.SuspendLayout();    
            
                setTempLV();

                displayStatusForDevice(addr);
                mainPanel.ResumeLayout(false);
                return measureTempLV;
            }

        private void displayStatusForDevice(string addr){
            DeviceMO dmo = (DeviceMO)allDevicesAddr_HT[addr];
            // A device that is Attempted or NotCompleted with fewer than two attempts still shows
            // the NotMeasured label. From two attempts on the counters appear; for example,
            // Attempted with 2 attempts and 0 incomplete gives the Attempted label plus "(2/0)".
            measureTempLV.AddDataWithName(dmo.DeviceID, dmo.DeviceID,getDevAddrInfo(dmo), (dmo.MeasureStatus == MeasureStatus.Attempted|| dmo.MeasureStatus == MeasureStatus.NotCompleted)&& dmo.AttemptsNumber < 2?AppContext.STATUS_D[MeasureStatus.NotMeasured]:evalAttemptedStatesInReadingLV(dmo));
        }

        /// <summary>
        /// Also removes everything else from the center panel.
        /// </summary>
        public void setTempLV(){
           measureTempLV.Items.Clear();
           centerPanel.Controls.Clear();
           centerPanel.Controls.Add(measureTempLV);
           measureTempLV.Dock = System.Windows.Forms.DockStyle.Fill;
        }

        /// <summary>
        /// Converts the hex address to the decimal key, as in incrementDeviceReadAttemptByRFAddr.
        /// </summary>
        public void markDeviceTempInit(string addrRF_hex){
            //format addr_hex 671ae10
            markDeviceTempInit_addrDec(Convert.ToUInt32(addrRF_hex, 16).ToString());
        }
        /// <summary>
        /// Reads are expected in list order. The row after the previous one is tried first, and a
        /// full search is the fallback, also on the first call. The found row is focused, scrolled
        /// into view and given a fixed status text.
        /// </summary>
        public void markDeviceTempInit_addrDec(string addrRF_dec){
            devMOTemp = (DeviceMO)allDevicesAddr_HT[addrRF_dec];
            int newIndex = 0;
            
            if(tempLvi != null){
                if((newIndex = tempLvi.Index + 1) < measureTempLV.Items.Count){
                    tempLvi = measureTempLV.Items[newIndex];    
                    // searchLviManually compares rows with devMOTemp, which was set at the start
                    // of this method.
                    if(!((string)tempLvi.Tag).Equals(devMOTemp.DeviceID)){
                        tempLvi = searchLviManually(devMOTemp.DeviceID);
                    }        
                }else{
                    tempLvi = searchLviManually(devMOTemp.DeviceID);
                }
            }else{
                tempLvi = searchLviManually(devMOTemp.DeviceID);
            }

            tempLvi.Focused = true;
            measureTempLV.EnsureVisible(tempLvi.Index);
            tempLvi.SubItems[2].Text = "navazuji spojení...";
        }

        /// <summary>
        /// Compares each row's Tag with devMOTemp.DeviceID. Returns null when no row matches, and
        /// the caller's Focused access then throws.
        /// </summary>
        private ListViewItem searchLviManually(string name){
            foreach(ListViewItem lvi in measureTempLV.Items){
                if(((string)lvi.Tag).Equals(devMOTemp.DeviceID)){
                    return lvi;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes progress text into the status column of the row chosen by
        /// markDeviceTempInit_addrDec.
        /// </summary>
        public void displayMeasureProcessing(string s1){
            tempLvi.SubItems[2].Text=s1;
        }

        
        /// <summary>
        /// Writes the final status and color into tempLvi, which relies on markDeviceTempInit
        /// having selected the row of the same device.
        /// </summary>
        public void markDeviceTempDone(string addrRF_hex){
            //format addr_hex 671ae10
            devMOTemp = (DeviceMO)allDevicesAddr_HT[Convert.ToUInt32(addrRF_hex, 16).ToString()];
            
            tempLvi.SubItems[2].Text = evalAttemptedStatesInReadingLV(devMOTemp);
            tempLvi.BackColor = setColorListState(devMOTemp.MeasureStatus);
        }

        public void displayMeasureDone(){
        }
        
        /// <summary>
        /// From a progress screen, a previous progress screen or the filter leads to the filter;
        /// any other previous state becomes current again. The current list level is then redrawn.
        /// Outside the progress screens only the redraw runs.
        /// </summary>
        public void restoreState(){
            switch(AppContext.InstanceAC.StateCurrent){
                case StateScreen.InsideMeasure_dev:
                case StateScreen.InsideMeasure_mainVal:
                case StateScreen.InsideMeasure_detail:
                    switch(AppContext.InstanceAC.StatePrev){
                        case StateScreen.InsideMeasure_dev:
                        case StateScreen.InsideMeasure_mainVal:
                        case StateScreen.InsideMeasure_detail:
                            AppContext.InstanceAC.StateCurrent = StateScreen.Filter;
                            displayFilter();
                            // The return skips the redraw below, because displayFilter has already
                            // drawn the screen.
                            return;
                        case StateScreen.Filter:
                            AppContext.InstanceAC.StateCurrent = StateScreen.Filter;
                            displayFilter();
                            break;
                        default:
                            AppContext.InstanceAC.StateCurrent = AppContext.InstanceAC.StatePrev;
                            break;
                    }
                    break;
                default:
                    break;
            }
            switch(appContext.StateCurrent){
                case StateScreen.StreetNumbers:
                    displayStreetNumbers();
                    break;
                case StateScreen.FlatNumbers:
                    displayFlats(getAddrMO(appContext.StreetName, appContext.StreetNumber, null, null));
                    break;
                case StateScreen.MeasureDevices:
                    displayDevices2();
                    break;
                case StateScreen.MeasureMain:
                    displayMainValues();
                    break;
                default:
                    break;
            }

        }
        
        /// <summary>
        /// Stores the dictionary as the current device values before displaying.
        /// </summary>
        private void displayMainValues(Dictionary<string, string> ht){
            appContext.MeasureDevice=ht;
            displayMainValues();
        }

        /// <summary>
        /// The center panel is cleared even when no values can be shown; the state changes only on
        /// success.
        /// </summary>
        private void displayMainValues(){
            centerPanel.Controls.Clear();
            
            if(displayMainValues_continue()){
                appContext.StateCurrent = StateScreen.MeasureMain;
            }
        }

        /// <summary>
        /// Does not clear the panel; displayMainValues_continue swaps the progress list for the
        /// value list.
        /// </summary>
        private void displayMainValues_FromMeasure(){
            if(displayMainValues_continue()){
                AppContext.InstanceAC.setStateCurrent_noUpdate(StateScreen.InsideMeasure_mainVal);
            }
        }

        /// <summary>
        /// Returns false without a device or a device type. Rows follow MainValuesCodesD for the
        /// type, and each code present becomes "code(label)"; for example, {"A", "B"} gives the row
        /// "A(B)". A type mapped to null, as loadKeyValueCodes does for "?????", lists every stored
        /// value.
        /// </summary>
        private bool displayMainValues_continue(){
            if(AppContext.InstanceAC.DeviceNumber == null || string.IsNullOrEmpty(((DeviceMO)allDevicesDMO_HT[AppContext.InstanceAC.DeviceNumber]).DeviceType)){
                return false;
            }
            
            devMOTemp = ((DeviceMO)allDevicesDMO_HT[AppContext.InstanceAC.DeviceNumber]);
                    
            //fill in by dictionary scheme
            centerAllValLV.Items.Clear();
            string[][] keys = AppContext.InstanceAC.MainValuesCodesD[devMOTemp.DeviceType];

            if(keys == null){
                Dictionary<string, string> dict = devMOTemp.MeasureValues;
                foreach(string dictKey in dict.Keys){
                centerAllValLV.AddData(dictKey, dict[dictKey]);
                }
            }else{
                foreach(string[] key in keys){
                    if(devMOTemp.MeasureValues.ContainsKey(key[0])){
                            centerAllValLV.AddData(key[0]+"("+key[1]+")", devMOTemp.MeasureValues[key[0]]);
                    }
                }
            }


            // Appends an error section below the values when the device has any problems.
            printErrMainVal((DeviceMO)allDevicesDMO_HT[devMOTemp.DeviceID]);
            // Removing a control that is not in the panel has no effect, so this also works after
            // the panel was cleared.
            centerPanel.Controls.Remove(measureTempLV);
            centerPanel.Controls.Add(centerAllValLV);
            centerAllValLV.Dock = System.Windows.Forms.DockStyle.Fill;
            appContext.MeasureDevice = devMOTemp.MeasureValues;
            // The info window records which device is shown; moveUp from the progress views
            // removes this line again.
            mainPanel.infoWindowAdd(appContext.DeviceNumber);
            return true;
        }
        
        /// <summary>
        /// Builds the device list from the flat row selected in the list view at Controls[0]. The
        /// row text is used as flat number and its Tag as last name. When filtering, devices with
        /// status from Exported on are listed.
        /// </summary>
        private void displayDevices(){
            
            if(centerPanel.Controls[0].GetType().ToString().Trim().Equals("app2.customGui.MyListView1")){
                MyListView1 flatLV = (MyListView1)centerPanel.Controls[0];
                string fNum = flatLV.Items[flatLV.SelectedIndices[0]].Text;
                string lastName = flatLV.Items[flatLV.SelectedIndices[0]].Tag.ToString();
                
                Hashtable street_num = (Hashtable)streetNameHT[appContext.StreetName];
                Hashtable street_num_flat = (Hashtable)street_num[appContext.StreetNumber];
                Hashtable flat_device = (Hashtable)street_num_flat[fNum];
                
                devicesLV.Items.Clear();
                centerPanel.Controls.Clear();
                string s;
                Dictionary<string, string> temp;
                foreach(string key in flat_device.Keys){
                    s = key;
                    temp = (Dictionary<string, string>)flat_device[key];
                    if(showingAll || (int)((DeviceMO)allDevicesDMO_HT[s]).MeasureStatus >= (int)MeasureStatus.Exported){
                        devicesLV.AddData(s, ((DeviceMO)allDevicesDMO_HT[s]).MeasureType,((DeviceMO)allDevicesDMO_HT[s]).MeasureStatus.ToString(), ((DeviceMO)allDevicesDMO_HT[s]).NoteP, ((DeviceMO)allDevicesDMO_HT[s]).ReadPlace);
                    }
                }
                devicesLV.Dock = System.Windows.Forms.DockStyle.Fill;
                centerPanel.Controls.Add(devicesLV);
                appContext.FlatNumber = fNum;
                appContext.LastName = lastName;
                appContext.StateCurrent = StateScreen.MeasureDevices;
                mainPanel.infoWindowAdd(appContext.StreetName+" "+appContext.StreetNumber+", č.b., příjmení "+appContext.FlatNumber+", "+appContext.LastName);
            }
        }
        
        /// <summary>
        /// Returns without change while street, number or flat is missing. The flat table is looked
        /// up with the "flat_lastName" key, built as in initHTs.
        /// </summary>
        private void displayDevices2(){
            if(appContext.FlatNumber == null || appContext.StreetNumber == null || appContext.StreetName == null)
                return;
            Hashtable htStreetNumFlat = (Hashtable) ((Hashtable) streetNameHT[appContext.StreetName])[appContext.StreetNumber];
            Hashtable htFlatDevices = ((Hashtable)htStreetNumFlat[appContext.FlatNumber+"_"+appContext.LastName]);
            centerPanel.Controls.Clear();
            devicesLV.Items.Clear();
            int itemCounter = 0;
            
            foreach(string key in htFlatDevices.Keys){
                devMOTemp = ((DeviceMO)allDevicesDMO_HT[key]);
                // When filtering, only devices whose status is ordered after Exported remain.
                if(showingAll || (int)devMOTemp.MeasureStatus > (int)MeasureStatus.Exported){
                    devicesLV.AddData(key, devMOTemp.MeasureType, evalAttemptedStates(((DeviceMO)allDevicesDMO_HT[key])), ((DeviceMO)allDevicesDMO_HT[key]).NoteP, ((DeviceMO)allDevicesDMO_HT[key]).ReadPlace);
                    // itemCounter indexes the row just added, since the list was cleared above.
                    devicesLV.Items[itemCounter].BackColor = setColorListState(devMOTemp.MeasureStatus);
                    itemCounter++;
                }
            }
            mainPanel.SuspendLayout();    
            centerPanel.Controls.Add(devicesLV);
            devicesLV.Dock = System.Windows.Forms.DockStyle.Fill;
            mainPanel.ResumeLayout(false);

       // The floor and names come from Addr_MO, which updateFlatNumber set.
       mainPanel.infoWindowSet(appContext.StreetName+" "+appContext.StreetNumber+", č.b."+appContext.FlatNumber+", p."+AppContext.InstanceAC.Addr_MO.FloorNumber+", "+AppContext.InstanceAC.Addr_MO.FirstName+" "+AppContext.InstanceAC.Addr_MO.LastName);            

            appContext.StateCurrent = StateScreen.MeasureDevices;
        }

        /// <summary>
        /// Turns Attempted into NotCompleted once an incomplete connection was counted. This
        /// changes the DeviceMO itself, not only the label.
        /// </summary>
        private string evalAttemptedStates(DeviceMO devMOTemp){
            if(devMOTemp.NotCompletedNumber > 0 && devMOTemp.MeasureStatus == MeasureStatus.Attempted){
                devMOTemp.MeasureStatus = MeasureStatus.NotCompleted;
            }
            return evalAttemptedStatesInReadingLV(devMOTemp);
        }
        
        /// <summary>
        /// Adds "(attempts/incomplete)" for Attempted and NotCompleted; for example, 3 attempts
        /// with 1 incomplete gives "(3/1)".
        /// </summary>
        private string evalAttemptedStatesInReadingLV(DeviceMO devMOTemp){
            MeasureStatus tmpMeasStatus = devMOTemp.MeasureStatus;
            return AppContext.STATUS_D[tmpMeasStatus] +
                            ((tmpMeasStatus == MeasureStatus.Attempted || tmpMeasStatus == MeasureStatus.NotCompleted)?("("+devMOTemp.AttemptsNumber+"/"+devMOTemp.NotCompletedNumber+")"):"");

        }

        /// <summary>
        /// Reverses the caller's list in place before listing. Each row's Tag keeps the last name,
        /// which updateFlatNumber needs to rebuild the flat key.
        /// </summary>
        private void displayFlats(List<AddrMO> listTemp){
            centerPanel.Controls.Clear();
            flatNumbersLV.Controls.Clear();
            flatNumbersLV.Items.Clear();
            int itemCounter = 0;
            
            int devicesDone,  devicesAll;
            ListViewItem lvi;
            listTemp.Reverse();
            foreach(AddrMO amo in listTemp){
                // updateFill refreshes the done and total counts before they are read.
                amo.updateFill();
                devicesDone = amo.DevicesDone;
                devicesAll = amo.DevicesCountAll;
                // When filtering, only flats with devices still to do are listed.
                if(showingAll || devicesDone!=devicesAll){
                    lvi = flatNumbersLV.AddData(amo.FlatNumber,amo.FloorNumber,amo.FirstName+" "+amo.LastName,devicesDone+" / "+devicesAll);
                    flatNumbersLV.Items[lvi.Index].Tag = amo.LastName;
                    flatNumbersLV.Items[itemCounter].BackColor = setColorListState(devicesDone, devicesAll, amo.ContainsErr, amo.ContainUserManipErr);
                    itemCounter++;
                }
            }
            mainPanel.SuspendLayout();    
            centerPanel.Controls.Add(flatNumbersLV);
            flatNumbersLV.Dock = System.Windows.Forms.DockStyle.Fill;
            mainPanel.ResumeLayout(false);
            
            appContext.StateCurrent = StateScreen.FlatNumbers;
            mainPanel.infoWindowSet(appContext.StreetName+" "+appContext.StreetNumber);
        }
        
        /// <summary>
        /// Sums done, total and error flags over all flats of each number; for example, flats at
        /// 2/3 and 3/3 give "5 / 6". The sums are reset after each number, and nothing is drawn
        /// while StreetName is null.
        /// </summary>
        private void displayStreetNumbers(){
            List<AddrMO> amoL;
            int devicesDone_local = 0, devicesAll_local = 0;
            bool containsErr_local = false, containUserManipErr_local =false;
            if(appContext.StreetName != null){
                int itemCounter = 0;
                centerPanel.Controls.Clear();
                streetNumbersLV.Items.Clear();
                
                foreach(string street_number in ((Hashtable)streetNameHT[appContext.StreetName]).Keys){
                    amoL =getAddrMO(appContext.StreetName, street_number, null, null);
                    foreach(AddrMO amo in amoL){
                        amo.updateFill();
                        devicesDone_local += amo.DevicesDone;
                        devicesAll_local += amo.DevicesCountAll;
                        containsErr_local = containsErr_local || amo.ContainsErr;
                        containUserManipErr_local =containUserManipErr_local ||amo.ContainUserManipErr;
                    }
                    
                    if(showingAll || devicesDone_local != devicesAll_local){
                        streetNumbersLV.AddData(street_number, devicesDone_local+" / "+devicesAll_local);
                        streetNumbersLV.Items[itemCounter].BackColor = setColorListState(devicesDone_local, devicesAll_local, containsErr_local, containUserManipErr_local);
                        itemCounter++;
                    }
                    devicesDone_local=0; devicesAll_local=0; containsErr_local=false; containUserManipErr_local=false;
                }
                mainPanel.SuspendLayout();    
                streetNumbersLV.Dock = System.Windows.Forms.DockStyle.Fill;
                centerPanel.Controls.Add(streetNumbersLV);
                appContext.StateCurrent = StateScreen.StreetNumbers;
                mainPanel.infoWindowSet(appContext.StreetName);
                mainPanel.ResumeLayout(false);
            }
        }
    
        /// <summary>
        /// Same sums per street. The town comes from the street's first AddrMO, and is empty when
        /// it has none.
        /// </summary>
        private void displayStreetNames(){
            List<AddrMO> amoL;
            int devicesDone_local = 0, devicesAll_local = 0;
            bool containsErr_local = false, containUserManipErr_local =false;
            centerPanel.Controls.Clear();
            streetNamesLV.Items.Clear();
            int itemCounter = 0;
            
            foreach(string street in streetNameHT.Keys){
                amoL =getAddrMO(street, null, null, null);
                foreach(AddrMO amo in amoL){
                    amo.updateFill();
                    devicesDone_local += amo.DevicesDone;
                    devicesAll_local += amo.DevicesCountAll;
                    containsErr_local = containsErr_local || amo.ContainsErr;
                    containUserManipErr_local = containUserManipErr_local || amo.ContainUserManipErr;
                }
                if(showingAll || devicesDone_local != devicesAll_local){
                    streetNamesLV.AddData(street, amoL.Count>0?amoL[0].Town:"", devicesDone_local+" / "+devicesAll_local);
                    streetNamesLV.Items[itemCounter].BackColor = setColorListState(devicesDone_local, devicesAll_local, containsErr_local, containUserManipErr_local);
                    itemCounter++;
                }
                devicesDone_local=0; devicesAll_local=0;containsErr_local=false;containUserManipErr_local=false;
            }
            
            appContext.StateCurrent = StateScreen.StreetNames;
            mainPanel.infoWindowSet("");
            streetNamesLV.Dock = System.Windows.Forms.DockStyle.Fill;
            centerPanel.Controls.Add(streetNamesLV);
            // A width of -2 makes the last column fill the remaining space.
            streetNamesLV.Columns[streetNamesLV.Columns.Count-1].Width = -2;
        }

        /// <summary>
        /// Turns off the user-manipulation flag on every device and redraws.
        /// </summary>
        public void userManipulationOff(){
            foreach(DeviceMO devMO in allDevicesDMO_HT.Values){
                devMO.ManipulationCheckOn = false;
            }
            displayCurrent();
        }

        /// <summary>
        /// Runs the user-manipulation checks on every device before turning the flag on, then
        /// redraws.
        /// </summary>
        public void userManipulationOn(){
            foreach(DeviceMO devMO in allDevicesDMO_HT.Values){
                CheckErrs.InstaceChE.checkAndSetUserManErrs(devMO);
                devMO.ManipulationCheckOn = true;
            }
            displayCurrent();
        }

        /// <summary>
        /// Re-runs the user-manipulation checks only on devices with status up to Exported.
        /// </summary>
        public void recheckAll(){
                        
            foreach(DeviceMO devMO in allDevicesDMO_HT.Values){
                if((int)(devMO.MeasureStatus) <=  (int)MeasureStatus.Exported ){
                    CheckErrs.InstaceChE.checkAndSetUserManErrs(devMO);
                }
            }
        
        }

        private Dictionary<string, string> findDictionary(){
                foreach(string key in allDevicesDataHT.Keys){
                    if((((DeviceMO)allDevicesDataHT[key]).MeasureStatus == MeasureStatus.NotMeasured)){
                        return (Dictionary<string,string>)allDevicesDataHT[key];
                    }
                } 
                return null;
        }

        
        /// <summary>
        /// Makes the first selected device row current and returns its value dictionary.
        /// </summary>
        private Dictionary<string,string> getMeasureD(){
            appContext.DeviceNumber = devicesLV.Items[devicesLV.SelectedIndices[0]].Text;
            return (Dictionary<string,string>)allDevicesDataHT[appContext.DeviceNumber];
        }
        /// <summary>
        /// Without a selection the previous street stays in context and an error info with suffix
        /// "1" is shown.
        /// </summary>
        private void updateStreetName(){
            if(streetNamesLV.SelectedIndices.Count > 0){
                appContext.StreetName = streetNamesLV.Items[streetNamesLV.SelectedIndices[0]].Text;
            }else{
                mainPanel.infoWindowSet(AppContext.BOTTON_INFO_ERR_SELECT+"1");
            }

        }
    
        /// <summary>
        /// Selected rows take precedence over checked ones. One row sets StreetNumber and returns
        /// it; several return their texts without touching StreetNumber; none returns null and
        /// leaves the context as it was.
        /// </summary>
        private ArrayList updateStreetNumber(){
            ListView.SelectedIndexCollection lvsic_streetNumber = streetNumbersLV.SelectedIndices;
            IList array;
            ArrayList retAL;
            
            if(lvsic_streetNumber.Count < 1){
                array = streetNumbersLV.CheckedItemsMy;
            }else{
                array = lvsic_streetNumber;
            }
            
            if(array.Count==1){
                appContext.StreetNumber =streetNumbersLV.Items[(int)array[0]].SubItems[0].Text;
                retAL = new ArrayList();
                retAL.Add(appContext.StreetNumber);
                return retAL;
            }else if(array.Count > 1){
                retAL = new ArrayList();
                foreach(int i in array){
                    retAL.Add(streetNumbersLV.Items[i].SubItems[0].Text);
                }
                return retAL;
            }
            
            return null;
        }
        
        /// <summary>
        /// One row sets FlatNumber and LastName (from the row Tag), and sets Addr_MO when exactly
        /// one AddrMO matches. Several rows return [flat, last name] pairs without touching the
        /// context. None, or an ambiguous match, returns null.
        /// </summary>
        private ArrayList updateFlatNumber(){
            ListView.SelectedIndexCollection lvsic_flatNumbers = flatNumbersLV.SelectedIndices;
            IList array;
            ArrayList retAL;
            string[] entries;
            if(lvsic_flatNumbers.Count < 1)
                array = flatNumbersLV.CheckedItemsMy;
            else
                array = lvsic_flatNumbers;

            if(array.Count==1){
                appContext.FlatNumber = flatNumbersLV.Items[(int)array[0]].Text;
                appContext.LastName = flatNumbersLV.Items[(int)array[0]].Tag.ToString();
                AddrMO[] tempAMO = getAddrMO(AppContext.InstanceAC.StreetName, AppContext.InstanceAC.StreetNumber, AppContext.InstanceAC.FlatNumber, AppContext.InstanceAC.LastName).ToArray();
                if(tempAMO.Length == 1){
                    AppContext.InstanceAC.Addr_MO = tempAMO[0];
                    retAL = new ArrayList();
                    entries =new string[2];
                    entries[0] = AppContext.InstanceAC.FlatNumber;
                    entries[1] = AppContext.InstanceAC.LastName;

                    retAL.Add(entries);
                    return retAL;
                }else{
                    // The info shows how many AddrMO records matched.
                    mainPanel.infoWindowSet("err cc CC UFN: "+tempAMO.Length);
                }
            }else if(array.Count > 1){
                retAL = new ArrayList();
                
                foreach(int i in array){
                    entries =new string[2];
                    entries[0] = flatNumbersLV.Items[i].SubItems[0].Text;
                    entries[1] = flatNumbersLV.Items[i].Tag.ToString();
                    retAL.Add(entries);
                }
                return retAL;
            }
            
            return null;
        }

        /// <summary>
        /// vrati seznam vybranych zarizeni (prazdny, pokud neni vybrano zadne)
        /// </summary>
        /// <param name="devicesLV"></param>
        /// <returns></returns>
        private ArrayList updateDevicesList(MyListView1 devicesLV){
            ListView.SelectedIndexCollection lvsic_device = devicesLV.SelectedIndices;
            IList array;
            ArrayList retAL = new ArrayList();
            if(lvsic_device.Count < 1)
                array = devicesLV.CheckedItemsMy;
            else
                array = lvsic_device;
            
            if(array.Count == 1){
                appContext.DeviceNumber = devicesLV.Items[(int)array[0]].Text;
                appContext.MeasureDevice =(Dictionary<string,string>)allDevicesDataHT[appContext.DeviceNumber];
                retAL.Add(appContext.DeviceNumber);
                return retAL;
            }else if(array.Count > 1){
                foreach(int i in array){
                    retAL.Add(devicesLV.Items[i].Text);
                }
                return retAL;
            }
            return retAL;
        }
        
        /// <summary>
        /// Copies both combo box texts into the context, including the "all" entry.
        /// </summary>
        private void updateAfterFilterPressed(){
            appContext.StreetName = streetNameCB.SelectedItem.ToString();
            appContext.StreetNumber = streetNumCB.SelectedItem.ToString();
        }
        
        private void updateContextFromAddr(string s){
            appContext.StreetName = ((AddrMO)allDevicesLocationHT[s]).StreetName;
            appContext.StreetNumber = ((AddrMO)allDevicesLocationHT[s]).StreetNumber;
            appContext.FlatNumber = ((AddrMO)allDevicesLocationHT[s]).FlatNumber;
            appContext.FloorNumber = ((AddrMO)allDevicesLocationHT[s]).FloorNumber;
            appContext.LastName = ((AddrMO)allDevicesLocationHT[s]).LastName;
        }
        
        /// <summary>
        /// Same as updateContextFromAddr, but also makes the given ID the current device.
        /// </summary>
        private void updateContextFromDeviceID(string s){
            appContext.StreetName = ((AddrMO)allDevicesLocationHT[s]).StreetName;
            appContext.StreetNumber = ((AddrMO)allDevicesLocationHT[s]).StreetNumber;
            appContext.FlatNumber = ((AddrMO)allDevicesLocationHT[s]).FlatNumber;
            appContext.LastName = ((AddrMO)allDevicesLocationHT[s]).LastName;
            appContext.FloorNumber = ((AddrMO)allDevicesLocationHT[s]).FloorNumber;
            appContext.DeviceNumber = s;
        }
        
        /// <summary>
        /// Matches at three depths. The deepest needs street and number plus a flat or last name,
        /// and then all four must be equal, so a null flat with a set last name matches nothing.
        /// The others are street and number, or street only. An empty sNum falls to the second
        /// branch, which then needs StreetNumber to equal "".
        /// </summary>
        private List<AddrMO> getAddrMO(string sName, string sNum, string fNum, string lastName){
            List<AddrMO> amoL = new List<AddrMO>();
            
            ArrayList tempAL = new ArrayList();
            if((!string.IsNullOrEmpty(fNum) || !string.IsNullOrEmpty(lastName)) && !string.IsNullOrEmpty(sNum)){
                foreach(AddrMO amo in measureListHT.Values){
                    if(amo.StreetName.Equals(sName) && amo.StreetNumber.Equals(sNum) && amo.FlatNumber.Equals(fNum) && amo.LastName.Equals(lastName)){
                        amoL.Add(amo);
                    }
                }
            }else if(sNum != null){
                foreach(AddrMO amo in measureListHT.Values){
                    if(amo.StreetName.Equals(sName) && amo.StreetNumber.Equals(sNum)){
                        amoL.Add(amo);
                    }
                }
            }else{
                foreach(AddrMO amo in measureListHT.Values){
                    if(amo.StreetName.Equals(sName)){
                        amoL.Add(amo);
                    }
                }
            }
            return amoL;
        }
        
        /// <summary>
        /// Builds streetNameHT with flat keys "flat_lastName"; for example, flat "5" and last name
        /// "X" give "5_X". For a key already present, the device table of the first AddrMO is kept.
        /// </summary>
        private void initHTs(){
        string num,fNum,nameSurname, strName;
            streetNameHT = new Hashtable(); //all
            string num_flat;
            Hashtable street_num, num_flat_dev;
            StringBuilder sb = new StringBuilder();

            foreach(AddrMO amo in measureListHT.Values){
                strName = amo.StreetName;
                num = amo.StreetNumber;
                fNum = amo.FlatNumber;
                nameSurname = amo.LastName;
                
                sb.Remove(0, sb.Length);
                sb.Append(fNum+"_"+nameSurname);
                num_flat = sb.ToString();
                if(!streetNameHT.ContainsKey(strName)){
                    street_num = new Hashtable();
                    num_flat_dev = new Hashtable();
                    streetNameHT.Add(strName, street_num);
                    street_num.Add(num, num_flat_dev);
                    num_flat_dev.Add(num_flat, amo.getDevicesHT());
                }else{
                    street_num = (Hashtable)streetNameHT[strName];
                    if(!street_num.Contains(num)){
                        num_flat_dev = new Hashtable();
                        street_num.Add(num, num_flat_dev);
                        num_flat_dev.Add(num_flat, amo.getDevicesHT());
                    }else{
                        
                        num_flat_dev = (Hashtable)street_num[num];
                        if(!num_flat_dev.Contains(num_flat)){
                            num_flat_dev.Add(num_flat, amo.getDevicesHT());
                        }
                    }
                }
            }
            
            // Addresses starting with 'n' or 'N' are left out. Leading zeros are trimmed, for
            // example "000123" to "123", to match the Convert.ToUInt32(...).ToString() keys the
            // callbacks use. A duplicate address throws inside the try and is skipped, so the
            // first device keeps it.
            foreach(DeviceMO dmo in allDevicesDMO_HT.Values){
                try{
                    if(!dmo.AddressRF.StartsWith("n") && !dmo.AddressRF.StartsWith("N")){
                        allDevicesAddr_HT.Add(dmo.AddressRF.TrimStart(new char[]{'0'}), dmo);
                    }   
                }catch(Exception){
                }
            }
            // Marks the list as loaded; the exports check the state against NotDownloaded.
            appContext.StateCurrent = StateScreen.Downloaded;
        }
        
        /// <summary>
        /// For each device of each AddrMO, the value dictionary goes to the DeviceMO and, as the
        /// same object, into allDevicesDataHT, next to the AddrMO location. Add throws
        /// ArgumentException if a device ID occurs under two addresses.
        /// </summary>
        private void initDevicesDs(){
            Hashtable flatHt;
            foreach(AddrMO amo in measureListHT.Values){
                flatHt = amo.getDevicesHT();
                string val;
                foreach(string key in flatHt.Keys){
                    val =key;
                    ((DeviceMO)allDevicesDMO_HT[val]).MeasureValues= (Dictionary<string, string>)flatHt[key];
                    allDevicesLocationHT.Add(val , amo);
                    allDevicesDataHT.Add(val, flatHt[key]);
                }
                
            }
        }
        
        /// <summary>
        /// Builds street, number, "flat_lastName" and device nodes from streetNameHT. Nodes are
        /// appended to whatever centerTV already holds.
        /// </summary>
        private void initTreeView(){
            Hashtable street_num, num_flat, num_flat_dev;
            foreach(string streetName in streetNameHT.Keys){ 
                streetNameTN = centerTV.Nodes.Add(streetName);
                street_num = (Hashtable)streetNameHT[streetName];
        
                foreach(string streetNumber in street_num.Keys){
                    streetNumberTN = streetNameTN.Nodes.Add(streetNumber);
                    num_flat = (Hashtable)street_num[streetNumber];
                    
                    foreach(string flatNumber in num_flat.Keys){
                        flatNumberTN = streetNumberTN.Nodes.Add(flatNumber);
                        num_flat_dev = (Hashtable)num_flat[flatNumber];
                        foreach(string deviceNumber in num_flat_dev.Keys){
                            devNumberTN = flatNumberTN.Nodes.Add(deviceNumber);
                        }//dev
                    }//num_flat
                }//street_num
            }//street
        }
        
        /// <summary>
        /// Returns id when it is a key; otherwise the first key id starts with, for example
        /// "RED4WM010.v20_001" gives "RED4WM010". The IDictionary's enumeration order decides
        /// between several matching prefixes, and null means none matched.
        /// </summary>
        public string getIfModifiedID(string id, IDictionary idict){
            
            if(idict.Contains(id)){
                return id;
            }else{
                foreach(string key in idict.Keys){
                    if(id.StartsWith(key)){
                        return key;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Stores one finished reading. The type is reduced to a configured key, and that key's
        /// code gives the device ID inside the values. A reading whose type or device cannot be
        /// placed is stored as a reading without ID.
        /// </summary>
        public void setPerformedMeasure(Dictionary<string, string> dictionaryMO, string deviceType, string originalID, string addrRF_hex){

            string correspondingIDKey = getIfModifiedID(deviceType, AppContext.InstanceAC.DeviceIdHT);
            // A type that matches no configured key has no ID code: the reading is kept as a
            // reading without ID.
            if(correspondingIDKey == null){
                FileUtils.storeMeasureNoID(dictionaryMO, mainPanel);
                return;
            }
            // For example, with the default codes, type "VIP4RTN010" takes its ID from value
            // "0.2.1".
            string deviceCodeID = ((string)AppContext.InstanceAC.DeviceIdHT[correspondingIDKey]).Trim();
            // From here on the type is the configured key, and that is what the DeviceMO gets.
            deviceType = correspondingIDKey;


            //we have to define id , if it is situation not read yet
            string deviceID = null;

            // On a normal read the ID comes from the values. An "RA"-prefixed ID that is not in
            // the table is replaced by the ID of the device registered at this RF address.
            if(string.IsNullOrEmpty(originalID)){
                deviceID = dictionaryMO[deviceCodeID];
                
                if(deviceID.StartsWith("RA", StringComparison.InvariantCultureIgnoreCase) && !allDevicesDMO_HT.ContainsKey(deviceID)){
                    deviceID = ((DeviceMO)allDevicesAddr_HT[Convert.ToUInt32(addrRF_hex, 16).ToString()]).DeviceID;
                }
            }else{
                ((DeviceMO)allDevicesDMO_HT[originalID]).setNewID(dictionaryMO[deviceCodeID]); //need to change id
                // After a manual address change the device keeps its original key but takes the ID
                // read from the meter.
                deviceID = originalID;
            }

            //komunikační adresa
            try{
                // Cross-check: the device registered at this RF address should be the device just
                // identified.
                string defDevIdFromAddrRf = ((DeviceMO)allDevicesAddr_HT[Convert.ToUInt32(addrRF_hex, 16).ToString()]).DeviceID;
                if(!defDevIdFromAddrRf.Equals(deviceID)){
                    // The Hashtable indexer yields null for an unknown key, so this tests whether
                    // the read ID belongs to another listed device. If the user declines, only the
                    // address owner is marked Error_AddrId and nothing is stored. If the user
                    // accepts, the read device takes this RF address and the owner is still
                    // marked.
                    if(allDevicesDMO_HT[deviceID] != null){
                        
                        FileUtilsLib.logMeasureApp("not corresponding IDs. Defined RF addr, case 1: "+Convert.ToUInt32(addrRF_hex, 16)+", deinfed ID "+defDevIdFromAddrRf+"in-measure ID: "+ deviceID);

                        DialogResult result = MessageBox.Show("Identifikační číslo odečtené ze zařízení neodpovídá výrobnímu číslu přiřazenému dané komunikační adrese ve vstupním souboru, ale odpovídá jiné adrese(resp. zařízení).\r\nPůvodně definované výrobní číslo pro odečtenou adresu je \""+defDevIdFromAddrRf+"\", výrobní číslo vyčtené z odečtu dané adresy je \""+deviceID+"\". \r\nPřejete si uložit odečet pro zařízení s odpovídajícím výrobním číslem ve vstupním souboru?\". \r\nV případě záporné odpovědi nebude odečet uložen(zařízení se rovněž přiřadí aktuální RF adresa)","Chyba!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                        if(result == DialogResult.No){
                            ((DeviceMO)allDevicesDMO_HT[defDevIdFromAddrRf]).MeasureStatus = MeasureStatus.Error_AddrId;
                            return;
                        }
                        
                        ((DeviceMO)allDevicesDMO_HT[deviceID]).setNewAddress(Convert.ToUInt32(addrRF_hex, 16).ToString());
                        ((DeviceMO)allDevicesDMO_HT[defDevIdFromAddrRf]).MeasureStatus = MeasureStatus.Error_AddrId;

                    }else{
                        // The read ID is unknown: the address owner is renamed to it, marked
                        // Error_AddrId and used as the storage key.
                        FileUtilsLib.logMeasureApp("not corresponding IDs. Defined RF addr, case 2: "+Convert.ToUInt32(addrRF_hex, 16)+", deinfed ID "+defDevIdFromAddrRf+"in-measure ID: "+ deviceID);
                        
                        DialogResult result = MessageBox.Show("Identifikační číslo odečtené ze zařízení("+deviceID+") neodpovídá identifikačnímu číslu zařízeni zadaném ve vstupním souboru ("+defDevIdFromAddrRf+").\". \r\nIdentifikační číslo bude změněno na nové.","Chyba!", MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                        if(result == DialogResult.OK){
                            ((DeviceMO)allDevicesDMO_HT[defDevIdFromAddrRf]).setNewID(deviceID);
                            ((DeviceMO)allDevicesDMO_HT[defDevIdFromAddrRf]).MeasureStatus = MeasureStatus.Error_AddrId;
                            deviceID = defDevIdFromAddrRf;
                        }
                    }
                }
            }catch(Exception){
            }
                // Also reached when the cross-check threw, for example for an address missing from
                // the table; the reading then continues with deviceID as it stands.
                Dictionary<string,string> existingHT = null;
            // A device without a value dictionary, or a lookup that throws, is stored as a reading
            // without ID.
            try{
                //check corresponding ID
                        if(allDevicesDataHT.ContainsKey(deviceID)){
                        existingHT = (Dictionary<string,string>)allDevicesDataHT[deviceID];
                    }else{
                        FileUtils.storeMeasureNoID(dictionaryMO, mainPanel);
                        return;
                    }



            }catch(Exception){

                FileUtils.storeMeasureNoID(dictionaryMO, mainPanel);
                return;
            }

            // A device already read or exported is not overwritten; only a row is added to the
            // value list.
            if((int)((DeviceMO)allDevicesDMO_HT[deviceID]).MeasureStatus <= (int)MeasureStatus.Exported){
                centerAllValLV.AddData("err", "jiz odmeren");

            }else{
                // The dictionary is refilled in place, so allDevicesDataHT and every other holder
                // of this object see the new values.
                if(existingHT.Count>0){
                    existingHT.Clear();
                }
                foreach(string s in dictionaryMO.Keys){
                    existingHT.Add(s, dictionaryMO[s]);
                }

                ((DeviceMO)allDevicesDMO_HT[deviceID]).DateTimeO = DateTime.Now;
                ((DeviceMO)allDevicesDMO_HT[deviceID]).DeviceType = deviceType;
                // Sets Ok or ErrValueOK and runs the error checks before the reading is written to
                // its file.
                checkAndSetErrs(deviceID, originalID, deviceCodeID);
                FileUtils.storeMeasure((DeviceMO)allDevicesDMO_HT[deviceID], mainPanel);
            }
            
        }

        /// <summary>
        /// cmdAL2 holds the STR_PARAM commands sent to one device, in order. Clearing maxima on RTN
        /// or RITN types, and clearing tamper on non-RITN types, count as success whatever succ
        /// says. On failure, commands before the failed one leave the failed set, and the failed
        /// one and all later ones are added; for example, [A, B, C] with B failing removes A and
        /// adds B and C.
        /// </summary>
        public void serviceCmdResult(ArrayList cmdAL2, string addrRF_hex, RedasMeter.eCommand redasCmd, bool succ){
            devMOTemp = (DeviceMO)allDevicesAddr_HT[Convert.ToUInt32(addrRF_hex, 16).ToString()];
            bool errTemp;
            if(succ || ((isTypeRTN(devMOTemp) || isTypeRITN(devMOTemp)) && redasCmd == CMD_CLEAR_MAX) || (!isTypeRITN(devMOTemp) && redasCmd == CMD_CLEAR_TAMPER)){
                // On success every listed command leaves the failed set.
                if((devMOTemp.FailCmdD != null && devMOTemp.FailCmdD.Count > 0)){
                    foreach(RedasMeter.STR_PARAM sp in cmdAL2){
                        devMOTemp.remFromFailCmdD(sp.command);
                    }
                }
            }else{
                errTemp = false;
                foreach(RedasMeter.STR_PARAM sp in cmdAL2){
                    if(sp.command == redasCmd){
                        errTemp = true;
                    }
                    if(errTemp){
                        devMOTemp.addToFailCmdD(sp.command, "");
                    }else{
                        devMOTemp.remFromFailCmdD(sp.command);
                    }
                }
            }
            
            // The status is then adjusted to the failures left.
            updateStates(devMOTemp);
        }

        /// <summary>
        /// True when the IDs are equal ignoring case, or the read ID is the old one with an "RA"
        /// prefix; for example, "123" and "ra123".
        /// </summary>
        private bool compareIDsInvolveModified(string oldDevID, string idFromReading){
            if(oldDevID.Equals(idFromReading, StringComparison.InvariantCultureIgnoreCase) ||
                ("ra"+oldDevID).Equals(idFromReading, StringComparison.InvariantCultureIgnoreCase)){
                return true;
            }
            return false;
        }

        /// <summary>
        /// Failed commands or a large time difference turn Ok, ChangedRF and ErrUserManipValueOK
        /// into ErrValueOK. With neither, ErrValueOK returns to Ok. Other statuses are left alone.
        /// </summary>
        private void updateStates(DeviceMO devMOTemp){
            if((devMOTemp.FailCmdD != null && devMOTemp.FailCmdD.Count > 0) || devMOTemp.TimeGreatDifference){
                switch(devMOTemp.MeasureStatus){
                    case MeasureStatus.Ok:
                    case MeasureStatus.ChangedRF:
                    case MeasureStatus.ErrUserManipValueOK:
                        devMOTemp.MeasureStatus =  MeasureStatus.ErrValueOK;
                        break;
                    default:
                        break;
                }
            }
            if(devMOTemp.FailCmdD == null || devMOTemp.FailCmdD.Count == 0){
                if(!devMOTemp.TimeGreatDifference){
                    switch(devMOTemp.MeasureStatus){
                        case MeasureStatus.ErrValueOK:
                            devMOTemp.MeasureStatus =  MeasureStatus.Ok;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Success removes the command from the failed set and turns a device whose status is after
        /// Exported into ServiceCmdOK. Failure records the command.
        /// </summary>
        public void serviceSingleCmdResult(string addrRF_hex, RedasMeter.eCommand redasCmd, bool succ){
            
            devMOTemp = (DeviceMO)allDevicesAddr_HT[Convert.ToUInt32(addrRF_hex, 16).ToString()];
            if(succ){
                    devMOTemp.remFromFailCmdD(redasCmd);
                    if((int)devMOTemp.MeasureStatus > (int)MeasureStatus.Exported){
                        devMOTemp.MeasureStatus = MeasureStatus.ServiceCmdOK;
                    }
                }else{
                    devMOTemp.addToFailCmdD(redasCmd, "");
                }
            updateStates(devMOTemp);
        }

        
        /// <summary>
        /// Converts the hex address to the decimal key, then applies the device test below.
        /// </summary>
        public bool isTypeRTN(string addrRF){
            devMOTemp = (DeviceMO)allDevicesAddr_HT[Convert.ToUInt32(addrRF, 16).ToString()];
            return isTypeRTN(devMOTemp);
        }

        /// <summary>
        /// True when MeasureType or DeviceType contains "RTN" or "RITN", ignoring case. Both are
        /// tested because "RITN" does not contain "RTN"; for example, "VIP4RTN010" and
        /// "RED4RITN050.c10_001" both pass.
        /// </summary>
        public bool isTypeRTN(DeviceMO devMOTemp){
            string type = devMOTemp.MeasureType;
            string type2 = devMOTemp.DeviceType;

            if(!string.IsNullOrEmpty(type)){
                if(type.IndexOf("RTN", StringComparison.OrdinalIgnoreCase)>-1 || type.IndexOf("RITN", StringComparison.OrdinalIgnoreCase)>-1){
                    return true;
                }
            }
            if(!string.IsNullOrEmpty(type2)){
                if(type2.IndexOf("RTN", StringComparison.OrdinalIgnoreCase)>-1 || type2.IndexOf("RITN", StringComparison.OrdinalIgnoreCase)>-1){
                    return true;
                }
            }
            return false;
        }
        
        public bool isTypeRITN(string addrRF){
            devMOTemp = (DeviceMO)allDevicesAddr_HT[Convert.ToUInt32(addrRF, 16).ToString()];
            return isTypeRITN(devMOTemp);
        }
        
        /// <summary>
        /// Only "RITN" counts here, so "VIP4RTN010" is RTN but not RITN.
        /// </summary>
        public bool isTypeRITN(DeviceMO devMOTemp){
            string type = devMOTemp.MeasureType;
            string type2 = devMOTemp.DeviceType;

            if(!string.IsNullOrEmpty(type)){
                if(type.IndexOf("RITN", StringComparison.OrdinalIgnoreCase)>-1){
                    return true;
                }
            }

            if(!string.IsNullOrEmpty(type2)){
                if(type2.IndexOf("RITN", StringComparison.OrdinalIgnoreCase)>-1){
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Turns the command names per device type into commands; only "setim", "clrmx" and
        /// "clrtam" are known. Any other name throws KeyNotFoundException, which ends configuration
        /// loading in loadAppConfigFile's catch.
        /// </summary>
        public Dictionary<string, RedasMeter.eCommand[]> initDeviceServiceCommandMapping(Dictionary<string, string[]> dictionary){
            
            Dictionary<string, RedasMeter.eCommand> commandListMap = new Dictionary<string, RedasMeter.eCommand>(){{"setim",RedasMeter.eCommand.SetRozsireny_1Bh},{"clrmx",CMD_CLEAR_MAX},{"clrtam",CMD_CLEAR_TAMPER}} ;

            Dictionary<string, RedasMeter.eCommand[]> retDict =  new Dictionary<string, RedasMeter.eCommand[]>();
            RedasMeter.eCommand[] eCommList;
            string[] keys;
            foreach(string key in dictionary.Keys){
                keys = dictionary[key];
                eCommList = new RedasMeter.eCommand[keys.Length];
                for(int i = 0; i< keys.Length; i++){
                    eCommList[i]= commandListMap[keys[i]];
                }
                retDict[key] = eCommList;
            }
            return retDict;

        }
        /// <summary>
        /// Returns the command list configured for the device type at this address.
        /// </summary>
        public RedasMeter.eCommand[] checkAndUpdateDeviceCommandMapping(string addrRF){
            devMOTemp = (DeviceMO)allDevicesAddr_HT[Convert.ToUInt32(addrRF, 16).ToString()];
            return appContext.DeviceCommandMappingD[devMOTemp.DeviceType];
            
        }

        /// <summary>
        /// Appends a separator, a header and one block per kind of problem. The blocks are value
        /// error codes with their values, failed commands by description (or enum name),
        /// user-manipulation findings, and a changed RF address or a large time difference.
        /// </summary>
        private void printErrMainVal(DeviceMO dmo){
            if((dmo.FailCmdD != null && dmo.FailCmdD.Count>0)||
                (dmo.ErrCodesD != null && dmo.ErrCodesD.Count > 0)||
                (dmo.ErrUserManipD != null && dmo.ErrUserManipD.Count > 0)||
                !string.IsNullOrEmpty(dmo.NewAddrRF)||
                dmo.TimeGreatDifference)
                {
                centerAllValLV.AddData("", "");
                centerAllValLV.AddData("---------", "------------------");
                centerAllValLV.AddData("CHYBY", "");
                if(dmo.ErrCodesD != null && dmo.ErrCodesD.Count > 0){ 
                    centerAllValLV.AddData("", "");
                    centerAllValLV.AddData(" Hodnoty v odečtu", "");
                    foreach(string codeTemp in dmo.ErrCodesD.Keys)
                        centerAllValLV.AddData("  "+codeTemp+" "+dmo.ErrCodesD[codeTemp], dmo.MeasureValues[codeTemp]);
                }

                if(dmo.FailCmdD != null && dmo.FailCmdD.Count > 0){
                    centerAllValLV.AddData("", "");
                    centerAllValLV.AddData(" Selhané povely", "");
                    foreach(RedasMeter.eCommand cmdTemp in dmo.FailCmdD.Keys)
                        centerAllValLV.AddData("  "+(AppContext.RedasCmdDesc.ContainsKey(cmdTemp)?AppContext.RedasCmdDesc[cmdTemp]:(cmdTemp).ToString()), null);
                }
                
                if(dmo.ErrUserManipD != null && dmo.ErrUserManipD.Count > 0){
                    centerAllValLV.AddData("", "");
                    centerAllValLV.AddData(" Možné ovlivnění uživatelem", "");
                    foreach(string userManTemp in dmo.ErrUserManipD.Keys)
                        centerAllValLV.AddData("  "+userManTemp, dmo.ErrUserManipD[userManTemp]);
                }

                if(!string.IsNullOrEmpty(dmo.NewAddrRF) || dmo.TimeGreatDifference ){
                    centerAllValLV.AddData("", "");
                    centerAllValLV.AddData(" Ostatní", "");
                    if(!string.IsNullOrEmpty(dmo.NewAddrRF)){
                        centerAllValLV.AddData(dmo.NewAddrRF, "Změna RF adresy");
                    }

                    if(dmo.TimeGreatDifference){
                        centerAllValLV.AddData("   Velký časový rozdíl", "Čas lze nastavit samostatně");
                    }
                }
        }
    }

        /// <summary>
        /// Lists the failed commands as numbers, each followed by a comma, for example "3,7,".
        /// Returns null when there are none.
        /// </summary>
        private string getDeviceCmdErrs(DeviceMO dmo){
            if(dmo.FailCmdD.Keys.Count > 0){
                StringBuilder sb = new StringBuilder(16);
                foreach(RedasMeter.eCommand cmdTemp in dmo.FailCmdD.Keys){
                    sb.Append((int)(cmdTemp)+",");
                }
                return sb.ToString();
            }
            return null;
        }

        /// <summary>
        /// Without a device type nothing is checked. Any value error code gives ErrValueOK,
        /// otherwise Ok, and the user-manipulation checks run after that.
        /// </summary>
        private void checkAndSetErrs(string deviceID, string originalID, string deviceCodeID ){
            devMOTemp = (DeviceMO)allDevicesDMO_HT[deviceID];
            if(!string.IsNullOrEmpty(devMOTemp.DeviceType)){
                checkAndSetDictErrs(devMOTemp);
                if(devMOTemp.ErrCodesD != null && devMOTemp.ErrCodesD.Count > 0){
                    devMOTemp.MeasureStatus = MeasureStatus.ErrValueOK;
                }else{
                    devMOTemp.MeasureStatus = MeasureStatus.Ok;
                }
                CheckErrs.InstaceChE.checkAndSetUserManErrs(devMOTemp);
            }
        }

        /// <summary>
        /// A configured code counts as an error when the part of its value before the first '*'
        /// contains any character of AppContext.FILTER_NON_ZERO; for example, "0012*x" is tested as
        /// "0012". An exception for one code is logged and the next code is tried.
        /// </summary>
        private void checkAndSetDictErrs(DeviceMO devMo){
            string[][] codes = null;
            if((codes = AppContext.InstanceAC.ErrMeasureCodesD[devMo.DeviceType]) != null){
                
                foreach(string[] code in codes){
                    try{
                        if(devMo.MeasureValues.ContainsKey(code[0])){
                            if(devMo.MeasureValues[code[0]].Split('*')[0].IndexOfAny(AppContext.FILTER_NON_ZERO)>-1){
                                devMo.addErrCodes(code[0]);
                            }
                        }
                    }catch(Exception e){
                        FileUtilsLib.logMeasureApp("CC.checkAndSetErrs, ST: "+e.StackTrace);
                    }
                }
            }
            {
                // For each type, ERR_BATTERY_LOW holds the value code, a float threshold and a
                // description. A reading below the threshold adds that code with the description.
                // Any failure, such as a type without an entry or an unparsable value, is ignored.
                try{
                    if(devMo.MeasureValues.ContainsKey((string)AppContext.ERR_BATTERY_LOW[devMo.DeviceType][0])){
                        float batt=float.Parse(devMo.MeasureValues[(string)AppContext.ERR_BATTERY_LOW[devMo.DeviceType][0]].Split('*')[0], AppContext.InstanceAC.NFI);

                        if(batt < (float)AppContext.ERR_BATTERY_LOW[devMo.DeviceType][1]){
                            devMo.addErrCodes((string)AppContext.ERR_BATTERY_LOW[devMo.DeviceType][0], (string)AppContext.ERR_BATTERY_LOW[devMo.DeviceType][2]);
                        }
                    }
                }catch(Exception){
                }
            }
        }

        /// <summary>
        /// Returns the first device still to read in Hashtable order, or a fixed string when none
        /// is left.
        /// </summary>
        private string findNotMeasuredYet(){
            foreach(string key in allDevicesDMO_HT.Keys){
                if(((DeviceMO)allDevicesDMO_HT[key]).MeasureStatus == MeasureStatus.NotMeasured || ((DeviceMO)allDevicesDMO_HT[key]).MeasureStatus == MeasureStatus.Attempted  || ((DeviceMO)allDevicesDMO_HT[key]).MeasureStatus == MeasureStatus.NotCompleted){
                    return key;
                }           
            } 
            return "123456";
        }

        /// <summary>
        /// Needs a current device. Each field's Name is the value key, and the input is cleared
        /// after copying.
        /// </summary>
        public void saveManualMeasure(object src, EventArgs eb){
            if(appContext.DeviceNumber == null){
                mainPanel.infoWindowAdd("Neni vybran zadny merak");
                return;
            }

            Dictionary<string, string> measureDictionary = getMeasureDictionary(appContext.DeviceNumber);

            foreach(NumInput numInp in valuesManualMeasure){
                measureDictionary[numInp.Name] = numInp.getValue().ToString();
                numInp.deleteAll();
            }


            ((DeviceMO)allDevicesDMO_HT[appContext.DeviceNumber]).DateTimeO = DateTime.Now;
            ((DeviceMO)allDevicesDMO_HT[appContext.DeviceNumber]).MeasureStatus = MeasureStatus.Manual;
            ((DeviceMO)allDevicesDMO_HT[appContext.DeviceNumber]).DeviceType = mainPanel.getManualMeasureCB();
            mainPanel.infoWindowAdd(AppContext.BOTTON_INFO_MM_SAVED);

            mainPanel.removeManulMeasure();
                        
            // The reading is stored first, then the view moves up and the whole state is saved, so
            // the backup already names the new file.
            FileUtils.storeMeasure((DeviceMO)allDevicesDMO_HT[appContext.DeviceNumber], mainPanel);
            moveUp();
            saveMeasures();
        }
        /// <summary>
        /// Clears all fields and closes the manual panel without storing anything.
        /// </summary>
        public void cancelManualMeasure(object src, EventArgs eb){
            foreach(NumInput numInp in valuesManualMeasure){
                numInp.deleteAll();
            }
            
            mainPanel.infoWindowAdd(AppContext.BOTTON_INFO_MM_CANCELED);
            
            mainPanel.removeManulMeasure();
        }
        
        /// <summary>
        /// Writes backup[date] with an optional lastExportReport, then one device element per
        /// DeviceMO. Each element carries id, attempts, notCompletedNum, deviceType, status and
        /// status_shadow attributes, plus optional error children.
        /// </summary>
        public bool saveMeasures(){
            XmlElement xmlBackup, xmlDevices, xmlDevice, xmlLastExportReport;
            XmlAttribute xmlAttr;
            XmlDocument xmlDoc = new XmlDocument();
            int devCount = 0;
            FileUtils.getTimeDate();
            
            xmlBackup = xmlDoc.CreateElement("backup");
            xmlAttr = xmlDoc.CreateAttribute("date"); xmlAttr.Value = DateTime.Now.ToString();
            xmlBackup.Attributes.Append(xmlAttr);
            xmlDoc.AppendChild(xmlBackup);

            if(!string.IsNullOrEmpty(AppContext.InstanceAC.LastExportReport)){
                xmlLastExportReport = xmlDoc.CreateElement("lastExportReport");
                xmlLastExportReport.AppendChild(xmlDoc.CreateTextNode(AppContext.InstanceAC.LastExportReport));
                xmlBackup.AppendChild(xmlLastExportReport);
            }

            xmlDevices = xmlDoc.CreateElement("devices");
            xmlBackup.AppendChild(xmlDevices);
            
            foreach(string key in allDevicesDMO_HT.Keys){
                devMOTemp = (DeviceMO)allDevicesDMO_HT[key];
                
                xmlDevice = xmlDoc.CreateElement("device");
                xmlAttr = xmlDoc.CreateAttribute("id");
                xmlAttr.Value = devMOTemp.DeviceID;
                xmlDevice.Attributes.Append(xmlAttr);

                xmlAttr = xmlDoc.CreateAttribute("attempts");
                xmlAttr.Value = devMOTemp.AttemptsNumber.ToString();
                xmlDevice.Attributes.Append(xmlAttr);

                xmlAttr = xmlDoc.CreateAttribute("notCompletedNum");
                xmlAttr.Value = devMOTemp.NotCompletedNumber.ToString();
                xmlDevice.Attributes.Append(xmlAttr);

                xmlAttr = xmlDoc.CreateAttribute("deviceType");
                xmlAttr.Value = devMOTemp.DeviceType;
                xmlDevice.Attributes.Append(xmlAttr);

                // With the manipulation check on, "status" holds the unclean status and
                // "status_shadow" the current one; otherwise the other way round.
                // restoreDevicesState takes status_shadow when present, so a restore brings back
                // the current status in the first case and the unclean one in the second.
                if(devMOTemp.ManipulationCheckOn){
                    xmlAttr = xmlDoc.CreateAttribute("status");
                    xmlAttr.Value = ((int)devMOTemp.getUnCleanMeasureStatus()).ToString();
                    xmlDevice.Attributes.Append(xmlAttr);

                    xmlAttr = xmlDoc.CreateAttribute("status_shadow");
                    xmlAttr.Value = ((int)devMOTemp.MeasureStatus).ToString();
                    xmlDevice.Attributes.Append(xmlAttr);
                    
                }else{
                    xmlAttr = xmlDoc.CreateAttribute("status");
                    xmlAttr.Value = ((int)devMOTemp.MeasureStatus).ToString();
                    xmlDevice.Attributes.Append(xmlAttr);

                    xmlAttr = xmlDoc.CreateAttribute("status_shadow");
                    xmlAttr.Value = ((int)devMOTemp.getUnCleanMeasureStatus()).ToString();
                    xmlDevice.Attributes.Append(xmlAttr);
                }

                // Time difference data is written only when set; restore then leaves the cleared
                // defaults.
                if(devMOTemp.TimeGreatDifference){
                    XmlElement timeGreatDifferenceXe = xmlDoc.CreateElement("timeGreatDifference");
                    timeGreatDifferenceXe.AppendChild(xmlDoc.CreateTextNode("1"));
                    xmlDevice.AppendChild(timeGreatDifferenceXe);
                }

                if(devMOTemp.TimeGreatDifferenceVal != 0){
                    XmlElement timeGreatDiffValXe = xmlDoc.CreateElement("timeGreatDifferenceVal");
                    timeGreatDiffValXe.AppendChild(xmlDoc.CreateTextNode(devMOTemp.TimeGreatDifferenceVal.ToString()));
                    xmlDevice.AppendChild(timeGreatDiffValXe);
                }

                // Written when FailCmdD has entries: one cmdErr per command in FailCmdD_past,
                // keyed by command number, with val taken from FailCmdD when it holds that
                // command.
                if(devMOTemp.FailCmdD != null && devMOTemp.FailCmdD.Count>0){
                    XmlElement failCmdXe = xmlDoc.CreateElement("failCmdD");

                    foreach(RedasMeter.eCommand cmd in devMOTemp.FailCmdD_past.Keys){
                        XmlElement failCmdErrXe = xmlDoc.CreateElement("cmdErr");
                        xmlAttr = xmlDoc.CreateAttribute("key"); xmlAttr.Value = ((int)cmd).ToString();
                        failCmdErrXe.Attributes.Append(xmlAttr);
                        xmlAttr = xmlDoc.CreateAttribute("val");if(devMOTemp.FailCmdD.ContainsKey(cmd))xmlAttr.Value = devMOTemp.FailCmdD[cmd].ToString();
                        failCmdErrXe.Attributes.Append(xmlAttr);
                        failCmdXe.AppendChild(failCmdErrXe);
                    }
                    xmlDevice.AppendChild(failCmdXe);
                }

                // Past failures go into CDATA sections under the command name; restoreDevicesState
                // parses the name back with Enum.Parse.
                if(devMOTemp.FailCmdD_past != null && devMOTemp.FailCmdD_past.Count>0){
                    XmlElement failCmdPastXe = xmlDoc.CreateElement("failCmdD_past");

                    foreach(RedasMeter.eCommand cmd in devMOTemp.FailCmdD_past.Keys){
                        XmlElement failCmdErrXe = xmlDoc.CreateElement("failCmd");

                        xmlAttr = xmlDoc.CreateAttribute("desc"); xmlAttr.Value = ((cmd)).ToString();
                        failCmdErrXe.Attributes.Append(xmlAttr);
                        failCmdErrXe.AppendChild(xmlDoc.CreateCDataSection(devMOTemp.FailCmdD_past[cmd].ToString()));
                        failCmdPastXe.AppendChild(failCmdErrXe);
                    }
                    xmlDevice.AppendChild(failCmdPastXe);
                }

                if(devMOTemp.ErrCodesD_past != null && devMOTemp.ErrCodesD_past.Count>0){
                    XmlElement errCodesXe = xmlDoc.CreateElement("errCodesD_past");

                    foreach(string code in devMOTemp.ErrCodesD_past.Keys){
                        XmlElement errCodesErrXe = xmlDoc.CreateElement("errCodes");
                        xmlAttr = xmlDoc.CreateAttribute("desc"); xmlAttr.Value = devMOTemp.ErrCodesD_past[code];
                        errCodesErrXe.Attributes.Append(xmlAttr);
                        errCodesErrXe.AppendChild(xmlDoc.CreateCDataSection(code));
                        errCodesXe.AppendChild(errCodesErrXe);
                    }
                    xmlDevice.AppendChild(errCodesXe);
                }

                if(devMOTemp.ErrUserManipD_past != null && devMOTemp.ErrUserManipD_past.Count>0){
                    XmlElement errUserManipPastXe = xmlDoc.CreateElement("errUserManipD_past");

                    foreach(string code in devMOTemp.ErrUserManipD_past.Keys){
                        XmlElement errUserManipErrXe = xmlDoc.CreateElement("errUserManip");
                        xmlAttr = xmlDoc.CreateAttribute("desc"); xmlAttr.Value = devMOTemp.ErrUserManipD_past[code];
                        errUserManipErrXe.Attributes.Append(xmlAttr);
                        errUserManipErrXe.AppendChild(xmlDoc.CreateCDataSection(code));
                        errUserManipPastXe.AppendChild(errUserManipErrXe);
                    }
                    xmlDevice.AppendChild(errUserManipPastXe);
                }
                
                // The file name is appended last because restoreDevicesState reads it as the
                // element's LastChild. devCount counts such devices and becomes part of the save
                // file name.
                if(!string.IsNullOrEmpty(devMOTemp.FileName)){
                    xmlDevice.AppendChild(xmlDoc.CreateTextNode(devMOTemp.FileName));
                    devCount++;
                }
                xmlDevices.AppendChild(xmlDevice);
            }
            
            
            return storeAppStatus(xmlDoc, mainPanel, devCount);
        }
        
        /// <summary>
        /// Saves to the base path plus the device count, for example "...save_" + 42. Once that
        /// succeeded it deletes the previous save file if its name differs, so only one state file
        /// per base path remains.
        /// </summary>
        private bool storeAppStatus(XmlDocument xmlDoc, MainPanel mp, int devCount){
            // For example, a base path ending in "save_" and 42 stored readings give a file ending
            // in "save_42".
            FileInfo fiSaveMsPath = new FileInfo(AppContext.InstanceAC.SaveStateBasePath+devCount);
            bool retVal = FileUtils.storeXml(fiSaveMsPath, xmlDoc, mainPanel);
            // A failed write keeps the previous file and its name.
            if(!retVal){
                return retVal;
            }

            //delete original file
            try{
                // The old file is deleted only when its full name differs; saving the same count
                // twice rewrites one file and deletes nothing.
                if(AppContext.InstanceAC.SaveStateFI != null && AppContext.InstanceAC.SaveStateFI.FullName.CompareTo(fiSaveMsPath.FullName) != 0){
                    AppContext.InstanceAC.SaveStateFI.Delete();
                }
                // Remembers the new file. A failure here is logged and shown, but the method still
                // returns true because the write succeeded.
                AppContext.InstanceAC.SaveStateFI = fiSaveMsPath;
            }catch(Exception e){
                FileUtilsLib.logMeasureApp("FU.storeXml, ukladani stavu app: "+e.StackTrace);
                MessageBox.Show("Nepodařilo se uložit zálohu stavu aplikace, informujte technickou podporu");
            }
            
            return retVal;
        }

        /// <summary>
        /// Fills the existing DeviceMO objects from a saveMeasures document; devices not in the
        /// table are skipped. Returns false with a message when the backup or devices element is
        /// missing. A malformed document makes LoadXml throw.
        /// </summary>
        private bool restoreDevicesState(string docStr){
            XmlElement root,childEl,innerEl;
            XmlAttribute childAttr;

            XmlNodeList tempL;
            string tempStr, deviceId;
            uint devRestored = 0;
            int tempInt;
            DateTime lastSaved;
            
            XmlDocument doc = new XmlDocument();
            // With no XmlResolver, external entities and DTDs are not fetched.
            doc.XmlResolver = null;
            // An empty string leaves the document empty, so the check below shows the message and
            // returns false.
            if(!string.IsNullOrEmpty(docStr)){
                doc.LoadXml(docStr.Trim());
            }
            
            tempL = doc.GetElementsByTagName("backup");
            if(tempL!= null && tempL.Count >= 1){
                root = (XmlElement)tempL.Item(0);
                tempStr = root.GetAttribute("date");
                lastSaved = Convert.ToDateTime(tempStr);
                
                tempL = root.GetElementsByTagName("lastExportReport");
                if(tempL != null && tempL.Count > 0){
                    childEl = (XmlElement)tempL.Item(0);
                    if(childEl.HasChildNodes){
                        // Only a non-empty report replaces the one currently held.
                        if(!string.IsNullOrEmpty(tempStr=childEl.LastChild.Value)){
                                AppContext.InstanceAC.LastExportReport = tempStr;
                        }
                    }
                }

                tempL = root.GetElementsByTagName("devices");

                if(tempL != null && tempL.Count >= 1){
                    root = (XmlElement)tempL.Item(0);
                    tempL = root.GetElementsByTagName("device");
                    
                    foreach(XmlNode devEl in tempL){
                        childEl = (XmlElement)devEl;
                        deviceId = childEl.GetAttribute("id");
                        if(!string.IsNullOrEmpty(deviceId) && allDevicesDMO_HT.ContainsKey(deviceId)){
                            DeviceMO dmo = (DeviceMO)allDevicesDMO_HT[deviceId];
                            // clearData runs before anything is read, so the stored state replaces
                            // what the device held.
                            dmo.clearData();

                            tempStr = childEl.GetAttribute("attempts");
                            // A bad counter is only logged; the other fields are still restored.
                            try{
                                dmo.AttemptsNumber = UInt32.Parse(tempStr);
                            }catch(Exception e){
                                FileUtilsLib.logMeasureApp("chyba pri parsovani poctu pokusu pri obnove dat: "+e.StackTrace);
                                //just reading error. can be ignored
                            }

                            tempStr = childEl.GetAttribute("notCompletedNum");
                            try{
                                dmo.NotCompletedNumber = UInt32.Parse(tempStr);
                            }catch(Exception e){
                                FileUtilsLib.logMeasureApp("chyba pri parsovani poctu nedokoncenych spojeni pri obnove dat: "+e.StackTrace);
                                //just reading error. can be ignored
                            }

                            tempStr = childEl.GetAttribute("deviceType");
                            dmo.DeviceType = tempStr;

                            dmo.resetDisplyUserManipulation();
                            tempStr = childEl.GetAttribute("status");
                            // Unlike the counters, an unparsable status throws out of the method.
                            dmo.MeasureStatus = (MeasureStatus)Int32.Parse(tempStr);

                            {
                                tempStr = childEl.GetAttribute("status_shadow");
                                if(!string.IsNullOrEmpty(tempStr)){
                                    dmo.MeasureStatus = (MeasureStatus)Int32.Parse(tempStr);
                                }
                            }

                            // The device's last child is the file name text. The file is searched
                            // in all data folders and, when its content starts with "<?", its
                            // reading is restored and counted.
                            if(childEl.HasChildNodes){
                                if(!string.IsNullOrEmpty(tempStr=childEl.LastChild.Value)){
                                    dmo.FileName = tempStr;
                                    FileInfo fileTemp = FileUtils.checkAllDirsForFile(tempStr);
                                    if(fileTemp != null){
                                        tempStr = FileUtils.getFile(fileTemp);
                                        if(tempStr != null && tempStr.StartsWith("<?")){
                                            //ok file retrieved
                                            dmo.restore(tempStr);
                                            devRestored++;
                                        }
                                    }
                                }
                            }

                            // The error checks are re-run on the restored values.
                            if(!string.IsNullOrEmpty(dmo.DeviceType)){ 
                                //errs that are defined by code number
                                checkAndSetDictErrs(dmo);
                                //errs is user manipulation present?
                                CheckErrs.InstaceChE.checkAndSetUserManErrs(dmo);
                            }

                            tempL = childEl.GetElementsByTagName("timeGreatDifference");
                            // Any non-zero number restores the flag as true; a malformed value is
                            // skipped.
                            if(tempL != null && tempL.Count == 1){
                                try{
                                    dmo.TimeGreatDifference = (int.Parse(((XmlElement)tempL[0]).FirstChild.Value)==0?false:true);
                                }catch{}
                            }

                            tempL = childEl.GetElementsByTagName("timeGreatDifferenceVal");
                            if(tempL != null && tempL.Count == 1){
                                try{
                                    dmo.TimeGreatDifferenceVal = Int32.Parse(((XmlElement)tempL[0]).FirstChild.Value);
                                }catch{}
                            }

                            // Each cmdErr's key is the command number and val its stored text; bad
                            // entries are skipped.
                            tempL = childEl.GetElementsByTagName("failCmdD");
                            if(tempL.Count>0){
                                foreach(XmlNode cmdErrList in tempL){
                                    XmlNodeList codes = childEl.GetElementsByTagName("cmdErr");
                                    foreach(XmlNode code in codes){
                                        XmlElement code2 = (XmlElement)code;
                                        tempStr = code2.GetAttribute("key");
                                        try{
                                            tempInt = Int32.Parse(tempStr);
                                            tempStr = code2.GetAttribute("val");
                                            dmo.addToFailCmdD((RedasMeter.eCommand)tempInt, tempStr);
                                        }catch(Exception){
                                        }
                                    }
                                }
                            }

                            // Past failures, error codes and manipulation findings are read back
                            // from the desc attributes and the CDATA text; bad entries are
                            // skipped.
                            tempL = childEl.GetElementsByTagName("failCmdD_past");
                            if(tempL.Count==1){
                                foreach( XmlNode cmdErrNodeDoc in ((XmlElement)tempL[0]).GetElementsByTagName("failCmd")){
 
                                    if(cmdErrNodeDoc.NodeType == XmlNodeType.Element){
                                        innerEl = (XmlElement)cmdErrNodeDoc;
                                        if((childAttr = innerEl.GetAttributeNode("desc"))!=null){ 
                                            try{
                                                dmo.addFailCmdD_past((RedasMeter.eCommand)Enum.Parse(typeof(RedasMeter.eCommand), childAttr.Value),innerEl.LastChild.Value);                            
                                            }catch(Exception){}
                                        }
                                    }
                                }
                            }

                            tempL = childEl.GetElementsByTagName("errCodesD_past");
                            if(tempL.Count==1){
                                foreach( XmlNode cmdErrNodeDoc in ((XmlElement)tempL[0]).GetElementsByTagName("errCodes")){
                                    if(cmdErrNodeDoc.NodeType == XmlNodeType.Element){
                                        innerEl = (XmlElement)cmdErrNodeDoc;
                                        if((childAttr = innerEl.GetAttributeNode("desc"))!=null){ 
                                            try{
                                                dmo.addErrCodesD_past(innerEl.LastChild.Value, childAttr.Value);
                                            }catch(Exception){}
                                        }
                                    }
                                }
                            }

                            tempL = childEl.GetElementsByTagName("errUserManipD_past");
                            if(tempL.Count > 0){
                                foreach( XmlNode cmdErrNodeDoc in ((XmlElement)tempL[0]).GetElementsByTagName("errUserManip")){
                                    if(cmdErrNodeDoc.NodeType == XmlNodeType.Element){
                                        innerEl = (XmlElement)cmdErrNodeDoc;
                                        if((childAttr = innerEl.GetAttributeNode("desc"))!=null){ 
                                            try{
                                                dmo.addErrUserManipD_past(innerEl.LastChild.Value, childAttr.Value);
                                            }catch(Exception){}
                                        }
                                    }
                                }
                            }


                        }
                    }



                }else{
                    MessageBox.Show("Typ souboru není určen pro obnovu, volejte podporu 4");
                    return false;                    
                }
                
            }else{
                MessageBox.Show("Typ souboru není určen pro obnovu, volejte podporu 3");
                return false;
            }
            
            // Reports the backup date and the number of readings restored from files.
            MessageBox.Show("Obnovení stavu bylo provedeno úspěšně ze souboru vytvořeného "+lastSaved.ToString()+" Obnovily se odměry z "+devRestored+" zařízení");
            
            return true;
        }
        
        /// <summary>
        /// Moves to the trash the measure files named in a saved state, for listed devices only.
        /// Returns true when nothing was moved or moveFilesToTrash reports no problem file.
        /// </summary>
        private bool trashFilesFromSavedState(FileInfo fi){
            string fileContentString =  FileUtils.getFile(fi);
                if(fileContentString != null){
                    if(fileContentString.StartsWith("<?xml")){
                        return trashFilesFromSavedState(fileContentString);
                    }
                }
            return false;
        }
        private bool trashFilesFromSavedState(string xmlDocumentString){
            XmlNodeList tempL;
            XmlElement childEl;
            string tempStr, deviceId;

            List<FileInfo> fileInfos = new List<FileInfo>();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            doc.LoadXml(xmlDocumentString);
            tempL = doc.GetElementsByTagName("device");
            
            foreach(XmlNode devEl in tempL){
                childEl = (XmlElement)devEl;
                deviceId = childEl.GetAttribute("id");
                if(!string.IsNullOrEmpty(deviceId) && allDevicesDMO_HT.ContainsKey(deviceId)){
                    
                    if(childEl.HasChildNodes){
                        if(!string.IsNullOrEmpty(tempStr=childEl.LastChild.Value)){
                            FileInfo fileTemp = FileUtils.checkMeasureDataMeasuresDirForFile(tempStr);
                            if(fileTemp.Exists){
                                fileInfos.Add(fileTemp);
                            }
                        }
                    }
                }
            }
            int problematicFilesCount = 0;
            if(fileInfos.Count > 0){
                problematicFilesCount = FileUtils.moveFilesToTrash(fileInfos);
            }
            
            return problematicFilesCount>0?false:true;
            
        }
        
        
        /// <summary>
        /// Returns a device's value dictionary, or null with a message for a device that is Ok or
        /// ChangedRF.
        /// </summary>
        public Dictionary<string, string> getMeasureDictionary(string deviceID){
            Dictionary<string, string> retVal = (Dictionary<string, string>)allDevicesDataHT[deviceID];
            if((((DeviceMO)allDevicesDMO_HT[deviceID]).MeasureStatus == MeasureStatus.Ok)||(((DeviceMO)allDevicesDMO_HT[deviceID]).MeasureStatus == MeasureStatus.ChangedRF)){
                MessageBox.Show("Měřák je již odečten");
                retVal = null;
            }
            return retVal;
        }

        public void checkComPorts(ArrayList comPortsDetectedAl){
            Utils.Instance.detectComPortsConnected(comPortsDetectedAl);
        }
        public void comPortsChecked(ArrayList resultAl){
            mainPanel.setComPots(resultAl);
        }

        /// <summary>
        /// Every display method adds its list to this panel, so it must be set before the first
        /// screen is drawn.
        /// </summary>
        public void setCenterPanel(Panel p){
            centerPanel = p;
        }

        /// <summary>
        /// Stores the panel and creates the GetMeasure instance with this context.
        /// </summary>
        public void getMeasure(MainPanel p){
            mainPanel = p;
            gm = new GetMeasure(mainPanel, this);
        }

        /// <summary>
        /// The order of tests decides. No finished device gives the empty color even with errors,
        /// and a user-manipulation error wins over everything else. Then partial or complete counts
        /// pick their color, with errors shown as ERROK. For example, 0/4 is empty, 2/4 half, 4/4
        /// done and 4/4 with errors ERROK; done above total gives white.
        /// </summary>
        private Color setColorListState(int done, int total, bool addrContainsErr, bool addrContainsUserManipErr){
            if(done==0){
                return AppContext.COLOR_MEASURE_EMPTY;
            }else if(addrContainsUserManipErr){
                return AppContext.COLOR_MEASURE_ERR_MANIPULATION_OK;
            }else if(done<total){
                if(addrContainsErr){
                    return AppContext.COLOR_MEASURE_ERROK;
                }else{
                    return AppContext.COLOR_MEASURE_HALF;
                }
            }else if(done==total){
                if(addrContainsErr){
                    return AppContext.COLOR_MEASURE_ERROK;
                }else{
                    return AppContext.COLOR_MEASURE_DONE;
                }
            }else{
                return Color.White;
            }
        }
        /// <summary>
        /// Per-device color. Ok, Manual and ChangedRF share the manual color, and NotMeasured
        /// shares the empty color with the error statuses.
        /// </summary>
        private Color setColorListState(MeasureStatus measureStatus){
            switch(measureStatus){
                case MeasureStatus.Attempted:
                    return AppContext.COLOR_MEASURE_ATTEMPTED;
                case MeasureStatus.NotCompleted:
                    return Color.Pink;
                case MeasureStatus.Ok:
                      case MeasureStatus.Manual:
                case MeasureStatus.ChangedRF:
                    return AppContext.COLOR_MEASURE_MANUAL;
                 case MeasureStatus.ErrValueOK:
                     return AppContext.COLOR_MEASURE_ERROK;
                 case MeasureStatus.ErrUserManipValueOK:
                    return AppContext.COLOR_MEASURE_ERR_MANIPULATION_OK;                
                case MeasureStatus.ServiceCmdOK:
                    return AppContext.COLOR_MEASURE_ERROK;
                case MeasureStatus.Error_dev:
                case MeasureStatus.Error_conn:
                case MeasureStatus.Error_signal:
                case MeasureStatus.Error_usr:
                case MeasureStatus.Error_AddrId:
                case MeasureStatus.Error_RfAddr:
                case MeasureStatus.NotMeasured:
                    return AppContext.COLOR_MEASURE_EMPTY;
                case MeasureStatus.Exported:
                    return AppContext.COLOR_MEASURE_EXPORT;
                default:
                    return Color.White;
            }
        }

        /// <summary>
        /// Empties the field list before the manual panel registers its new fields.
        /// </summary>
        public void setAndResetNumFieldManualMeasure(){
            if(valuesManualMeasure == null){
                valuesManualMeasure = new List<NumInput>();
            }else{
                valuesManualMeasure.Clear();
            }
        }
        public void addNumFieldManualMeasure(NumInput ni){
            if(valuesManualMeasure == null){
                valuesManualMeasure = new List<NumInput>();
            }
            valuesManualMeasure.Add(ni);
        }
                
        public void addToInfoWindow(string msg){
            mainPanel.infoWindowAdd(msg);
        }
        
        public void setInfoWindow(string msg){
            mainPanel.infoWindowSet(msg);
        }


        public Hashtable AllDevicesLocationHT{
            get{
                return allDevicesLocationHT;
            }
            set{
                allDevicesLocationHT = value;
            }
        }
        public Hashtable AllDevicesDMO_HT{
            get{
                return allDevicesDMO_HT;
            }
            set{
                allDevicesDMO_HT = value;
            }
        }
        public Hashtable AllDevicesAddr_HT{
            get{
                return allDevicesAddr_HT;
            }
            set{
                allDevicesAddr_HT = value;
            }
        }
        /// <summary>
        /// Expects the decimal key form; an unknown address adds an info line and returns null.
        /// </summary>
        public string getIdFromAddr(string addrRF){
            if(allDevicesAddr_HT.ContainsKey(addrRF)){
                return ((DeviceMO)allDevicesAddr_HT[addrRF]).DeviceID;
            
            }else{
                mainPanel.infoWindowAdd("HT s id addrRF nenalezen v HT");
            }
            return null;
        }
        
        public FileInfo MeasureListFI{
            get{
                return measureListFI;
            }
            set{
                measureListFI = value;
                // Setting the file also points the data folder at its directory.
                setCurrentDataDirectory(measureListFI.Directory.FullName);
            }
        }

        /// <summary>
        /// Loads settings from "measureAppCfg.xml", naming both the copy in the working folder and
        /// the one in the app working directory. Each setting falls back to its built-in default
        /// when missing. An exception ends loading: the remaining settings stay unset and a message
        /// with the stack trace is shown.
        /// </summary>
        private void loadAppConfigFile(){
            FileInfo origPropFI = new FileInfo(storageUtils.FileUtilsContext.CurrentWorkingFolder+Path.DirectorySeparatorChar+"measureAppCfg.xml");
            FileInfo propFI = new FileInfo(storageUtils.FileUtilsContext.AppWorkingDir+Path.DirectorySeparatorChar+origPropFI.Name);
            properties = new AppProperties(origPropFI, propFI);
            try{
                // The lists are written as device entries separated by ':' and fields separated by
                // ';'. The codes come first because the reading and error logic look up DeviceIdHT
                // and DeviceCodesD.
                loadCompleteCodes("RED4WM010; C.1; F.F; 0.0; C.1; 1.8.1; 1.8.2; 1.8.0; 1.8.99.0; 1.8.99.1; 1.8.99.2; 1.8.99.3; 1.8.99.4; 1.8.99.5; 1.8.99.6; 1.8.99.7; 1.8.99.8; 1.8.99.9; 1.8.99.10; 1.8.99.11; 1.8.99.12; 1.8.99.13; 1.8.99.14; 1.8.99.15; 1.8.99.16; 1.8.99.17; 1.8.99.18; 0.9.2; 0.3.2; 0.C.1; 0.2.1; C.8.1; C.8.2; C.8.0; C.3.8; C.3.9; 1.6.5; 1.6.0; 0.6.0; C.42; C.43; C.44; C.47; C.49; C.50 :RED4WM050; C.1; F.F; 0.0; C.1; 1.8.1; 1.8.2; 1.8.0; 1.8.99.0; 1.8.99.1; 1.8.99.2; 1.8.99.3; 1.8.99.4; 1.8.99.5; 1.8.99.6; 1.8.99.7; 1.8.99.8; 1.8.99.9; 1.8.99.10; 1.8.99.11; 1.8.99.12; 1.8.99.13; 1.8.99.14; 1.8.99.15; 1.8.99.16; 1.8.99.17; 1.8.99.18; 0.9.2; 0.3.2; 0.C.1; 0.2.1; C.8.1; C.8.2; C.8.0; C.3.8; C.3.9; 1.6.5; 1.6.0; 0.6.0; C.42; C.43; C.44; C.47; C.49; C.50 :VIP4RTN010; 0.2.1; F.F; C.1; 0.2.1; 6.8.1; 6.8.2; 6.8.3; 6.8.4; 6.8.5; 6.8.99.0; 6.8.99.1; 6.8.99.2; 6.8.99.3; 6.8.99.4; 6.8.99.5; 6.8.99.6; 6.8.99.7; 6.8.99.8; 6.8.99.9; 6.8.99.10; 6.8.99.11; 6.8.99.12; 6.8.99.13; 6.8.99.14; 6.8.99.15; 6.8.99.16; 6.8.99.17; 6.8.99.18; C.45; C.45.1; C.45.2; C.45.3; C.46; C.46.1; C.46.2; C.51; C.43; C.44; C.52; C.47; C.49; C.42; C.50 :RED4RITN050.c10_001 ; C.1 ; F.F ; C.1 ; 0.2.1 ; 6.8.1 ; 6.8.4 ; 6.8.3 ; 6.8.5 ; 6.8.7 ; 6.8.99.0 ; 6.8.99.1 ; 6.8.99.2 ; 6.8.99.3 ; 6.8.99.4 ; 6.8.99.5 ; 6.8.99.6 ; 6.8.99.7 ; 6.8.99.8 ; 6.8.99.9 ; 6.8.99.10 ; 6.8.99.11 ; 6.8.99.12 ; 6.8.99.13 ; 6.8.99.14 ; 6.8.99.15 ; 6.8.99.16 ; 6.8.99.17 ; 6.8.99.18 ; C.8.1 ; C.8.3 ; C.8.5 ; C.8.7 ; C.45 ; C.45.1 ; C.46 ; C.51 ; C.43 ; C.44 ; C.47 ; C.49 ; C.42 ; C.50 ; C.59 ; C.77 :RED4RITN050.c11_001 ; C.1 ; F.F ; C.1 ; 0.2.1 ; 6.8.1 ; 6.8.2 ; 6.8.3 ; 6.8.5 ; 6.8.6 ; 6.8.99.0 ; 6.8.99.1 ; 6.8.99.2 ; 6.8.99.3 ; 6.8.99.4 ; 6.8.99.5 ; 6.8.99.6 ; 6.8.99.7 ; 6.8.99.8 ; 6.8.99.9 ; 6.8.99.10 ; 6.8.99.11 ; 6.8.99.12 ; 6.8.99.13 ; 6.8.99.14 ; 6.8.99.15 ; 6.8.99.16 ; 6.8.99.17 ; 6.8.99.18 ; C.8.1 ; C.8.2 ; C.8.3 ; C.8.5 ; C.8.6 ; C.8.7 ; C.45 ; C.45.1 ; C.46 ; C.51 ; C.43 ; C.44 ; C.47 ; C.49 ; C.42 ; C.50 ; C.59 ; C.77");
                AppContext.InstanceAC.DeviceReducedCodesD = loadKeyValueCodes("reduced_codes", "RED4WM010; C.1; výrobní číslo; 1.8.0; spotřeba; C.44; datum odečtu; C.43; C.3.8; celk. čas oddálení snímací části vodoměru; celkový čas odečtu; C.3.9; Celkový čas ovlivnění magnetickým polem :RED4WM050; C.1; výrobní číslo; 1.8.0; spotřeba; C.44; datum odečtu; C.43; C.3.8; celk. čas oddálení snímací části vodoměru; celkový čas odečtu; C.3.9; Celkový čas ovlivnění magnetickým polem :VIP4RTN010; 0.2.1; výrobní číslo; 6.8.5; Aktuální náměr :RED4RITN050.c10_001; C.1; výrobní číslo; 6.8.5; Aktuální náměr teplý; C.44; datum odečtu; C.43; čas odečtu :RED4RITN050.c11_001; C.1; výrobní číslo; 6.8.5; Aktuální náměr teplý; C.44; datum odečtu; C.43; čas odečtu");
                AppContext.InstanceAC.ManualMeasureCodesD = loadKeyValueCodes("manualMeasurecodes", "RED4WM010;  1.8.0; spotřeba  :RED4WM050;  1.8.0; spotřeba  :VIP4RTN010; 6.8.5; spotřeba  :RED4RITN050.c10_001; 6.8.5; Aktuální náměr :RED4RITN050.c11_001; 6.8.5; Aktuální náměr :?????; X.Y.Z; spotřeba");
                AppContext.InstanceAC.ErrMeasureCodesD = loadKeyValueCodes("errMeasurecodes", "RED4WM010;  F.F; 0 :RED4WM050;  F.F; 0 :VIP4RTN010; F.F; 0 :RED4RITN050.c10_001; F.F; 0 :RED4RITN050.c11_001; F.F; 0");
                AppContext.InstanceAC.MainValuesCodesD = loadKeyValueCodes("mainValuesCodes", "RED4WM010; C.1; výrobní číslo; 1.8.0; Celk. množství :RED4WM050; C.1; výrobní číslo; 1.8.0; Celk. množství :VIP4RTN010; 0.2.1; výrobní číslo; 6.8.5; Aktuální náměr; 6.8.1; minulý náměr :RED4RITN050.c10_001; C.1; výrobní číslo; 6.8.5; Aktuální náměr; 6.8.1; minulý náměr :RED4RITN050.c11_001; C.1; výrobní číslo; 6.8.5; Aktuální náměr; 6.8.1; minulý náměr");
                // Command names per device type, turned into commands by
                // initDeviceServiceCommandMapping.
                AppContext.InstanceAC.DeviceCommandMappingD = initDeviceServiceCommandMapping(loadSingleKeyMultipleValues("deviceCommandList", "RED4WM010.v20_001; setim; clrmx:VIP4RTN010.v20_004; setim:RED4RITN050.c10_001;  setim; clrtam:RED4RITN050.c11_001;  setim; clrtam:RED4WM050.v10_001; setim; clrmx:RED4WM010; setim; clrmx", true));
                
                AppContext.ValidateStringValue d = new AppContext.ValidateStringValue(Utils.validateTimeout);
                AppContext.InstanceAC.TimeoutCommAdapter = loadSingleStringValue("timeoutCommAdapter", "1A", d);
                // Each warning setting takes four floats plus a separate "_actual" value, which
                // defaults to the fourth built-in value.
                AppContext.InstanceAC.SettingTimeMaxSet = new AppContext.SettingsData(loadMultFloat("timeMaxMinutesDifference", AppContext.WARN_TIME_MAX_MINUTES_DIFFERENCE, 4), "timeMaxMinutesDifference_actual");
                AppContext.InstanceAC.SettingTimeMaxSet.ActualVal = loadSingleValueFloat("timeMaxMinutesDifference_actual", AppContext.WARN_TIME_MAX_MINUTES_DIFFERENCE[3]);

                AppContext.InstanceAC.SettingTimeWarning = new AppContext.SettingsData(loadMultFloat("timeWarning", AppContext.WARN_TIME_WARNING_MINUTES_DIFFERENCE, 4), "timeWarning_actual");
                AppContext.InstanceAC.SettingTimeWarning.ActualVal = loadSingleValueFloat("timeWarning_actual", AppContext.WARN_TIME_WARNING_MINUTES_DIFFERENCE[3]);

                AppContext.InstanceAC.SettingBackFlow = new AppContext.SettingsData(loadMultFloat("backFlow", AppContext.WARN_BACK_FLOW, 4), "backFlow_actual");
                AppContext.InstanceAC.SettingBackFlow.ActualVal = loadSingleValueFloat("backFlow_actual", AppContext.WARN_BACK_FLOW[3]);

                AppContext.InstanceAC.SettingConsumpDiff = new AppContext.SettingsData(loadMultFloat("consumpDiffNum", AppContext.WARN_CONSUMPTION_DIFF, 4), "consumpDiffNum_actual");
                AppContext.InstanceAC.SettingConsumpDiff.ActualVal = loadSingleValueFloat("consumpDiffNum_actual", AppContext.WARN_CONSUMPTION_DIFF[3]);

                AppContext.InstanceAC.SettingWmRemoved = new AppContext.SettingsData(loadMultFloat("wmRemoved", AppContext.WARN_WM_REMOVED_TIME, 4), "wmRemoved_actual");
                AppContext.InstanceAC.SettingWmRemoved.ActualVal = loadSingleValueFloat("wmRemoved_actual", AppContext.WARN_WM_REMOVED_TIME[3]);

                // A 0 turns a command off; any other number, including the default 1, turns it on.
                AppContext.InstanceAC.SettingTimeMaxSet.Clrmx = (loadSingleValueInt("clrmx_cmd_actual", 1)==0?false:true);
                AppContext.InstanceAC.SettingTimeMaxSet.Tmout = (loadSingleValueInt("tmout_cmd_actual", 1)==0?false:true);
                AppContext.InstanceAC.SettingTimeMaxSet.ClrRemRitn = (loadSingleValueInt("clrRemRitn_cmd_actual", 1)==0?false:true);

                // One flag per export item; the default turns on only the third,
                // exportDataSimpleComplete_Silent. The resulting list is written back as a
                // property string.
                AppContext.InstanceAC.ExportIconSettingsList = setExportSettingsForIcon(loadMultiBoolValues("exportsForIcon", "0010000"));
                properties.setProperty("exportsForIcon", AppContext.InstanceAC.ExportIconSettingsList.ToString());
            
            }catch(Exception e2){
                string message = e2.StackTrace+"\r\n\r\nNepodařilo se nahrát kompletní konfigurační soubor. Nahrávám výchozí nastavení";
                MessageBox.Show(message, e2.Message);
            }
        }

        

        /// <summary>
        /// Each entry is "type; ID code; code; code...". DeviceIdHT maps type to ID code and
        /// DeviceCodesD maps type to the remaining codes; for example, "T; A; B; C" gives T → A and
        /// T → [B, C]. Fields are trimmed, and a repeated type throws from Add.
        /// </summary>
        private void loadCompleteCodes(string alternative){
            int length=0;
            Hashtable ht = new Hashtable();
            Dictionary<string, string[]> dict = new Dictionary<string, string[]>();
            string codesStr = properties.getProperty("codes") ;
            if(string.IsNullOrEmpty(codesStr)){
                codesStr = alternative;
            }
            
            string[] deviceScheme = codesStr.Split(':');
            string[] idErrScheme;
            for(int i = 0; i<deviceScheme.Length; i++){
                idErrScheme= deviceScheme[i].Split(';');
                for(int j = 0; j<idErrScheme.Length; j++){
                    idErrScheme[j] = idErrScheme[j].Trim();
                }
                length = idErrScheme.Length ;
                string[] tempStrA = new string[length-2];
                Array.Copy(idErrScheme, 2, tempStrA, 0, idErrScheme.Length-2);
                ht.Add(idErrScheme[0], idErrScheme[1]);
                dict.Add(idErrScheme[0], tempStrA);
            }

            AppContext.InstanceAC.DeviceIdHT = ht;
            AppContext.InstanceAC.DeviceCodesD = dict;
        }

        
        private Dictionary<string, string[][]> loadKeyValueCodes(string elementName, string defultHardCoded){
            return loadKeyValueCodes(elementName, defultHardCoded, false);
        }

        /// <summary>
        /// Each entry is "type; key; value; key; value..."; for example, "T; a; x; b; y" gives T →
        /// [[a, x], [b, y]], and an odd trailing field is dropped. The type is taken untrimmed,
        /// lower-cased when asked. A "?????" entry with a null value is added when absent.
        /// </summary>
        private Dictionary<string, string[][]> loadKeyValueCodes(string elementName, string defultHardCoded, bool toLowerCase){
            Dictionary<string, string[][]> ht = new Dictionary<string, string[][]>();
            string codesStr = properties.getProperty(elementName);
            if(string.IsNullOrEmpty(codesStr)){
                codesStr = defultHardCoded;
            }
            
            string[] deviceScheme = codesStr.Split(':');
            string[] idErrScheme;
            string[][] finCodeValueArray;

            for(int i = 0; i<deviceScheme.Length; i++){
                idErrScheme = deviceScheme[i].Split(';');

                finCodeValueArray = new string[(idErrScheme.Length-1)/2][];
                for(int j = 1; j<idErrScheme.Length-1; j++){
                    // j is advanced inside the initializer and again by the loop, so each pass
                    // consumes two fields and j/2 gives the pair index: j = 1 fills slot 0, j = 3
                    // fills slot 1.
                    finCodeValueArray[j/2] = new string[2]{idErrScheme[j++].Trim(), idErrScheme[j].Trim()};
                }
                ht.Add((toLowerCase?idErrScheme[0].ToLower():idErrScheme[0]), finCodeValueArray);
            }

            if(!ht.ContainsKey(toLowerCase?"?????".ToLower():"?????")){
                //no dictionary, produce an error statement
                ht.Add(toLowerCase?"?????".ToLower():"?????", null);
            }

            return ht;
        }
    
        /// <summary>
        /// Needs exactly count values. A different count, a missing property or a parse error
        /// returns the defaults.
        /// </summary>
        private float[] loadMultFloat(string elementName, float[] defultHardCoded, int count){
            try{

                string timeStr = properties.getProperty(elementName);
                string[] values = timeStr.Split(';');
                if(values.Length == count){
                    float[] retArray=new float[count];
                    for(int i = 0; i < count; i++){
                        retArray[i]= float.Parse(values[i].Trim(), AppContext.InstanceAC.NFI);
                    }
                    return retArray;
                }
            }catch(Exception){
                return defultHardCoded;   
            }
            return defultHardCoded;
        }

        private Dictionary<string, string[]> loadSingleKeyMultipleValues(string elementName, string defultHardCoded){
            return loadSingleKeyMultipleValues(elementName, defultHardCoded, false);
        }
        
        /// <summary>
        /// Each entry is "type; value; value..."; for example, "T; a; b" gives T → [a, b], with
        /// every field trimmed. A repeated type throws from Add.
        /// </summary>
        private Dictionary<string, string[]> loadSingleKeyMultipleValues(string elementName, string defultHardCoded, bool toLowerCase){
            int length=0;
            Dictionary<string, string[]> ht = new Dictionary<string, string[]>();
            string codesStr = properties.getProperty(elementName) ;
            if(string.IsNullOrEmpty(codesStr)){
                codesStr = defultHardCoded;
            }
            
            string[] deviceScheme = codesStr.Split(':');
            string[] idErrScheme;
            for(int i = 0; i<deviceScheme.Length; i++){
                idErrScheme= deviceScheme[i].Split(';');
                for(int j = 0; j<idErrScheme.Length; j++){
                    idErrScheme[j] = idErrScheme[j].Trim();
                }
                length = idErrScheme.Length ;
                string[] tempStrA = new string[length-1];
                Array.Copy(idErrScheme, 1, tempStrA, 0, idErrScheme.Length-1);
                ht.Add(idErrScheme[0], tempStrA);
            }

            return ht;
        }

        /// <summary>
        /// The validator may return null or empty, which falls back to the default, as does any
        /// exception.
        /// </summary>
        private string loadSingleStringValue(string elementName, string defultHardCoded, AppContext.ValidateStringValue checkValDelegate){
            try{
                string temp = properties.getProperty(elementName);
                temp = checkValDelegate(temp);
                if(string.IsNullOrEmpty(temp)){
                    return defultHardCoded;
                }else{
                    return temp;
                }
            }catch(Exception){
                return defultHardCoded;   
            }
        }

        /// <summary>
        /// A missing value gives the default. A non-numeric value throws FormatException, which
        /// loadAppConfigFile catches.
        /// </summary>
        public int loadSingleValueInt(string elementName, int defultHardCoded){
                string timeStr = properties.getProperty(elementName);
                
                if(string.IsNullOrEmpty(timeStr)){
                    return defultHardCoded;
                }else{
                    return Int32.Parse(timeStr);
                }
        }
    
        /// <summary>
        /// A missing or unparsable value gives the default.
        /// </summary>
        private float loadSingleValueFloat(string elementName, float defultHardCoded){
            string timeStr = properties.getProperty(elementName);
            try{
                return float.Parse(timeStr, AppContext.InstanceAC.NFI);
            }catch(Exception){
                return defultHardCoded;
            }
        }
        
        /// <summary>
        /// Each character '0' gives false and any other character true; the array is as long as the
        /// string, so "001" gives three flags.
        /// </summary>
        public bool[] loadMultiBoolValues(string elementName, string defultHardCoded){
            string zerosAndOnes = properties.getProperty(elementName);
            if(string.IsNullOrEmpty(zerosAndOnes)){
                zerosAndOnes = defultHardCoded;
            }
            char[] zeroesOnes= zerosAndOnes.ToCharArray();

            int resLength = zeroesOnes.Length;
            bool[] resArray = new bool[resLength];
            
            for(int i= 0;i<resLength;i++){
                resArray[i] = (zeroesOnes[i].CompareTo('0')==0?false:true);
            }
            return resArray;
        }


        /// <summary>
        /// Builds the six export items in a fixed order, reading exportsOnOff at indices 0 to 5, so
        /// at least six flags are needed. The e-mail item's check box starts disabled and is
        /// registered in EmailGuiElements[0].
        /// </summary>
        private ListMyToString<AppContext.ExportSettingItem> setExportSettingsForIcon(bool[] exportsOnOff){
            AppContext.ExportSettingItem esi;
            ListMyToString<AppContext.ExportSettingItem> res = new ListMyToString<AppContext.ExportSettingItem>(exportsOnOff.Length);

            res.Add(new AppContext.ExportSettingItem(new AppContext.ExporadDataDelegate(exportDataSimple_Silent), "nové odečty", exportsOnOff[0]));
            res.Add(new AppContext.ExportSettingItem(new AppContext.ExporadDataDelegate(exportDataSimpleMultiFile_Silent), "nové odečty - do více souborů", exportsOnOff[1]));
            res.Add(new AppContext.ExportSettingItem(new AppContext.ExporadDataDelegate(exportDataSimpleComplete_Silent), "všechny odečty", exportsOnOff[2]));
            res.Add(new AppContext.ExportSettingItem(new AppContext.ExporadDataDelegate(exportDataSimpleCompleteMulti_Silent), "všechny odečty - do více souborů", exportsOnOff[3]));
            res.Add(new AppContext.ExportSettingItem(new AppContext.ExporadDataDelegate(exportBinarySerialize_Silent), "Uložení dat pro správcovskou aplikaci", exportsOnOff[4]));
            res.Add(esi=new AppContext.ExportSettingItem(new AppContext.ExporadDataDelegate(exportOverEmailComplete_Silent), "Odeslání po emailu", exportsOnOff[5]));
            esi.getCheckBox().Enabled = false;
            AppContext.InstanceAC.EmailGuiElements[0] = esi.getCheckBox();

            return res;
        }

        public AppProperties Properties{
            get{
                return properties;
            }
            set{
                properties = value;
            }
        }

        /// <summary>
        /// Test run: reads one fixed address through the timeout path, then starts a thread that
        /// exports once the run ends.
        /// </summary>
        public void testRead(){
            ArrayList alTemp = new ArrayList(){"22222222"};

            AppContext.InstanceAC.setStateCurrent_noUpdate(StateScreen.InsideMeasure_dev);
            measureInProgress = true;
            AdapterCheck.InstanceAC.initTimoutCommAdaptSet(alTemp);
            setTempValLV(alTemp);

            Thread threadTemp = new Thread(new ThreadStart(testCheckEndReadAndExport));
            threadTemp.Start();
        }

        /// <summary>
        /// Polls every second until measureInProgress is cleared. It then writes an export with the
        /// ServiceCmdOK threshold and the not-read list to "test_", the user, "_vsechnyOdecty_" and
        /// a day_month_year_hour-h-minute-m-second-s stamp. Errors are logged.
        /// </summary>
        public void testCheckEndReadAndExport(){
            while(measureInProgress){
                Thread.Sleep(1000);
            }
            string username = AppContext.InstanceAC.LOGIN_USERNAME;
            try{
                using(StreamWriter sw = new StreamWriter(FileUtilsLib.prepareMeasureDataMeasuresExport_NEW().FullName+System.IO.Path.DirectorySeparatorChar+"test_"+username+"_vsechnyOdecty_"+string.Format("{0:dd_MM_yyyy_HH\\hmm\\mss\\s}",DateTime.Now)+".txt")){
                    string doc = FileUtils.measuresSimpleToSingleFile(allDevicesDMO_HT, MeasureStatus.ServiceCmdOK, statusListNotReadToExport, null);
                    sw.Write(doc);
                    sw.Flush();
                    sw.Close();
                }

            }catch(Exception e){
                FileUtilsLib.logMeasureApp("CC.testCheckEndReadAndExport: "+e.Message);
            }
        }


    }
}

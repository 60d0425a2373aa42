/*
 * Builds the main window of the app as one form with three docked areas: a top bar of image
 * buttons plus a read-place combo box, a grey center panel where the manual-measure,
 * manual-address and progress panels are laid on top, and a yellow bottom panel whose list box
 * serves as a line-by-line info window. Button clicks and most menu items go to the
 * ControllContext singleton, and settings toggled in the menus are mirrored into the AppContext
 * singleton and, for some items, into saved properties. InitializeComponent hands the form to the
 * controller first, then builds the panels and menus in a fixed order, and starts adapter
 * detection last. While the app state is neither NotDownloaded nor Error, closing asks for
 * confirmation first.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using System.IO.Ports;
using System.IO;
using System.Collections;
using app2.utils;
using app2.contextContr;
using AppContext = app2.contextContr.AppContext;
using app2.customGui;
using app2.dataManipulation;
using app_odmerovaFullFR.customGui;
using app_odmerovaFullFR.customGui.doubleBufControl;


namespace app2
{
  public class MainPanel : Form
	{
		private System.ComponentModel.IContainer components;
		private MainMenu mainMenu1;

		/// <summary>
		/// The same object as ControllContext.InstanceCC, cached in InitializeComponent; the init
		/// methods wire event handlers to it, so it must be set before they run.
		/// </summary>
		private ControllContext controlContext;
		/// <summary>
		/// Labels for the current device type's values, refilled by showFillableValues each time
		/// the device type changes.
		/// </summary>
		private List<Label> manaulMeasureLabelL;
		private ListBox listBox1;

		/// <summary>
		/// Created once by initManualSetAddr and then added to or removed from centerPanel as
		/// needed, so its state carries over between uses.
		/// </summary>
		private SingleInputPanel setAddrPanel;
		private Panel bottomPanel;
		private ListView listView1;
		private MenuItem close;
		private MenuItem settingsMI;
		private MenuItem aboutAppMI;
		private MenuItem screenHelpMI;
		private MenuItem switchTV;
		private MenuItem shortCmdOnMI;
		private MenuItem clearSavedData;
		private MenuItem noteDevice;
		private MenuItem toggleReadPlace;
		private MenuItem displayAllFailed;
		private MenuItem exportIconSettingsMI;
		private MenuItem manipDisplayMI;
		private MenuItem serviceCmdMI;
		private MenuItem setTimeMI;
		private MenuItem clrmxMI;
		private MenuItem clrtamMI;
		private SetExportTypePanel setExportTypePanel;
		private DisplayStateMyI displayStateMyI;

		public MainPanel()
		{
			InitializeComponent();
		}

		/// <summary>
		/// While disposing in any state other than NotDownloaded or Error, the measures are saved
		/// before the exit question is asked, so they stay saved even if the user declines.
		/// Declining returns early, which skips disposing the components, base.Dispose and
		/// Application.Exit.
		/// </summary>
		protected override void Dispose(bool disposing)
		{

			if(disposing && AppContext.InstanceAC.StateCurrent != StateScreen.NotDownloaded 
				&& AppContext.InstanceAC.StateCurrent != StateScreen.Error )
		    {
				ControllContext.InstanceCC.saveMeasures();
				if(!ControllContext.InstanceCC.confirmExitDialog())
				{
					return;
				}
			
			}

			if(disposing && (components != null))
			{
		       components.Dispose();
			}
			base.Dispose(disposing);

			// Ends the whole application after the form is disposed, not just this window.
			Application.Exit();
		}

		/// <summary>
		/// Handler of the Close menu item. Thanks to &amp;&amp; short-circuiting, the exit dialog
		/// only appears in states other than NotDownloaded and Error. In those two states the app
		/// exits at once, and unlike Dispose nothing is saved here.
		/// </summary>
		private void endApp(Object obj, EventArgs ea)
		{
			if(AppContext.InstanceAC.StateCurrent != StateScreen.NotDownloaded
				&& AppContext.InstanceAC.StateCurrent != StateScreen.Error
				&& !ControllContext.InstanceCC.confirmExitDialog())
			{
				return;
			}

			Application.Exit();
		}

		/// <summary>
		/// Order matters here: commPortsA must exist before initMenu calls checkComPorts,
		/// controlContext must be cached before the init methods bind handlers to it, and
		/// centerPanel must exist before it is handed to the controller and to adapter detection.
		/// </summary>
		private void InitializeComponent()
		{
			commPortsA = new ArrayList();
			
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(480, 640);
			this.Name = "Form1";

			ControllContext.InstanceCC.getMeasure(this);
			controlContext = ControllContext.InstanceCC;
			settingsWindow = new app2.dataManipulation.SettngsWindow();
			initCenterPanel();
			initMenu();
			initMyButtons();
			initBottomPanel();
			initManualMeasurePanel();
			initManualSetAddr();

			controlContext.setCenterPanel(centerPanel);

			AdapterCheck.InstanceAC.detectAdapter(centerPanel);

			this.ResumeLayout(false);
			
		}
		
		
		private Panel centerPanel;
		/// <summary>
		/// The Fill panel is added to Controls before the Top and Bottom panels. WinForms lays out
		/// docked children starting from the last one added, so the button bar and the bottom panel
		/// take their space first and this panel fills what is left.
		/// </summary>
		private void initCenterPanel()
		{
			centerPanel = new Panel();
			centerPanel.SuspendLayout();
			centerPanel.Scale(AutoScaleDimensions);

			centerPanel.AutoScroll = true;

			
			centerPanel.BackColor = Color.LightGray;

			centerPanel.AutoScroll = true;
			// Has no effect once Dock is Fill, because docking overrides the location.
			centerPanel.Location = new System.Drawing.Point(0, 65);
			centerPanel.Dock = DockStyle.Fill;


			this.Controls.Add(centerPanel);
			
			centerPanel.ResumeLayout(false);
		}

		public Panel getCenterPanel()
		{
			return centerPanel;
		}

		/// <summary>
		/// Builds the bottom info area. Dock Bottom, set later, overrides the anchor and location,
		/// but the height of 90 is kept.
		/// </summary>
		private void initBottomPanel()
		{
			bottomPanel = new Panel();
			listBox1 = new ListBox();
			bottomPanel.SuspendLayout();

			bottomPanel.Anchor = AnchorStyles.Bottom
									| AnchorStyles.Left | AnchorStyles.Right;
			bottomPanel.BackColor = Color.Yellow;

			bottomPanel.AutoScroll = true;
			bottomPanel.Location = new Point(10, this.Size.Height - 90);

			bottomPanel.Size = new System.Drawing.Size(this.Size.Width - 20, 90);

			listBox1.Location = new System.Drawing.Point(10,0);
			listBox1.Name = "listBox1";
			listBox1.Anchor = AnchorStyles.Top  | AnchorStyles.Bottom
								| AnchorStyles.Left | AnchorStyles.Right;

			listBox1.Size = new System.Drawing.Size(this.Size.Width - 40, 100);
			// Writes the first info line. It must follow the creation of listBox1 above, because
			// every infoWindow method writes to it.
			this.infoWindowAdd(AppContext.BOTTON_INFO_LIST_NOT);         


			bottomPanel.Dock = DockStyle.Bottom;
			bottomPanel.Controls.Add(listBox1);



			this.Controls.Add(bottomPanel);

			bottomPanel.ResumeLayout(false);
		}

		public Panel getBottomPanel()
		{
			return bottomPanel;
		}

		private Panel butonsPanel;
		private MyImageButton goDown;
		private MyImageButton goUp;
		private MyImageButton filled;
		private MyImageButton notFilled;
		private MyImageButton record;
		private MyImageButton recordStop;
		private MyImageButton export;
		private ComboBox listBox;
		private app2.dataManipulation.SettngsWindow settingsWindow;
		/// <summary>
		/// The buttons are placed in 68-pixel slots at x = 5 + i * 68, and some are paired in one
		/// slot: goDown takes slot 0 (x=5) and goUp slot 1 (x=73). record and recordStop share slot
		/// 2 (x=141) because record reads i without incrementing it, and notFilled and filled share
		/// slot 3 (x=209). Only one button of each pair sits in butonsPanel.Controls at a time, and
		/// the swap methods below exchange them. After the slots, i is 4.
		/// </summary>
		private void initMyButtons()
		{
			butonsPanel = new Panel();
			butonsPanel.SuspendLayout();
			butonsPanel.Anchor = AnchorStyles.Top
				| AnchorStyles.Left | AnchorStyles.Right;

         
			butonsPanel.BackColor = Color.BurlyWood;
			butonsPanel.Location = new System.Drawing.Point(0, 0);

			butonsPanel.Size = new System.Drawing.Size(this.Size.Width, 65);

			goDown      = new MyImageButton("go_down.png");
			goUp        = new MyImageButton("go_up.png");
			filled      = new MyImageButton("filled.png");
			notFilled   = new MyImageButton("notFilled.png");
			 record      = new MyImageButton("rec.png");
			recordStop  = new MyImageButton("recStop.png");
			export      = new MyImageButton("save-2-48.png");

			int leftPosition = 5;
			int i = 0;
			int size = 68;

			goDown.Location = new System.Drawing.Point(leftPosition + i++ * size, 5);
			goDown.Name = "goDown";
			// TabIndex is read after the post-increment, so goDown gets 1, goUp 2, record and
			// recordStop 2 and 3, and notFilled and filled 3 and 4.
			goDown.TabIndex = i;


			goUp.Location = new System.Drawing.Point(leftPosition + i++ * size,5);
			goUp.Name = "goUp";
			goUp.TabIndex = i;

			record.Location = new System.Drawing.Point(leftPosition + i * size,5);
			record.Name = "record";
			record.TabIndex = i;

         
			recordStop.Location = new System.Drawing.Point(leftPosition + i++ * size, 5);
			recordStop.Name = "recordStop";
			recordStop.TabIndex = i;

			notFilled.Location = new System.Drawing.Point(leftPosition + i * size,5);
			notFilled.Name = "notFilled";
			notFilled.TabIndex = i;

			filled.Location = new System.Drawing.Point(leftPosition + i++ * size,5);
			filled.Name = "filled";
			filled.TabIndex = i;

			// export is placed from the form width instead of from the slot counter, at x = Width
			// - 71, which keeps it near the right edge.
			export.Location = new System.Drawing.Point(this.Width - leftPosition - 56 - 10, 5);
			export.Name = "export";
			export.TabIndex = i;
         
         
			// All seven buttons share one handler, so only the sender tells the clicks apart.
			goDown.Click += new System.EventHandler(this.controlContext.processButtonEvent);
			goUp.Click   += new System.EventHandler(this.controlContext.processButtonEvent);
			record.Click += new System.EventHandler(this.controlContext.processButtonEvent);
			recordStop.Click  += new System.EventHandler(this.controlContext.processButtonEvent);
			notFilled.Click += new System.EventHandler(this.controlContext.processButtonEvent);
			filled.Click  += new System.EventHandler(this.controlContext.processButtonEvent);
			export.Click += new System.EventHandler(this.controlContext.processButtonEvent);

			// recordStop and filled are not added at first. The same slots show record and
			// notFilled until the swap methods exchange them.
			butonsPanel.Controls.Add(goDown);
			butonsPanel.Controls.Add(goUp);
			butonsPanel.Controls.Add(record);
			butonsPanel.Controls.Add(notFilled);
			butonsPanel.Controls.Add(export);

          
			listBox = new ComboBox();
 			// The combo box follows the last slot: with i at 4, x = 5 + 4 * 68 - 20 = 257.
 			listBox.Location = new System.Drawing.Point(leftPosition + (i)* size - 20,5);
			
			listBox.Height = butonsPanel.Height;
			listBox.Width = 120;

			listBox.DropDownStyle = ComboBoxStyle.DropDownList;

			butonsPanel.Controls.Add(listBox);


			butonsPanel.Dock = DockStyle.Top;
			// Called before the bar is shown, so the buttons start disabled until a measurement
			// exists.
			disableButtonsNoMeasure();
			this.Controls.Add(butonsPanel);

			butonsPanel.ResumeLayout(false);
		}

		/// <summary>
		/// Idle state after a reading ends: first the controller is told the measurement ended,
		/// then every action button is enabled and recordStop is swapped back out for record in the
		/// shared slot.
		/// </summary>
		public void enableButtons()
		{
			controlContext.setMeasureEnd();
			goDown.Enabled = true;
			goUp.Enabled = true;
			record.Enabled = true;
			notFilled.Enabled = true;
			filled.Enabled = true;
			export.Enabled = true;

			recordStop.Enabled = false;
			
			butonsPanel.Controls.Remove(recordStop);
			butonsPanel.Controls.Add(record);

			butonsPanel.BackColor = Color.BurlyWood;
		}

		/// <summary>
		/// Recording state: only recordStop stays usable, and it replaces record in the shared slot
		/// while the bar turns grey.
		/// </summary>
		public void disableButtons()
		{
			goDown.Enabled = false;
			goUp.Enabled = false;
			filled.Enabled = false;
			notFilled.Enabled = false;
			export.Enabled = false;
			record.Enabled = false;
			recordStop.Enabled = true;

			butonsPanel.Controls.Remove(record);
			butonsPanel.Controls.Add(recordStop);

			butonsPanel.BackColor = Color.LightGray;

		}

		/// <summary>
		/// Unlike disableButtons, this leaves recordStop and the record/recordStop swap untouched
		/// and only disables the actions and greys the bar.
		/// </summary>
		private void disableButtonsNoMeasure()
		{
			goDown.Enabled = false;
			goUp.Enabled = false;
			filled.Enabled = false;
			notFilled.Enabled = false;
			export.Enabled = false;
			
			record.Enabled = false;

			butonsPanel.BackColor = Color.LightGray;

		}

		/// <summary>
		/// Shows notFilled in the slot that filled shares with it.
		/// </summary>
		public void enableFilledBT()
		{
			butonsPanel.Controls.Remove(filled);
			butonsPanel.Controls.Add(notFilled);
		}

		/// <summary>
		/// The reverse swap: filled takes the shared slot in place of notFilled.
		/// </summary>
		public void enableNotFilledBT()
		{
			butonsPanel.Controls.Remove(notFilled);
			butonsPanel.Controls.Add(filled);
		}


		/// <summary>
		/// Empties the ArrayList bound as DataSource in place, which is the same object the caller
		/// once passed to refreshListBox. Before any refresh the DataSource is null and only the
		/// Hide runs.
		/// </summary>
		public void disableListBox()
		{
			ArrayList readPlaces = (ArrayList) listBox.DataSource;

			if(readPlaces!=null)
			{
				readPlaces.Clear();
			}

			listBox.Hide();
		}

		public void enableListBox(ArrayList list)
		{
			refreshListBox(list);
			listBox.Show();
		}

		/// <summary>
		/// Inserts a header entry at index 0 of the caller's own list, so it changes that list. For
		/// example, ["A","B"] becomes [header,"A","B"], and picking "B" gives index 2, one more
		/// than its original position. With null, a one-entry list holding a different header is
		/// built. Passing the same list again adds a second header.
		/// </summary>
		public void refreshListBox(ArrayList list)
		{
			if(list==null)
			{
				list = new ArrayList();
				list.Insert(0, "Vše/Nelze specifikovat");
			}else
			{
				list.Insert(0, "Vše");
			}


			listBox.DataSource = list; 
		}

		public string getSelectedFromListBox()
		{
			// The cast gives null when nothing is selected.
			return (string) listBox.SelectedItem;
		}

		public int getSelectedIndexFromListBox()
		{
			return listBox.SelectedIndex;
		}

		MenuItem menuItem1;
		MenuItem menuItem2;
		MenuItem menuItem3;

		MenuItem manualMeasure;
		MenuItem setAddress;
		MenuItem commPortMI;
		MenuItem communicationMI;
		MenuItem comPortCheckMI;
		MenuItem comPortDetectMI;
		MenuItem hideUnitsInExportMI;
		MenuItem errorSettingsMI;
		MenuItem settingTreshValsMI;
		MenuItem lastExportReportMI;

		private ArrayList commPortsA;

		/// <summary>
		/// Builds three top menus: management, tools and help. The check items for shortCmdOn,
		/// hideUnitsInExport and restrictFailedReadings take their start state from stored integer
		/// properties, where 0 clears the check and any other value sets it.
		/// </summary>
		private void initMenu() 
		{
			mainMenu1 = new MainMenu();
			menuItem1 = new MenuItem();
			menuItem1.Text="Správa";

			shortCmdOnMI = new MenuItem();
			shortCmdOnMI.Text = "Použít rychloodečet";
			// The toggle writes "1" or "0" back to the stored property, and the same item object
			// is handed to AppContext so other code can read its Checked state directly.
			shortCmdOnMI.Click += delegate{
					shortCmdOnMI.Checked = !shortCmdOnMI.Checked;
				ControllContext.InstanceCC.Properties.setProperty("shortCmdOn",
				                                                  shortCmdOnMI.Checked? "1": "0");};


			shortCmdOnMI.Checked = ControllContext.InstanceCC.loadSingleValueInt("shortCmdOn", 1) == 0
				? false: true;
			AppContext.InstanceAC.ShortCmdOn = shortCmdOnMI;


			close = new MenuItem();
			close.Text = "Zavřít";
			close.Click += endApp;
			
			clearSavedData = new MenuItem();
			clearSavedData.Text = "Vymazání starých dat";
			clearSavedData.Click += new EventHandler(this.controlContext.clearSavedData);
			

            noteDevice = new MenuItem();
            noteDevice.Text = "Poznámka u zařízení";
            // Toggling sets the static AppContext flag first and then asks the controller to
            // rebuild the device list, so the rebuild sees the new value.
            noteDevice.Click += delegate
                                { noteDevice.Checked = !noteDevice.Checked;
                                    AppContext.IS_MELBELIO = noteDevice.Checked; controlContext.createDeviceList_melbelioCheck();};
            noteDevice.Checked = AppContext.IS_MELBELIO;

			toggleReadPlace = new MenuItem();
			toggleReadPlace.Text = "Místo odečtu";
			// Follows the same pattern as noteDevice, for the read-place flag.
			toggleReadPlace.Click += delegate
				{ toggleReadPlace.Checked = !toggleReadPlace.Checked;
					AppContext.IS_READPLACE = toggleReadPlace.Checked; controlContext.createDeviceList_melbelioCheck();};
			toggleReadPlace.Checked = AppContext.IS_READPLACE;
			
			manualMeasure = new MenuItem();
			manualMeasure.Text = "Manuální odečet";
			manualMeasure.Click += new EventHandler(this.controlContext.displayManualMeasure);

			commPortMI = new MenuItem();
			commPortMI.Text = "Dostupné COM porty";

			comPortDetectMI = new MenuItem();
			comPortDetectMI.Text = "Detekce portu";
			comPortDetectMI.Click += new EventHandler(this.controlContext.comPortDetect_Click);


			comPortCheckMI = new MenuItem();
			comPortCheckMI.Text = "Automatická kontrola adaptéru";
			// This start value does not last: checkComPorts overwrites it from
			// AppContext.CheckComPorts when the menu is built and each time the first menu opens.
			comPortCheckMI.Checked = true;
			comPortCheckMI.Click += new EventHandler(this.controlContext.comPortCheck_Click);


			setAddress = new MenuItem();
			setAddress.Text = "Ruční zadání RF adresy";
			setAddress.Click  += new EventHandler(controlContext.setAddrManual_Click);


			menuMeasuresMI = new MenuItem();
			menuMeasuresMI.Text = "Stav";

			saveMeasuresMI = new MenuItem();
			saveMeasuresMI.Text = "Uložení stavu";
			saveMeasuresMI.Click += new EventHandler(controlContext.saveMeasures_Click);
			menuMeasuresMI.MenuItems.Add(saveMeasuresMI);
			

			exportDataMI = new MenuItem();
			exportDataMI.Text = "Uložení dat";

			// Built only for comparison. Delegate equality compares target and method, so the item
			// whose delegate refers to exportOverEmailComplete_Silent on the same controller
			// instance is found.
			AppContext.ExporadDataDelegate emailExportDelegate =
				new AppContext.ExporadDataDelegate(ControllContext.InstanceCC.exportOverEmailComplete_Silent);

			AppContext.ExporadDataDelegate itemDelegate;
			foreach (AppContext.ExportSettingItem item in AppContext.InstanceAC.ExportIconSettingsList) {
				itemDelegate = item.getExportDelegate ();

				// Each pass creates a new item, and the field ends up holding the last one. ObjMy
				// carries the ExportSettingItem that export_Click passes on.
				exportDataSimpleMultipleMI = new MenuItemWithObject ();
				exportDataSimpleMultipleMI.Text = item.Message;
				exportDataSimpleMultipleMI.ObjMy = item;
				exportDataSimpleMultipleMI.Click += export_Click;

				// The e-mail export item is registered in slot 1 of EmailGuiElements and starts
				// disabled.
				if (emailExportDelegate.Equals (itemDelegate)) {
					AppContext.InstanceAC.EmailGuiElements [1] = exportDataSimpleMultipleMI;
					exportDataSimpleMultipleMI.Enabled = false;
				}

				exportDataMI.MenuItems.Add (exportDataSimpleMultipleMI);
			}

			exportCompleteForAnalysisMI = new MenuItem ();
			exportCompleteForAnalysisMI.Text = "Uložení pro analýzu";
			exportCompleteForAnalysisMI.Click += new EventHandler (ControllContext.InstanceCC.exportCompleteForAnalysis_Click);
			exportDataMI.MenuItems.Add (exportCompleteForAnalysisMI);

			exportServiceMI = new MenuItem ();
			exportServiceMI.Text = "Uložení servisních dat";
			exportServiceMI.Click += delegate {
				ControllContext.InstanceCC.exportServiceDataComplete();};
			exportDataMI.MenuItems.Add (exportServiceMI);
			
			offlineDataLoadMI = new MenuItem ();
			offlineDataLoadMI.Text = "Nahrat offline data";

			offlineDataEraseMI = new MenuItem ();
			offlineDataEraseMI.Text = "Vymazat uložené odměry";
			offlineDataEraseMI.Click += new EventHandler (controlContext.offlineDataErase_Click);

			offlineDataMI = new MenuItem ();
			offlineDataMI.Text = "Offline data";

			offlineDataMI.MenuItems.Add (offlineDataLoadMI);


			menuItem2 = new MenuItem();
			menuItem2.Text="Nápověda";

			aboutAppMI = new MenuItem();
			aboutAppMI.Text = "O PELNOLIA-Odečtová";
			aboutAppMI.Click += new EventHandler(controlContext.aboutAppMI_Click);

			menuItem2.MenuItems.Add(aboutAppMI);

			screenHelpMI = new MenuItem();
			screenHelpMI.Text = "Nápověda k obrazovce";
			screenHelpMI.Click += new EventHandler(controlContext.helpScreenMI_Click);

			
			menuItem2.MenuItems.Add(screenHelpMI);


			menuItem3 = new MenuItem();
			menuItem3.Text="Nástroje";
			communicationMI = new MenuItem();
			communicationMI.Text = "Komunikace";

			menuItem3.MenuItems.Add(communicationMI);

			errorSettingsMI = new MenuItem();
			errorSettingsMI.Text = "Chyby zařízení/zobrazení stavu";

			menuItem3.MenuItems.Add(errorSettingsMI);

			settingTreshValsMI = new MenuItem();
			settingTreshValsMI.Text = "Nastavení hodnot chyb";
			// updateMaxReset runs before the modal dialog opens, so the window shows current
			// values each time.
			settingTreshValsMI.Click += delegate
                                        {
						settingsWindow.updateMaxReset();
                                            settingsWindow.ShowDialog();};

			errorSettingsMI.MenuItems.Add(settingTreshValsMI);

			manipDisplayMI = new MenuItem();
			manipDisplayMI.Text = "Zobrazovat možné ovlivňování měřidel";
			manipDisplayMI.Checked = true;
			// Starts checked. Each click flips the mark and switches the controller's manipulation
			// display to match.
			manipDisplayMI.Click += delegate
			                        {
			                        	manipDisplayMI.Checked = !manipDisplayMI.Checked;
                                        if(manipDisplayMI.Checked)
                                        {
                                            controlContext.userManipulationOn();
                                        }else
                                        {
                                            controlContext.userManipulationOff();
                                        }
			                        };
			
			errorSettingsMI.MenuItems.Add(manipDisplayMI);

			serviceCmdMI = new MenuItem();
			serviceCmdMI.Text = "Servisní povely";

			
			clrmxMI = new MenuItem();
			clrmxMI.Text = "Nulování maxim";
			clrmxMI.Click  += new EventHandler(controlContext.clrmxMI_Click);
			
			serviceCmdMI.MenuItems.Add(clrmxMI);


			setTimeMI = new MenuItem();
			setTimeMI.Text = "Nastavení času";
			setTimeMI.Click += new EventHandler(controlContext.setTimeMI_Click);
			
			serviceCmdMI.MenuItems.Add(setTimeMI);

			
			clrtamMI = new MenuItem();
			clrtamMI.Text = "Nulování sejmutí indikátoru RITN";
			clrtamMI.Click += new EventHandler(controlContext.clrtamMI_Click);	

            serviceCmdMI.MenuItems.Add(clrtamMI);
			
			communicationMI.MenuItems.Add(serviceCmdMI);
			communicationMI.MenuItems.Add(commPortMI);
			communicationMI.MenuItems.Add(setAddress);
			
			hideUnitsInExportMI = new MenuItem();
			hideUnitsInExportMI.Text = "Nezobrazovat jednotky v uložených datech";
			// The click updates AppContext only. The start value comes from the stored property
			// read just below.
			hideUnitsInExportMI.Click += delegate
			                             {
			                             	hideUnitsInExportMI.Checked = !hideUnitsInExportMI.Checked;
			                             	AppContext.InstanceAC.HideUnitsInExport = hideUnitsInExportMI.Checked;};
			
			AppContext.InstanceAC.HideUnitsInExport = ControllContext.InstanceCC.loadSingleValueInt("hideUnitsInExport", 1)
				== 0
				? false : true ;
			
			hideUnitsInExportMI.Checked = AppContext.InstanceAC.HideUnitsInExport;
			
			menuItem3.MenuItems.Add(hideUnitsInExportMI);

			displayAllFailed = new MenuItem();
			displayAllFailed.Text = "Omezit výpis neodečtených";
			// Checked means failed readings are restricted. The start value is read from the
			// stored property below.
			displayAllFailed.Click += delegate { displayAllFailed.Checked = !displayAllFailed.Checked;
				AppContext.InstanceAC.RestrictFailedReadings = displayAllFailed.Checked;
				
			};


			AppContext.InstanceAC.RestrictFailedReadings = ControllContext.InstanceCC.loadSingleValueInt("restrictFailedReadings", 1)
				== 0
				? false : true ;
			
			displayAllFailed.Checked = AppContext.InstanceAC.RestrictFailedReadings;
			
			menuItem3.MenuItems.Add(displayAllFailed);
			
			
			lastExportReportMI = new MenuItem();
			lastExportReportMI.Text = "Zobrazit výsledek posledního uložení dat";
			lastExportReportMI.Click += controlContext.showExportReport;
			
			menuItem3.MenuItems.Add(lastExportReportMI);

			// Starts disabled, and the item object itself is stored in AppContext, so the enabling
			// and the reading of its Checked state happen through that reference.
			turnOffEncryptionMI = new MenuItem();
			turnOffEncryptionMI.Text = "Vypnout šifrování";
			turnOffEncryptionMI.Click += delegate {turnOffEncryptionMI.Checked = !turnOffEncryptionMI.Checked;};
			turnOffEncryptionMI.Enabled = false;
			AppContext.InstanceAC.TurnEncryptionOffByMeasure = turnOffEncryptionMI;
			menuItem3.MenuItems.Add(turnOffEncryptionMI);
			
			exportIconSettingsMI = new MenuItem();
			exportIconSettingsMI.Text = "Nastavení typu odečtu na ikonu";
			exportIconSettingsMI.Click += delegate { setExportSettingsPanel();};
			menuItem3.MenuItems.Add(exportIconSettingsMI);
			
			// Needs commPortMI, comPortDetectMI and comPortCheckMI, which are all created above.
			checkComPorts();


			menuItem1.MenuItems.Add(shortCmdOnMI);
			menuItem1.MenuItems.Add(manualMeasure);

			menuItem1.MenuItems.Add(exportDataMI);

			menuItem1.MenuItems.Add(menuMeasuresMI);

			menuItem1.MenuItems.Add(this.close);
			menuItem1.MenuItems.Add(clearSavedData);

			menuItem1.MenuItems.Add(noteDevice);
			menuItem1.MenuItems.Add(toggleReadPlace);


			mainMenu1.MenuItems.Add(menuItem1);
			mainMenu1.MenuItems.Add(menuItem3);
			mainMenu1.MenuItems.Add(menuItem2);

			// Each time the first top menu opens, the port list under the tools menu is rebuilt,
			// so ports plugged in or removed since the last look show up.
			menuItem1.Popup += new EventHandler(this.setComPorts_Click);

			this.Menu = mainMenu1;

		}
        /// <summary>
        /// Adds a submenu with one entry per saved state file. Each entry shows the file's last
        /// write time and the device count from Utils.getDevCount, where -1 is shown as an unknown
        /// count. The FileInfo rides in TagMy for the controller's load handler.
        /// </summary>
        public void addSaveStateMIs()
        {
            if( AppContext.InstanceAC.SavedStateL != null 
                        && AppContext.InstanceAC.SavedStateL.Count > 0)
            {
                loadMeasuresMI = new MenuItem();
                loadMeasuresMI.Text = "Nahrání staršího stavu";

                MenuItemMy mi;
                foreach(FileInfo fi in AppContext.InstanceAC.SavedStateL)
                {
                    mi = new MenuItemMy();
                    int devCount = app2.utils.Utils.getDevCount(fi.FullName);
                    mi.Text = "z " + fi.LastWriteTime.ToString() + ", odečteno " + (  devCount == -1 ? "neznámý počet" : devCount.ToString() );
                    mi.TagMy = fi;
                    mi.Click += new EventHandler(this.controlContext.loadMeasures_Click);

                    loadMeasuresMI.MenuItems.Add(mi);
                }

                menuMeasuresMI.MenuItems.Add(loadMeasuresMI);
            }
         
        }

		MenuItem menuMeasuresMI;
        MenuItem saveMeasuresMI;
        MenuItem loadMeasuresMI;
        MenuItem exportDataMI;
        MenuItem exportDataSimpleMI;
        MenuItemWithObject exportDataSimpleMultipleMI;
        MenuItem exportDataSimpleCompleteMultipleMI;
        MenuItem exportDataSimpleCompleteMI;
        MenuItem exportBinarySerializedMI;
        MenuItem exportServiceMI;
        MenuItem exportOverEmailCompleteMI;
        MenuItem exportCompleteForAnalysisMI;
        MenuItem turnOffEncryptionMI;
        MenuItem offlineDataMI;
        MenuItem offlineDataEraseMI;
        MenuItem offlineDataLoadMI;

        /// <summary>
        /// Handler of the export items built in initMenu. It passes the ExportSettingItem stored in
        /// ObjMy to the controller.
        /// </summary>
        public void export_Click(Object obj, EventArgs ea)
        {
            MenuItemWithObject mi = obj as MenuItemWithObject;

            ControllContext.InstanceCC.exportDataSingleFromMenu((AppContext.ExportSettingItem) mi.ObjMy);
        }

		private void setComPorts_Click(Object obj, EventArgs ea)
		{
			checkComPorts();
		}

		/// <summary>
		/// Rebuilds the port submenu from scratch. The detect and auto-check items always come
		/// first, followed by one entry per port the RF library reports (the serial ports, then the
		/// adapter's). The entry of AppContext.CommPort, the port chosen, keeps its check mark.
		/// </summary>
		private void checkComPorts()
		{
			
			// commPortsA holds only the port entries, not the detect and auto-check items, so
			// comSelect_Click's uncheck loop touches ports only.
			this.commPortsA.Clear();
			this.commPortMI.MenuItems.Clear();
			this.commPortMI.MenuItems.Add(comPortDetectMI);
			this.comPortCheckMI.Checked = AppContext.InstanceAC.CheckComPorts;
			
			this.commPortMI.MenuItems.Add(comPortCheckMI);
			
			MenuItem mi;
			string[] portsA = Redas.All.ClassLibrary.Comunication.RedasMeter.getPortNames();
			foreach(string port in portsA)
			{
				mi = new MenuItem();
				mi.Text = port;
                mi.Click += comSelect_Click;
				commPortsA.Add(mi);
				commPortMI.MenuItems.Add(mi);
                // Exact string equality: the entry is checked only when its text is exactly the
                // stored CommPort.
                mi.Checked = port.Equals(AppContext.InstanceAC.CommPort);
			}
		}

        /// <summary>
        /// Replaces the port submenu with the given list. A port counts as the adapter when its
        /// text ends with " " + STRING_OK, and its name becomes CommPort, the port readings use. If
        /// no entry matches, a message box is shown.
        /// </summary>
        public void setComPots(ArrayList comPorts)
		{
			this.commPortsA.Clear();
			// Unlike checkComPorts, the detect and auto-check items are not added back, so the
			// submenu holds only the given entries until the next checkComPorts.
			this.commPortMI.MenuItems.Clear();
			
			MenuItem mi;
			bool foundAdapter = false;
			foreach(string port in comPorts)
			{
				mi = new MenuItem();
				mi.Text = port;
				mi.Click += new EventHandler(this.comSelect_Click);
				commPortsA.Add(mi);
				commPortMI.MenuItems.Add(mi);
				if(port.Trim().EndsWith(" " + AppContext.STRING_OK))
                    {
                        // Keeps the text before the first space, for example "COM5" from "COM5 "
                        // followed by STRING_OK. If several entries match, the last one wins, and
                        // the matching item is not given a check mark.
                        AppContext.InstanceAC.CommPort = port.Split(' ')[0];
					foundAdapter  = true;
                    }
			}

			if(!foundAdapter)
			{
				MessageBox.Show("Bezdrátový modul nebyl nalezen");
			}
		}

		/// <summary>
		/// selec port
		/// </summary>
		private void comSelect_Click(Object obj, EventArgs ea)
		{

			// Clicking the checked entry again deselects it and empties CommPort. Any other click
			// clears every port's mark before the clicked one is checked, so at most one port is
			// checked at a time.
			if( ((MenuItem)obj).Checked)
			{
				((MenuItem)obj).Checked = false;
				AppContext.InstanceAC.CommPort = "";
				return;
			}else
			{
				foreach(MenuItem mi in commPortsA)
				{
					mi.Checked = false;
				}	
			}

			((MenuItem)obj).Checked = true;
			// Only the text before the first space becomes the port name, so any annotation after
			// the name is dropped.
			AppContext.InstanceAC.CommPort = ((MenuItem)obj).Text.Split(' ')[0];
		}

		/// <summary>
		/// Fires when the manual-measure device type changes and rebuilds the value inputs for the
		/// new type.
		/// </summary>
		private void menualMeasureDev_Changed(Object obj, EventArgs ea)
		{
			setNumInputs_showFillableValues();
		}

		/// <summary>
		/// With null, the list is just cleared. Otherwise it is left holding only the given line.
		/// </summary>
		public void infoWindowSet(string  s)
		{
            listBox1.BeginUpdate();
			listBox1.Items.Clear();
			if(s != null)
			{
				listBox1.Items.Add(s);
				
			}
            listBox1.EndUpdate();

		}

		public void infoWindowAdd(string s)
		{
            listBox1.BeginUpdate();
            listBox1.Items.Add(s);
            listBox1.EndUpdate();
		}

		public void  infoWindowAdd(string[] sA)
		{

            listBox1.BeginUpdate();
            foreach(string s in sA)
            {
                listBox1.Items.Add(s);
            }
            listBox1.EndUpdate();
		}

		/// <summary>
		/// Does nothing on an empty list.
		/// </summary>
		public void infoWindowRemLast()
		{
            listBox1.BeginUpdate();
			if(listBox1.Items.Count > 0){
                listBox1.Items.RemoveAt(listBox1.Items.Count-1);
            }
            listBox1.EndUpdate();
		}

		public void valueBTClicked(string valClicked)
		{

		}

		private Button cancelBT;
		private Button saveBT;
		private ComboBox manualMeasureCB;
        private NumButtons setValNB;
		private Panel manualMeasurePanel;
		/// <summary>
		/// Builds the manual-measure panel once without showing it; setManualMeasurePanel later
		/// puts it on the center panel. Dock Top children stack in reverse order of adding, so the
		/// label added last in initDevicesCB ends up on top, with the combo box below it and the
		/// number pad under both.
		/// </summary>
		private void initManualMeasurePanel()
		{
			manualMeasurePanel = new Panel();

			manaulMeasureLabelL = new List<Label>();

			// Both buttons must exist before showFillableValues runs, because it positions them
			// under the last row.
			saveBT =  new Button();
			cancelBT =  new Button();

            setValNB = new NumButtons(35, 50, 0);

			setValNB.Dock = DockStyle.Top;

			
			manualMeasurePanel.Controls.Add(setValNB);
			
			// Must run before showFillableValues, which reads manualMeasureCB.SelectedItem.
			initDevicesCB();

			List<NumInput> fillableValues = showFillableValues();

            NumInput[] numInputsA = fillableValues.ToArray();
            setValNB.setNumInputs(numInputsA);



			saveBT.Text = AppContext.SAVE_BT;
			saveBT.Font = AppContext.FONT1;
			saveBT.BackColor = System.Drawing.Color.Aqua;
			saveBT.Size = new System.Drawing.Size(200, 80);
			saveBT.Click += new EventHandler(this.controlContext.saveManualMeasure);
			
			cancelBT.Text = AppContext.STR_CANCEL;
			cancelBT.Font = AppContext.FONT1;
			cancelBT.BackColor = System.Drawing.Color.Aqua;
			cancelBT.Size = new System.Drawing.Size(200, 80);

			cancelBT.Click += new EventHandler(this.controlContext.cancelManualMeasure);
			
			manualMeasurePanel.Controls.Add(cancelBT);
			manualMeasurePanel.Controls.Add(saveBT);

			manualMeasurePanel.Dock = DockStyle.Fill;
			
			manualMeasurePanel.Location = new Point(5,5);

		}

		/// <summary>
		/// Fills the device-type combo box from the keys of ManualMeasureCodesD. SelectedIndex = 0
		/// needs at least one key, or it throws.
		/// </summary>
		private void initDevicesCB()
		{		

			manualMeasureCB = new ComboBox();

            manualMeasureCB.DropDownStyle = ComboBoxStyle.DropDownList;

			foreach(string description in AppContext.InstanceAC.ManualMeasureCodesD.Keys)
			{
				manualMeasureCB.Items.Add(description);
			}

			
			manualMeasureCB.Dock = DockStyle.Top;
			manualMeasureCB.SelectedIndex = 0;
            // Hooked up after the first selection, so that selection does not start a rebuild
            // while the panel is still being built.
            manualMeasureCB.SelectedValueChanged += this.menualMeasureDev_Changed;
			manualMeasurePanel.Controls.Add(manualMeasureCB);
			
			Label label1 = new Label();
			label1.Text = "Vyberte typ zařízení"; 
			label1.Font = AppContext.FONT2;
			label1.Height = 50;
			
			label1.Dock = DockStyle.Top;
			label1.BackColor = Color.Bisque;
			manualMeasurePanel.Controls.Add(label1);
			

		}

		/// <summary>
		/// Rebuilds the input rows for the selected device. Each row of its string[][] is read as
		/// [code, description]: the label reads "description(code)" and the NumInput is named after
		/// the code. The controller's field list is reset first and then refilled row by row, in
		/// step with the returned list.
		/// </summary>
		private List<NumInput> showFillableValues()
		{
            NumInput numInput;
			Label label;
			
			string device = manualMeasureCB.SelectedItem.ToString();
			List<NumInput> numInputFillL = new List<NumInput>();

			controlContext.setAndResetNumFieldManualMeasure();
			
			string[][] devValuesA = AppContext.InstanceAC.ManualMeasureCodesD[device];
			
			int lastIndex = manualMeasurePanel.Controls.Count-1;
			Control c = null;
			
			// Goes backwards so that removing a control does not shift the indexes still to be
			// visited. Only NumInputs and labels tagged "removable" go, so the combo box, its
			// header label and the number pad stay.
			for(int i = lastIndex; i >= 0; i--)
			{
				c = manualMeasurePanel.Controls[i];
				if(c is NumInput || (c.Tag != null && c.Tag.ToString().Equals("removable")))
				{
					manualMeasurePanel.Controls.Remove(c);
					c.Dispose();
				}
			}
			manaulMeasureLabelL.Clear();
			
			int position = 0;


            int labelWidth = 150;
            int labelHeight = 65;
            int rowHeight = 70;
            int lableTop = 170;
            int inputLeft = 240;

            int inputWidth = 25;
            int inputHeight = 60;

			foreach(string[] fillableValue in devValuesA)
			{
				label = new Label();
				label.Text = fillableValue[1] + "(" + fillableValue[0] + ")";
                label.Tag = "removable";
				label.Height = labelHeight;
				label.Width = labelWidth;
				// Rows are placed at y = 170 + position * 70. With three values they land at 170,
				// 240 and 310, and the buttons below them at 380.
				label.Location = new System.Drawing.Point(0, lableTop + position * rowHeight);
				manaulMeasureLabelL.Add(label);
				
				manualMeasurePanel.Controls.Add(label);
                numInput = new NumInput(8, inputWidth, inputHeight, 0, this);
				
				numInput.Location = new System.Drawing.Point(inputLeft,
				                                             lableTop + position * rowHeight);
				
				controlContext.addNumFieldManualMeasure(numInput);

				manualMeasurePanel.Controls.Add(numInput);
				
				numInput.Name = fillableValue[0];
				numInputFillL.Add(numInput);
				position++;
			}

            
			saveBT.Location = new System.Drawing.Point(inputLeft, lableTop + position * rowHeight);
			cancelBT.Location = new System.Drawing.Point(20, lableTop + position * rowHeight);

			return numInputFillL;
		}


		/// <summary>
		/// Rebuilds the rows and hands the new inputs to the number pad, with layout suspended
		/// while the pad is rewired.
		/// </summary>
		private void setNumInputs_showFillableValues()
        {
			List<NumInput> fillableValues = showFillableValues();
			NumInput[] numInputsA = fillableValues.ToArray();

            manualMeasurePanel.SuspendLayout();
            setValNB.setNumInputs(numInputsA);
            manualMeasurePanel.ResumeLayout(false);
        }

		#region clr_cmd

		private void initManualSetAddr()
		{
			setAddrPanel = new SingleInputPanel("RF adresa", controlContext);
			// The RF address input accepts at most 9 characters.
			setAddrPanel.setTextBoxMaxLength(9);
		}
		
		public string getManualMeasureCB()
		{
			return manualMeasureCB.SelectedItem.ToString();
		}

		/// <summary>
		/// Lays the address panel over the center content for the given device. removeManulAddress
		/// takes it off again without disposing it.
		/// </summary>
		public void setManualAddress(string deviceID)
		{
			setAddrPanel.DeviceID = deviceID;
			centerPanel.Controls.Add(setAddrPanel);
			setAddrPanel.BringToFront();
		}
		
		public void removeManulAddress()
		{
			centerPanel.Controls.Remove(setAddrPanel);
		}

		/// <summary>
		/// Shows the manual-measure panel on top, writes the current device number to the info
		/// window, and focuses the first input on the number pad.
		/// </summary>
		public void setManualMeasurePanel()
		{
			centerPanel.Controls.Add(manualMeasurePanel);
			manualMeasurePanel.BringToFront();
            infoWindowAdd(AppContext.InstanceAC.DeviceNumber);
            setValNB.setFirstFocused();
		}

		/// <summary>
		/// Created on first use with the current ExportIconSettingsList and then reused as a modal
		/// dialog.
		/// </summary>
		public void setExportSettingsPanel()
		{

			if(setExportTypePanel == null)
			{
				setExportTypePanel = new SetExportTypePanel(AppContext.InstanceAC.ExportIconSettingsList);
			}
			setExportTypePanel.ShowDialog();
		}
		
		public void removeManulMeasure()
		{
			centerPanel.Controls.Remove(manualMeasurePanel);
		}

		/// <summary>
		/// Lazily creates one InfoWindowUpdater and returns the same one on later calls. Progress
		/// from it goes to the bottom list box, not to a panel.
		/// </summary>
		public DisplayStateMyI createProgressDisplayPanel()
		{
			if(displayStateMyI == null)
			{
				this.displayStateMyI = new InfoWindowUpdater (this);
			}

			return displayStateMyI;
		}


		public void setProgressDisplayPanel_old(StateHolderMy stateHolderMy)
		{
			// Requires progressDisplayPanelMy to exist, which only createProgressDisplayPanel_old
			// provides. Until then the field is null.
			this.progressDisplayPanelMy.setStateHolder(stateHolderMy);
			
			if(!this.Controls.Contains(progressDisplayPanelMy))
			{
				centerPanel.Controls.Add(progressDisplayPanelMy);
			}
			
			progressDisplayPanelMy.BringToFront();
		}
		
		/// <summary>
		/// Creates the panel once and adds it to the center panel on every call, filling it and
		/// disabling the action buttons while it is shown.
		/// </summary>
		public DisplayStateMyI createProgressDisplayPanel_old ()
		{
			if (progressDisplayPanelMy == null) {
				progressDisplayPanelMy = new ProgressDisplayPanelMy ();
			}
			progressDisplayPanelMy.Dock = DockStyle.Fill;
			
			centerPanel.Controls.Add(progressDisplayPanelMy);
			
			disableButtonsNoMeasure();
			
			progressDisplayPanelMy.Location = new System.Drawing.Point(0, 0);
			progressDisplayPanelMy.BringToFront();

			return progressDisplayPanelMy;
		}

		/// <summary>
		/// Acts only when the progress panel was created and is still on the center panel. It then
		/// takes the panel off and re-enables the buttons, which also tells the controller that
		/// measuring ended.
		/// </summary>
		public void removeProgressDisplayPanel()
		{
			if(progressDisplayPanelMy != null)
			{
				if(centerPanel.Controls.Contains(progressDisplayPanelMy))
				{
					centerPanel.Controls.Remove(progressDisplayPanelMy);
					enableButtons();
				}
			}
			
		}

		Bitmap bmp = new Bitmap(500, 500);

		public void OnPaint2(object sender, PaintEventArgs e)
		{
			Graphics gr = e.Graphics;
			Brush brush = new SolidBrush(Color.Violet);
			gr.FillEllipse(brush, 50, 50, 100, 100);
			brush.Dispose();

		}
		#endregion
		#region InfoWindowUpdater

		/// <summary>
		/// Reports export progress as text lines in the bottom list box through the DisplayStateMyI
		/// interface.
		/// </summary>
		private class InfoWindowUpdater : DisplayStateMyI
		{
			MainPanel mainPanel;
			StringBuilder sb;

			public InfoWindowUpdater(MainPanel mainPanel)
			{
				this.mainPanel = mainPanel;
				this.sb = new StringBuilder();
			}

			/// <summary>
			/// Runs the delegate on the form's thread through Control.Invoke. updateMy changes the
			/// list box, which belongs to that thread.
			/// </summary>
			public object Invoke(Delegate method)
			{
				return mainPanel.Invoke(method);
			}

			/// <summary>
			/// Clears the list and writes one line per job from 0 through CurrentJob, in the form
			/// "message: current/exported/total - file name". For example, message X, counts 3, 2
			/// and 10, and report "\d\out.csv" give "X: 3/2/10 - out.csv". Every array in the
			/// holder needs at least CurrentJob + 1 entries.
			/// </summary>
			public void updateMy(StateHolderMy info)
			{
				string[] messages = (string[]) info.Message;

				mainPanel.infoWindowSet(null);

				for(int i = 0; i <= info.CurrentJob; i++)
				{
					// The one builder is reused for every line, so it is emptied first.
					sb.Remove(0, sb.Length);
				sb.Append(messages[i]);	
					
					sb.Append(": ");

					sb.Append(((int[]) info.CurrentCount)[i]);

					sb.Append("/");
					sb.Append(((int[]) info.ExportedCount)[i]);

					sb.Append("/");
					sb.Append(((int[]) info.TotalCount)[i]);

					sb.Append(" - ");

					sb.Append(getFileNameFromPath(((string[]) info.Report)[i]));

					mainPanel.infoWindowAdd(sb.ToString());
				}
			}

			public void setFinalReport(StateHolderMy info)
			{
				// Keeps the full report text in AppContext.LastExportReport.
				AppContext.InstanceAC.LastExportReport = info.dumpReportToString();
			}

			/// <summary>
			/// Returns the text after the last backslash: "\a\b.txt" gives "b.txt". A path without
			/// a backslash comes back whole, null or empty comes back unchanged, and a trailing
			/// backslash gives an empty string.
			/// </summary>
			private string getFileNameFromPath(string path)
			{
				if(string.IsNullOrEmpty(path))
				{
					return path;
				}

				int i = path.LastIndexOf('\\');

				if(i > -1)
				{
					return path.Substring(i + 1);
				}

				return path;
			}

		}

		#endregion

		#region MenuItemWithobject
		/// <summary>
		/// A menu item that carries any object, used so the export handler knows which export
		/// setting its item stands for.
		/// </summary>
		private class MenuItemWithObject : MenuItem
		{
			private object _objMy;

			public object ObjMy{ get{ return _objMy;} set { _objMy = value;} }


		}

		#endregion

		#region ProgressDisplayPanelMy

		private ProgressDisplayPanelMy progressDisplayPanelMy;

		/// <summary>
		/// Progress panel with one row of three labels per job: the job message, the counts as
		/// exported/current/total, and the report. The bottom button closes the panel only when no
		/// saving is in progress.
		/// </summary>
		private class ProgressDisplayPanelMy : DoubleBufferPanel, DisplayStateMyI
		{

			Button bt;
			private StateHolderMy stateHolderMy;
			private int lastCurrentJob;


			private Brush brush;
			private Brush brush2;

			private Pen pen;
			private Font font;

			private Label[][] labelA;

			private bool savingInProgress;

			private int count;
			private string info;

			public ProgressDisplayPanelMy()
			{
				initPanel();

				initGraphics();
			}

			private void initPanel()
			{
				this.AutoScroll=true;

				bt = new Button();
				bt.Text = "close";
				bt.Dock = DockStyle.Bottom;
				bt.Click += delegate
				{if(savingInProgress){return;}
					
					this.Parent.Controls.Remove(this);
				};

				this.Controls.Add(bt);

				this.AutoScroll=true;



			}

			private int labelsAWidth = 3;

			protected override void OnPaintBuffer(PaintEventArgs args)
			{
			}


			/// <summary>
			/// Updates only for the holder given to setStateHolder and ignores any other. Rows from
			/// lastCurrentJob through curJob are refreshed, so the job still running is rewritten
			/// each time. With lastCurrentJob 1 and curJob 3, rows 1, 2 and 3 are updated and 3
			/// becomes the new start. IsAllDone lifts the block on closing.
			/// </summary>
			public void updateMy(StateHolderMy stateHolderMy)
			{
				int curJob = stateHolderMy.CurrentJob;

				if(this.stateHolderMy == stateHolderMy)
				{
					this.Invalidate();

					if(stateHolderMy.IsAllDone)
					{
						savingInProgress = false;
						bt.Text = "close";
					}
					
					for(int i=lastCurrentJob; i <= curJob;i++)
					{
						labelA[i][0].Text = ((string[])stateHolderMy.Message)[i];
						labelA[i][1].Text = ((int[]) stateHolderMy.ExportedCount)[i]
							.ToString() + "/" + ((int[]) stateHolderMy.CurrentCount)[i]
								+ "/" + ((int[]) stateHolderMy.TotalCount)[i];

						labelA[i][2].Text = ((string[]) stateHolderMy.Report)[i];
					}

					lastCurrentJob = curJob;
				}


			}

			public void setFinalReport(StateHolderMy info)
			{

			}

			object DisplayStateMyI.Invoke(Delegate method)
			{
				return this.Invoke(method);
			}

			/// <summary>
			/// The label grid is allocated for the TotalJobs of the first holder. Later holders
			/// reuse it after the old texts are blanked, and a holder with more jobs grows it by the
			/// missing rows.
			/// </summary>
			internal void setStateHolder(StateHolderMy stateHolderMy)
			{
				// Blocks the close button until updateMy sees IsAllDone.
				savingInProgress = true;

				// Must be set before setLabels runs, because setLabels reads TotalJobs from this
				// field.
				this.stateHolderMy = stateHolderMy;
				lastCurrentJob = 0;
				if(labelA == null)
				{
					labelA = new Label [stateHolderMy.TotalJobs] [];
					setLabels(0);
				}else
				{
					int builtRows = labelA.Length;
					for(int i= 0; i < labelA.Length; i++)
					{
						for(int j = 0; j < labelsAWidth; j++)
						{
							labelA[i][j].Text = null;
						}
					}
					if(builtRows < stateHolderMy.TotalJobs)
					{
						Array.Resize(ref labelA, stateHolderMy.TotalJobs);
					}
					// Only rows from builtRows onward are created. When the new holder has fewer
					// jobs, the extra rows stay but are blank. Every call to setLabels also adds
					// another header panel at the top.
					setLabels(builtRows);
				}


			}

			private void initGraphics()
			{
				this.BackColor = Color.LightGray;
			}

			/// <summary>
			/// Lays out the header and job rows from startIndex onward. Each row is 16 + 60 + 10 =
			/// 86 pixels high, and row i goes to y = 86 * (i + 1) below the header at 0: row 0 at
			/// 86, row 2 at 258. The widths come from the panel's width at the moment of the call.
			/// </summary>
			private void setLabels(int startIndex)
			{
				int width = this.Width;
				int labelWidth = 60;
				
				int rowWidth = width - 40;
				int jobLabelHeight = 16; 
				int progessLabelHeight = 60;
				
				// While rows are being built for a running save, the button shows its abort
				// caption.
				bt.Text = "Přerušit";

				Panel panel;
				Label[] labelsA;
				Label label;
				
				panel = getHeader();
				panel.Width = rowWidth;

				panel.Height = jobLabelHeight + progessLabelHeight + 10;
				panel.Location = new Point(0, 0);
				panel.Anchor = AnchorStyles.Right| AnchorStyles.Left;
				
				this.Controls.Add(panel);
				
				for(int i = startIndex; i < stateHolderMy.TotalJobs; i++)
				{
					
					panel = new Panel();
					panel.BackColor = Color.Lime;
					labelsA = new Label[labelsAWidth];
					
					label = new DoubleBufferLabel();
					label.BackColor = Color.LightYellow;
					
					label.Width = width - labelWidth - 50;
					label.Height = jobLabelHeight;
					
					label.Location = new Point(10, 10);
					label.Anchor = AnchorStyles.Left|AnchorStyles.Top;
					labelsA[0] = label;
					
					label.TextAlign = ContentAlignment.TopLeft;
					
					panel.Controls.Add(label);
					
					
					label = new DoubleBufferLabel();
					label.BackColor = Color.DarkGreen;
					label.Width = labelWidth;
					label.Height = jobLabelHeight;
					label.Location = new Point(width - labelWidth - 30, 10);
					labelsA[1] = label;
					
					label.TextAlign = ContentAlignment.TopCenter;
					
					panel.Controls.Add(label);
					
					
					
					label = new DoubleBufferLabel();
					label.BackColor = Color.BurlyWood;

					
					label.Width = rowWidth - 20;
					label.Height = progessLabelHeight;
					label.Location = new Point(10, jobLabelHeight + 10);
					
					labelsA[2] = label;
					
					label.TextAlign = ContentAlignment.TopLeft;
					
					panel.Controls.Add(label);
					
					
					panel.Width = rowWidth + 50;
					panel.Height = jobLabelHeight + progessLabelHeight + 10;
					panel.Anchor = AnchorStyles.Left|AnchorStyles.Right;
					panel.Location = new Point(0, (jobLabelHeight + progessLabelHeight + 10) * (i+1));
					
					this.Controls.Add(panel);
					
					
					labelA[i] = labelsA;
				}
				
				bt.Location = new Point(5, (jobLabelHeight + progessLabelHeight + 10) * stateHolderMy.TotalJobs);
				this.Refresh();
				
			}


			/// <summary>
			/// Builds the column header: the export type, the device counts as
			/// saved/processed/total, and the output file. It is sized from the panel's current
			/// width.
			/// </summary>
			private DoubleBufferPanel getHeader()
			{

				int width = this.Width;

				int labelWidth = 300;
				
				int rowWidth = width - 30;
				int jobLabelHeight = 20; 
				int progessLabelHeight = 40;

				DoubleBufferPanel panel = new DoubleBufferPanel();
				Label label;

				label = new DoubleBufferLabel();
				label.Text = "Typ uložení dat";
				label.BackColor = Color.LightBlue;
					
				label.Width = width - labelWidth - 50;
				label.Height = jobLabelHeight;
					
				label.Location = new Point(10, 3);
				
				label.TextAlign = ContentAlignment.TopLeft;

				panel.Controls.Add(label);
					
					
				label = new DoubleBufferLabel();
				label.Text = "Zařízení uložená/zpracovaná/celkem";
				label.BackColor = Color.LightCyan;
				label.Width = labelWidth;
				label.Height = jobLabelHeight;
				label.Location = new Point(width - labelWidth - 30, 3);

				label.TextAlign = ContentAlignment.TopCenter;

				panel.Controls.Add(label);



				label = new DoubleBufferLabel();
				label.Text = "Výstupní soubor";

				label.BackColor = Color.LightCoral;


				label.Width = rowWidth;
				label.Height = progessLabelHeight;
				label.Location = new Point(5, jobLabelHeight + 10);

				label.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
				label.TextAlign = ContentAlignment.TopLeft;

				panel.Controls.Add(label);


				panel.Width = rowWidth;
				panel.Height = jobLabelHeight + progessLabelHeight + 10;
				panel.Location = new Point(0, 0);

				return panel;

			}


		}



		#endregion
	}
}

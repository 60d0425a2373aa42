/*
 * Login form that has the user pick a measurement file and enter a password, then opens the
 * application's main panel. OnLoad first asks the user to confirm the device's date and time. Only
 * on Yes are the controls built, and building them ends by opening the file dialog through
 * selectFile. The chosen file goes into ControllContext.InstanceCC.MeasureListFI and its name into
 * the disabled login box. Login, by the button or by Enter in the password box, derives a user
 * name from the file name and stores it with the password in AppContext. It then validates the
 * file and, on success, hides this form and passes the returned XML configuration to
 * launchMainPanel.
 */
namespace app2.loginProcess
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.IO;
    using storageUtils;
    using System.Xml;
    using app2.contextContr;
    using AppContext = app2.contextContr.AppContext;
    using app2.dataManipulation;
    using app2.utils;

    public class LoginScreen : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu1;
        /// <summary>
        /// Black brush that OnPaint2 uses to fill the clip area; Dispose releases it together with
        /// bmp.
        /// </summary>
        private Brush brush = new SolidBrush(Color.Black);
        private Bitmap bmp = new Bitmap(500, 500);

        private System.Windows.Forms.TextBox loginTB;
        private System.Windows.Forms.TextBox passwordTB;
        private System.Windows.Forms.Label loginLB;
        private System.Windows.Forms.Label passwordLB;
        private System.Windows.Forms.Label signLB;
        private System.Windows.Forms.Button loginBT;
        private System.Windows.Forms.Label infoLB;
        private MainMenu mainMenu2;
        private MenuItem menuItem1;
        private MenuItem menuItem2;
        private MenuItem changeFile;
        /// <summary>
        /// The dialog is kept in a field so that selectFile can dispose the previous one before
        /// opening a new one, and Dispose can release the last one.
        /// </summary>
        OpenFileDialog openMlD;
        private OpenFileDialog openFileDialog;

        /// <summary>
        /// User name that loginPass derives from the file name, and the password as entered;
        /// loginPass also copies both into AppContext.
        /// </summary>
        private string loginName;
        private string password;

        /// <summary>
        /// Fixed file and login name used by runTest.
        /// </summary>
        static readonly string TEST_FILE_PATH = @"E:\odecty\a_test_nullFlatFloor_v4b_wEmail.xml.bin";
        static readonly string TEST_LOGIN_USERNAME = "a_test_nullFlatFloor_v4b_wEmail.xml.bin";



        /// <summary>
        /// Releases the container, the brush, the bitmap and the file dialog held in fields.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                brush.Dispose();
                bmp.Dispose();
                if (openMlD != null)
                {
                    openMlD.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds nothing itself: the controls are created in OnLoad after the time check, so
        /// fields such as loginTB stay null until then.
        /// </summary>
        public LoginScreen()
        {
        }

        /// <summary>
        /// MeasureListFI is already set when InitializeComponent opens the file dialog, so
        /// cancelling that dialog does not exit. The login then runs with fixed values, without the
        /// empty-field check in loginPerform().
        /// </summary>
        private void runTest()
        {
            ControllContext.InstanceCC.MeasureListFI = new FileInfo(TEST_FILE_PATH);
            InitializeComponent();
            loginPerform(TEST_LOGIN_USERNAME, "ssss");
        }


        /// <summary>
        /// Creates and lays out the controls and the Správa menu. loginTB is disabled, so the file
        /// name can only come from the dialog. selectFile is the last step before ResumeLayout, so
        /// the dialog opens while the form is still being built, after loginTB exists for it to
        /// fill.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new MainMenu();
            this.loginTB = new TextBox();
            this.passwordTB = new TextBox();
            this.loginLB = new Label();
            this.passwordLB = new Label();
            this.signLB = new Label();
            this.loginBT = new Button();
            this.infoLB = new Label();
            this.mainMenu2 = new MainMenu();
            this.menuItem1 = new MenuItem();
            this.menuItem2 = new MenuItem();
            this.changeFile = new MenuItem();
            this.SuspendLayout();
            //
            // loginTB
            //
            this.loginTB.Location = new System.Drawing.Point(3, 96);
            this.loginTB.Name = "loginTB";
            this.loginTB.Size = new System.Drawing.Size(229, 23);
            this.loginTB.TabIndex = 0;
            this.loginTB.Enabled = false;
            //
            // passwordTB
            //
            this.passwordTB.Location = new System.Drawing.Point(3, 155);
            this.passwordTB.Name = "passwordTB";
            this.passwordTB.Size = new System.Drawing.Size(229, 23);
            this.passwordTB.TabIndex = 1;
            passwordTB.PasswordChar = '*';
            passwordTB.KeyPress
                += new KeyPressEventHandler(passwordTB_KeyPress);
            passwordTB.GotFocus
                += new EventHandler(this.passwordTB_GotFocus);
            //
            // loginLB
            //
            this.loginLB.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.loginLB.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.loginLB.Location = new System.Drawing.Point(3, 70);
            this.loginLB.Name = "loginLB";
            this.loginLB.Size = new System.Drawing.Size(161, 23);
            this.loginLB.Text = "Vstupní soubor";
            //
            // passwordLB
            //
            this.passwordLB.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.passwordLB.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.passwordLB.Location = new System.Drawing.Point(3, 129);
            this.passwordLB.Name = "passwordLB";
            this.passwordLB.Size = new System.Drawing.Size(161, 23);
            this.passwordLB.Text = "Heslo";
            //
            // signLB
            //
            this.signLB.BackColor = System.Drawing.Color.White;
            this.signLB.Font = new System.Drawing.Font("Tahoma", 17F, System.Drawing.FontStyle.Regular);
            this.signLB.Location = new System.Drawing.Point(3, 0);
            this.signLB.Name = "signLB";
            this.signLB.Size = new System.Drawing.Size(229, 31);
            this.signLB.Text = "Přihlášení do aplikace";
            //
            // loginBT
            //
            this.loginBT.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.loginBT.Font = new System.Drawing.Font("Tahoma", 17F, System.Drawing.FontStyle.Regular);
            this.loginBT.Location = new System.Drawing.Point(3, 184);
            this.loginBT.Name = "loginBT";
            this.loginBT.Size = new System.Drawing.Size(229, 44);
            this.loginBT.TabIndex = 6;
            this.loginBT.Text = "Přihlášení";
            this.loginBT.Click += new System.EventHandler(this.loginBT_Click);
            //
            // infoLB
            //
            this.infoLB.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.infoLB.ForeColor = System.Drawing.Color.Red;
            this.infoLB.Location = new System.Drawing.Point(3, 31);
            this.infoLB.Name = "infoLB";
            this.infoLB.Size = new System.Drawing.Size(229, 34);
            //
            // mainMenu2
            //            
            this.mainMenu2.MenuItems.Add(this.menuItem1);
            //
            // menuItem1
            //
            this.menuItem1.MenuItems.Add(this.menuItem2);
            this.menuItem1.MenuItems.Add(changeFile);
            this.menuItem1.Text = "Správa";
            //
            // menuItem2
            //
            this.menuItem2.Text = "Zavřít";
            menuItem2.Click += new System.EventHandler(this.closeMI_Click);
            //
            // changeFile
            //
            this.changeFile.Text = "Nový soubor";
            this.changeFile.Click += new System.EventHandler(this.changeFileMI_Click);

            //
            // LoginScreen
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            ClientSize = new System.Drawing.Size(240, 260);
            this.Controls.Add(this.infoLB);
            this.Controls.Add(this.loginBT);
            this.Controls.Add(this.signLB);
            this.Controls.Add(this.passwordLB);
            this.Controls.Add(this.loginLB);
            this.Controls.Add(this.passwordTB);
            this.Controls.Add(this.loginTB);
            this.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular);
            this.Menu = this.mainMenu2;
            this.Name = "LoginScreen";
            this.Text = "Login screen";
            this.Load += new System.EventHandler(this.LoginScreen_Load);
            selectFile();
            this.ResumeLayout(true);
        }

        /// <summary>
        /// Opens a file dialog with no initial directory and stores the chosen file in
        /// MeasureListFI; on any result other than OK it calls Application.Exit.
        /// </summary>
        private void showFileDialog()
        {
            string filePath = "empty";
            openMlD = new OpenFileDialog();

            DialogResult diaRes = openMlD.ShowDialog();
            if (diaRes == DialogResult.OK)
            {
                filePath = openMlD.FileName;
            }
            else
            {
                Application.Exit();
            }
            FileInfo measureFileInfo = new FileInfo(filePath);
            ControllContext.InstanceCC.MeasureListFI = measureFileInfo;
            loginTB.Text = measureFileInfo.Name;
            loginTB.Text = diaRes.ToString();
        }

    
        //********************************************************************
        public void OnPaint2(object sender, PaintEventArgs e)
        {
            // Sends every child control to the back of the z-order and fills the clip rectangle
            // with the black brush.
            Graphics graphics = e.Graphics;
            Rectangle rect = e.ClipRectangle;
            Control.ControlCollection controls = Controls;
            for (int i = 0; i < controls.Count; i++)
            {
                controls[i].SendToBack();
            }
            IntPtr handle = this.Handle;
            graphics.FillRectangle(brush, rect);
        }






        //********************************************************************
        // On Load
        //********************************************************************
        protected override void OnLoad(EventArgs ea)
        {
            // The user confirms the shown current date and time. Yes builds the controls, which
            // opens the file dialog; No closes the form and exits.
            DialogResult timeCheckRes = MessageBox.Show("Odpovídá skutečné datum zde uvednenému?\r\n" + DateTime.Now.ToString() + "\r\nPokud ne, doporučuje se nastavit správný čas v zařízení/počítači před spuštěním aplikace", "Kontrola času", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            if (timeCheckRes == DialogResult.Yes)
            {
                InitializeComponent();
            }
            else if (timeCheckRes == DialogResult.No)
            {
                this.Close();
                Application.Exit();
            }
        }



        private void loginBT_Click(object sender, EventArgs e)
        {
            loginPerform();
        }


        



        /// <summary>
        /// Gives the password box the same login as the button, including the empty-field check.
        /// </summary>
        private void passwordTB_KeyPress(Object obj, KeyPressEventArgs e)
        {
            // if key pressed is  the Enter Key
            if (e.KeyChar == '\r')
            {
                loginPerform();
            }
        }

        /// <summary>
        /// Clears the error message when the user comes back to the password box to retype.
        /// </summary>
        private void passwordTB_GotFocus(object b_source, EventArgs p_event)
        {
            infoLB.Text = "";
        }

        /// <summary>
        /// An empty file name or password stops here with a message; TextBox.Text is never null.
        /// </summary>
        private void loginPerform()
        {
            string loginStr, passwordStr;
            if (String.IsNullOrEmpty(loginStr = loginTB.Text) || String.IsNullOrEmpty(passwordStr = passwordTB.Text))
            {
                infoLB.Text = "Musíte zadat jméno a heslo";
                return;
            }
            loginPerform(loginStr, passwordStr);
        }


        /// <summary>
        /// Public entry point that skips the empty-field check. The form is hidden, not closed,
        /// before launchMainPanel runs. Any failure from loginPass shows one message, whether the
        /// password or the file was wrong.
        /// </summary>
        public void loginPerform(string loginStr, string passwordStr)
        {
            XmlDocument configDoc = null;
            if ((configDoc=loginPass(loginStr, passwordStr))!=null)
            {

                this.Hide();

                ControllContext.InstanceCC.launchMainPanel(configDoc);

            }
            else
            {
                infoLB.Text = "Špatné heslo nebo soubor";
            }
        }

        /// <summary>
        /// Derives the user name from the file name: everything from the first dot on is dropped,
        /// then an "_ML" suffix in any of the three listed casings. Example: "meter_ml.xml.bin"
        /// becomes "meter_ml", then "meter".
        /// </summary>
        private XmlDocument loginPass(String loginTmp, String passTmp)
        {
            loginName = loginTmp;
            password = passTmp;
            
            //strip everything from the first dot

            int dotIndex;
            // A dot at index 0 is kept, because the test is > 0, so a name such as ".bin" is not
            // emptied.
            if ((dotIndex = loginName.IndexOf('.')) > 0)
            {
                loginName = loginName.Substring(0, dotIndex);
            }
            //strip _ml if needed
            if (loginName.EndsWith("_ML") || loginName.EndsWith("_ml") || loginName.EndsWith("_Ml"))
            {
                // A name that is exactly "_ML" is kept as it is rather than reduced to an empty
                // string.
                if (loginName.Length > 3)
                {
                    loginName = loginName.Substring(0, loginName.Length - 3);
                }
            }

            // validateUser is passed only the selected file, so the derived name and the password
            // are placed in AppContext before the call.
            AppContext.InstanceAC.LOGIN_USERNAME = loginName;
            AppContext.InstanceAC.LOGIN_PASSWORD = password;

            // Any exception from validation is swallowed and returned as null, which loginPerform
            // reports as a wrong password or file.
            try
            {
                return FileUtils.validateUser(ControllContext.InstanceCC.MeasureListFI);
            }
            catch (Exception) { }

            return null;
        }



        private void LoginScreen_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Opens the file dialog in the saved default_ml_dir property, falling back to
        /// FileUtilsContext.CurrentDataFolder when that property is empty.
        /// </summary>
        private void selectFile()
        {
            string filePath = "empty";
            // Disposes the dialog from an earlier call, since the Nový soubor menu can run this
            // method again.
            if (openMlD != null)
            {
                openMlD.Dispose();
            }
            openMlD = new OpenFileDialog();
            openMlD.InitialDirectory = ControllContext.InstanceCC.Properties.getProperty("default_ml_dir");
            if (String.IsNullOrEmpty(openMlD.InitialDirectory))
            {
                openMlD.InitialDirectory = FileUtilsContext.CurrentDataFolder;
            }
            if (String.IsNullOrEmpty(openMlD.InitialDirectory))
            {
                openMlD.InitialDirectory = FileUtilsContext.CurrentDataFolder;
            }

            DialogResult diaRes = openMlD.ShowDialog();
            if (diaRes == DialogResult.OK)
            {
                filePath = openMlD.FileName;
                FileInfo measureFileInfo = new FileInfo(filePath);
                // On OK the chosen file becomes the measure file, and its folder is saved as
                // default_ml_dir so that the next dialog opens there.
                ControllContext.InstanceCC.MeasureListFI = measureFileInfo;
                //Set directory
                ControllContext.InstanceCC.Properties.setProperty("default_ml_dir", measureFileInfo.Directory.FullName);
                loginTB.Text = measureFileInfo.Name;
            }
            else if (ControllContext.InstanceCC.MeasureListFI == null)
            {
                // Cancelling the first dialog exits the application; cancelled from the "Nový
                // soubor" menu, it keeps the file chosen earlier.
                Application.Exit();
            }
        }


        /// <summary>
        /// Does what the OK branch of selectFile does, but with a fixed path and no dialog.
        /// </summary>
        private void selectFile_debugTest()
        {
            string filePath = "empty";
            filePath = @"M:\odecty\Náchod_ddd.bin";
                FileInfo measureFileInfo = new FileInfo(filePath);
                ControllContext.InstanceCC.MeasureListFI = measureFileInfo;
                //Set directory
                ControllContext.InstanceCC.Properties.setProperty("default_ml_dir", measureFileInfo.Directory.FullName);
                loginTB.Text = measureFileInfo.Name;
        }

        /// <summary>
        /// Lets the user pick another file; cancelling keeps the current one.
        /// </summary>
        private void changeFileMI_Click(object sender, EventArgs e)
        {
            selectFile();
        }

        private void closeMI_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

    }



}

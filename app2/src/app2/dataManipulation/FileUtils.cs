using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using app2.contextContr;
using AppContext = app2.contextContr.AppContext;
using app2.security;
using storageUtils;

namespace app2.dataManipulation{

    /// <summary>
    /// File side of login, reading files and saved state. Files the program writes are encrypted
    /// with the password (see CryptoUtils) unless AppContext.TurnEncryptionOffByMeasure is
    /// checked; a file whose text starts with "&lt;?xml" is read as it is. Reading files go to
    /// FileUtilsContext.MeasureDataMeasures, saved states to MeasureDataMeasuresSave, both under
    /// the folder of the measurement list.
    /// </summary>
    static partial class FileUtils{
        const string XML_START = "<?xml";
        const string EXT_PLAIN = ".xml";
        const string EXT_ENCRYPTED = ".xml.bin";
        const int CLEAR_AFTER_MONTHS = 30;

        static readonly char DS = Path.DirectorySeparatorChar;

        #region login
        /// <summary>
        /// Opens the chosen list (decrypting it with the password in AppContext when needed) and
        /// returns it, or null when the password is wrong or the file is no measurement list.
        /// </summary>
        public static XmlDocument validateUser(FileInfo measureListFI){
            string content = getFile(measureListFI);
            if(content == null || !content.StartsWith(XML_START)){
                return null;
            }
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.LoadXml(content);
            if(xd.DocumentElement == null || !xd.DocumentElement.Name.Equals(ParseMeasureList.ROOT_ELEMENT)){
                return null;
            }
            return xd;
        }

        /// <summary>
        /// The whole file as text: as it is when it starts with "&lt;?xml", else decrypted with
        /// the password. Null when the file cannot be read or decrypted.
        /// </summary>
        public static string getFile(FileInfo fi){
            byte[] data = FileUtilsLib.loadBytes(fi);
            if(data == null){
                return null;
            }
            string text = decode(data);
            if(text.StartsWith(XML_START)){
                return text;
            }
            try{
                return decode(CryptoUtils.decrypt(data, AppContext.InstanceAC.PasswdCrypt, AppContext.InstanceAC.PasswdSHA1Hash));
            }catch(Exception e){
                FileUtilsLib.logMeasureApp("FU.getFile "+fi.Name+": "+e.Message);
            }
            return null;
        }

        private static string decode(byte[] data){
            return Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
        }
        #endregion

        #region store
        /// <summary>
        /// Writes the document with its XML declaration, encrypted unless encryption is turned
        /// off. A failure is logged and told in the main panel's info window.
        /// </summary>
        public static bool storeXml(FileInfo fi, XmlDocument xmlDoc, MainPanel mainPanel){
            try{
                if(!fi.Directory.Exists){
                    fi.Directory.Create();
                }
                byte[] data;
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = new UTF8Encoding(false);
                using(MemoryStream ms = new MemoryStream()){
                    using(XmlWriter xw = XmlWriter.Create(ms, settings)){
                        if(xmlDoc.FirstChild == null || xmlDoc.FirstChild.NodeType != XmlNodeType.XmlDeclaration){
                            xw.WriteStartDocument();
                        }
                        xmlDoc.Save(xw);
                    }
                    data = ms.ToArray();
                }
                if(!isEncryptionOff()){
                    data = CryptoUtils.encrypt(data, AppContext.InstanceAC.PasswdCrypt, AppContext.InstanceAC.PasswdSHA1Hash);
                }
                if(FileUtilsLib.storeBytes(fi, data)){
                    return true;
                }
            }catch(Exception e){
                FileUtilsLib.logMeasureApp("FU.storeXml "+fi.FullName+": "+e.Message);
            }
            if(mainPanel != null){
                mainPanel.infoWindowAdd("Soubor "+fi.Name+" se nepodařilo uložit");
            }
            return false;
        }

        /// <summary>
        /// Writes the device's reading file, "user_deviceID_time.xml(.bin)" in the measures
        /// folder, and remembers its name in DeviceMO.FileName.
        /// </summary>
        public static void storeMeasure(DeviceMO dmo, MainPanel mainPanel){
            string name = AppContext.InstanceAC.LOGIN_USERNAME+"_"+dmo.DeviceID+"_"+getTimeDate()+(isEncryptionOff()?EXT_PLAIN:EXT_ENCRYPTED);
            if(storeXml(new FileInfo(FileUtilsContext.MeasureDataMeasures+DS+name), dmo.getXmlDocument(), mainPanel)){
                dmo.FileName = name;
            }
        }

        /// <summary>
        /// Keeps a reading whose device ID is not in the list, "user_noID_time.xml(.bin)" in the
        /// measures folder.
        /// </summary>
        public static void storeMeasureNoID(Dictionary<string, string> dictionaryMO, MainPanel mainPanel){
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = doc.CreateElement(DeviceMO.XML_DEVICE);
            doc.AppendChild(root);
            DeviceMO.appendValues(doc, root, dictionaryMO);
            string name = AppContext.InstanceAC.LOGIN_USERNAME+"_noID_"+getTimeDate()+(isEncryptionOff()?EXT_PLAIN:EXT_ENCRYPTED);
            storeXml(new FileInfo(FileUtilsContext.MeasureDataMeasures+DS+name), doc, mainPanel);
        }

        private static bool isEncryptionOff(){
            return AppContext.InstanceAC.TurnEncryptionOffByMeasure != null && AppContext.InstanceAC.TurnEncryptionOffByMeasure.Checked;
        }

        /// <summary>
        /// The current time in the file-name form of AppContext.PARSE_DATE_TIME.
        /// </summary>
        public static string getTimeDate(){
            return string.Format(AppContext.PARSE_DATE_TIME, DateTime.Now);
        }
        #endregion

        #region saved state
        /// <summary>
        /// Returns the base path of the list's saved state, "save/user_all_", to which the
        /// count of read devices is appended, and puts the saved states found for the user into
        /// AppContext.SavedStateL, newest first.
        /// </summary>
        public static string getOldesMeasureSaveFI_alternative(string loginUsername){
            string prefix = loginUsername+AppContext.STATE_APP_DEV_COUNT_SEPARATOR;
            List<FileInfo> savedL = new List<FileInfo>();
            DirectoryInfo di = FileUtilsLib.prepareMeasureDataMeasuresSave();
            if(di != null){
                int count;
                foreach(FileInfo fi in di.GetFiles()){
                    if(fi.Name.StartsWith(prefix) && Int32.TryParse(fi.Name.Substring(prefix.Length), out count)){
                        savedL.Add(fi);
                    }
                }
            }
            savedL.Sort(delegate(FileInfo a, FileInfo b){ return b.LastWriteTime.CompareTo(a.LastWriteTime); });
            AppContext.InstanceAC.SavedStateL = savedL;
            return FileUtilsContext.MeasureDataMeasuresSave+DS+prefix;
        }

        /// <summary>
        /// Finds a reading file by name in the measures folder or its trash; null if absent.
        /// </summary>
        public static FileInfo checkAllDirsForFile(string fileName){
            string[] dirs = new string[]{FileUtilsContext.MeasureDataMeasures, FileUtilsContext.MeasureDataMeasuresTrash};
            foreach(string dir in dirs){
                FileInfo fi = new FileInfo(dir+DS+fileName);
                if(fi.Exists){
                    return fi;
                }
            }
            return null;
        }

        /// <summary>
        /// Deletes the files older than 30 months (by last write) in the data folders; false when
        /// one could not be deleted.
        /// </summary>
        public static bool clearSavedData(){
            bool retVal = true;
            DateTime limit = DateTime.Now.AddMonths(-CLEAR_AFTER_MONTHS);
            string[] dirs = new string[]{FileUtilsContext.MeasureData, FileUtilsContext.MeasureDataMeasuresExport_NEW};
            foreach(string dir in dirs){
                DirectoryInfo di = new DirectoryInfo(dir);
                if(!di.Exists){
                    continue;
                }
                foreach(FileInfo fi in di.GetFiles("*", SearchOption.AllDirectories)){
                    if(fi.LastWriteTime < limit){
                        try{
                            fi.Delete();
                        }catch(Exception e){
                            FileUtilsLib.logMeasureApp("FU.clearSavedData "+fi.FullName+": "+e.Message);
                            retVal = false;
                        }
                    }
                }
            }
            return retVal;
        }
        #endregion

        #region old loaders
        /// <summary>
        /// The reading files of the user in the measures folder (FileInfo items).
        /// </summary>
        public static ArrayList loadMeasureFiles(string loginUsername){
            ArrayList al = new ArrayList();
            DirectoryInfo di = FileUtilsLib.prepareMeasureDataMeasures();
            if(di != null){
                foreach(FileInfo fi in di.GetFiles()){
                    if(fi.Name.StartsWith(loginUsername+"_")){
                        al.Add(fi);
                    }
                }
            }
            return al;
        }

        /// <summary>
        /// The list kept in the ml folder under its old fixed name; null if there is none.
        /// </summary>
        public static string loadML(){
            FileInfo fi = new FileInfo(FileUtilsContext.MeasureDataMl+DS+AppContext.DATA_MEASURE_LIST1);
            return fi.Exists ? getFile(fi) : null;
        }

        public static FileInfo checkMeasureDataMeasuresDirForFile(string fileName){
            return new FileInfo(FileUtilsContext.MeasureDataMeasures+DS+fileName);
        }

        /// <summary>
        /// Moves the files into the trash folder; returns how many could not be moved.
        /// </summary>
        public static int moveFilesToTrash(List<FileInfo> files){
            int failed = 0;
            DirectoryInfo trash = FileUtilsLib.prepareMeasureDataMeasuresTrash();
            foreach(FileInfo fi in files){
                if(trash == null || !FileUtilsLib.moveFile(fi, new FileInfo(trash.FullName+DS+fi.Name))){
                    failed++;
                }
            }
            return failed;
        }
        #endregion
    }
}

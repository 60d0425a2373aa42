/*
 * Builds every export of the device readings and writes it to the export folder. The text exports
 * share one path: selectDevicesByType walks the device table in address order and groups the keys
 * of devices that pass isStatusToExport by type; devicesToText or appendDevicesOfType then turns
 * each group into a section; storeExportText writes it to the name getExportFI picks. markExported
 * runs only after the write (or the mail) succeeded, so a failed export leaves every status as it
 * was and the next run takes the same devices. The StateHolderMy passed in collects counters and
 * the final report text. The binary, service and analysis exports skip the status filter and write
 * every device or the whole data folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

using app2.contextContr;
using EmailUtilsMy;
using storageUtils;
using AppContext = app2.contextContr.AppContext;

namespace app2.dataManipulation{

    /// <summary>
    /// Exports. Every file goes to FileUtilsContext.MeasureDataMeasuresExport_NEW and is named
    /// user_fileType[_deviceType]_time (time as AppContext.PARSE_DATE_TIME); a name already taken
    /// gets "_2", "_3" and so on. Text exports hold one section per device type: a header line
    /// (address columns, id, type, status, then the labels of the type's reduced codes) and one
    /// line per device, fields separated by ';'.
    /// </summary>
    static partial class FileUtils{
        const string EXPORT_SEPARATOR = ";";
        /// <summary>
        /// Lines end in CR LF in every text export.
        /// </summary>
        const string EXPORT_NEW_LINE = "\r\n";
        /// <summary>
        /// The eight columns written by appendDeviceColumns, in the same order. A line with no
        /// address still has eight fields.
        /// </summary>
        const string EXPORT_HEAD_DEVICE = "obec;ulice;č.p.;č.b.;jméno;id;typ;stav";
        const string EXPORT_HEAD_ALL_VALUES = "hodnoty";
        /// <summary>
        /// The five service columns, filled in this order by measuresServiceToSingleFile.
        /// </summary>
        const string EXPORT_HEAD_SERVICE = "neúspěšné příkazy;chybové kódy;ovlivnění;rozdíl času;změna RF adresy";
        const string EXPORT_NOTHING = "žádná zařízení k uložení";
        const string STORAGE_FILE_ANALYSIS = "analyza";
        const string FILE_NAME_UNKNOWN_TYPE = "neznamy";

        /// <summary>
        /// selectDevicesByType calls the status test through this delegate of AppContext's type,
        /// not through isStatusToExport directly.
        /// </summary>
        static readonly AppContext.ValidateDeviceStatusToExport validateDeviceStatusToExport = new AppContext.ValidateDeviceStatusToExport(isStatusToExport);

        /// <summary>
        /// A device goes into an export when its status is below the export's limit and not in
        /// its exclusion list (statuses below Exported are the read ones).
        /// </summary>
        private static bool isStatusToExport(MeasureStatus deviceStatus, MeasureStatus statusExport, List<MeasureStatus> statusExportSingleStatusesMatchL){
            // Compares the enum values in order. With the limit Exported, every status below
            // Exported passes, except those in the exclusion list. A device already marked
            // Exported never passes that limit.
            return deviceStatus < statusExport && !statusExportSingleStatusesMatchL.Contains(deviceStatus);
        }

        public static bool measuresSimpleToSingleFile(Hashtable allDevicesDMO_HT, MeasureStatus measureStatus, List<MeasureStatus> statusNotReadToExportL, string fileTypeName, StateHolderMy stateHolderMy){
            // Selection also sets the progress counters. The text is written even when no device
            // was selected, and it is empty then.
            SortedDictionary<string, List<string>> devicesByType = selectDevicesByType(allDevicesDMO_HT, measureStatus, statusNotReadToExportL, stateHolderMy);
            FileInfo fi = storeSingleFile(allDevicesDMO_HT, devicesByType, fileTypeName, DateTime.Now);
            if(fi == null){
                stateHolderMy.setReport(AppContext.SAY_EXPORT_FAIL);
                return false;
            }
            // Runs only after the file exists on disk. A write failure returns early, leaving
            // statuses untouched.
            markExported(allDevicesDMO_HT, devicesByType, measureStatus);
            stateHolderMy.setReport(fi.FullName);
            return true;
        }

        /// <summary>
        /// The text of a single-file export, without writing or marking anything.
        /// </summary>
        public static string measuresSimpleToSingleFile(Hashtable allDevicesDMO_HT, MeasureStatus measureStatus, List<MeasureStatus> statusNotReadToExportL, StateHolderMy stateHolderMy){
            // Passes stateHolderMy through, and selectDevicesByType accepts null there. Nothing is
            // stored or marked, so calling this does not affect the next export.
            return devicesToText(allDevicesDMO_HT, selectDevicesByType(allDevicesDMO_HT, measureStatus, statusNotReadToExportL, stateHolderMy));
        }

        /// <summary>
        /// One file per device type. The report lists the files written.
        /// </summary>
        public static bool measuresSimpleToMultipleFile(Hashtable allDevicesDMO_HT, MeasureStatus measureStatus, List<MeasureStatus> statusNotReadToExportL, string fileTypeName, StateHolderMy stateHolderMy){
            // All files of one run share this time. Their names differ only by device type, or by
            // a "_2"-style suffix on a collision.
            SortedDictionary<string, List<string>> devicesByType = selectDevicesByType(allDevicesDMO_HT, measureStatus, statusNotReadToExportL, stateHolderMy);
            DateTime now = DateTime.Now;
            StringBuilder sb = new StringBuilder();
            StringBuilder files = new StringBuilder();
            FileInfo fi;

            foreach(string deviceType in devicesByType.Keys){
                // One builder is reused, cleared before each type, so every file holds only its
                // own section.
                sb.Remove(0, sb.Length);
                appendDevicesOfType(sb, allDevicesDMO_HT, deviceType, devicesByType[deviceType]);
                // On failure, the files already written stay in the folder, no device is marked,
                // and the report names the files written so far.
                if((fi = storeExportText(getExportFI(fileTypeName, deviceType, now, ".txt"), sb.ToString())) == null){
                    stateHolderMy.setReport(AppContext.SAY_EXPORT_FAIL + " " + files.ToString());
                    return false;
                }
                if(files.Length > 0){
                    files.Append(", ");
                }
                files.Append(fi.FullName);
            }
            markExported(allDevicesDMO_HT, devicesByType, measureStatus);
            // With nothing selected, the loop writes no file. The run still returns true and
            // reports EXPORT_NOTHING, and markExported finds no keys.
            stateHolderMy.setReport(files.Length > 0 ? files.ToString() : EXPORT_NOTHING);
            return true;
        }

        /// <summary>
        /// Writes the single-file export, zips it and mails the zip to the SMTP server of
        /// AppContext.DestinationEmailInfo; only with active and filled e-mail settings.
        /// </summary>
        public static bool measuresSimpleToZippedFileEmail(Hashtable allDevicesDMO_HT, MeasureStatus measureStatus, List<MeasureStatus> statusNotReadToExportL, string fileTypeName, StateHolderMy stateHolderMy){
            DestinationEmailInfo destinationEmailInfo = AppContext.InstanceAC.DestinationEmailInfo;
            // The check comes before selection, so a refused mail export touches neither the
            // counters nor the folder.
            if(destinationEmailInfo == null || !destinationEmailInfo.Active || !destinationEmailInfo.Filled){
                stateHolderMy.setReport(AppContext.SAY_EXPORTOVEREMAIL_ALL_FAIL);
                return false;
            }

            SortedDictionary<string, List<string>> devicesByType = selectDevicesByType(allDevicesDMO_HT, measureStatus, statusNotReadToExportL, stateHolderMy);
            DateTime now = DateTime.Now;
            // The text file and the zip use the same time, so the zip name matches the text name
            // apart from the extension, unless either one got a collision number.
            FileInfo fi = storeSingleFile(allDevicesDMO_HT, devicesByType, fileTypeName, now);
            if(fi == null){
                stateHolderMy.setReport(AppContext.SAY_EXPORTOVEREMAIL_ALL_FAIL);
                return false;
            }
            try{
                FileInfo zipFI = getExportFI(fileTypeName, null, now, ".zip");
                // The using block closes the archive before sendEmail runs, so the zip on disk is
                // complete when it is attached.
                using(ZipArchive za = ZipFile.Open(zipFI.FullName, ZipArchiveMode.Create)){
                    // The zip holds one entry, named like the text file with no folder path.
                    za.CreateEntryFromFile(fi.FullName, fi.Name);
                }
                EmailSenderMy.sendEmail(destinationEmailInfo, "Odečty " + AppContext.InstanceAC.LOGIN_USERNAME + " " + string.Format(AppContext.PARSE_DATE_TIME, now),
                    fileTypeName + ": " + countDevices(devicesByType) + " zařízení", zipFI);
                // Marking happens only if sendEmail returned without throwing. If a step throws,
                // the text file and perhaps the zip stay in the export folder, but no device is
                // marked.
                markExported(allDevicesDMO_HT, devicesByType, measureStatus);
                stateHolderMy.setReport(zipFI.FullName);
                return true;
            }catch(Exception e){
                FileUtilsLib.logMeasureApp("FU.measuresSimpleToZippedFileEmail: " + e.Message + " " + e.StackTrace);
                stateHolderMy.setReport(AppContext.SAY_EXPORTOVEREMAIL_ALL_FAIL + ": " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// The device table and the address table (measure list), serialized together as a
        /// Hashtable[2] with the framework's BinaryFormatter, for the manager application.
        /// </summary>
        public static bool exportBinaryManageApp(Hashtable allDevicesDMO_HT, Hashtable measureListHT, StateHolderMy stateHolderMy){
            // Every device counts, because this export applies no status filter and marks nothing.
            stateHolderMy.setTotalCount(allDevicesDMO_HT.Count);
            try{
                FileInfo fi = getExportFI(AppContext.STORAGE_FILE_BINARY_SERIALIZED, null, DateTime.Now, ".bin");
                MemoryStream ms = new MemoryStream();
                // Both tables go in whole, as a two-element array: device table first, then
                // measure list. Any reader must expect that order.
                new BinaryFormatter().Serialize(ms, new Hashtable[]{allDevicesDMO_HT, measureListHT});
                if(FileUtilsLib.storeBytes(fi, ms.ToArray())){
                    // The counters move only after the write succeeds, one step per device.
                    // Current and exported both end at the total, for example 3 of 3 for three
                    // devices.
                    for(int i = 0; i < allDevicesDMO_HT.Count; i++){
                        stateHolderMy.incCurrentCount();
                        stateHolderMy.incExportedCount();
                    }
                    stateHolderMy.setReport(fi.FullName);
                    return true;
                }
            }catch(Exception e){
                FileUtilsLib.logMeasureApp("FU.exportBinaryManageApp: " + e.Message + " " + e.StackTrace);
            }
            stateHolderMy.setReport(AppContext.SAY_EXPORT_FAIL);
            return false;
        }

        /// <summary>
        /// Every device with its failed service commands, error codes, manipulation findings,
        /// clock difference and changed RF address.
        /// </summary>
        public static bool measuresServiceToSingleFile(Hashtable allDevicesDMO_HT, string fileTypeName){
            StringBuilder sb = new StringBuilder();
            DeviceMO dmo;
            // Thirteen columns in all: the eight device columns, then the five service columns.
            sb.Append(EXPORT_HEAD_DEVICE).Append(EXPORT_SEPARATOR).Append(EXPORT_HEAD_SERVICE).Append(EXPORT_NEW_LINE);
            foreach(string key in getSortedKeys(allDevicesDMO_HT)){
                dmo = (DeviceMO)allDevicesDMO_HT[key];
                // appendDeviceColumns ends without a separator, so each block below starts with
                // its own separator.
                appendDeviceColumns(sb, key, dmo);

                sb.Append(EXPORT_SEPARATOR);
                bool first = true;
                if(dmo.FailCmdD != null){
                    // Each failed command shows as its description from AppContext.RedasCmdDesc,
                    // or its enum name when no description exists. A non-empty detail follows in
                    // brackets, e.g. "desc (detail)", entries joined by ", ".
                    foreach(Redas.All.ClassLibrary.Comunication.RedasMeter.eCommand cmd in dmo.FailCmdD.Keys){
                        sb.Append(first ? "" : ", ").Append(AppContext.RedasCmdDesc.ContainsKey(cmd) ? AppContext.RedasCmdDesc[cmd] : cmd.ToString());
                        if(!string.IsNullOrEmpty(dmo.FailCmdD[cmd])){
                            sb.Append(" (").Append(dmo.FailCmdD[cmd]).Append(")");
                        }
                        first = false;
                    }
                }

                sb.Append(EXPORT_SEPARATOR);
                first = true;
                if(dmo.ErrCodesD != null){
                    foreach(string code in dmo.ErrCodesD.Keys){
                        // Each code is shown with its text in brackets, e.g. "E1 (text)".
                        sb.Append(first ? "" : ", ").Append(code).Append(" (").Append(dmo.ErrCodesD[code]).Append(")");
                        first = false;
                    }
                }

                sb.Append(EXPORT_SEPARATOR);
                first = true;
                if(dmo.ErrUserManipD != null){
                    foreach(string valueText in dmo.ErrUserManipD.Keys){
                        // The dictionary value comes first and the key goes in brackets, the
                        // reverse of the error-code column.
                        sb.Append(first ? "" : ", ").Append(dmo.ErrUserManipD[valueText]).Append(" (").Append(valueText).Append(")");
                        first = false;
                    }
                }

                sb.Append(EXPORT_SEPARATOR);
                // The field stays empty unless the flag is set or the difference is non-zero. A
                // set flag with difference 0 writes "0".
                if(dmo.TimeGreatDifference || dmo.TimeGreatDifferenceVal != 0){
                    sb.Append(dmo.TimeGreatDifferenceVal);
                }

                // The RF address is appended as it is. A null address adds nothing, leaving the
                // last field empty.
                sb.Append(EXPORT_SEPARATOR).Append(dmo.NewAddrRF).Append(EXPORT_NEW_LINE);
            }
            try{
                // Every device is written, whatever its status. Nothing is marked and no progress
                // is reported.
                return storeExportText(getExportFI(fileTypeName, null, DateTime.Now, ".txt"), sb.ToString()) != null;
            }catch(Exception e){
                FileUtilsLib.logMeasureApp("FU.measuresServiceToSingleFile: " + e.Message + " " + e.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Zips the whole measure data folder (measure lists, reading files, saved states) into
        /// the export folder.
        /// </summary>
        public static bool CompleteDataForAnalysisToZip(){
            try{
                FileInfo zipFI = getExportFI(STORAGE_FILE_ANALYSIS, null, DateTime.Now, ".zip");
                // includeBaseDirectory is true, so every entry path starts with the data folder's
                // own name.
                ZipFile.CreateFromDirectory(FileUtilsLib.prepareMeasureDataFold().FullName, zipFI.FullName, CompressionLevel.Optimal, true);
                return true;
            }catch(Exception e){
                FileUtilsLib.logMeasureApp("FU.CompleteDataForAnalysisToZip: " + e.Message + " " + e.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Walks the devices in address order and groups the ones to export by device type
        /// (devices without a type under "?????"). Counts walked and taken devices.
        /// </summary>
        private static SortedDictionary<string, List<string>> selectDevicesByType(Hashtable allDevicesDMO_HT, MeasureStatus measureStatus, List<MeasureStatus> statusNotReadToExportL, StateHolderMy stateHolderMy){
            // Ordinal ordering fixes the order of type sections in single-file exports and the
            // order in which per-type files are written.
            SortedDictionary<string, List<string>> devicesByType = new SortedDictionary<string, List<string>>(StringComparer.Ordinal);
            DeviceMO dmo;
            string deviceType;
            if(stateHolderMy != null){
                // The total is all devices, not only the selected ones. For example, 10 walked
                // with 4 selected ends at current 10, exported 4.
                stateHolderMy.setTotalCount(allDevicesDMO_HT.Count);
            }
            foreach(string key in getSortedKeys(allDevicesDMO_HT)){
                dmo = (DeviceMO)allDevicesDMO_HT[key];
                if(stateHolderMy != null){
                    stateHolderMy.incCurrentCount();
                }
                if(validateDeviceStatusToExport(dmo.MeasureStatus, measureStatus, statusNotReadToExportL)){
                    // Devices without a type are grouped under AppContext.DEVICE_TYPE_UNKNOWN.
                    // getExportFI later gives that group a fixed file-name word.
                    deviceType = string.IsNullOrEmpty(dmo.DeviceType) ? AppContext.DEVICE_TYPE_UNKNOWN : dmo.DeviceType;
                    if(!devicesByType.ContainsKey(deviceType)){
                        devicesByType.Add(deviceType, new List<string>());
                    }
                    // Keys are added in walk order, so each type's list keeps the address order of
                    // getSortedKeys.
                    devicesByType[deviceType].Add(key);
                    if(stateHolderMy != null){
                        stateHolderMy.incExportedCount();
                    }
                }
            }
            return devicesByType;
        }

        /// <summary>
        /// A "new readings" export (limit Exported) marks what it wrote as Exported, so the next
        /// one leaves it out.
        /// </summary>
        private static void markExported(Hashtable allDevicesDMO_HT, SortedDictionary<string, List<string>> devicesByType, MeasureStatus measureStatus){
            // Exports with any other limit leave statuses as they are, so they can be repeated
            // with the same result.
            if(measureStatus != MeasureStatus.Exported){
                return;
            }
            foreach(List<string> keys in devicesByType.Values){
                foreach(string key in keys){
                    ((DeviceMO)allDevicesDMO_HT[key]).MeasureStatus = MeasureStatus.Exported;
                }
            }
        }

        /// <summary>
        /// The sum of all groups. The mail body uses it as the device count.
        /// </summary>
        private static int countDevices(SortedDictionary<string, List<string>> devicesByType){
            int count = 0;
            foreach(List<string> keys in devicesByType.Values){
                count += keys.Count;
            }
            return count;
        }

        private static FileInfo storeSingleFile(Hashtable allDevicesDMO_HT, SortedDictionary<string, List<string>> devicesByType, string fileTypeName, DateTime time){
            // Used by the single-file and mail exports, so both produce identical text for the
            // same selection.
            return storeExportText(getExportFI(fileTypeName, null, time, ".txt"), devicesToText(allDevicesDMO_HT, devicesByType));
        }

        /// <summary>
        /// The sections of all device types, an empty line between two sections.
        /// </summary>
        private static string devicesToText(Hashtable allDevicesDMO_HT, SortedDictionary<string, List<string>> devicesByType){
            StringBuilder sb = new StringBuilder();
            foreach(string deviceType in devicesByType.Keys){
                // Every section already ends with CR LF, so this extra one leaves an empty line
                // between sections. An empty selection gives "".
                if(sb.Length > 0){
                    sb.Append(EXPORT_NEW_LINE);
                }
                appendDevicesOfType(sb, allDevicesDMO_HT, deviceType, devicesByType[deviceType]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Header and lines of one device type. The columns after the status are the type's
        /// reduced codes (DeviceReducedCodesD, labels as column names); a type without a reduced
        /// set gets every value it has as code=value.
        /// </summary>
        private static void appendDevicesOfType(StringBuilder sb, Hashtable allDevicesDMO_HT, string deviceType, List<string> keys){
            string[][] codes = null;
            DeviceMO dmo;
            string value;
            if(AppContext.InstanceAC.DeviceReducedCodesD != null){
                // Each entry is a code and its label: [0] is looked up in MeasureValues, and [1]
                // becomes the column name. TryGetValue leaves codes null for a type that has no
                // entry.
                AppContext.InstanceAC.DeviceReducedCodesD.TryGetValue(deviceType, out codes);
            }

            sb.Append(EXPORT_HEAD_DEVICE);
            if(codes != null){
                foreach(string[] codeLabel in codes){
                    sb.Append(EXPORT_SEPARATOR).Append(codeLabel[1]);
                }
            }else{
                // Without a code set, the header has a single values column, and lines may have
                // more fields than the header.
                sb.Append(EXPORT_SEPARATOR).Append(EXPORT_HEAD_ALL_VALUES);
            }
            sb.Append(EXPORT_NEW_LINE);

            foreach(string key in keys){
                dmo = (DeviceMO)allDevicesDMO_HT[key];
                appendDeviceColumns(sb, key, dmo);
                if(codes != null){
                    foreach(string[] codeLabel in codes){
                        sb.Append(EXPORT_SEPARATOR);
                        // A missing value still writes its separator, so every value stays under
                        // its own column.
                        if(dmo.MeasureValues != null && dmo.MeasureValues.TryGetValue(codeLabel[0], out value)){
                            sb.Append(getExportValue(value));
                        }
                    }
                }else if(dmo.MeasureValues != null){
                    foreach(KeyValuePair<string, string> kv in dmo.MeasureValues){
                        sb.Append(EXPORT_SEPARATOR).Append(kv.Key).Append("=").Append(getExportValue(kv.Value));
                    }
                }
                sb.Append(EXPORT_NEW_LINE);
            }
        }

        /// <summary>
        /// Address (from ControllContext.AllDevicesLocationHT), id, type and status text.
        /// </summary>
        private static void appendDeviceColumns(StringBuilder sb, string key, DeviceMO dmo){
            AddrMO amo = (AddrMO)ControllContext.InstanceCC.AllDevicesLocationHT[key];
            if(amo != null){
                sb.Append(amo.Town).Append(EXPORT_SEPARATOR).Append(amo.StreetName).Append(EXPORT_SEPARATOR).Append(amo.StreetNumber).Append(EXPORT_SEPARATOR);
                // Trim removes the space when either the first or last name is empty.
                sb.Append(amo.FlatNumber).Append(EXPORT_SEPARATOR).Append((amo.FirstName + " " + amo.LastName).Trim()).Append(EXPORT_SEPARATOR);
            }else{
                // Five empty fields keep the device id in the sixth column, as it is when an
                // address exists.
                sb.Append(EXPORT_SEPARATOR).Append(EXPORT_SEPARATOR).Append(EXPORT_SEPARATOR).Append(EXPORT_SEPARATOR).Append(EXPORT_SEPARATOR);
            }
            sb.Append(dmo.DeviceID).Append(EXPORT_SEPARATOR).Append(dmo.DeviceType).Append(EXPORT_SEPARATOR).Append(AppContext.InstanceAC.getStatusText(dmo.MeasureStatus));
        }

        /// <summary>
        /// Values look like "00012.345*m3"; HideUnitsInExport keeps only the part before '*'.
        /// </summary>
        private static string getExportValue(string value){
            if(value != null && AppContext.InstanceAC.HideUnitsInExport){
                // Keeps the text before the first '*'. "00012.345*m3" becomes "00012.345", and a
                // value with no '*' is kept whole.
                return value.Split('*')[0];
            }
            return value;
        }

        /// <summary>
        /// Keys of the device table ordered by street, house number, flat and device id.
        /// </summary>
        private static List<string> getSortedKeys(Hashtable allDevicesDMO_HT){
            List<string> keys = new List<string>();
            Dictionary<string, string> sortKeys = new Dictionary<string, string>();
            AddrMO amo;
            foreach(string key in allDevicesDMO_HT.Keys){
                keys.Add(key);
                amo = (AddrMO)ControllContext.InstanceCC.AllDevicesLocationHT[key];
                sortKeys.Add(key, amo == null ? "\u0001" + key : amo.StreetName + "\u0001" + amo.StreetNumber + "\u0001" + amo.FlatNumber + "\u0001" + key);
            }
            keys.Sort(delegate(string a, string b){
                // The key is the last part of each sort string, so no two sort strings are equal
                // and the order is fixed.
                return string.CompareOrdinal(sortKeys[a], sortKeys[b]);
            });
            return keys;
        }

        /// <summary>
        /// Export folder + user_fileType[_deviceType]_time + extension; a taken name gets a
        /// number.
        /// </summary>
        private static FileInfo getExportFI(string fileTypeName, string deviceType, DateTime time, string extension){
            StringBuilder sb = new StringBuilder();
            sb.Append(FileUtilsLib.prepareMeasureDataMeasuresExport_NEW().FullName).Append(Path.DirectorySeparatorChar);
            sb.Append(AppContext.InstanceAC.LOGIN_USERNAME).Append("_").Append(fileTypeName);
            if(deviceType != null){
                // The marker for a missing type is replaced by FILE_NAME_UNKNOWN_TYPE in the file
                // name.
                sb.Append("_").Append(AppContext.DEVICE_TYPE_UNKNOWN.Equals(deviceType) ? FILE_NAME_UNKNOWN_TYPE : deviceType);
            }
            sb.Append("_").Append(string.Format(AppContext.PARSE_DATE_TIME, time));
            string basePath = sb.ToString();
            FileInfo fi = new FileInfo(basePath + extension);
            // If "name.txt" exists, this tries "name_2.txt", then "name_3.txt", up to the first
            // free name. This only checks existence and does not reserve the name.
            for(int i = 2; fi.Exists; i++){
                fi = new FileInfo(basePath + "_" + i + extension);
            }
            return fi;
        }

        /// <summary>
        /// Writes the text as UTF-8; null when it could not be written.
        /// </summary>
        private static FileInfo storeExportText(FileInfo fi, string text){
            try{
                // Returns null both when the store reports false and when it throws. Callers test
                // for null only.
                if(FileUtilsLib.storeStringNewFile(fi, text)){
                    return fi;
                }
            }catch(Exception e){
                FileUtilsLib.logMeasureApp("FU.storeExportText " + fi.FullName + ": " + e.Message);
            }
            return null;
        }
    }
}

/*
 * Holds one device's list data, reading results, counters and six error dictionaries kept in
 * current/_past pairs. Each add method writes both dictionaries of a pair, while each rem method
 * touches only the current one, so the _past dictionaries keep a history until clearData. The XML
 * constructor and restore both go through parse and restoreFrom. getXmlDocument writes their
 * counterpart, but counters, errors, the overlay flag and the file name are not part of the file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using app2.contextContr;
using Redas.All.ClassLibrary.Comunication;

namespace app2.dataManipulation{

    /// <summary>
    /// One device of the measurement list with its reading values and error state. The status
    /// has two faces: the "unclean" status the reading gave, and a user-manipulation overlay
    /// (ErrUserManipValueOK) shown on top of it while ManipulationCheckOn is set. Setting any
    /// other status clears the overlay.
    /// The device writes itself as XML (getXmlDocument) into its reading file:
    /// &lt;device id addressRF newAddrRF measureType note readPlace deviceType status date&gt;
    /// &lt;value code="1.8.0"&gt;00012.345*m3&lt;/value&gt;...&lt;/device&gt;
    /// </summary>
    [Serializable]
    public class DeviceMO{
        public const string XML_DEVICE = "device";
        public const string XML_VALUE = "value";
        /// <summary>
        /// The format has no fractions or time zone, so a write and read round trip keeps only
        /// whole seconds, and TryParseExact accepts only exactly this pattern.
        /// </summary>
        const string DATE_FORMAT = "yyyy-MM-ddTHH:mm:ss";

        private string deviceID, deviceType, measureType, addressRF, newAddrRF, noteP, readPlace, fileName;
        /// <summary>
        /// A new device starts as NotMeasured, which lies above Exported and so counts as not read.
        /// </summary>
        private MeasureStatus measureStatus = MeasureStatus.NotMeasured;
        private bool userManipDisplayed;
        /// <summary>
        /// The overlay check starts on, so setting ErrUserManipValueOK takes effect on the getter
        /// at once.
        /// </summary>
        private bool manipulationCheckOn = true;
        private Dictionary<string, string> measureValues = new Dictionary<string, string>();
        private uint attemptsNumber, notCompletedNumber;
        private DateTime dateTimeO;
        private bool timeGreatDifference;
        private int timeGreatDifferenceVal;

        private Dictionary<string, string> errCodesD = new Dictionary<string, string>();
        private Dictionary<string, string> errCodesD_past = new Dictionary<string, string>();
        private Dictionary<string, string> errUserManipD = new Dictionary<string, string>();
        private Dictionary<string, string> errUserManipD_past = new Dictionary<string, string>();
        private Dictionary<RedasMeter.eCommand, string> failCmdD = new Dictionary<RedasMeter.eCommand, string>();
        private Dictionary<RedasMeter.eCommand, string> failCmdD_past = new Dictionary<RedasMeter.eCommand, string>();

        /// <summary>
        /// A device as the measurement list gives it; addressRF is the decimal RF address.
        /// </summary>
        public DeviceMO(string deviceID, string addressRF, string measureType, string noteP, string readPlace){
            this.deviceID = deviceID;
            this.addressRF = addressRF;
            this.measureType = measureType;
            this.noteP = noteP;
            this.readPlace = readPlace;
        }

        /// <summary>
        /// A device rebuilt from its stored reading file.
        /// </summary>
        public DeviceMO(string xmlContent){
            // Malformed content makes parse throw an XmlException, which this constructor does not
            // catch.
            XmlElement root = parse(xmlContent);
            // GetAttribute returns "" for a missing attribute, so fields absent from the file
            // become empty strings, unlike the list constructor, which can leave them null.
            deviceID = root.GetAttribute("id");
            addressRF = root.GetAttribute("addressRF");
            measureType = root.GetAttribute("measureType");
            noteP = root.GetAttribute("note");
            readPlace = root.GetAttribute("readPlace");
            deviceType = root.GetAttribute("deviceType");
            int status;
            // A missing or non-numeric status keeps NotMeasured. Any integer is cast unchecked, so
            // "42" yields a value with no named member. The field is set directly, bypassing the
            // setter, so no overlay is switched on.
            if(Int32.TryParse(root.GetAttribute("status"), out status)){
                measureStatus = (MeasureStatus)status;
            }
            restoreFrom(root);
        }

        #region list data
        public string DeviceID{
            get{ return deviceID; }
        }
        public string DeviceType{
            get{ return deviceType; }
            set{ deviceType = value; }
        }
        public string MeasureType{
            get{ return measureType; }
        }
        public string AddressRF{
            get{ return addressRF; }
        }
        public string NewAddrRF{
            get{ return newAddrRF; }
        }
        public string NoteP{
            get{ return noteP; }
        }
        public string ReadPlace{
            get{ return readPlace; }
        }
        public string FileName{
            get{ return fileName; }
            set{ fileName = value; }
        }

        public void setNewAddress(string addrRF){
            newAddrRF = addrRF;
        }

        public void setNewID(string newID){
            deviceID = newID;
        }
        #endregion

        #region status
        public MeasureStatus MeasureStatus{
            get{
                // Example: after setting Error_conn and then ErrUserManipValueOK, the getter
                // returns ErrUserManipValueOK while the field stays Error_conn. With
                // ManipulationCheckOn false it returns Error_conn again. Setting Ok clears the
                // flag.
                if(manipulationCheckOn && userManipDisplayed){
                    return MeasureStatus.ErrUserManipValueOK;
                }
                return measureStatus;
            }
            set{
                // The setter never stores ErrUserManipValueOK in the field; it only raises the
                // flag.
                if(value == MeasureStatus.ErrUserManipValueOK){
                    userManipDisplayed = true;
                }else{
                    measureStatus = value;
                    userManipDisplayed = false;
                }
            }
        }

        /// <summary>
        /// This is the status beneath the overlay, and it is the value getXmlDocument writes.
        /// </summary>
        public MeasureStatus getUnCleanMeasureStatus(){
            return measureStatus;
        }

        /// <summary>
        /// Hides the overlay without changing the underlying status.
        /// </summary>
        public void resetDisplyUserManipulation(){
            userManipDisplayed = false;
        }

        public bool ManipulationCheckOn{
            get{ return manipulationCheckOn; }
            set{ manipulationCheckOn = value; }
        }

        public uint AttemptsNumber{
            get{ return attemptsNumber; }
            set{ attemptsNumber = value; }
        }

        public void AttemptsNumberInc(){
            attemptsNumber++;
        }

        public uint NotCompletedNumber{
            get{ return notCompletedNumber; }
            set{ notCompletedNumber = value; }
        }

        public void notCompletedNumberInc(){
            notCompletedNumber++;
        }

        public DateTime DateTimeO{
            get{ return dateTimeO; }
            set{ dateTimeO = value; }
        }

        public bool TimeGreatDifference{
            get{ return timeGreatDifference; }
            set{ timeGreatDifference = value; }
        }

        public int TimeGreatDifferenceVal{
            get{ return timeGreatDifferenceVal; }
            set{ timeGreatDifferenceVal = value; }
        }
        #endregion

        /// <summary>
        /// The same dictionary object the address table holds; readings fill it in place.
        /// </summary>
        public Dictionary<string, string> MeasureValues{
            get{ return measureValues; }
            set{ measureValues = value; }
        }

        #region errors
        public Dictionary<string, string> ErrCodesD{
            get{ return errCodesD; }
        }

        public void addErrCodes(string code){
            // The code is recorded with an empty description.
            addErrCodes(code, "");
        }

        public void addErrCodes(string code, string description){
            // The indexer overwrites, so repeating a code replaces its description in both
            // dictionaries instead of adding a duplicate.
            errCodesD[code] = description;
            errCodesD_past[code] = description;
        }

        public Dictionary<string, string> ErrCodesD_past{
            get{ return errCodesD_past; }
        }

        /// <summary>
        /// Writes only the history and leaves the current errors as they are.
        /// </summary>
        public void addErrCodesD_past(string code, string description){
            errCodesD_past[code] = description;
        }

        public Dictionary<string, string> ErrUserManipD{
            get{ return errUserManipD; }
        }

        public void addErrUserManip(string valueText, string description){
            errUserManipD[valueText] = description;
            errUserManipD_past[valueText] = description;
        }

        public void remErrUserManip(string valueText){
            // Removing an absent key does nothing; the _past dictionary keeps the entry either
            // way.
            errUserManipD.Remove(valueText);
        }

        public Dictionary<string, string> ErrUserManipD_past{
            get{ return errUserManipD_past; }
        }

        public void addErrUserManipD_past(string valueText, string description){
            errUserManipD_past[valueText] = description;
        }

        public Dictionary<RedasMeter.eCommand, string> FailCmdD{
            get{ return failCmdD; }
        }

        public void addToFailCmdD(RedasMeter.eCommand cmd, string info){
            failCmdD[cmd] = info;
            failCmdD_past[cmd] = info;
        }

        public void remFromFailCmdD(RedasMeter.eCommand cmd){
            // As with remErrUserManip, only the current dictionary loses the command; its history
            // entry stays.
            failCmdD.Remove(cmd);
        }

        public Dictionary<RedasMeter.eCommand, string> FailCmdD_past{
            get{ return failCmdD_past; }
        }

        public void addFailCmdD_past(RedasMeter.eCommand cmd, string info){
            failCmdD_past[cmd] = info;
        }
        #endregion

        /// <summary>
        /// Forgets everything a reading or an earlier restore brought: values (emptied in place),
        /// status, counters, errors and their history, the new RF address and the file name.
        /// </summary>
        public void clearData(){
            // Clearing in place means any other holder of the same dictionary object sees it
            // emptied too. The ID, addresses from the list, device type and ManipulationCheckOn
            // are kept.
            measureValues.Clear();
            measureStatus = MeasureStatus.NotMeasured;
            userManipDisplayed = false;
            attemptsNumber = 0;
            notCompletedNumber = 0;
            // getXmlDocument writes this reset time as "0001-01-01T00:00:00".
            dateTimeO = DateTime.MinValue;
            timeGreatDifference = false;
            timeGreatDifferenceVal = 0;
            newAddrRF = null;
            fileName = null;
            errCodesD.Clear();
            errCodesD_past.Clear();
            errUserManipD.Clear();
            errUserManipD_past.Clear();
            failCmdD.Clear();
            failCmdD_past.Clear();
        }

        /// <summary>
        /// Reloads the values, reading time and new RF address from a stored reading file; the
        /// status and the rest come from the saved state.
        /// </summary>
        public void restore(string xmlContent){
            restoreFrom(parse(xmlContent));
        }

        private void restoreFrom(XmlElement root){
            string tempStr = root.GetAttribute("newAddrRF");
            // An empty attribute becomes null, which matches getXmlDocument omitting the attribute
            // when newAddrRF is empty.
            newAddrRF = string.IsNullOrEmpty(tempStr) ? null : tempStr;
            // The result is ignored. When the date is missing or in another format, TryParseExact
            // leaves dateTimeO at DateTime.MinValue.
            DateTime.TryParseExact(root.GetAttribute("date"), DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTimeO);
            // Old values are cleared in place before refilling. If two elements share a code, the
            // later one wins.
            measureValues.Clear();
            foreach(XmlNode node in root.ChildNodes){
                if(node.NodeType == XmlNodeType.Element && node.Name.Equals(XML_VALUE)){
                    // A value element without a code attribute is stored under the key "".
                    measureValues[((XmlElement)node).GetAttribute("code")] = node.InnerText;
                }
            }
        }

        private static XmlElement parse(string xmlContent){
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while parsing.
            doc.XmlResolver = null;
            // Trim is needed because whitespace before an XML declaration makes LoadXml reject the
            // content.
            doc.LoadXml(xmlContent.Trim());
            return doc.DocumentElement;
        }

        /// <summary>
        /// The reading file's content.
        /// </summary>
        public XmlDocument getXmlDocument(){
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = doc.CreateElement(XML_DEVICE);
            doc.AppendChild(root);
            root.SetAttribute("id", deviceID);
            root.SetAttribute("addressRF", addressRF);
            // The attribute is omitted when empty, so restoreFrom reads it back as null.
            if(!string.IsNullOrEmpty(newAddrRF)){
                root.SetAttribute("newAddrRF", newAddrRF);
            }
            root.SetAttribute("measureType", measureType);
            root.SetAttribute("note", noteP);
            root.SetAttribute("readPlace", readPlace);
            root.SetAttribute("deviceType", deviceType);
            // The underlying status is written as a number, not the overlay: Error_conn shown as
            // ErrUserManipValueOK is written as "11".
            root.SetAttribute("status", ((int)measureStatus).ToString());
            root.SetAttribute("date", dateTimeO.ToString(DATE_FORMAT, CultureInfo.InvariantCulture));
            appendValues(doc, root, measureValues);
            return doc;
        }

        /// <summary>
        /// Adds one &lt;value code="..."&gt; element per entry.
        /// </summary>
        public static void appendValues(XmlDocument doc, XmlElement root, Dictionary<string, string> values){
            // Elements follow the dictionary's enumeration order, which Dictionary does not
            // define.
            foreach(KeyValuePair<string, string> kv in values){
                XmlElement valueEl = doc.CreateElement(XML_VALUE);
                valueEl.SetAttribute("code", kv.Key);
                // Setting InnerText escapes markup characters, so a value containing "<" is stored
                // as "&lt;" and read back unchanged.
                valueEl.InnerText = kv.Value;
                root.AppendChild(valueEl);
            }
        }
    }
}

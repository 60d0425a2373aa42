using System;
using System.Collections;
using System.Xml;
using app2.contextContr;
using AppContext = app2.contextContr.AppContext;
using EmailUtilsMy;

namespace app2.dataManipulation{

    /// <summary>
    /// Reads the measurement list:
    /// &lt;measureList&gt;
    ///   &lt;email smtpHost="..." smtpPort="25" from="..." to="..." active="1"/&gt;   (optional)
    ///   &lt;address town="..." street="..." houseNumber="..." flat="..." floor="..." firstName="..." lastName="..."&gt;
    ///     &lt;device id="..." addressRF="decimal" measureType="..." note="..." readPlace="..."/&gt;
    ///   &lt;/address&gt;
    /// &lt;/measureList&gt;
    /// A missing attribute reads as "". A device ID met a second time is skipped.
    /// </summary>
    static class ParseMeasureList{
        public const string ROOT_ELEMENT = "measureList";

        static Hashtable devicesDMO_HT = new Hashtable();

        /// <summary>
        /// Returns the households (values are AddrMO, keys their order in the list); the devices
        /// are then in getDevicesDMO_HT. E-mail settings, when present, become
        /// AppContext.DestinationEmailInfo.
        /// </summary>
        public static Hashtable parseFileFromDoc(XmlDocument xd){
            Hashtable measureListHT = new Hashtable();
            devicesDMO_HT = new Hashtable();
            XmlElement root = xd.DocumentElement;
            int addrCount = 0;

            foreach(XmlNode node in root.ChildNodes){
                if(node.NodeType != XmlNodeType.Element){
                    continue;
                }
                XmlElement el = (XmlElement)node;
                if(el.Name.Equals("email")){
                    setEmail(el);
                }else if(el.Name.Equals("address")){
                    AddrMO amo = new AddrMO(el.GetAttribute("town"), el.GetAttribute("street"), el.GetAttribute("houseNumber"),
                        el.GetAttribute("flat"), el.GetAttribute("floor"), el.GetAttribute("firstName"), el.GetAttribute("lastName"));
                    foreach(XmlNode devNode in el.ChildNodes){
                        if(devNode.NodeType == XmlNodeType.Element && devNode.Name.Equals("device")){
                            XmlElement devEl = (XmlElement)devNode;
                            DeviceMO dmo = new DeviceMO(devEl.GetAttribute("id"), devEl.GetAttribute("addressRF"), devEl.GetAttribute("measureType"),
                                devEl.GetAttribute("note"), devEl.GetAttribute("readPlace"));
                            if(!devicesDMO_HT.ContainsKey(dmo.DeviceID)){
                                devicesDMO_HT.Add(dmo.DeviceID, dmo);
                                amo.addDevice(dmo);
                            }
                        }
                    }
                    measureListHT.Add(addrCount++, amo);
                }
            }
            return measureListHT;
        }

        /// <summary>
        /// The old entry point: the list as text.
        /// </summary>
        public static Hashtable parseFile(string content){
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.LoadXml(content);
            return parseFileFromDoc(xd);
        }

        public static Hashtable getDevicesDMO_HT(){
            return devicesDMO_HT;
        }

        private static void setEmail(XmlElement el){
            int port;
            Int32.TryParse(el.GetAttribute("smtpPort"), out port);
            string active = el.GetAttribute("active");
            AppContext.InstanceAC.DestinationEmailInfo = new DestinationEmailInfo(el.GetAttribute("smtpHost"), port,
                el.GetAttribute("from"), el.GetAttribute("to"), !active.Equals("0") && !active.Equals("false", StringComparison.OrdinalIgnoreCase));
        }
    }
}

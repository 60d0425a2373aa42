/*
 * Loads both XML documents once in the constructor and keeps them in memory. Reads never go back
 * to disk. Writes change only the user document and then rewrite its whole file. The
 * working-folder document is never changed or saved.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using storageUtils;

namespace app2.dataManipulation{

    /// <summary>
    /// Key/value settings kept in measureAppCfg.xml, one element per key:
    /// &lt;properties&gt;&lt;shortCmdOn&gt;0&lt;/shortCmdOn&gt;&lt;/properties&gt;. A key is read from the user
    /// copy (propFI) first and from the working-folder copy (origPropFI) after it; setProperty
    /// writes the user copy at once. Missing or unreadable files count as empty, so the code's
    /// defaults apply.
    /// </summary>
    class AppProperties{
        const string ROOT_ELEMENT = "properties";

        private FileInfo origPropFI, propFI;
        private XmlDocument origDoc, userDoc;

        public AppProperties(FileInfo origPropFI, FileInfo propFI){
            this.origPropFI = origPropFI;
            this.propFI = propFI;
            origDoc = loadDoc(origPropFI);
            userDoc = loadDoc(propFI);
            // With no readable user file, an empty document with a declaration and a root is
            // built, so setProperty always has a DocumentElement to append to.
            if(userDoc == null){
                userDoc = new XmlDocument();
                userDoc.AppendChild(userDoc.CreateXmlDeclaration("1.0", "utf-8", null));
                userDoc.AppendChild(userDoc.CreateElement(ROOT_ELEMENT));
            }
        }

        /// <summary>
        /// Returns null for a key that neither copy holds.
        /// </summary>
        public string getProperty(string key){
            // The user value wins even when it is empty: an element <k></k> in the user copy
            // returns "" and the working-folder copy is not consulted.
            XmlElement el = findElement(userDoc, key);
            if(el == null){
                el = findElement(origDoc, key);
            }
            return el == null ? null : el.InnerText;
        }

        public void setProperty(string key, string value){
            XmlElement el = findElement(userDoc, key);
            if(el == null){
                el = userDoc.CreateElement(key);
                userDoc.DocumentElement.AppendChild(el);
            }
            // Null is stored as "", so a later getProperty returns "" rather than null and no
            // longer falls back to the working-folder copy.
            el.InnerText = value == null ? "" : value;
            // Every call rewrites the file. If writing fails the error is only logged, and the
            // in-memory value stays, so getProperty still returns the new value.
            store();
        }

        private void store(){
            try{
                if(!propFI.Directory.Exists){
                    propFI.Directory.Create();
                }
                XmlWriterSettings settings = new XmlWriterSettings();
                // UTF8Encoding(false) writes the file without a byte-order mark.
                settings.Encoding = new UTF8Encoding(false);
                settings.Indent = true;
                using(XmlWriter xw = XmlWriter.Create(propFI.FullName, settings)){
                    userDoc.Save(xw);
                }
            }catch(Exception e){
                FileUtilsLib.logMeasureApp("AppProperties.store: "+e.Message);
            }
        }

        private static XmlElement findElement(XmlDocument doc, string key){
            if(doc == null || doc.DocumentElement == null){
                return null;
            }
            foreach(XmlNode node in doc.DocumentElement.ChildNodes){
                // Names are compared exactly and case-sensitively; if a key appears twice, the
                // first element wins for both reads and writes.
                if(node.NodeType == XmlNodeType.Element && node.Name.Equals(key)){
                    return (XmlElement)node;
                }
            }
            return null;
        }

        private static XmlDocument loadDoc(FileInfo fi){
            try{
                if(fi != null && fi.Exists){
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external DTDs and entities are not fetched while loading.
                    doc.XmlResolver = null;
                    doc.Load(fi.FullName);
                    // A document without a root element is treated like a missing file.
                    if(doc.DocumentElement != null){
                        return doc;
                    }
                }
            }catch(Exception e){
                FileUtilsLib.logMeasureApp("AppProperties.loadDoc "+fi.FullName+": "+e.Message);
            }
            return null;
        }
    }
}

// Stand-in for XMLExchangePlus, the NAACCR dictionary and XML library of NorthCon21's maker, which no
// registry serves. It holds only what NorthCon21 calls: NAACCR items, the loading of NAACCR XML
// dictionaries (a base one with an optional user-defined one laid over it), and the writing of a
// NAACCR XML data file, patient by patient and tumor by tumor.
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace XMLExchangePlus
{
    /// <summary>
    /// One item of a NAACCR dictionary, with the value it holds for the record at hand.
    /// </summary>
    public class NAACCRItem
    {
        public int ItemNumber { get; set; }
        public string NaaccrId { get; set; } = "";
        public string ParentXmlElement { get; set; } = "";
        public int ColumnStart { get; set; }
        public int Length { get; set; }
        public string DataValue { get; set; } = "";
        public bool Selected { get; set; }
    }

    /// <summary>
    /// The items of a NAACCR XML dictionary, keyed by naaccrId.
    /// </summary>
    public class NAACCRDictionary
    {
        internal const string NAACCR_NAMESPACE = "http://naaccr.org/naaccrxml";

        public Dictionary<string, NAACCRItem> _dictionaryItems = new Dictionary<string, NAACCRItem>();

        /// <summary>
        /// Loads a base dictionary and, when a path is given, lays a user-defined dictionary over it:
        /// its items replace the base items of the same naaccrId, and its new items must be numbered 9000-99999.
        /// </summary>
        /// <param name="sBaseDictionary">full path to the base dictionary</param>
        /// <param name="sUserDefinedDictionary">full path to the user-defined dictionary, or empty</param>
        /// <param name="bSelected">the Selected value of the loaded items</param>
        public void LoadDictionary(string sBaseDictionary, string sUserDefinedDictionary, bool bSelected)
        {
            try
            {
                _dictionaryItems = new Dictionary<string, NAACCRItem>();
                ReadItems(sBaseDictionary, bSelected, false);
                if (sUserDefinedDictionary != "")
                {
                    ReadItems(sUserDefinedDictionary, bSelected, true);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception thrown in NAACCRDictionary.LoadDictionary: " + ex.Message);
            }
        }

        private void ReadItems(string sDictionaryFile, bool bSelected, bool bUserDefined)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(sDictionaryFile);
            foreach (XmlElement xmlItemDef in xmlDocument.GetElementsByTagName("ItemDef", NAACCR_NAMESPACE))
            {
                NAACCRItem item = new NAACCRItem();
                item.NaaccrId = xmlItemDef.GetAttribute("naaccrId");
                item.ItemNumber = Convert.ToInt32(xmlItemDef.GetAttribute("naaccrNum"));
                item.Length = Convert.ToInt32(xmlItemDef.GetAttribute("length"));
                item.ParentXmlElement = xmlItemDef.GetAttribute("parentXmlElement");
                item.Selected = bSelected;
                if (xmlItemDef.HasAttribute("startColumn"))
                {
                    item.ColumnStart = Convert.ToInt32(xmlItemDef.GetAttribute("startColumn"));
                }

                if (bUserDefined && !_dictionaryItems.ContainsKey(item.NaaccrId) &&
                    (item.ItemNumber < 9000 || item.ItemNumber > 99999))
                {
                    throw new Exception("Local Naaccr Number must be in this range: 9000-99999");
                }
                _dictionaryItems[item.NaaccrId] = item;
            }
        }
    }

    /// <summary>
    /// Writes records held in NAACCR items into a NAACCR XML data file.
    /// </summary>
    public class FlatToXmlConverter
    {
        private const string NAACCR_NAMESPACE = NAACCRDictionary.NAACCR_NAMESPACE;

        private NAACCRDictionary m_dictionary;
        private XmlWriter m_xmlWriter;
        private bool m_bPatientOpen;

        public bool WriteEmptyElement { get; set; } = true;
        public string RegistryId { get; set; } = "";
        public string RegistryType { get; set; } = "";
        public string RecordType { get; set; }
        public string NAACCRVersion { get; set; }

        /// <summary>
        /// A writer of the selected items of the dictionary.
        /// </summary>
        public FlatToXmlConverter(NAACCRDictionary dictionary, string sRecordType, string sVersion)
        {
            m_dictionary = dictionary;
            RecordType = sRecordType;
            NAACCRVersion = sVersion;
        }

        /// <summary>
        /// Creates the file with its NaaccrData root and the registry items.
        /// </summary>
        public void StartDocument(string sFileName)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = new UTF8Encoding(false);
            m_xmlWriter = XmlWriter.Create(sFileName, settings);
            m_xmlWriter.WriteStartDocument();
            m_xmlWriter.WriteStartElement("NaaccrData", NAACCR_NAMESPACE);
            m_xmlWriter.WriteAttributeString("baseDictionaryUri", "http://naaccr.org/naaccrxml/naaccr-dictionary-" + NAACCRVersion + ".xml");
            m_xmlWriter.WriteAttributeString("recordType", RecordType);
            m_xmlWriter.WriteAttributeString("specificationVersion", "1.4");
            WriteItem("registryType", RegistryType);
            WriteItem("registryId", RegistryId);
            m_bPatientOpen = false;
        }

        /// <summary>
        /// Ends the open patient and opens a new one with the record's patient items.
        /// </summary>
        public void WritePatient(Dictionary<int, NAACCRItem> naaccrRecord)
        {
            if (m_bPatientOpen)
            {
                m_xmlWriter.WriteEndElement();
            }
            m_xmlWriter.WriteStartElement("Patient", NAACCR_NAMESPACE);
            WriteItems(naaccrRecord, "Patient");
            m_bPatientOpen = true;
        }

        /// <summary>
        /// Writes the record's tumor items as a tumor of the open patient.
        /// </summary>
        public void WriteTumor(Dictionary<int, NAACCRItem> naaccrRecord)
        {
            m_xmlWriter.WriteStartElement("Tumor", NAACCR_NAMESPACE);
            WriteItems(naaccrRecord, "Tumor");
            m_xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Ends what is open and closes the file; does nothing when no document was started.
        /// </summary>
        public void CloseDocument()
        {
            if (m_xmlWriter == null)
            {
                return;
            }
            if (m_bPatientOpen)
            {
                m_xmlWriter.WriteEndElement();
                m_bPatientOpen = false;
            }
            m_xmlWriter.WriteEndElement();
            m_xmlWriter.WriteEndDocument();
            m_xmlWriter.Close();
            m_xmlWriter = null;
        }

        private void WriteItems(Dictionary<int, NAACCRItem> naaccrRecord, string sParentXmlElement)
        {
            foreach (NAACCRItem item in m_dictionary._dictionaryItems.Values)
            {
                NAACCRItem recordItem;
                if (item.Selected && item.ParentXmlElement == sParentXmlElement &&
                    naaccrRecord.TryGetValue(item.ItemNumber, out recordItem))
                {
                    WriteItem(item.NaaccrId, recordItem.DataValue);
                }
            }
        }

        private void WriteItem(string sNaaccrId, string sValue)
        {
            string sTrimmed = sValue.Trim();
            if (sTrimmed == "" && !WriteEmptyElement)
            {
                return;
            }
            m_xmlWriter.WriteStartElement("Item", NAACCR_NAMESPACE);
            m_xmlWriter.WriteAttributeString("naaccrId", sNaaccrId);
            m_xmlWriter.WriteString(sTrimmed);
            m_xmlWriter.WriteEndElement();
        }
    }
}

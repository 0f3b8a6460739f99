using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using XMLExchangePlus;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace nconv21.Tests
{
    /// <summary>
    /// Version 18 records and files built in the tests, and the version 21 XML read back.
    /// </summary>
    internal static class TestData
    {
        public static readonly XNamespace N = "http://naaccr.org/naaccrxml";

        /// <summary>
        /// Both base dictionaries must sit beside the test assembly.
        /// </summary>
        public static readonly string Dictionary18 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "naaccr-dictionary-180.xml");
        public static readonly string Dictionary21 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "naaccr-dictionary-210.xml");

        // version 18 start columns of the items the tests fill, from the NAACCR standard
        private static readonly Dictionary<int, int> m_dictColumns = new Dictionary<int, int>
        {
            { 20, 42 }, { 380, 542 }, { 390, 544 }, { 400, 554 }, { 522, 564 }, { 523, 568 }, { 772, 918 },
            { 774, 921 }, { 776, 924 }, { 995, 1722 }, { 1001, 1082 }, { 1004, 1135 }, { 1014, 1203 },
            { 1060, 1046 }, { 1430, 2250 }, { 1506, 2285 }, { 2390, 4215 }, { 3800, 1726 }, { 3836, 1816 },
            { 3843, 1286 }, { 3844, 1287 }, { 3845, 1288 }, { 3921, 1920 }, { 3926, 1731 }, { 3927, 1732 },
            { 3937, 1867 }, { 9500, 2400 }, { 9501, 24190 }
        };

        /// <summary>
        /// A version 18 record of the given type, with items given as "number=value", space separated,
        /// over patient 00000001 diagnosed 2019-03-15.
        /// </summary>
        public static string Record(string sItems, char chType = 'A', string sVersion = "180")
        {
            int iLength = chType == 'C' ? 6154 : chType == 'I' ? 4048 : 24194;
            char[] achRecord = new string(' ', iLength).ToCharArray();
            Put(achRecord, 1, chType + "1");
            Put(achRecord, 17, sVersion);
            Put(achRecord, 30, "0000001234");
            // The defaults are put first, so a later item overwrites them. For example,
            // "390=20210101" replaces the 2019 date. Every item number must be a key of
            // m_dictColumns.
            foreach (string[] asItem in Items("20=00000001 390=20190315 " + sItems))
            {
                // Values are written as given, neither padded nor cut to the item's length.
                Put(achRecord, m_dictColumns[int.Parse(asItem[0])], asItem[1]);
            }
            return new string(achRecord);
        }

        /// <summary>
        /// Writes the records, CRLF ended, to a file of a new folder and returns its path.
        /// </summary>
        public static string WriteFile(string sFileName, params string[] asRecords)
        {
            // Each call gets a new folder, so files that share a name never clash and split files
            // appear beside their input alone.
            string sFolder = Path.Combine(Path.GetTempPath(), "nconv21-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sFolder);
            string sPath = Path.Combine(sFolder, sFileName);
            // Every record, the last one included, ends in CRLF.
            File.WriteAllText(sPath, string.Concat(asRecords.Select(sRecord => sRecord + "\r\n")));
            return sPath;
        }

        /// <summary>
        /// Asserts the values ("number=value", space separated, compared trimmed) of a version 21 buffer.
        /// </summary>
        public static void AssertItems(string sExpected, Dictionary<int, NAACCRItem> naaccrBuffer21)
        {
            foreach (string[] asItem in Items(sExpected))
            {
                // An item number missing from the buffer throws KeyNotFoundException.
                string sValue = naaccrBuffer21[int.Parse(asItem[0])].DataValue;
                // The trimmed compare makes "2390=" expect a blank value. The failure message
                // shows the value untrimmed.
                Assert.True(asItem[1] == sValue.Trim(), sExpected + ": item " + asItem[0] + " is '" + sValue + "'");
            }
        }

        /// <summary>
        /// The Patient elements of a version 21 XML file.
        /// </summary>
        public static List<XElement> Patients(string sXmlFile)
        {
            return XDocument.Load(sXmlFile).Root.Elements(N + "Patient").ToList();
        }

        /// <summary>
        /// The value of an item of a NaaccrData, Patient or Tumor element, or null.
        /// </summary>
        public static string Item(XElement xmlElement, string sNaaccrId)
        {
            // Only direct Item children are searched. Gives null when none has that naaccrId.
            return xmlElement.Elements(N + "Item").Where(x => (string)x.Attribute("naaccrId") == sNaaccrId)
                             .Select(x => x.Value).FirstOrDefault();
        }

        private static IEnumerable<string[]> Items(string sItems)
        {
            // Values cannot contain spaces. "n=" gives an empty value, which Put leaves blank.
            return sItems.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Split('='));
        }

        private static void Put(char[] achRecord, int iColumn, string sValue)
        {
            // Columns are 1-based.
            sValue.CopyTo(0, achRecord, iColumn - 1, sValue.Length);
        }
    }
}

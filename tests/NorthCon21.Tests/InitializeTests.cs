/*
 * Tests Initialize, which loads the version 18 and version 21 base dictionaries and, optionally, a
 * user-defined dictionary over each. A missing file is expected to give false together with a
 * message box. An out-of-range user item or an unreadable dictionary is expected to throw.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Xunit;
using static nconv21.Tests.TestData;

namespace nconv21.Tests
{
    public class InitializeTests
    {
        private readonly NorthCon21 m_ncon = new NorthCon21();

        /// <summary>
        /// Each dictionary goes into its own temp folder. The version 18 items need startColumn so
        /// they can be cut from the fixed-width record; the version 21 items go to XML, which has
        /// no columns.
        /// </summary>
        private static string UserDictionary(string sVersion, string sItemDefs)
        {
            return WriteFile("user-" + sVersion + ".xml",
                             "<NaaccrDictionary dictionaryUri=\"http://example.org/user-" + sVersion + ".xml\" naaccrVersion=\"" + sVersion +
                             "\" specificationVersion=\"1.4\" xmlns=\"http://naaccr.org/naaccrxml\"><ItemDefs>" + sItemDefs + "</ItemDefs></NaaccrDictionary>");
        }

        [Fact]
        public void Initialize_LaysUserDefinedItemsOverTheBaseDictionaries()
        {
            // TestData places 9500 at column 2400 and 9501 at column 24190, matching the
            // startColumns below; 24190 plus length 5 ends at 24194, the last column of a type A
            // record.
            string sDataFile = WriteFile("in.txt", Record("9500=LOCAL 9501=FINAL"));
            string sXmlFile = sDataFile + ".xml";

            Assert.True(m_ncon.Initialize(Dictionary18, Dictionary21,
                UserDictionary("180", "<ItemDef naaccrId=\"localCode\" naaccrNum=\"9500\" startColumn=\"2400\" length=\"5\" parentXmlElement=\"Tumor\"/>" +
                                      "<ItemDef naaccrId=\"localEnd\" naaccrNum=\"9501\" startColumn=\"24190\" length=\"5\" parentXmlElement=\"Tumor\"/>"),
                UserDictionary("210", "<ItemDef naaccrId=\"localCode\" naaccrNum=\"9500\" length=\"5\" parentXmlElement=\"Tumor\"/>" +
                                      "<ItemDef naaccrId=\"localEnd\" naaccrNum=\"9501\" length=\"5\" parentXmlElement=\"Tumor\"/>")));
            int iRecordsConverted = 0;
            m_ncon.ConvertTo21(sDataFile, n => { }, ref iRecordsConverted, sXmlFile);

            XElement xmlTumor = Assert.Single(Patients(sXmlFile)).Element(N + "Tumor");
            Assert.Equal("LOCAL", Item(xmlTumor, "localCode"));
            Assert.Equal("FINAL", Item(xmlTumor, "localEnd")); // ends in the record's last column
        }

        [Fact]
        public void Initialize_AnswersFalseWhenADictionaryIsMissing()
        {
            // No test creates this path, so it stands for a dictionary that does not exist.
            string sMissing = Path.Combine(Path.GetTempPath(), "nconv21-missing.xml");
            using (MessageBoxAnswers answers = new MessageBoxAnswers())
            {
                // The arguments are, in order, base 18, base 21, user 18 and user 21; an empty
                // user path means there is no user dictionary.
                Assert.False(m_ncon.Initialize(sMissing, Dictionary21));
                Assert.False(m_ncon.Initialize(Dictionary18, sMissing));
                Assert.False(m_ncon.Initialize(Dictionary18, Dictionary21, sMissing));
                Assert.False(m_ncon.Initialize(Dictionary18, Dictionary21, "", sMissing));

                // Each failed call shows one message box, so there are four texts, in call order.
                Assert.Equal(4, answers.Texts.Count);
                Assert.StartsWith("The Base Data Dictionary for version 18 does not exist.", answers.Texts[0]);
                Assert.StartsWith("The Base Data Dictionary for version 21 does not exist.", answers.Texts[1]);
                Assert.StartsWith("The User Defined Dictionary does not exist for Version 18.", answers.Texts[2]);
                Assert.StartsWith("The User Defined Dictionary does not exist for Version 21.", answers.Texts[3]);
            }
        }

        [Fact]
        public void Initialize_FailsOnUserItemsOutsideTheLocalRangeAndOnBrokenDictionaries()
        {
            // localCode is not in the base dictionary, so its number 500 must fall within
            // 9000-99999; the load is expected to throw a plain Exception with this text.
            string sOutOfRange = UserDictionary("210", "<ItemDef naaccrId=\"localCode\" naaccrNum=\"500\" length=\"5\" parentXmlElement=\"Tumor\"/>");
            Exception ex = Assert.Throws<Exception>(() => m_ncon.Initialize(Dictionary18, Dictionary21, "", sOutOfRange));
            Assert.StartsWith("Local NAACCR number must be in this range: 9000-99999.", ex.Message);

            // An unclosed tag makes the XML load fail; Initialize is expected to end its message
            // with its own name.
            string sBroken = WriteFile("broken.xml", "<NaaccrDictionary");
            ex = Assert.Throws<Exception>(() => m_ncon.Initialize(Dictionary18, Dictionary21, sBroken));
            Assert.EndsWith(" in NorthCon21.Initialize", ex.Message);
        }
    }
}

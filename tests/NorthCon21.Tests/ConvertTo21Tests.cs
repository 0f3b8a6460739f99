/*
 * Tests the whole-file conversion. Each test builds a version 18 file with TestData.Record and
 * WriteFile, prepares a NorthCon21 with Initialize and then VerifyData or SetParameters, and calls
 * ConvertTo21. ConvertTo21 returns 0 on a good run, counts the converted records through its ref
 * argument and passes something with StopConversion to a per-record callback. The tests read the
 * version 21 XML back with XDocument and check the root attributes, the grouping into Patient and
 * Tumor elements, and the item values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using static nconv21.Tests.TestData;

namespace nconv21.Tests
{
    public class ConvertTo21Tests
    {
        [Fact]
        public void ConvertTo21_WritesTheRecordsValuesIntoVersion21Xml()
        {
            // Record always writes patient 00000001 and diagnosis date 20190315 first, so the
            // second record's 390=20170601 overwrites that date with one before 2018.
            string sDataFile = WriteFile("in.txt",
                                         Record("400=C509 522=8500 523=3 2390=SMITH 1506=99 1430=0"),
                                         Record("390=20170601 400=C619"));
            string sXmlFile = Path.Combine(Path.GetDirectoryName(sDataFile), "out.xml");
            NorthCon21 ncon = new NorthCon21();
            Assert.True(ncon.Initialize(Dictionary18, Dictionary21));
            // VerifyData shows a message box even on a good file; MessageBoxAnswers answers it
            // with OK so the test does not block.
            using (new MessageBoxAnswers())
            {
                Assert.True(ncon.VerifyData(sDataFile, n => { }));
            }

            int iRecordsConverted = 0;
            Assert.Equal(0, ncon.ConvertTo21(sDataFile, n => { }, ref iRecordsConverted, sXmlFile));

            Assert.Equal(2, iRecordsConverted);
            XElement xmlRoot = XDocument.Load(sXmlFile).Root;
            // StartDocument builds this URI from version "210". Record puts "A1" at column 1 and
            // "0000001234" at column 30, which give recordType A, registryType 1 and registryId
            // 0000001234.
            Assert.Equal("http://naaccr.org/naaccrxml/naaccr-dictionary-210.xml", (string)xmlRoot.Attribute("baseDictionaryUri"));
            Assert.Equal("A", (string)xmlRoot.Attribute("recordType"));
            Assert.Equal("1", Item(xmlRoot, "registryType"));
            Assert.Equal("0000001234", Item(xmlRoot, "registryId"));
            List<XElement> liPatients = Patients(sXmlFile);
            // Without the grouping argument that the next test passes, each record gets its own
            // Patient, even though both share 00000001.
            Assert.Equal(new[] { "00000001", "00000001" }, liPatients.Select(p => Item(p, "patientIdNumber")));
            Assert.Equal("SMITH", Item(liPatients[0], "nameBirthSurname"));
            // Item 2390 moves to nameBirthSurname and is left empty, and the empty value is
            // expected to be left out rather than written as an empty element.
            Assert.Null(Item(liPatients[0], "nameMaiden"));
            XElement xmlTumor = liPatients[0].Element(N + "Tumor");
            Assert.Equal("20190315", Item(xmlTumor, "dateOfDiagnosis"));
            Assert.Equal("C509", Item(xmlTumor, "primarySite"));
            Assert.Equal("8500", Item(xmlTumor, "histologicTypeIcdO3"));
            // 1506=99 with 1430=0 becomes 98, as in the per-record radiation rule.
            Assert.Equal("98", Item(xmlTumor, "phase1RadiationTreatmentModality"));
            Assert.Null(Item(xmlTumor, "eodPrimaryTumor"));
            Assert.Equal("C619", Item(liPatients[1].Element(N + "Tumor"), "primarySite"));
        }

        [Fact]
        public void ConvertTo21_GroupsAPatientsConsecutiveRecordsBesideTheInput()
        {
            // The first two records share the default patient 00000001; the fifth is patient
            // 00000002.
            string sDataFile = WriteFile("in.txt",
                                         Record("3800=00190 772=050"),
                                         Record("380=02 400=C619"),
                                         Record("20=00000000"),
                                         Record("20=00000000"),
                                         Record("20=00000002"));
            NorthCon21 ncon = new NorthCon21();
            ncon.Initialize(Dictionary18, Dictionary21);
            // SetParameters stands in for VerifyData here; it reads the file's record type and
            // fills the registry type through the ref argument.
            string sRegistryType = "";
            ncon.SetParameters(sDataFile, ref sRegistryType);

            int iRecordsConverted = 0;
            // An empty output path and true give a file named after the input, in.txt becoming
            // in_V21.xml beside it, with consecutive records grouped by patient.
            ncon.ConvertTo21(sDataFile, n => { }, ref iRecordsConverted, "", true);

            Assert.Equal(5, iRecordsConverted);
            List<XElement> liPatients = Patients(Path.Combine(Path.GetDirectoryName(sDataFile), "in_V21.xml"));
            // The first two records make one patient with two tumors, and each of the other three
            // records makes its own patient.
            Assert.Equal(new[] { 2, 1, 1, 1 }, liPatients.Select(p => p.Elements(N + "Tumor").Count()));
            Assert.Equal("02", Item(liPatients[0].Elements(N + "Tumor").Last(), "sequenceNumberCentral"));
            // Only the first record raises a review: schema 00190 with 772=050 is rule 2.3, logged
            // with its patient ID.
            NorthCon21.ManualReviewItems manRevItem = Assert.Single(ncon.GetManualReview());
            Assert.Equal("2.3", manRevItem.sSectionNumber);
            Assert.Equal("00000001", manRevItem.sPatientID);
        }

        [Fact]
        public void ConvertTo21_WritesNothingForAnEmptyFile()
        {
            string sDataFile = WriteFile("in.txt");
            NorthCon21 ncon = new NorthCon21();
            ncon.Initialize(Dictionary18, Dictionary21);

            int iRecordsConverted = 0;
            Assert.Equal(0, ncon.ConvertTo21(sDataFile, n => { }, ref iRecordsConverted));

            Assert.Equal(0, iRecordsConverted);
            // An empty input leaves the folder holding only the input file: no XML is created.
            Assert.Equal(new[] { sDataFile }, Directory.GetFiles(Path.GetDirectoryName(sDataFile)));
        }

        [Fact]
        public void StopConversion_FromTheCallbackEndsTheRunBeforeTheNextRecord()
        {
            string sDataFile = WriteFile("in.txt", Record(""), Record("20=00000002"), Record("20=00000003"));
            NorthCon21 ncon = new NorthCon21();
            ncon.Initialize(Dictionary18, Dictionary21);
            string sXmlFile = sDataFile + ".xml";

            int iRecordsConverted = 0;
            // Stopping on the first callback still writes and counts the record in hand, but
            // nothing after it.
            ncon.ConvertTo21(sDataFile, n => n.StopConversion(), ref iRecordsConverted, sXmlFile);

            Assert.Equal(1, iRecordsConverted);
            // The document is still closed properly, so it loads and holds exactly one patient.
            Assert.Equal("00000001", Item(Assert.Single(Patients(sXmlFile)), "patientIdNumber"));
        }
    }
}

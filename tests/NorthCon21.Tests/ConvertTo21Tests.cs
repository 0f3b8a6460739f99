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
            string sDataFile = WriteFile("in.txt",
                                         Record("400=C509 522=8500 523=3 2390=SMITH 1506=99 1430=0"),
                                         Record("20=00000002 390=20170601 400=C619"));
            string sXmlFile = Path.Combine(Path.GetDirectoryName(sDataFile), "out.xml");
            NorthCon21 ncon = new NorthCon21();
            Assert.True(ncon.Initialize(Dictionary18, Dictionary21));
            using (new MessageBoxAnswers())
            {
                Assert.True(ncon.VerifyData(sDataFile, n => { }));
            }

            int iRecordsConverted = 0;
            Assert.Equal(0, ncon.ConvertTo21(sDataFile, n => { }, ref iRecordsConverted, sXmlFile));

            Assert.Equal(2, iRecordsConverted);
            XElement xmlRoot = XDocument.Load(sXmlFile).Root;
            Assert.Equal("http://naaccr.org/naaccrxml/naaccr-dictionary-210.xml", (string)xmlRoot.Attribute("baseDictionaryUri"));
            Assert.Equal("A", (string)xmlRoot.Attribute("recordType"));
            Assert.Equal("1", Item(xmlRoot, "registryType"));
            Assert.Equal("0000001234", Item(xmlRoot, "registryId"));
            List<XElement> liPatients = Patients(sXmlFile);
            Assert.Equal(new[] { "00000001", "00000002" }, liPatients.Select(p => Item(p, "patientIdNumber")));
            Assert.Equal("SMITH", Item(liPatients[0], "nameBirthSurname"));
            Assert.Null(Item(liPatients[0], "nameMaiden"));
            XElement xmlTumor = liPatients[0].Element(N + "Tumor");
            Assert.Equal("20190315", Item(xmlTumor, "dateOfDiagnosis"));
            Assert.Equal("C509", Item(xmlTumor, "primarySite"));
            Assert.Equal("8500", Item(xmlTumor, "histologicTypeIcdO3"));
            Assert.Equal("98", Item(xmlTumor, "phase1RadiationTreatmentModality"));
            Assert.Null(Item(xmlTumor, "eodPrimaryTumor"));
            Assert.Equal("C619", Item(liPatients[1].Element(N + "Tumor"), "primarySite"));
        }
    }
}

/*
 * Tests the checks run on a version 18 file before conversion. VerifyData and
 * VerifyDataFile_ForPrepPlus compare each record's length, version and record type with the first
 * record's and report by message box. Mixed types can be split into in_A, in_C and in_I files
 * beside the input. SetParameters and GetNumberOfRecordsFromBundle read a bundle's type and count.
 * Answered runs each check inside MessageBoxAnswers with scripted answers and returns the joined
 * box texts, so each test sees both the result and what the user was told.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static nconv21.Tests.TestData;

namespace nconv21.Tests
{
    public class VerifyDataTests
    {
        private readonly NorthCon21 m_ncon = new NorthCon21();

        private bool VerifyData(string sDataFile, out string sMessages, params DialogResult[] aAnswers)
        {
            return Answered(() => m_ncon.VerifyData(sDataFile, n => { }), out sMessages, aAnswers);
        }

        private bool VerifyForPrepPlus(string sDataFile, out string sMessages, params DialogResult[] aAnswers)
        {
            return Answered(() => m_ncon.VerifyDataFile_ForPrepPlus(sDataFile, n => { }), out sMessages, aAnswers);
        }

        /// <summary>
        /// The boxes are modal, so by the time check returns, every one has been answered and its
        /// text kept.
        /// </summary>
        private static bool Answered(Func<bool> check, out string sMessages, DialogResult[] aAnswers)
        {
            using (MessageBoxAnswers answers = new MessageBoxAnswers(aAnswers))
            {
                bool bVerified = check();
                sMessages = answers.AllText;
                return bVerified;
            }
        }

        [Fact]
        public void VerifyData_AcceptsAConsistentFileAndCallsBackOnceARecord()
        {
            string sDataFile = WriteFile("in.txt", Record(""), Record(""), Record(""));
            int iCallbacks = 0;
            string sMessages;

            // The callback runs once per record, so three records give three calls.
            Assert.True(Answered(() => m_ncon.VerifyData(sDataFile, n => iCallbacks++), out sMessages, new DialogResult[0]));

            Assert.Equal(3, iCallbacks);
            Assert.StartsWith("No inconsistencies found", sMessages);
            // A file of one record type writes no split files.
            Assert.Empty(m_ncon.GetSplitFileCollection());
        }

        [Theory]
        [InlineData(24190, "180", "Length Mismatch: 24194 and 24190")]
        [InlineData(24194, "170", "Version Mismatch: 180 and 170")]
        public void VerifyData_WarnsOfLengthAndVersionMismatches(int iSecondLength, string sSecondVersion, string sWarning)
        {
            // The first record sets the reference: the second one is either cut to 24190
            // characters or stamped version 170.
            string sDataFile = WriteFile("in.txt", Record(""), Record("", 'A', sSecondVersion).Substring(0, iSecondLength));
            string sMessages;

            // Length and version mismatches only warn; with OK answered, verification still
            // passes.
            Assert.True(VerifyData(sDataFile, out sMessages));

            Assert.StartsWith("Warning: Inconsistencies detected in file:", sMessages);
            Assert.Contains(sWarning, sMessages);
        }

        [Fact]
        public void VerifyData_RefusesFilesItCannotConvert()
        {
            string sMessages;
            // A first record of version 170 is refused outright, with this exact message as the
            // only text.
            Assert.False(VerifyData(WriteFile("in.txt", Record("", 'A', "170"), Record("")), out sMessages));
            Assert.Equal("Input file must be of version 180", sMessages);

            // The .xml extension alone is refused, even though the content is a flat record.
            Assert.False(VerifyData(WriteFile("in.xml", Record("")), out sMessages));
            Assert.StartsWith("File cannot be of the xml file type.", sMessages);

            // No test creates this path.
            Assert.False(VerifyData(Path.Combine(Path.GetTempPath(), "nconv21-missing.txt"), out sMessages));
            Assert.StartsWith("Input file is not found.", sMessages);
        }

        [Fact]
        public void VerifyData_SplitsMixedRecordTypesBesideTheInputWhenAnsweredYes()
        {
            // The types are A, C, A and I; both A records belong together even though they are not
            // adjacent.
            string sDataFile = WriteFile("in.txt", Record(""), Record("", 'C'), Record("20=00000002"), Record("", 'I'));
            string sFolder = Path.GetDirectoryName(sDataFile);
            string sMessages;

            // Answering No to the split question refuses the file and writes no split files.
            Assert.False(VerifyData(sDataFile, out sMessages, DialogResult.No));
            Assert.Contains("Record Type Mismatch: A and C", sMessages);
            Assert.Empty(m_ncon.GetSplitFileCollection());

            // Yes writes one file per type, named after the input, in the order A, C, I; in_A
            // keeps records 1 and 3 in input order.
            Assert.True(VerifyData(sDataFile, out sMessages, DialogResult.Yes));
            string[] asSplitFiles = { Path.Combine(sFolder, "in_A.txt"), Path.Combine(sFolder, "in_C.txt"), Path.Combine(sFolder, "in_I.txt") };
            Assert.Equal(asSplitFiles, m_ncon.GetSplitFileCollection());
            Assert.Equal(new[] { Record(""), Record("20=00000002") }, File.ReadAllLines(asSplitFiles[0]));
            Assert.Equal(new[] { Record("", 'I') }, File.ReadAllLines(asSplitFiles[2]));
            Assert.Contains("The following input files have been created: " + asSplitFiles[0], sMessages);

            // each split file counts its own records
            int[] aiRecords = { 2, 1, 1 };
            // Each split file is a bundle of one type, so SetParameters followed by a count gives
            // 2, 1 and 1.
            for (int i = 0; i < asSplitFiles.Length; i++)
            {
                string sRegistryType = "";
                m_ncon.SetParameters(asSplitFiles[i], ref sRegistryType);
                Assert.Equal(aiRecords[i], m_ncon.GetNumberOfRecordsFromBundle());
            }

            // the split files are there now: keep in_A.txt, overwrite the others
            File.WriteAllText(asSplitFiles[0], "kept");
            Assert.True(VerifyData(sDataFile, out sMessages, DialogResult.Yes, DialogResult.No, DialogResult.Yes, DialogResult.Yes));
            Assert.Equal(new[] { asSplitFiles[1], asSplitFiles[2] }, m_ncon.GetSplitFileCollection());
            Assert.Equal("kept", File.ReadAllText(asSplitFiles[0]));
        }

        [Fact]
        public void VerifyDataFile_ForPrepPlus_LetsTheUserDecideOnInconsistenciesButRefusesMixedTypes()
        {
            string sMessages;
            // A consistent file shows no box at all, unlike VerifyData's "No inconsistencies
            // found".
            Assert.True(VerifyForPrepPlus(WriteFile("in.txt", Record(""), Record("")), out sMessages));
            Assert.Equal("", sMessages);

            string sDataFile = WriteFile("in.txt", Record(""), Record("").Substring(0, 24000));
            // The user is asked about the inconsistency: Yes accepts the file and No refuses it.
            Assert.True(VerifyForPrepPlus(sDataFile, out sMessages, DialogResult.Yes));
            Assert.Contains("Length Mismatch: 24194 and 24000", sMessages);
            Assert.False(VerifyForPrepPlus(sDataFile, out sMessages, DialogResult.No));

            // Mixed types are refused outright, with no split offered.
            Assert.False(VerifyForPrepPlus(WriteFile("in.txt", Record(""), Record("", 'C')), out sMessages));
            Assert.StartsWith("V18 Bundle has records of mixed types.", sMessages);
        }

        [Theory]
        [InlineData('A', 3, "180", 3)]
        [InlineData('C', 2, "180", 2)]
        [InlineData('I', 4, "180", 4)]
        [InlineData('A', 2, "170", 0)]
        public void GetNumberOfRecordsFromBundle_CountsTheRecordsOfTheBundlesType(char chType, int iRecords, string sVersion, int iCounted)
        {
            // The array only sets the count; each of its elements becomes one record of the row's
            // type and version.
            string sDataFile = WriteFile("in.txt", new string[iRecords].Select(s => Record("", chType, sVersion)).ToArray());
            string sRegistryType = "";

            // Record puts the type and then "1" at column 1, so SetParameters returns the type and
            // fills registry type 1.
            Assert.Equal(chType.ToString(), m_ncon.SetParameters(sDataFile, ref sRegistryType));

            Assert.Equal("1", sRegistryType);
            // A version 170 bundle counts zero records.
            Assert.Equal(iCounted, m_ncon.GetNumberOfRecordsFromBundle());
        }
    }
}

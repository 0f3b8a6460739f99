// Example of a calling program such as the NorthCon utility: checks a NAACCR version 18 file, converts
// it (or each file of like record types that the check split it into) to version 21 XML, and lists
// the records for manual review.
using System;
using System.Collections.Generic;
using System.IO;
using nconv21;

namespace NorthCon21Example
{
    class Program
    {
        /// <summary>
        /// Returns 1 when no data file is given or when setup or the check fails, and 0 once every
        /// file is processed.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: NorthCon21Example <version 18 file> [output XML file]");
                return 1;
            }
            string sDataFile = Path.GetFullPath(args[0]);
            // Both dictionaries are looked up in the program's base directory, not beside the data
            // file.
            string sInstallDir = AppDomain.CurrentDomain.BaseDirectory;
            NorthCon21 ncon = new NorthCon21();
            // Because of short-circuiting, VerifyData runs only after Initialize succeeds.
            if (!ncon.Initialize(Path.Combine(sInstallDir, "naaccr-dictionary-180.xml"),
                                 Path.Combine(sInstallDir, "naaccr-dictionary-210.xml")) ||
                !ncon.VerifyData(sDataFile, delegate (NorthCon21 n) { }))
            {
                return 1;
            }

            // An empty list means the check did not split the input, so the original file is
            // converted alone.
            List<string> liDataFiles = new List<string>(ncon.GetSplitFileCollection());
            if (liDataFiles.Count == 0)
            {
                liDataFiles.Add(sDataFile);
            }
            foreach (string sFile in liDataFiles)
            {
                string sRegistryType = "";
                ncon.SetParameters(sFile, ref sRegistryType);
                // The second argument names the output only when there is a single file; otherwise
                // each output goes beside its input, ending in _V21.xml.
                string sOutputXMLFile = (args.Length > 1 && liDataFiles.Count == 1) ? Path.GetFullPath(args[1]) :
                    Path.Combine(Path.GetDirectoryName(sFile), ncon.GetFileNameWithoutExtensionAndWithoutPath(sFile) + "_V21.xml");

                int iRecordsConverted = 0;
                // The record count comes back through the ref argument.
                ncon.ConvertTo21(sFile, delegate (NorthCon21 n) { }, ref iRecordsConverted, sOutputXMLFile);
                Console.WriteLine("{0} records converted from {1} to {2}", iRecordsConverted, sFile, sOutputXMLFile);
                // Review items are read after each conversion, so they print under that file's
                // line.
                foreach (NorthCon21.ManualReviewItems item in ncon.GetManualReview())
                {
                    Console.WriteLine("  Manual review {0}, patient {1}: {2}", item.sSectionNumber, item.sPatientID, item.sTitle);
                }
            }
            return 0;
        }
    }
}

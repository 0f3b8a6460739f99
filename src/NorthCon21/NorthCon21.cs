using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using XMLExchangePlus;
using TNM9_Staging;



namespace nconv21
{
    /// <summary>
    /// Converts fixed-width NAACCR V18 bundles into V21 XML. The calls go in this order:
    /// Initialize, then VerifyData (which fixes the record type and may split a mixed file), then
    /// ConvertTo21 for each file. All state lives on the instance, and every conversion reuses the
    /// same item objects, so two conversions on one instance would share one set of buffers and one
    /// review list.
    /// </summary>
    public class NorthCon21
    {
        /// <summary>
        /// The delegate receives the converter itself, so a callback can call StopConversion or
        /// GetManualReview.
        /// </summary>
        public delegate void NorthConDelegate(NorthCon21 ncon);

        /// <summary>
        /// Collects review entries across all records of one conversion and is cleared when the
        /// next conversion starts.
        /// </summary>
        private List<ManualReviewItems> m_lstManReview = new List<ManualReviewItems>();

        /// <summary>
        /// This is the file size in bytes, not a record count.
        /// </summary>
        private long           m_lBundleSize;
        /// <summary>
        /// Set by StopConversion and reset by ConvertTo21 once it acts on the flag.
        /// </summary>
        private bool           m_bCancelFlag;

        private NAACCRDictionary m_dictionary18 = new NAACCRDictionary();
        private NAACCRDictionary m_dictionary21 = new NAACCRDictionary();

        /// <summary>
        /// These values are the NAACCRItem objects of m_dictionary18 themselves, not copies.
        /// InitializeBuffers adds the dictionary's own instances, so each DataValue written here is
        /// stored on the dictionary item. It carries over to the next record until that record
        /// overwrites it.
        /// </summary>
        private Dictionary<int, NAACCRItem> m_naaccrDataBuffer18 = new Dictionary<int, NAACCRItem>();
        /// <summary>
        /// This holds the same NAACCRItem instances as m_dictionary21, keyed by item number.
        /// PopulateOutputBuffer returns this very dictionary. A caller must write or copy the
        /// returned values before the next record is populated, or they are replaced.
        /// </summary>
        private Dictionary<int, NAACCRItem> m_naaccrDataBuffer21 = new Dictionary<int, NAACCRItem>();

        private List<string> m_liSplitFileNames = new List<string>();

        /// <summary>
        /// Taken from the first record by SetParameters. VerifyDataFile requires "180" here.
        /// </summary>
        private string m_sVersion = "";
        private string m_sRegistryType = "";
        private string m_sRecordType = "";

        /// <summary>
        /// Used only by SetVersions.
        /// </summary>
        private TNM9_Stage m_tnm9 = new TNM9_Stage();

         /// <summary>
         /// Initialize the North Con 21 Converter. When initializing the converter, you must pass in
         /// the full file paths to the NAACCR base dictionaries of versions 18 and v21. The database of
         /// version 18 will be used to read records that are coming into the converter, and the dictionary
         /// of version 21 is used to popoulate items and create an XML file that is then returned back to 
         /// the user.
         /// If you want to overlay user defined items or some of the items in the base dictionary, you can 
         /// give the location of your user defined dictionary to do so.
         /// For instance for version 18, if you have a user defined item that is not located in the base 
         /// dictionary, you can simply create a user defined dictionary and it will be combined with the base
         /// dictionary provided by the developer. If you for instance have your own item number 390 (which is
         /// in the base dictionary), but you would like to augment it with something of your choosing like
         /// increasing the default length, then you would place your definition of 390 in this user defined
         /// dictionary and it will overwrite the one in the base dictionary.
         /// 
         /// </summary>
         /// <param name="sBaseDictionary_V18"> String. Full path to the NAACCR base dictionary version 18</param>
         /// <param name="sBaseDictionary_V21"> String. Full path to the NAACCR base dictionary version 21</param>
         /// <param name="sUserDefinedDictionary_V18"> String (optional). Full path to the user defined dictionary of version 18. Guidelines for how to create
         /// a user defined dictionary can be found in the user documentation of this utility. This parameter
         /// may be empty if you do not wish to use a user defined dictionary</param>
         /// <param name="sUserDefinedDictionary_V21"> String (optional). Full path to the user defined dictionary of version 21. Guidelines for how to create
         /// a user defined dictionary can be found in the user documentation of this utility. This parameter
         /// may be empty if you do not wish to use a user defined dictionary</param>
         /// <returns></returns>
        public bool Initialize(string sBaseDictionary_V18,
                               string sBaseDictionary_V21,
                               string sUserDefinedDictionary_V18 = "",
                               string sUserDefinedDictionary_V21 = "")  
        {
            // Initialize must succeed before VerifyData or ConvertTo21, because InitializeBuffers
            // builds the item buffers from the dictionaries loaded here. A missing file shows a
            // message and returns false, while a failure during loading is rethrown.
            try
            {
                if (!File.Exists(sBaseDictionary_V18))
                {
                    MessageBox.Show("The Base Data Dictionary for version 18 does not exist. Please use the V18 base dictionary that was provided in the installation.");
                    return false;
                }
                if (!File.Exists(sBaseDictionary_V21))
                {
                    MessageBox.Show("The Base Data Dictionary for version 21 does not exist. Please use the V21 base dictionary that was provided in the installation.");
                    return false;
                }
                // An empty path means no user dictionary. A null path also passes this test, but
                // File.Exists(null) returns false, so the load below falls back to the base
                // dictionary alone.
                if (sUserDefinedDictionary_V18 != "")
                {
                    if (!File.Exists(sUserDefinedDictionary_V18))
                    {
                        MessageBox.Show("The User Defined Dictionary does not exist for Version 18. Please exit the application and then provide a version 18 User Defined Dictionary whose name is consistent with the setting in NorthCon.exe.config. If you do not have your own, then please use the one provided in the installation.");
                        return false;
                    }
                }
                if (sUserDefinedDictionary_V21 != "")
                {
                    if (!File.Exists(sUserDefinedDictionary_V21))
                    {
                        MessageBox.Show("The User Defined Dictionary does not exist for Version 21. Please exit the application and then provide a version 21 User Defined Dictionary whose name is consistent with the setting in NorthCon.exe.config. If you do not have your own, then please use the one provided in the installation.");
                        return false;
                    }
                }

                //open up the base dictionaries, combined with the user defined dictionaries if they exist.
                if (File.Exists(sUserDefinedDictionary_V18))
                    m_dictionary18.LoadDictionary(sBaseDictionary_V18, sUserDefinedDictionary_V18 ,false );
                else
                    m_dictionary18.LoadDictionary(sBaseDictionary_V18, "", false );
                if (File.Exists(sUserDefinedDictionary_V21))
                    m_dictionary21.LoadDictionary(sBaseDictionary_V21, sUserDefinedDictionary_V21,false );
                else
                    m_dictionary21.LoadDictionary(sBaseDictionary_V21, "", false);




                //set all version 21 items to select.  This is for us to be able to write the xml file out.
                foreach (KeyValuePair<string, NAACCRItem> item in m_dictionary21._dictionaryItems)
                {
                    item.Value.Selected = true;
                }

                return true;
            }
            catch(Exception ex)
            {
                string sMessage = "";
                // The message is matched word for word against the text that
                // NAACCRDictionary.LoadDictionary throws. Any change in that wording sends the
                // error to the generic message below.
                if (ex.Message == "Exception thrown in NAACCRDictionary.LoadDictionary: Local Naaccr Number must be in this range: 9000-99999")
                {
                    sMessage = "Local NAACCR number must be in this range: 9000-99999. Please make sure that your User Defined Dictionary has items with NAACCR numbers in the proper range.";
                }
                else
                {
                    sMessage = ex.Message + " in NorthCon21.Initialize";
                }

                // The original exception type and stack are not kept; only its message travels up,
                // with a location suffix added. The same wrap-and-append pattern is used
                // throughout the class, so a message gains one suffix per layer: "X in
                // NorthCon21.PopulateOutputBuffer in NorthCon.Convert21 in NorthCon21.Convert21".
                throw new Exception(sMessage);
            }
        }
        /// <summary>
        /// This function checks the input file record type and determines if the input file is fixed width
        /// and all items in the file have a version of 180. The file to be read must be in fixed width and
        /// not in xml. A message is printed that lets the user know where inconsistencies are with line 
        /// numbers where they occur. 
        /// </summary>
        /// <param name="sDataFile">string. the input file to read and check - full path required</param>
        /// <param name="callback">callback function called for each record read</param>
        /// <returns></returns>
        public bool VerifyData(string sDataFile, NorthConDelegate callback)
        {
            // This also sets the file parameters (record type, version, bundle size) that
            // ConvertTo21 uses, so it must run on the same file before conversion. A mixed file
            // may be split here, and the new names come from GetSplitFileCollection.
            return VerifyDataFile(sDataFile, callback);
        }
        /// <summary>
        /// The main method of this class, this function will do the actual conversion. Before calling this function,
        /// the developer would use the process flow as described in the user documentation.
        /// 
        /// </summary>
        /// <param name="sDataFile">string, the input data file that is in NAACCR version 18, fixed width, and not xml</param>
        /// <param name="callback">callback function called for each converted record</param>
        /// <param name="iRecordsConverted">int ref, will tell how many records were converted</param>
        /// <param name="sOutputXMLFile">string, default empty. If you provide no full path filename for 
        /// the output xml file, and the file location will default to the same directory as the input 
        /// data file. In both cases the naming convention will append "_V21" to the original filename. You
        /// may overwrite this default behavior by providing the output file name yourself, and not use the
        /// default behavior of the tool.</param>
        /// <param name="bGrouped">bool, default false. If true, consecutive records of the same patient are
        /// written as tumors of a single patient.</param>
        /// <returns></returns>
        public int ConvertTo21(string sDataFile, NorthConDelegate callback, ref int iRecordsConverted, string sOutputXMLFile = "", bool bGrouped = false)
        {
            // This counter is only raised just before a throw, so a normal return always yields 0.
            // A failing record ends the whole conversion with an exception instead.
            int iErrors = 0;

            StreamReader stReader = null;

            try
            {
                string sOutputFileName = GetFileNameWithoutExtensionAndWithoutPath(sDataFile);
                
                string sFullOutputFileName = "";

                if (sOutputXMLFile == "")
                {
                    // Example: "data\bundle.txt" becomes "data\bundle_V21.xml". For an input given
                    // without a directory, GetDirectoryName returns an empty string, so the output
                    // name is relative to the current directory.
                    sFullOutputFileName = Path.Combine(Path.GetDirectoryName(sDataFile), sOutputFileName + "_V21.xml");
                }
                else
                {
                    sFullOutputFileName = sOutputXMLFile;
                }


                FlatToXmlConverter _fileWriter;

                // The writer gets m_sRecordType from the last SetParameters call, which VerifyData
                // makes. Verification therefore has to run on this same file first, or the record
                // type is empty or left over from another file.
                _fileWriter = new FlatToXmlConverter(m_dictionary21, m_sRecordType, "210");
                _fileWriter.WriteEmptyElement = false; //to test to see if this makes it so that we won't have a blank string in the xml file 5/21/2018

 

                ClearManualReview();
                // Both the review list and the buffers are reset for each conversion. ClearBuffers
                // must come before InitializeBuffers, because adding an item number that is
                // already in the V21 buffer throws.
                ClearBuffers();
                InitializeBuffers();

                Cursor.Current = Cursors.WaitCursor;
                stReader = new StreamReader(sDataFile);

                string sPreviousPatientID = "";
                bool bNewPatient = true;
                while (!stReader.EndOfStream)
                {
                    try
                    {
                        // The flag is checked before each record. Acting on it clears the flag, so
                        // the next run starts uncancelled. CloseDocument below still runs, closing
                        // the document with the records written so far.
                        if (m_bCancelFlag)
                        {
                            m_bCancelFlag = false;
                            break;
                        }

                        // The count is raised before the record is read, and it adds to the
                        // caller's value rather than replacing it. It must be 0 on entry, because
                        // the document is only started when this count is exactly 1.
                        iRecordsConverted += 1;
                        string sRecord = stReader.ReadLine();

                        // These are fixed V18 columns (1-based): registry ID at 30–39 and patient
                        // ID at 42–49. A line shorter than 49 characters throws, and the whole
                        // conversion ends.
                        string sRegNo = sRecord.Substring(29, 10);
                        string sPatientID = sRecord.Substring(41, 8);
                        // Only adjacent records are grouped: a record joins the previous patient
                        // when its patient ID equals the previous record's and is neither all
                        // zeros nor blank. IDs A, A, B, A give patient A with two tumors, then B,
                        // then A again as a new patient. A zero or blank ID always starts a new
                        // patient.
                        if (sPatientID == sPreviousPatientID && sPatientID != "00000000" && sPatientID.Trim() != "")
                        {
                            bNewPatient = false;
                        }
                        else
                        {
                            bNewPatient = true;
                        }
                        sPreviousPatientID = sPatientID;

                        // The XML header values (registry ID, registry and record type, version)
                        // come from the first record only, and StartDocument runs once.
                        if (iRecordsConverted == 1)
                        {
                            _fileWriter.RegistryId = sRegNo;
                            _fileWriter.RegistryType = m_sRegistryType;
                            _fileWriter.RecordType = m_sRecordType;
                            _fileWriter.NAACCRVersion = "210";//we are writing this file out in version 2.1
                            _fileWriter.StartDocument(sFullOutputFileName);
                        }
                        // The returned dictionary is the converter's shared V21 buffer. It is
                        // written out below before the next record is read, which replaces its
                        // values.
                        Dictionary<int, NAACCRItem> naaccrDataBuffer21 = PopulateOutputBuffer(sRecord);
                        // The callback runs after the record is populated. A callback that
                        // inspects GetManualReview already sees this record's entries, and a
                        // StopConversion made from it takes effect before the next record.
                        callback(this);
                        if (bGrouped)
                        {
                            if (bNewPatient)
                            {
                                _fileWriter.WritePatient(naaccrDataBuffer21);
                            }
                            _fileWriter.WriteTumor(naaccrDataBuffer21);
                        }
                        else
                        {
                            // Without grouping, each record becomes its own patient with a single
                            // tumor.
                            _fileWriter.WritePatient(naaccrDataBuffer21);
                            _fileWriter.WriteTumor(naaccrDataBuffer21);
                        }
                    }
                    catch (Exception ex)
                    {
                        iErrors += 1;
                        throw new Exception(ex.Message + " in NorthCon.Convert21");
                    }
                }
                _fileWriter.CloseDocument();

                return iErrors;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.Convert21");
            }
            finally
            {
                // The reader is closed even when a record throws.
                if (stReader != null)
                {
                    stReader.Close();
                    stReader.Dispose();
                }
            }

        }
        /// <summary>
        /// A function to find out how many records are in our recently split mixed bundle version 18 bundle
        /// </summary>
        /// <returns></returns>
        public int GetNumberOfRecordsFromBundle()
        {
            try
            {
                // The count is derived from the file size in bytes set by SetParameters, not by
                // reading lines, and the integer division truncates. Example: a type A bundle of
                // 241960 bytes gives 241960 / 24196 = 10. A version other than 180 returns 0, and
                // an unknown record type shows a message and returns 0.
                int iNumRecords = 0;

                if (m_sVersion == "180")
                {
                    if (m_sRecordType == "A" || m_sRecordType == "M")
                    {
                        iNumRecords = (int)(m_lBundleSize / 24196);
                    }
                    else
                        if (m_sRecordType == "C")
                        {
                            iNumRecords = (int)(m_lBundleSize / 6156);
                        }
                        else
                            if (m_sRecordType == "I")
                            {
                                iNumRecords = (int)(m_lBundleSize / 4050);
                            }
                            else
                            {
                                MessageBox.Show("Must have recordtype A,M,C or I");
                            }
                }
                return iNumRecords;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.GetNumberOfRecordsFromBundle");
            }
        }
        /// <summary>
        /// A function to return the collection of split file names. If the data file is determined to be non-rectangular in the
        /// case of having records of mixed types, the utility will split the data file into several rectangular data files.
        /// </summary>
        /// <returns></returns>
        public List<string> GetSplitFileCollection()
        {
            // Returns the live list. Each verification clears it and only a split fills it, so it
            // is empty unless the last verification split the file.
            return m_liSplitFileNames;
        }
        /// <summary>
        /// Check data file for consistency:
        /// all records have the length of the first record, the same record type and version 180.
        /// If the record types are mixed, the user may split the file into files of like record types.
        /// </summary>
        /// <param name="sDataFile"></param>
        /// <returns></returns>
        private bool VerifyDataFile(string sDataFile, NorthConDelegate callback)
        {
            // Works in two passes. SetParameters reads the first record to set version, record
            // type and registry type, then every line is compared with that first record. Returns
            // false for a missing file, a wrong version, an .xml extension or a declined split,
            // and true otherwise, including after a warning.
            if (!File.Exists(sDataFile))
            {
                MessageBox.Show("Input file is not found. Please make sure the name of your file and path are correct");
                return false;
            }

            StreamReader stReader = null;

            try
            {
                string sRegistryType = "";

                // This also sets m_sRecordType and m_lBundleSize, which ConvertTo21 and
                // GetNumberOfRecordsFromBundle rely on.
                SetParameters(sDataFile, ref sRegistryType);

                //This is a requirement for the tool and the input file must meet these requirements
                if (m_sVersion != "180")
                {
                    MessageBox.Show("Input file must be of version 180");
                    return false;
                }
                // Looks at the extension only, upper-cased before comparing. "bundle.Xml" is
                // caught, but XML content under another extension is not.
                if (Path.GetExtension(sDataFile).ToUpper().Trim() == ".XML")
                {
                    MessageBox.Show("File cannot be of the xml file type. File must be a valid NAACCR 180 fixed width file.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.VerifyDataFile");
            }

            //read the file line by line to see if the lines are all the same length. Most NAACCR files of type A will have 24196.
            try 
            {

                int iLineCount = 0;
                bool bLengths = false;
                bool bMixedRecordType = false;
                bool bIncorrectVersion = false;
                string sVersion = string.Empty;
                char chRecordField = ' ';
                int lengthOfFirstRecord = 0;
                stReader = new StreamReader(sDataFile);


                StringBuilder issues = new StringBuilder();
                while (!stReader.EndOfStream)
                {
                    string sRecord = stReader.ReadLine();

                    if (iLineCount == 0)
                    {
                        //this is part of the 180 version specifications
                        chRecordField = sRecord[0];
                        lengthOfFirstRecord = sRecord.Length;
                        // The version sits in columns 17–19 (1-based). An empty line throws on
                        // sRecord[0], and a line shorter than 19 characters throws on Substring.
                        // Either way verification ends with an exception.
                        sVersion = sRecord.Substring(16, 3);

                        if (String.Compare(sVersion, "180", true) != 0) 
                        {
                            issues.AppendLine( "Record version Must Be 180, but is " + sVersion );
                            bIncorrectVersion = true;
                        }
                    }
                    else
                    {
                        if (!bIncorrectVersion && String.Compare(sVersion, "180", true) != 0)
                        {
                            issues.AppendLine( "Record Version Must Be 180, but is " + sVersion );
                            bIncorrectVersion = true;
                        }
                        if (!bMixedRecordType && chRecordField != sRecord[0])
                        {
                            bMixedRecordType = true;
                            issues.AppendLine( string.Format("Record Type Mismatch: {0} and {1}",chRecordField,sRecord[0]));
                        }
                        if (!bLengths && lengthOfFirstRecord != sRecord.Length)
                        {
                            bLengths = true;
                            issues.AppendLine( String.Format( "Length Mismatch: {0} and {1}", lengthOfFirstRecord, sRecord.Length));
                        }
                        if (!bIncorrectVersion && sVersion != sRecord.Substring(16,3))
                        {
                            bIncorrectVersion = true;
                            issues.AppendLine( "Version Mismatch: " + sVersion + " and " + sRecord.Substring(16 , 3) );
                        }


                    }
                    iLineCount = iLineCount + 1;
                    // Called once per line read.
                    callback(this);
                }
                // The list is cleared before a possible split, so it only names files from this
                // verification.
                m_liSplitFileNames.Clear();  //no split files in this situations
                string strIssues = issues.ToString();
                if (! string.IsNullOrWhiteSpace(strIssues))
                {
                    if (!bMixedRecordType)
                    {
                        // Inconsistent lengths or versions only produce a warning, and the method
                        // still returns true.
                        MessageBox.Show( "Warning: Inconsistencies detected in file:\n" + strIssues, 
                                         "Inconsistent File",
                                          MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {

                        DialogResult result = MessageBox.Show(
                            "Warning: Inconsistencies detected in file: " + strIssues + "Do you want to divide your file into separate files with the same format? ",
                            "Inconsistent File",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
               

                        // After a split the method returns true however many split files were
                        // written. Callers read GetSplitFileCollection to see which files exist.
                        if (result == DialogResult.Yes)
                        {
                            BreakFileIntoLikeRecordTypes(sDataFile);
                        }
                        else
                            return false;
                    }
                }
                else
                    MessageBox.Show("No inconsistencies found. File is ready to be converted. Please click on the convert button when you are ready to convert");

                return true;
            }
            catch(Exception ex) 
            {
                throw new Exception(ex.Message + " in NorthCon21.VerifyDataFile");
            }
            finally
            {
                if (stReader != null)
                {
                    stReader.Close();
                }
            }
        }
        /// <summary>
        /// Requests that a running conversion stops before the next record is converted.
        /// </summary>
        public void StopConversion()
        {
            // Only ConvertTo21 reads the flag, at the next record boundary. A stop requested while
            // no conversion is running cancels the next conversion before its first record.
            m_bCancelFlag = true;
        }
        /// <summary>
        /// Defining parameters for the class to use, version length and record type is uniform throughout the entire bundle. These values
        /// will determine things like how many records are in the bundle. 
        /// </summary>
        /// <param name="sDataFile"></param>
        /// <param name="sRegistryType"></param>
        /// <returns></returns>
        public string SetParameters(string sDataFile, ref string sRegistryType)
        {
            StreamReader stReader = null;
            try 
            {
                // Reads only the first line: record type from column 1, registry type from column
                // 2, version from columns 17–19. m_lBundleSize is the file length in bytes. On an
                // empty file the loop body never runs, so version and types keep the values from
                // an earlier call. Returns the record type.
                stReader = new StreamReader(sDataFile);
                FileInfo fi = new FileInfo(sDataFile);
                m_lBundleSize = fi.Length;
                while (!stReader.EndOfStream)
                {
                    string sRecord = stReader.ReadLine();
  
                    m_sVersion = sRecord.Substring(16, 3); //this is part of the 180 version specifications
                    m_sRecordType = sRecord.Substring(0, 1);
                    m_sRegistryType = sRecord.Substring(1, 1);
                    break;
                }
                sRegistryType = m_sRegistryType;
                return m_sRecordType;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.SetParameters");
            }
            finally
            {
                if (stReader != null)
                {
                    stReader.Close();
                }
            }
        }
        /// <summary>
        /// Converts one fixed-width V18 record into the V21 item buffer. The steps run in a fixed
        /// order: slice the V18 record, blank the V21 buffer and copy into it, move 2390 to 2232,
        /// apply the rules for 2018 and later, then apply the radiation rule. Each rule reads its
        /// inputs from the V18 buffer, so no rule sees another rule's output. Where two rules write
        /// the same V21 item, the one that runs later wins. Fired rules append manual review
        /// entries to m_lstManReview as a side effect.
        /// </summary>
        public Dictionary<int, NAACCRItem> PopulateOutputBuffer(string flatBuffer)
        {
            try
            {
                // Fill the 180 fields for use as needed by subsequent conversion code.
                foreach (KeyValuePair<string, NAACCRItem> item in m_dictionary18._dictionaryItems)
                {
                    // A key missing from the V18 buffer, such as an item number dropped as a
                    // duplicate by InitializeBuffers, throws here. The exception is swallowed, so
                    // that item is skipped without failing the record.
                    try
                    {
                        // ColumnStart is 1-based. An item starting at column 30 with length 10
                        // takes Substring(29, 10) and needs a record of at least 39 characters.
                        // When the record is shorter, the item is set empty rather than throwing.
                        if ((item.Value.ColumnStart - 1 + item.Value.Length) <= flatBuffer.Length)
                        {
                            m_naaccrDataBuffer18[item.Value.ItemNumber].DataValue = flatBuffer.Substring(item.Value.ColumnStart - 1, item.Value.Length);
                        }
                        else
                        {
                            m_naaccrDataBuffer18[item.Value.ItemNumber].DataValue = "";
                        }
                        
                    }
                    catch(Exception) 
                    {
                    }
                }

                // Clear the 210 NAACCR array buffer just so we don't constantly reallocate the memory
                foreach (KeyValuePair<int, NAACCRItem> item in m_naaccrDataBuffer21)
                {
                    item.Value.DataValue = "";
                }

                // Only item numbers present in both dictionaries are copied. Items that exist only
                // in V21 stay empty from the blanking pass above, and items that exist only in V18
                // are dropped. Any item a rule below does not rewrite is carried over unchanged.
                foreach (KeyValuePair<int, NAACCRItem> item in m_naaccrDataBuffer18)
                {
                    if (m_naaccrDataBuffer21.ContainsKey(item.Key))
                    {
                        m_naaccrDataBuffer21[item.Key].DataValue = m_naaccrDataBuffer18[item.Key].DataValue;
                    }
                }


                // ------   DERIVED FIELDS EDIT METRIC 1F
                string sEODPrimaryTumor_V18 = "";
                string sPrimarySite_V18 = "";
                string sEODPrimaryTumor_V21 = "";

                // Item 390 is the diagnosis date, and its first four characters are taken as the
                // year: "20190315" gives 2019. A non-numeric year leaves iDxYear at 0, which skips
                // every rule gated on 2018 and later. A value shorter than four characters makes
                // Substring throw, and the record fails through the outer catch.
                string sDxYear = m_naaccrDataBuffer18[390].DataValue.Substring(0, 4);
                int iDxYear = 0;
                int n;
                if (int.TryParse(sDxYear, out n))
                {
                    iDxYear = Convert.ToInt32(sDxYear);
                }

                // Item 2390 is moved to item 2232 in version 21
                m_naaccrDataBuffer21[2232].DataValue = m_naaccrDataBuffer18[2390].DataValue;
                // Blanking 2390 after the copy keeps the value in only one item of the V21 record.
                // This move runs for every record, whatever the diagnosis year.
                m_naaccrDataBuffer21[2390].DataValue = "";

                // All Metric rules below apply only to diagnosis years 2018 and later. Older or
                // undated records get only the straight copy, the 2390 move and the radiation rule
                // at the end. Several rules narrow this further to 2018 through 2020.
                if (iDxYear >= 2018)
                {
                    // The ref is seeded with the V18 value so it comes back unchanged when the
                    // rule does not fire. 3927 in V21 is only written when the rule reports a
                    // conversion.
                    string sSchemaDiscriminator2_V18 = m_naaccrDataBuffer18[3927].DataValue;

                    if (Schema_Discriminator_2_Soft_Tissue_Abdomen_Thoracic_A(m_naaccrDataBuffer18[3800].DataValue,
                                                                             m_naaccrDataBuffer18[400].DataValue,
                                                                             m_naaccrDataBuffer18[390].DataValue,
                                                                             m_naaccrDataBuffer18[3927].DataValue,
                                                                             ref sSchemaDiscriminator2_V18))
                    {
                        m_naaccrDataBuffer21[3927].DataValue = sSchemaDiscriminator2_V18;
                    }

                    // Each rule below reloads its ref argument from the V18 buffer before the
                    // call. That way it starts from the original record value, not from whatever a
                    // preceding rule produced.
                    sEODPrimaryTumor_V18 = m_naaccrDataBuffer18[772].DataValue;
                    sPrimarySite_V18 = m_naaccrDataBuffer18[400].DataValue;
                    if (EOD_Primary_Tumor_and_Oral_Cavity_Head_and_Neck(m_naaccrDataBuffer18,
                                                                       ref sEODPrimaryTumor_V18,
                                                                       ref sPrimarySite_V18))
                    {
                        // The oral cavity rule never changes its EOD Primary Tumor ref. So this
                        // line writes the original 772 back, and only Primary Site changes, to
                        // C760.
                        m_naaccrDataBuffer21[772].DataValue = sEODPrimaryTumor_V18;
                        m_naaccrDataBuffer21[400].DataValue = sPrimarySite_V18;
                    }

                    sEODPrimaryTumor_V18 = m_naaccrDataBuffer18[772].DataValue;
                    if (EOD_Primary_Tumor_Appendix(m_naaccrDataBuffer18,
                                                  ref sEODPrimaryTumor_V18))
                    {
                        // The appendix rule never changes its ref. A true result only means a
                        // manual review entry was added, and the original 772 is written back.
                        m_naaccrDataBuffer21[772].DataValue = sEODPrimaryTumor_V18;
                    }

                    sEODPrimaryTumor_V18 = m_naaccrDataBuffer18[772].DataValue;
                    if (EOD_Primary_Tumor_Bone_Spine(m_naaccrDataBuffer18[3800].DataValue,
                                                    m_naaccrDataBuffer18[772].DataValue,
                                                    ref sEODPrimaryTumor_V18))
                    {
                        m_naaccrDataBuffer21[772].DataValue = sEODPrimaryTumor_V18;
                    }

                    string sAJCC_ID_V18 = "";
                    // The corpus carcinoma A rule runs only when 772 is non-blank. When 772 is
                    // blank, sAJCC_ID_V18 stays empty going into the B rule.
                    if (m_naaccrDataBuffer18[772].DataValue.Trim() != "")
                    {
                        sAJCC_ID_V18 = m_naaccrDataBuffer18[995].DataValue;
                        if (EOD_Primary_Tumor_Corpus_Carcinoma_Carcinosarcoma_A(m_naaccrDataBuffer18,
                                                                               ref sAJCC_ID_V18))
                        {
                            m_naaccrDataBuffer21[995].DataValue = sAJCC_ID_V18;
                        }

                    }
                    string sTNM_Edition_V21 = "";
                    // The returned flag string says which outputs were set. "" means nothing,
                    // "AJCC" means only the AJCC ID, ",TNM" means only the TNM edition, and
                    // "AJCC,TNM" means both. For a qualifying record with AJCC ID "XX" and edition
                    // "08", the result is "AJCC,TNM": 995 becomes "53", 1060 becomes "08", and the
                    // pathological staging items below are reset.
                    string sTNMCaseEnhanced = EOD_Primary_Tumor_Corpus_Carcinoma_Carcinosarcoma_B(iDxYear,
                                                                                          m_naaccrDataBuffer18,
                                                                                          ref sAJCC_ID_V18,
                                                                                          ref sTNM_Edition_V21);
                    if (sTNMCaseEnhanced == "AJCC")
                    {
                        m_naaccrDataBuffer21[995].DataValue = sAJCC_ID_V18;
                    }
                    // IndexOf matches both ",TNM" and "AJCC,TNM". In the ",TNM" case the AJCC ID
                    // is not written, so 995 keeps whatever the earlier steps left in it.
                    if (sTNMCaseEnhanced.IndexOf("TNM") > -1)
                    {
                        //To TNM11 - reset all pathological TNM staging to unstaged
                        m_naaccrDataBuffer21[1001].DataValue = " ";
                        m_naaccrDataBuffer21[1002].DataValue = " ";
                        m_naaccrDataBuffer21[1003].DataValue = " ";
                        // Items 1004 and 1014 are reset to "99" while the other reset items get a
                        // single space. The same block with the same values follows each of the
                        // three TNM edition rules, so a change to the reset values has to be made
                        // in all three places.
                        m_naaccrDataBuffer21[1004].DataValue = "99";
                        m_naaccrDataBuffer21[1011].DataValue = " ";
                        m_naaccrDataBuffer21[1012].DataValue = " ";
                        m_naaccrDataBuffer21[1013].DataValue = " ";
                        m_naaccrDataBuffer21[1014].DataValue = "99";
                        m_naaccrDataBuffer21[1021].DataValue = " ";
                        m_naaccrDataBuffer21[1022].DataValue = " ";
                        m_naaccrDataBuffer21[1023].DataValue = " ";
                        m_naaccrDataBuffer21[1024].DataValue = " ";
                        m_naaccrDataBuffer21[1031].DataValue = " ";
                        m_naaccrDataBuffer21[1032].DataValue = " ";
                        m_naaccrDataBuffer21[1033].DataValue = " ";
                        m_naaccrDataBuffer21[1034].DataValue = " ";
                        m_naaccrDataBuffer21[1035].DataValue = " ";
                        m_naaccrDataBuffer21[1036].DataValue = " ";
                        //To TNM11 - set the is edition to indicate that this edition is not AJCC
                        m_naaccrDataBuffer21[1060].DataValue = sTNM_Edition_V21;
                        if (sTNMCaseEnhanced == "AJCC,TNM")
                        {
                            m_naaccrDataBuffer21[995].DataValue = sAJCC_ID_V18;
                        }
                    }

                    //________NOTE:  Item for AJCC does not change much it must be Unstageable(XX) Not staged(88) or blank

                    if (m_naaccrDataBuffer18[772].DataValue.Trim() != "")
                    {
                        // The value is reloaded from V18 so that the AJCC ID built for the corpus
                        // carcinoma rules does not carry into the ovary rule.
                        sAJCC_ID_V18 = m_naaccrDataBuffer18[995].DataValue;
                        sEODPrimaryTumor_V21 = m_naaccrDataBuffer18[772].DataValue;
                        // When this rule fires it overwrites both 995 and 772. The bone spine rule
                        // also writes 772, but it needs schema 00382 while this one needs 00551,
                        // so only one of the two can fire for a record.
                        if(EOD_Primary_Tumor_Ovary(m_naaccrDataBuffer18[3800].DataValue,
                                                  m_naaccrDataBuffer18[522].DataValue,
                                                  m_naaccrDataBuffer18[523].DataValue,
                                                  ref sAJCC_ID_V18,
                                                  ref sEODPrimaryTumor_V21))
                        {
                            m_naaccrDataBuffer21[995].DataValue = sAJCC_ID_V18;
                            m_naaccrDataBuffer21[772].DataValue = sEODPrimaryTumor_V21;
                        }
                        
                    }

                    //Fallopian tube here
                    if (m_naaccrDataBuffer18[772].DataValue.Trim() != "")
                    {
                        sAJCC_ID_V18 = m_naaccrDataBuffer18[995].DataValue;
                        // The fallopian tube rule never changes its ref. On a true result, 995
                        // gets back the unchanged V18 value.
                        if (EOD_Primary_Tumor_Fallopian_Tubes(m_naaccrDataBuffer18,
                                                             ref sAJCC_ID_V18))
                        {
                            m_naaccrDataBuffer21[995].DataValue = sAJCC_ID_V18;
                        }
                    }

                    // sAJCC_ID_V18 comes into this call holding whatever the steps above left in
                    // it. That value never reaches the output, though. 995 is only written when
                    // the result contains "AJCC", and in that case this rule has already set the
                    // ref itself.
                    sTNM_Edition_V21 = "";
                    sTNMCaseEnhanced = TNM_Edition_AJCC_Staging_Ovary_Fallopian_Tube(iDxYear,
                                                                                    m_naaccrDataBuffer18,
                                                                                    ref sAJCC_ID_V18,
                                                                                    ref sTNM_Edition_V21);
                    if (sTNMCaseEnhanced == "AJCC")
                    {
                        m_naaccrDataBuffer21[995].DataValue = sAJCC_ID_V18;
                    }
                    if (sTNMCaseEnhanced.IndexOf("TNM") > -1)
                    {
                        //To TNM11 - reset all pathological TNM staging to unstaged
                        m_naaccrDataBuffer21[1001].DataValue = " ";
                        m_naaccrDataBuffer21[1002].DataValue = " ";
                        m_naaccrDataBuffer21[1003].DataValue = " ";
                        m_naaccrDataBuffer21[1004].DataValue = "99";
                        m_naaccrDataBuffer21[1011].DataValue = " ";
                        m_naaccrDataBuffer21[1012].DataValue = " ";
                        m_naaccrDataBuffer21[1013].DataValue = " ";
                        m_naaccrDataBuffer21[1014].DataValue = "99";
                        m_naaccrDataBuffer21[1021].DataValue = " ";
                        m_naaccrDataBuffer21[1022].DataValue = " ";
                        m_naaccrDataBuffer21[1023].DataValue = " ";
                        m_naaccrDataBuffer21[1024].DataValue = " ";
                        m_naaccrDataBuffer21[1031].DataValue = " ";
                        m_naaccrDataBuffer21[1032].DataValue = " ";
                        m_naaccrDataBuffer21[1033].DataValue = " ";
                        m_naaccrDataBuffer21[1034].DataValue = " ";
                        m_naaccrDataBuffer21[1035].DataValue = " ";
                        m_naaccrDataBuffer21[1036].DataValue = " ";
                        //To TNM11 - set the is edition to indicate that this edition is not AJCC
                        m_naaccrDataBuffer21[1060].DataValue = sTNM_Edition_V21;
                        if (sTNMCaseEnhanced == "AJCC,TNM")
                        {
                            m_naaccrDataBuffer21[995].DataValue = sAJCC_ID_V18;
                        }
                    }

                    // The plasma cell rule leaves 772 untouched and can change only Histology
                    // (522), to 9732. 772 is written back with its V18 value.
                    sEODPrimaryTumor_V18 = m_naaccrDataBuffer18[772].DataValue;
                    string sHistology_V21 = m_naaccrDataBuffer18[522].DataValue;
                    if (EOD_Primary_Tumor_Plasma_Cell_Disorders(m_naaccrDataBuffer18,
                                                               ref sEODPrimaryTumor_V18,
                                                               ref sHistology_V21))
                    {
                        m_naaccrDataBuffer21[772].DataValue = sEODPrimaryTumor_V18;
                        m_naaccrDataBuffer21[522].DataValue = sHistology_V21;
                    }

                    // Both refs are seeded with V18 values. The rule only changes Schema
                    // Discriminator 1, so 774 is written back unchanged.
                    string sEODRegionalNodes_V18 = m_naaccrDataBuffer18[774].DataValue;
                    string sSchemaDiscriminator1_V18 = m_naaccrDataBuffer18[3926].DataValue;
                    if (EOD_Regional_Nodes_Cervical_Primary_Head(m_naaccrDataBuffer18,
                                                                ref sEODRegionalNodes_V18,
                                                                ref sSchemaDiscriminator1_V18))
                    {
                        m_naaccrDataBuffer21[774].DataValue = sEODRegionalNodes_V18;
                        m_naaccrDataBuffer21[3926].DataValue = sSchemaDiscriminator1_V18;
                    }
                       
                    sEODRegionalNodes_V18 = m_naaccrDataBuffer18[774].DataValue;
                    if (EOD_Regional_Nodes_Melanoma_Iris(m_naaccrDataBuffer18,
                                                        ref sEODRegionalNodes_V18))
                    {
                        m_naaccrDataBuffer21[774].DataValue = sEODRegionalNodes_V18;
                    }
                        
                    // The iris rule needs schema 00671 and the choroid rule needs 00672, so at
                    // most one of them rewrites 774.
                    sEODRegionalNodes_V18 = m_naaccrDataBuffer18[774].DataValue;
                    if (EOD_Regional_Melanoma_Choroid_Ciliary_Body(m_naaccrDataBuffer18[3800].DataValue,
                                                                  m_naaccrDataBuffer18[774].DataValue,
                                                                  ref sEODRegionalNodes_V18))
                    {
                        m_naaccrDataBuffer21[774].DataValue = sEODRegionalNodes_V18;
                    }
                        
                    string sEODMets_V18 = m_naaccrDataBuffer18[776].DataValue;
                    if (EOD_Mets_NET_Stomach(m_naaccrDataBuffer18[3800].DataValue,
                                            m_naaccrDataBuffer18[776].DataValue,
                                            ref sEODMets_V18))
                    {
                        m_naaccrDataBuffer21[776].DataValue = sEODMets_V18;
                    }

                    string sVisceral_Parietal_V18 = m_naaccrDataBuffer18[3937].DataValue;
                    if (Visceral_Parietal_Pleural_Invasion_Lung(m_naaccrDataBuffer18[3800].DataValue,
                                                               m_naaccrDataBuffer18[3937].DataValue,
                                                               ref sVisceral_Parietal_V18))
                    {
                        m_naaccrDataBuffer21[3937].DataValue = sVisceral_Parietal_V18;
                    }

                    // A FIGO code outside the lookup table, or a schema outside the female genital
                    // group, keeps the V18 value copied earlier.
                    string sFigoStage_V18 = m_naaccrDataBuffer18[3836].DataValue;
                    if (FIGO_Stage_Female_Genital_Schemas(m_naaccrDataBuffer18[3800].DataValue,
                                                         m_naaccrDataBuffer18[3836].DataValue,
                                                         ref sFigoStage_V18))
                    {
                        m_naaccrDataBuffer21[3836].DataValue = sFigoStage_V18;
                    }
               

                    string Volume_Post_Cytoreduction_V18 = m_naaccrDataBuffer18[3921].DataValue;
                    if (Residual_Tumor_Volume_Post_Cytoreduction(m_naaccrDataBuffer18[3800].DataValue,
                                                             m_naaccrDataBuffer18[3921].DataValue,
                                                             ref Volume_Post_Cytoreduction_V18))
                    {
                        m_naaccrDataBuffer21[3921].DataValue = Volume_Post_Cytoreduction_V18;
                    }
                  

                    // The three grade items are converted together. A grade value the table does
                    // not know keeps its copied V18 value, while the other two still convert.
                    string sGrade_Clin_V18 = m_naaccrDataBuffer18[3843].DataValue;
                    string sGrade_Path_V18 = m_naaccrDataBuffer18[3844].DataValue;
                    string sGrade_Post_V18 = m_naaccrDataBuffer18[3845].DataValue;
                    if (Grade_Clinical_Pathological_Post_Therapy_Lacrimal_Gland(m_naaccrDataBuffer18[3800].DataValue,
                                                                               m_naaccrDataBuffer18[3843].DataValue,
                                                                               ref sGrade_Clin_V18,
                                                                               m_naaccrDataBuffer18[3844].DataValue,
                                                                               ref sGrade_Path_V18,
                                                                               m_naaccrDataBuffer18[3845].DataValue,
                                                                               ref sGrade_Post_V18))
                    {
                        m_naaccrDataBuffer21[3843].DataValue = sGrade_Clin_V18;
                        m_naaccrDataBuffer21[3844].DataValue = sGrade_Path_V18;
                        m_naaccrDataBuffer21[3845].DataValue = sGrade_Post_V18;
                    }
                  

                    // The values are reloaded from V18 so the ocular adnexa rule does not see the
                    // lacrimal gland output. The two rules need different schema IDs, so only one
                    // of them can change the grades.
                    sGrade_Clin_V18 = m_naaccrDataBuffer18[3843].DataValue;
                    sGrade_Path_V18 = m_naaccrDataBuffer18[3844].DataValue;
                    sGrade_Post_V18 = m_naaccrDataBuffer18[3845].DataValue;
                    if (Grade_Clinical_Pathological_Post_Therapy_Lymphoma_Ocular_Adnexa(m_naaccrDataBuffer18[3800].DataValue,
                                                                                       m_naaccrDataBuffer18[3843].DataValue,
                                                                                       ref sGrade_Clin_V18,
                                                                                       m_naaccrDataBuffer18[3844].DataValue,
                                                                                       ref sGrade_Path_V18,
                                                                                       m_naaccrDataBuffer18[3845].DataValue,
                                                                                       ref sGrade_Post_V18))
                    {
                        m_naaccrDataBuffer21[3843].DataValue = sGrade_Clin_V18;
                        m_naaccrDataBuffer21[3844].DataValue = sGrade_Path_V18;
                        m_naaccrDataBuffer21[3845].DataValue = sGrade_Post_V18;
                    }


                    // Both refs are reset here. Unlike the two earlier TNM edition rules, this one
                    // always starts from an empty AJCC ID.
                    sTNM_Edition_V21 = ""; 
                    sAJCC_ID_V18 = "";
                    sTNMCaseEnhanced = TNM_Edition_AJCC_Staging_Paget_Disease_Breast_Behavior_In_Situ(iDxYear,
                                                                                                     m_naaccrDataBuffer18,
                                                                                                     ref sAJCC_ID_V18,
                                                                                                     ref sTNM_Edition_V21);
                    if (sTNMCaseEnhanced == "AJCC")
                    {
                        m_naaccrDataBuffer21[995].DataValue = sAJCC_ID_V18;
                    }
                    if (sTNMCaseEnhanced.IndexOf("TNM") > -1)
                    {
                        //To TNM11 - reset all pathological TNM staging to unstaged
                        m_naaccrDataBuffer21[1001].DataValue = " ";
                        m_naaccrDataBuffer21[1002].DataValue = " ";
                        m_naaccrDataBuffer21[1003].DataValue = " ";
                        m_naaccrDataBuffer21[1004].DataValue = "99";
                        m_naaccrDataBuffer21[1011].DataValue = " ";
                        m_naaccrDataBuffer21[1012].DataValue = " ";
                        m_naaccrDataBuffer21[1013].DataValue = " ";
                        m_naaccrDataBuffer21[1014].DataValue = "99";
                        m_naaccrDataBuffer21[1021].DataValue = " ";
                        m_naaccrDataBuffer21[1022].DataValue = " ";
                        m_naaccrDataBuffer21[1023].DataValue = " ";
                        m_naaccrDataBuffer21[1024].DataValue = " ";
                        m_naaccrDataBuffer21[1031].DataValue = " ";
                        m_naaccrDataBuffer21[1032].DataValue = " ";
                        m_naaccrDataBuffer21[1033].DataValue = " ";
                        m_naaccrDataBuffer21[1034].DataValue = " ";
                        m_naaccrDataBuffer21[1035].DataValue = " ";
                        m_naaccrDataBuffer21[1036].DataValue = " ";
                        //To TNM11 - set the is edition to indicate that this edition is not AJCC
                        m_naaccrDataBuffer21[1060].DataValue = sTNM_Edition_V21;
                        if (sTNMCaseEnhanced == "AJCC,TNM")
                        {
                            m_naaccrDataBuffer21[995].DataValue = sAJCC_ID_V18;
                        }
                    }


                    // Now updating the version fields

                    string SEER_Ver = "";
                    string SEER_Schema = "";
                    string AJCC_Ver = "";
                    string AJCC_Schema = "";
                    string TNM_Ver = "";
                    string TNM_Schema = "";

                    // This test is always true inside the enclosing 2018-and-later block.
                    // SetVersions narrows the window to 2018 through 2020. For 2021 and later it
                    // leaves all six refs empty, and the assignments below then blank the six
                    // version items.
                    if (iDxYear >= 2018)
                    {
                        SetVersions(iDxYear, 
                                    ref SEER_Ver, 
                                    ref SEER_Schema, 
                                    ref AJCC_Ver, 
                                    ref AJCC_Schema, 
                                    ref TNM_Ver, 
                                    ref TNM_Schema);
                        
                        m_naaccrDataBuffer21[2117].DataValue = SEER_Ver;
                        m_naaccrDataBuffer21[2118].DataValue = SEER_Schema;
                        m_naaccrDataBuffer21[2156].DataValue = AJCC_Ver;
                        m_naaccrDataBuffer21[2157].DataValue = AJCC_Schema;
                        m_naaccrDataBuffer21[2158].DataValue = TNM_Ver;
                        m_naaccrDataBuffer21[2159].DataValue = TNM_Schema;
                    }
                }


                // 12.0 and declaration: Conversion of Version 2018 Cases to Version 2021 Format, “Surgery Utilization Pattern Changes”, dated August 2020.
                string PhaseI_Radiation_Treatment_Modality_V18 = m_naaccrDataBuffer18[1506].DataValue;
                if (Phase1_Radiation_Treatment_Modality(m_naaccrDataBuffer18[1506].DataValue,
                                                                    ref PhaseI_Radiation_Treatment_Modality_V18,
                                                                    m_naaccrDataBuffer18[1430].DataValue))
                {
                    m_naaccrDataBuffer21[1506].DataValue = PhaseI_Radiation_Treatment_Modality_V18;
                }

                // Returns the shared V21 buffer itself, not a copy.
                return m_naaccrDataBuffer21;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.PopulateOutputBuffer");
            }
        }
        /// <summary>
        /// Strips the path and the extension off the file name
        /// </summary>
        /// <param name="sDataFile"></param>
        /// <returns></returns>
        public string GetFileNameWithoutExtensionAndWithoutPath(string sDataFile)
        {
            try
            {
                string sOutputFileName = Path.GetFileName(sDataFile);

                // Cuts at the first dot, not the last: "bundle.v18.txt" gives "bundle", so the
                // default output is "bundle_V21.xml". A name with no dot is returned whole.
                int iExtensionPos = sOutputFileName.IndexOf(".");
                if (iExtensionPos > -1)
                {
                    sOutputFileName = sOutputFileName.Substring(0, iExtensionPos);
                }

                return sOutputFileName;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.GetFileNameWithoutExtensionAndWithoutPath");
            }
        }
        /// <summary>
        /// Clear all of the internal buffers associated to V18 and V21.
        /// </summary>
        public void ClearBuffers()
        {
            try
            {
                // This only empties the two lookups. The dictionary items and their last DataValue
                // remain, because the buffers only hold references to them.
                m_naaccrDataBuffer18.Clear();
                m_naaccrDataBuffer21.Clear();
            }
            catch(Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.ClearBuffers");
            }

        }
        /// <summary>
        /// Function to clear manual review lists
        /// </summary>
        public void ClearManualReview()
        {
            try
            {
                // This also empties any list a caller got earlier from GetManualReview, since it
                // is the same instance.
                m_lstManReview.Clear();
            }
            catch(Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.ClearManualReview");
            }
        }
        /// <summary>
        /// Call this function as a way of initializing the converter when the utility is used to change lower level individual
        /// rules one by one.
        /// </summary>
        /// <param name="sBaseDictionary_V18"></param>
        /// <param name="sUserDefinedDictionary_V18"></param>
        /// <param name="sBaseDictionary_V21"></param>
        /// <param name="sUserDefinedDictionary_V21"></param>
        public void InitializeForRecordConversion(string sBaseDictionary_V18, 
                                                  string sUserDefinedDictionary_V18,
                                                  string sBaseDictionary_V21,
                                                  string sUserDefinedDictionary_V21)
        {
            // Loads the dictionaries the same way as Initialize but without its existence checks
            // and messages. It then rebuilds the buffers, so PopulateOutputBuffer can be called
            // directly afterwards.
            if (File.Exists(sUserDefinedDictionary_V18))
                m_dictionary18.LoadDictionary(sBaseDictionary_V18, sUserDefinedDictionary_V18, false);
            else
                m_dictionary18.LoadDictionary(sBaseDictionary_V18, "", false);
            if (File.Exists(sUserDefinedDictionary_V21))
                m_dictionary21.LoadDictionary(sBaseDictionary_V21, sUserDefinedDictionary_V21, false);
            else
                m_dictionary21.LoadDictionary(sBaseDictionary_V21, "", false);

            foreach (KeyValuePair<string, NAACCRItem> item in m_dictionary21._dictionaryItems)
            {
                item.Value.Selected = true;
            }


            ClearBuffers();
            InitializeBuffers();
        }

        public void InitializeBuffers()
        {
            try
            {
                // Each item number is mapped to the dictionary's own item instance, and Selected
                // is set on every V18 item as well. Keys must not already be present, so
                // ClearBuffers has to come first.
                foreach (KeyValuePair<string, NAACCRItem> item in m_dictionary18._dictionaryItems)
                {
                    item.Value.Selected = true;
                    try 
                    {
                        // In V18, a second item with an item number already seen is dropped
                        // silently, and the first one wins.
                        m_naaccrDataBuffer18.Add(item.Value.ItemNumber, item.Value);
                    }
                    catch(Exception) 
                    {
                    }
                }



                foreach (KeyValuePair<string, NAACCRItem> item in m_dictionary21._dictionaryItems)
                {
                    item.Value.Selected = true;
                    // In V21, the same duplicate throws and is rethrown with a location suffix, so
                    // every V21 item number must be unique.
                    m_naaccrDataBuffer21.Add(item.Value.ItemNumber, item.Value);

                }
            }
            catch(Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.InitializeBuffers");
            }
        }











        /// <summary>
        /// This is an EOD conversion based on Metric 1F
        /// Looks at item 3800 – 00421
        /// 
        /// If item 400 is C47.3, C47.5, C49.3, C49.4 or C49.5 and the
        /// diagnosis year (item 390) is 2018 through 2020, code the following:
        /// Set item 3927 to ‘8’
        /// 
        /// </summary>
        /// <param name="sSchemaID"></param>
        /// <param name="sPSite"></param>
        /// <param name="sDxDate"></param>
        /// <param name="sSchemaDiscriminator2_V18"></param>
        /// <returns></returns>
        private bool Schema_Discriminator_2_Soft_Tissue_Abdomen_Thoracic_A(string  sSchemaID,
                                                                           string  sPSite,
                                                                           string sDxDate,
                                                                           string sSchemaDiscriminator2_V18,
                                                                           ref string sSchemaDiscriminator2_V21)
        {
            // This is the only rule that takes the raw date. A null date converts nothing, and a
            // non-numeric year becomes 1900, outside the window. Example: schema 00421, site C494,
            // date starting "2019" sets the V21 discriminator to "8".
            bool bConverted = false;
            try
            {

                int iDxYear;
                if (sDxDate == null)
                {
                    iDxYear = 1900;

                }
                else
                {
                    string sDxYear = sDxDate.Substring(0, 4);

                    int n;
                    bool isIDxNumeric = int.TryParse(sDxYear, out n);
                    if (isIDxNumeric == true)
                    {
                        iDxYear = Convert.ToInt32(sDxYear);
                    }
                    else
                    {
                        iDxYear = 1900;
                    }

                    if (sSchemaID == "00421")
                    {
                        if (sPSite == "C473" || sPSite == "C475" || sPSite == "C493" || sPSite == "C494" || sPSite == "C495")
                        {
                            // This window is narrower than the caller's 2018-and-later gate. A
                            // 2021 record with the same schema and site keeps its V18 value.
                            if (iDxYear >= 2018 && iDxYear <= 2020)
                            {
                                sSchemaDiscriminator2_V21 = "8";
                                bConverted = true;
                            }
                        }
                    }
                }

                return bConverted;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.Schema_Discriminator_2_Soft_Tissue_Abdomen_Thoracic_A");
            }
        }
        /// <summary>
        /// This is an EOD conversion based on Metric 2F.
        /// Looks at item 3800 – oral cavity Head and Neck Schema ID codes 00112, 00118, 00119, 00121, 00122 and 00128,
        /// and item 772 with value 800. If so, Primary Site is converted to C760.
        /// Report as Manual Review Information:
        /// 
        /// Title: EOD Primary Tumor and Oral Cavity, Head and Neck 
        /// 
        /// Description (error message):   Primary site converted to C760; review Primary Site and all staging data items
        /// </summary>
        /// <param name="naaccrDataBuffer18"></param>
        /// <param name="sEODPrimaryTumor_V21"></param>
        /// <param name="sPrimarySite_V21"></param>
        /// <returns></returns>
        private bool EOD_Primary_Tumor_and_Oral_Cavity_Head_and_Neck(Dictionary<int, NAACCRItem> naaccrDataBuffer18,
                                                                    ref string sEODPrimaryTumor_V21,
                                                                    ref string sPrimarySite_V21)
        {
            bool bConverted = false;
            try
            {
                string sEODPrimaryTumor_V18 = naaccrDataBuffer18[772].DataValue;
                string sSchemaID = naaccrDataBuffer18[3800].DataValue;
                string sOralCavityHeadAndNeck = "00112 00118 00119 00121 00122 00128";

                //the next part is the implementation of the metric  That said both conditions much be met
                if (IsInGroup(sOralCavityHeadAndNeck, sSchemaID))
                {
                    // Requires an exact "800", so a padded value does not match. Only Primary Site
                    // changes here; the EOD Primary Tumor value is kept.
                    if (sEODPrimaryTumor_V18 == "800")
                    {
                        sPrimarySite_V21 = "C760";
                        bConverted = true;

                        ManualReviewItems manRevItem = CreateNewManualReviewObject(naaccrDataBuffer18);
                        manRevItem.sTitle = "EOD Primary Tumor[772] and Oral Cavity, Head and Neck";
                        manRevItem.sDescription = "Primary Site Converted to C760; Review Primary Site and all staging data items";
                        manRevItem.sSectionNumber = "2.2";
                        m_lstManReview.Add( manRevItem );


                    }

                }

                return bConverted;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.EOD_Primary_Tumor_and_Oral_Cavity_Head_and_Neck");
            }
        }

        //  2.3 SEER Updates 2021 Metric 2F
        //    IF Schema ID is 00190 (Appendix) and EOD Primary Tumor is 050, 
        //    THEN Manual Review: Review Behavior and EOD Primary Tumor since code 050 removed from EOD Primary Tumor for Appendix
        //      Title: EOD Primary Tumor and Appendix
        private bool EOD_Primary_Tumor_Appendix(Dictionary<int, NAACCRItem> naaccrDataBuffer18,
                                                                    ref string sEODPrimaryTumor_V21)
        {
            bool bConverted = false;
            try
            {
                string sSchemaID = naaccrDataBuffer18[3800].DataValue;
                string sEODPrimaryTumor_V18 = naaccrDataBuffer18[772].DataValue;
                //the next part is the implementation of the metric  That said both conditions much be met
                if (sSchemaID == "00190" && sEODPrimaryTumor_V18 == "050")
                {
                    // Nothing is converted here. A true result only signals that a manual review
                    // entry was added.
                    ManualReviewItems manRevItem = CreateNewManualReviewObject(naaccrDataBuffer18);
                    manRevItem.sTitle = "EOD Primary Tumor [772] and Appendix";
                    manRevItem.sDescription = "If Schema ID [3800] = 00190 (Appendix) and EOD Primary Tumor is 050, Review Behavior and EOD Primary Tumor since code 050 removed from EOD Primary Tumor for Appendix";
                    manRevItem.sSectionNumber = "2.3";
                    m_lstManReview.Add(manRevItem);
                    bConverted = true;
                }
                return bConverted;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.EOD_Primary_Tumor_and_Oral_Cavity_Head_and_Neck");
            }
        }

        /// <summary>
        /// This is an EOD conversion based on Metric 2F.
        /// Looks at item 3800 – 00382 and item – EOD Primary Tumor (772) = 600.  Convert 772 value from 600 to 750.
        /// </summary>
        /// <param name="sSchemaID"></param>
        /// <param name="sEODPrimaryTumor_V18"></param>
        /// <param name="sEODPrimaryTumor_V21"></param>
        /// <returns></returns>
        private bool EOD_Primary_Tumor_Bone_Spine(string sSchemaID, 
                                                  string sEODPrimaryTumor_V18,
                                                  ref string sEODPrimaryTumor_V21)
        {
            bool bConverted = false;
            try
            {
                // Exact match on both values. The rule applies to any diagnosis year the caller
                // lets through.
                if (sSchemaID == "00382" && sEODPrimaryTumor_V18 == "600")
                {
                    sEODPrimaryTumor_V21 = "750";
                    bConverted = true;
                }

                return bConverted;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.EOD_Primary_Tumor_Bone_Spine");
            }
        }
        /// <summary>
        /// This is an EOD conversion based on Metric 2F.
        /// Looks at item 3800 – 00530 and item 522 - 8380 and item 523 – 2. 
        ///     if so then change item 995 to 53 and report manual review
        /// Report as Manual Review Information:
        /// Title: EOD Primary Tumor and Corpus Carcinoma and Carcinosarcoma
        /// Description (error message):   Review EOD Primary Tumor and Corpus Carcinoma; code 050, 070 and 080 added.
        /// </summary>
        /// <param name="naaccrDataBuffer18"></param>
        /// <param name="sAJCC_ID_V21"></param>
        /// <returns></returns>
        private bool EOD_Primary_Tumor_Corpus_Carcinoma_Carcinosarcoma_A(Dictionary<int, NAACCRItem> naaccrDataBuffer18,
                                                                        ref string sAJCC_ID_V21)
        {
            bool bConverted = false;
            try
            {
                string sSchemaID = naaccrDataBuffer18[3800].DataValue;
                string sHistology = naaccrDataBuffer18[522].DataValue;
                string sBehavior = naaccrDataBuffer18[523].DataValue;
                //the next part is the implementation of the metric  That said both conditions much be met
                if (sSchemaID == "00530" &&
                   sHistology == "8380" &&
                   sBehavior == "2")
                {

                    // Besides the review entry, this sets the V21 AJCC ID to "53". The caller only
                    // calls this rule when 772 is non-blank, and the B rule that runs next may
                    // overwrite 995 again.
                    ManualReviewItems manRevItem = CreateNewManualReviewObject(naaccrDataBuffer18);
                    manRevItem.sTitle = "EOD Primary Tumor [772] and Corpus Carcinoma and Carcinosarcoma";
                    manRevItem.sDescription = "If Schema ID [3800] = 00530 (Corpus Carcinoma and Carcinosarcoma) and Histology ICDO3 [522] = 8380 and Behavior ICDO3 [523] = 2, review EOD Primary Tumor (Codes 050, 070 and 080 added)";
                    manRevItem.sSectionNumber = "2.5A";


                    m_lstManReview.Add(manRevItem);
                    sAJCC_ID_V21 = "53";
                    bConverted = true;
                }
                return bConverted;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.EOD_Primary_Tumor_Corpus_Carcinoma_Carcinosarcoma_A");
            }
        }
        /// <summary>
        /// This is an EOD conversion based on Metric 3F
        /// If Primary Site = [C54x or C559] and Histology = 8380 and Behavior = 2 and
        /// diagnosis year is 2018 through 2020 then
        ///     if AJCC ID is XX, sAJCC_ID_V21 = “53”
        ///     if a TNM edition is given, TNM edition = 08 and manual review:  
        ///         Title: TNM Edition, AJCC Staging and Corpus Carcinoma and Carcinosarcoma
        /// </summary>
        /// <param name="iDxYear"></param>
        /// <param name="naaccrDataBuffer18"></param>
        /// <param name="sAJCC_ID_V21"></param>
        /// <param name="sTNM_Edition_V21"></param>
        /// <returns></returns>

        private string EOD_Primary_Tumor_Corpus_Carcinoma_Carcinosarcoma_B(int iDxYear,
                                                                         Dictionary<int, NAACCRItem> naaccrDataBuffer18,
                                                                         ref string sAJCC_ID_V21,
                                                                         ref string sTNM_Edition_V21)
        {
            string sTNMCaseEnhanced = "";
            try
            {
                string sPrimarySite = naaccrDataBuffer18[400].DataValue;
                string sHistology = naaccrDataBuffer18[522].DataValue;
                string sBehavior = naaccrDataBuffer18[523].DataValue;
                string sEdition = naaccrDataBuffer18[1060].DataValue;
                string sAJCCID = naaccrDataBuffer18[995].DataValue;
                // This rule selects by Primary Site (C540–C549 or C559) rather than Schema ID, and
                // only for 2018 through 2020. A blank edition or "00" counts as no edition: no
                // review entry is added and the edition stays as copied.
                if (iDxYear >= 2018 && iDxYear <= 2020)
                {
                    int iPrimarySite = GetIntegerPrimarySite(sPrimarySite);

                   if ((iPrimarySite >= 540 && iPrimarySite <= 549) ||
                        iPrimarySite == 559)
                    {
                        if (sHistology == "8380" &&  //  Histology = 8380
                            sBehavior == "2")        //  Behavior = 2
                        {
                            // Only an AJCC ID of "XX" is changed. With any other ID the result can
                            // be at most ",TNM".
                            if (sAJCCID.Trim() == "XX")
                            {
                                sAJCC_ID_V21 = "53";
                                sTNMCaseEnhanced = "AJCC";
                            }
                            if (sEdition.Trim() != "" && sEdition.Trim() != "00")
                            {
                                ManualReviewItems manRevItem = CreateNewManualReviewObject(naaccrDataBuffer18);
                                manRevItem.sTitle = "TNM Edition, AJCC Staging and Corpus Carcinoma and Carcinosarcoma";
                                manRevItem.sDescription = "If Primary Site [400] = C540-C549, C559 and Histology ICDO3 [522] = 8380 and Behavior ICDO3 [523] = 2, AJCC ID converted from XX to 53 and now stageable; OPTIONAL review of TNM for those collecting/requiring AJCC TNM 8th Ed. (related to EOD Primary Tumor [772] and Corpus Carcinoma and Carcinosarcoma above)";
                                manRevItem.sSectionNumber = "5.00";

                                m_lstManReview.Add(manRevItem);

                                // Setting TNM edition
                                sTNM_Edition_V21 = "08";
                                sTNMCaseEnhanced = sTNMCaseEnhanced + ",TNM";
                            }
                        }
                    }
                }
                return sTNMCaseEnhanced;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.EOD_Primary_Tumor_Corpus_Carcinoma_Carcinosarcoma_B");
            }
        }

        /// <summary>
        /// This is an EOD conversion based on Metric 2F.
        /// Looks at item 3800 – 00551 and item 522 - 8441 and item 523 – 2. 
        ///     if so then change 772 to 050 and 995 to 55
        /// </summary>
        /// <param name="sSchemaID"></param>
        /// <param name="sHistology"></param>
        /// <param name="sBehavior"></param>
        /// <param name="AJCC_ID_V21"></param>
        /// <param name="sEODPrimaryTumor_V21"></param>
        /// <returns></returns>
        private bool EOD_Primary_Tumor_Ovary(string sSchemaID, 
                                             string sHistology, 
                                             string sBehavior,
                                             ref string AJCC_ID_V21,
                                             ref string sEODPrimaryTumor_V21)
        {
            bool bConverted = false;
            try
            {
                // The caller also limits this rule to records with a non-blank 772.
                if (sSchemaID == "00551" &&
                   sHistology == "8441" &&
                   sBehavior == "2")
                {
                    sEODPrimaryTumor_V21 = "050";
                    AJCC_ID_V21 = "55";
                    bConverted = true;
                }
                
                return bConverted;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.EOD_Primary_Tumor_Ovary");
            }
        }
        /// <summary>
        /// This is an EOD conversion based on Metric 2F.
        /// Looks at item 3800 – 00553 (Fallopian Tube) and item 522 - 8441 and item 523 – 2 and a non blank item 772,
        ///     if so then manual review (Fallopian Tube A)
        ///     
        ///     If item 3800 is 00553 (Fallopian Tube) and item 772 = 200 then manual review (Fallopian Tube B)
        /// </summary>
        /// <param name="naaccrDataBuffer18"></param>
        /// <param name="sAJCC_ID_V21"></param>
        private bool EOD_Primary_Tumor_Fallopian_Tubes(Dictionary<int, NAACCRItem> naaccrDataBuffer18,
                                                      ref string sAJCC_ID_V21)
        {
            bool bConverted = false;
            try
            {
                string sSchemaID = naaccrDataBuffer18[3800].DataValue;
                string sHistology = naaccrDataBuffer18[522].DataValue;
                string sBehavior = naaccrDataBuffer18[523].DataValue;
                string sEODPrimaryTumor = naaccrDataBuffer18[772].DataValue;

                
            
                // The two fallopian tube checks are independent. A record with histology 8441,
                // behavior 2 and 772 equal to "200" gets both entry A and entry B.
                if (sSchemaID == "00553" &&   // Fallopian Tube
                    sHistology == "8441" &&   // Histology = 8441
                    sBehavior == "2" &&        // Behavior = 2
                    sEODPrimaryTumor.Trim() != "")
                {
                    ManualReviewItems manRevItem = CreateNewManualReviewObject(naaccrDataBuffer18);
                    manRevItem.sTitle = "EOD Primary Tumor [772] and Fallopian Tube A";
                    manRevItem.sDescription = "If Schema ID [3800] = 00553 (Fallopian Tube) and Histology ICDO3 [522] = 8441 and Behavior ICDO3 [523] = 2, review EOD Primary Tumor (Codes 050, 070 and 080 added)";
                    manRevItem.sSectionNumber = "2.7A";
                    m_lstManReview.Add(manRevItem);
                    bConverted = true;
                }
                    
               if (sSchemaID == "00553" &&   // Fallopian Tube
                   sEODPrimaryTumor == "200")   // EOD Primary Tumor = 200
                   {
                    ManualReviewItems manRevItem = CreateNewManualReviewObject(naaccrDataBuffer18);
                    manRevItem.sTitle = "EOD Primary Tumor [772] and Fallopian Tube B";
                    manRevItem.sDescription = "If Schema ID [3800] = 00553 (Fallopian Tube) and EOD Primary Tumor = 200, review EOD Primary Tumor and Primary Site "; 
                    manRevItem.sSectionNumber = "2.7B";
                    m_lstManReview.Add(manRevItem);
                    bConverted = true;
                 }
                    
               return bConverted;
            }
            catch(Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.EOD_Primary_Tumor_Fallopian_Tubes");
            }
        }
        /// <summary>
        /// This is an EOD conversion based on Metric 3F
        /// If Primary Site = [C569 or C570] and Histology = 8441 and Behavior = 2 and
        /// diagnosis year is 2018 through 2020 then
        ///    if AJCC ID is XX, sAJCC_ID_V21 = “55”
        ///    if a TNM edition is given, TNM edition = 08 and manual review:  
        ///        Title: TNM Edition, AJCC Staging and Ovary and Fallopian Tube
        /// </summary>
        /// <param name="iDxYear"></param>
        /// <param name="naaccrDataBuffer18"></param>
        /// <param name="sAJCC_ID_V21"></param>
        /// <param name="sTNM_Edition_V21"></param>
        /// <returns></returns>
        private string TNM_Edition_AJCC_Staging_Ovary_Fallopian_Tube(int iDxYear,
                                                                   Dictionary<int, NAACCRItem> naaccrDataBuffer18,
                                                                   ref string sAJCC_ID_V21,
                                                                   ref string sTNM_Edition_V21)
        {
            string sTNMCaseEnhanced = "";
           
            try
            {
                string sPrimarySite = naaccrDataBuffer18[400].DataValue;
                string sHistology = naaccrDataBuffer18[522].DataValue;
                string sBehavior = naaccrDataBuffer18[523].DataValue;
                string sEdition = naaccrDataBuffer18[1060].DataValue;
                string sAJCCID = naaccrDataBuffer18[995].DataValue;
                if (iDxYear >= 2018 && iDxYear <= 2020)
                {
                    int iPrimarySite = GetIntegerPrimarySite(sPrimarySite);
                    // Covers Primary Site C569 and C570 only, for 2018 through 2020.
                    if (iPrimarySite == 569 ||
                        iPrimarySite == 570)
                    {
                        if (sHistology == "8441" &&  //  Histology = 8441
                            sBehavior == "2")        //  Behavior = 2
                        {
                            if (sAJCCID.Trim() == "XX")
                            {
                                sAJCC_ID_V21 = "55";
                                sTNMCaseEnhanced = "AJCC";
                            }
                            if (sEdition.Trim() != "" && sEdition.Trim() != "00")
                            {
                                ManualReviewItems manRevItem = CreateNewManualReviewObject(naaccrDataBuffer18);
                                manRevItem.sTitle = "TNM Edition, AJCC Staging and Ovary and Fallopian Tube";
                                manRevItem.sDescription = "If Primary Site [400] = C569, C570 and Histology ICDO3 [522] = 8441 and Behavior ICDO3 [523] = 2, AJCC ID converted from XX to 55 and now stageable; OPTIONAL review of TNM for those collecting/requiring AJCC TNM 8th Ed.  (related to EOD Primary Tumor [772] and Fallopian Tube A above)";
                                manRevItem.sSectionNumber = "6.0";

                                m_lstManReview.Add(manRevItem);

                                // Setting TNM edition
                                sTNM_Edition_V21 = "08";
                                sTNMCaseEnhanced = sTNMCaseEnhanced + ",TNM";
                            }
                        }
                    }
                }
                return sTNMCaseEnhanced;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.TNM_Edition_AJCC_Staging_Ovary_Fallopian_Tube");
            }
        }
        /// <summary>
        /// This is an EOD conversion based on Metric 2F.
        /// Looks at item 3800 – 00822 and item 522 - 9731 and item 9734 and item 772 with value of 500
        /// Convert Histology from 9731 and 9734 to 9732
        /// Report as Manual Review Information:
        /// Title: EOD Primary Tumor and Plasma Cell Disorders
        /// Description (error message):   Histology converted from 9731 or 9734 to 9732; review EOD Primary Tumor, EOD Regional Nodes, Histology and appropriate SSDIs.
        /// </summary>
        /// <param name="naaccrDataBuffer18"></param>
        /// <param name="sEODPrimaryTumor_V21"></param>
        /// <param name="sHistology_V21"></param>
        /// <returns></returns>
        private bool EOD_Primary_Tumor_Plasma_Cell_Disorders(Dictionary<int, NAACCRItem> naaccrDataBuffer18,
                                                            ref string sEODPrimaryTumor_V21,
                                                            ref string sHistology_V21)
        {
            bool bConverted = false;
            try
            {
                string sSchemaID = naaccrDataBuffer18[3800].DataValue;
                string sHistology = naaccrDataBuffer18[522].DataValue;
                string sEODPrimaryTumor_V18 = naaccrDataBuffer18[772].DataValue;
                if (sSchemaID == "00822" && sEODPrimaryTumor_V18 == "500")
                {
                    if (sHistology == "9731" || sHistology == "9734")
                    {
                         
                        ManualReviewItems manRevItem = CreateNewManualReviewObject(naaccrDataBuffer18);
                        manRevItem.sTitle = "EOD Primary Tumor [772] and Plasma Cell Disorders";
                        manRevItem.sDescription = "If Schema ID [3800] = 00822 (Plasma Cell Disorders) and EOD Primary Tumor [772] = 500 and Histology ICDO3 [522] = 9731 or 9734, Histology ICDO3 converted to 9732; Review EOD Primary Tumor, EOD Regional Nodes, Histology, and appropriate SSDIs";
                        manRevItem.sSectionNumber = "2.9";
                        m_lstManReview.Add(manRevItem);

                        sHistology_V21 = "9732";
                        bConverted = true;
                    }

                }

                return bConverted;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.EOD_Primary_Tumor_Plasma_Cell_Disorders");
            }
        }
        /// <summary>
        /// This is an EOD conversion based on Metric 2F.
        /// Looks at item 3800 – 00060 (Cervical Lymph Nodes, Unknown Primary of Head and Neck) and item 774 with value of 000
        /// Convert Schema Discriminator 1 to 1
        /// Report as Manual Review Information:
        /// Title: EOD Regional Nodes and Cervical Lymph Nodes, Unknown Primary of Head and Neck
        /// Description (error message):   Schema Discriminator 1 set to 1; review Primary Site and all staging data items.
        /// </summary>
        /// <param name="naaccrDataBuffer18"></param>
        /// <param name="sEODRegionalNodes_V21"></param>
        /// <param name="sSchemaDiscriminator1_V21"></param>
        /// <returns></returns>
        private bool EOD_Regional_Nodes_Cervical_Primary_Head(Dictionary<int, NAACCRItem> naaccrDataBuffer18,
                                                            ref string sEODRegionalNodes_V21,
                                                            ref string sSchemaDiscriminator1_V21)
        {
            bool bConverted = false;
            try
            {
                string sSchemaID = naaccrDataBuffer18[3800].DataValue;
                string sEODRegionalNodes_V18 = naaccrDataBuffer18[774].DataValue;
                if (sSchemaID == "00060" && sEODRegionalNodes_V18 == "000")
                {
                    ManualReviewItems manRevItem = CreateNewManualReviewObject(naaccrDataBuffer18);
                    manRevItem.sTitle = "EOD Regional Nodes [774] and Cervical Lymph Nodes, Unknown Primary of Head and Neck ";
                    manRevItem.sDescription = "If Schema ID [3800] is 00060 (Cervical Lymph Nodes, Unknown Primary of Head and Neck) and EOD Regional Nodes = 000, Schema Discriminator 1 is converted to 1; Review Primary Site and all staging data items ";
                    manRevItem.sSectionNumber = "2.A";
                    m_lstManReview.Add(manRevItem);

                    sSchemaDiscriminator1_V21 = "1";
                    bConverted = true;
                }

                return bConverted;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.EOD_Regional_Nodes_Cervical_Primary_Head");
            }
        }
        /// <summary>
        /// This is an EOD conversion based on Metric 2.0.
        /// Looks at item 3800 – 00671 (Melanoma – Iris), any histology, and item 774 with a value of ‘500’ or ‘400’. 
        /// Convert item ‘EOD Regional Nodes’ to ‘300’.
        /// For value ‘400’ report as Manual Review Information:
        /// Title: EOD Regional Nodes and Melanoma Iris
        /// </summary>
        /// <param name="naaccrDataBuffer18"></param>
        /// <param name="sEODRegional_V21"></param>
        /// <returns></returns>
        private bool EOD_Regional_Nodes_Melanoma_Iris(Dictionary<int, NAACCRItem> naaccrDataBuffer18,
                                                     ref string sEODRegional_V21)
        {
            bool bConverted = false;
            try
            {
                string sSchemaID = naaccrDataBuffer18[3800].DataValue;
                string sEODRegionalNodes_V18 = naaccrDataBuffer18[774].DataValue;
                // Both 400 and 500 become 300, but only 400 adds a review entry.
                if (sSchemaID == "00671" && sEODRegionalNodes_V18 == "400")
                {
                    ManualReviewItems manRevItem = CreateNewManualReviewObject(naaccrDataBuffer18);
                    manRevItem.sTitle = "EOD Regional Nodes [774] and Melanoma Iris";
                    manRevItem.sDescription = "If Schema ID [3800] = 00671 (Melanoma Iris) and EOD Regional Nodes is 400, convert EOD Regional Nodes to 300, review since discrete tumor deposits does not typically apply to Melanoma Iris";
                    manRevItem.sSectionNumber = "2.B";
                    m_lstManReview.Add(manRevItem);

                    sEODRegional_V21 = "300";
                    bConverted = true;
                }
                if (sSchemaID == "00671" && sEODRegionalNodes_V18 == "500")
                {
                    sEODRegional_V21 = "300";
                    bConverted = true;
                }

                return bConverted;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.EOD_Regional_Nodes_Melanoma_Iris");
            }
        }
        /// <summary>
        /// This is an EOD conversion based on Metric 2.0.
        /// Looks at item 3800 –00672 (Melanoma – Choroid and Ciliary Body), any histology, and item 774 with a values ‘500’. 
        /// Convert item 774 from 500 to ‘300’.
        /// </summary>
        /// <param name="sSchemaID"></param>
        /// <param name="sEODRegionalNodes_V18"></param>
        /// <param name="sEODRegionalNodes_V21"></param>
        /// <returns></returns>
        private bool EOD_Regional_Melanoma_Choroid_Ciliary_Body(string sSchemaID,
                                                               string sEODRegionalNodes_V18,
                                                               ref string sEODRegionalNodes_V21)
        {
            bool bConverted = false;
            try
            {
                if (sSchemaID == "00672" && sEODRegionalNodes_V18 == "500")
                {
                    sEODRegionalNodes_V21 = "300";
                    bConverted = true;
                }

                return bConverted;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.EOD_Regional_Melanoma_Choroid_Ciliary_Body");
            }
        }
        /// <summary>
        /// This is an EOD conversion based on Metric 2.0.
        /// Looks at Item 3800 – Schema ID = 00290 (Stomach) and Item 776 – EOD Mets at DX 
        /// Change value 20 = 30 and change value 30 = 20
        /// 
        /// </summary>
        /// <param name="sSchemaID"></param>
        /// <param name="sEODMets_V18"></param>
        /// <param name="sEODMets_V21"></param>
        /// <returns></returns>
        private bool EOD_Mets_NET_Stomach(string sSchemaID,
                                          string sEODMets_V18,
                                          ref string sEODMets_V21)
        {
            bool bConverted = false;
            try
            {
                if (sSchemaID == "00290" && sEODMets_V18 == "20")
                {
                    sEODMets_V21 = "30";
                    bConverted = true;
                }

                // Both tests read the V18 value, so a 20 turned into 30 by the first test is not
                // turned back by this one. The two codes swap cleanly.
                if (sSchemaID == "00290" && sEODMets_V18 == "30")
                {
                    sEODMets_V21 = "20";
                    bConverted = true;
                }

                return bConverted;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.EOD_Mets_NET_Stomach");
            }
        }
        /// <summary>
        /// This is an EOD conversion based on Metric 2.0.
        /// 
        /// Looks at item 3800 - Schema ID = 00360 (Lung) and item 3937
        /// If item 3937 has value of 1 or 2, change item 3937 to 4; if it has value 3, change it to 5
        /// </summary>
        /// <param name="sSchemaID"></param>
        /// <param name="sVisceral_Parietal_V18"></param>
        /// <param name="sVisceral_Parietal_V21"></param>
        /// <returns></returns>
        private bool Visceral_Parietal_Pleural_Invasion_Lung(string sSchemaID,
                                                             string sVisceral_Parietal_V18,
                                                             ref string sVisceral_Parietal_V21)
        {
            bool bConverted = false;
            try
            {
                if (sSchemaID == "00360")
                {
                    // 1 and 2 become 4, and 3 becomes 5. Any other value keeps what was copied
                    // from V18.
                    if (sVisceral_Parietal_V18 == "1" || sVisceral_Parietal_V18 == "2")
                    {
                        sVisceral_Parietal_V21 = "4";
                        bConverted = true;
                    }
                    if (sVisceral_Parietal_V18 == "3")
                    {
                        sVisceral_Parietal_V21 = "5";
                        bConverted = true;
                    }
                }

                return bConverted;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.Visceral_Parietal_Pleural_Invasion_Lung");
            }
        }
        /// <summary>
        /// This is an EOD conversion based on Metric 2.0.
        /// Looks at Item 3800 – Schema ID = 00500, 00510, 00520, 00530, 00541, 00542, 00551, 00552, 00553, 00560 (Female Genital), 
        /// and item 3836 (FIGO Stage) with all values.  
        /// Convert the two digit FIGO Stage codes ‘01’ through ‘42’ to the stage values 1 through 4B.
        /// </summary>
        /// <param name="sSchemaID"></param>
        /// <param name="sFigoStage_V18"></param>
        /// <param name="sFigoStage_V21"></param>
        /// <returns></returns>
        private bool FIGO_Stage_Female_Genital_Schemas(string sSchemaID,
                                                       string sFigoStage_V18,
                                                       ref string sFigoStage_V21)
        {
            bool bConverted = false;
            try
            {
                string sFemaleGenitalSchemas = "00500 00510 00520 00530 00541 00542 00551 00552 00553 00560";
                if (IsInGroup(sFemaleGenitalSchemas, sSchemaID))
                {
                    // The table is rebuilt on every call.
                    var dataConversionLookup = new Dictionary<string, string>();
                    dataConversionLookup.Add("01", "1"); 
                    dataConversionLookup.Add("02", "1A"); 
                    dataConversionLookup.Add("03", "1A1"); 
                    dataConversionLookup.Add("04", "1A2"); 
                    dataConversionLookup.Add("05", "1B"); 
                    dataConversionLookup.Add("06", "1B1"); 
                    dataConversionLookup.Add("07", "1B2"); 
                    dataConversionLookup.Add("08", "1C"); 
                    dataConversionLookup.Add("09", "1C1"); 
                    dataConversionLookup.Add("10", "1C2"); 
                    dataConversionLookup.Add("11", "1C3"); 
                    dataConversionLookup.Add("20", "2");
                    dataConversionLookup.Add("21", "2A");
                    dataConversionLookup.Add("22", "2A1");
                    dataConversionLookup.Add("23", "2A2");
                    dataConversionLookup.Add("24", "2B");
                    dataConversionLookup.Add("30", "3"); 
                    dataConversionLookup.Add("31", "3A"); 
                    dataConversionLookup.Add("32", "3A1");
                    dataConversionLookup.Add("33", "3A11");
                    dataConversionLookup.Add("34", "3A12");
                    dataConversionLookup.Add("35", "3A2");
                    dataConversionLookup.Add("36", "3B");
                    dataConversionLookup.Add("37", "3C");
                    dataConversionLookup.Add("38", "3C1");
                    dataConversionLookup.Add("39", "3C2"); 
                    dataConversionLookup.Add("40", "4"); 
                    dataConversionLookup.Add("41", "4A");
                    dataConversionLookup.Add("42", "4B"); 

                    // Keys are exact two-character strings: "33" gives "3A11". "3" or " 3" is not
                    // found, and the value is left as copied from V18.
                    if (dataConversionLookup.ContainsKey(sFigoStage_V18))
                    {
                        sFigoStage_V21 = dataConversionLookup[sFigoStage_V18];
                        bConverted = true;
                    }
                }

                return bConverted;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.FIGO_Stage_Female_Genital_Schemas");
            }
        }

        //IF Schema ID = 00551 OR 00552 OR 00553 THEN Item 3921 values 10/20, 30/40, 90/91 and 92/93
        //are converted to 50, 60, 70 and 80.
        private bool Residual_Tumor_Volume_Post_Cytoreduction(string sSchemaID,
                                                              string Volume_Post_Cytoreduction_V18,
                                                              ref string Volume_Post_Cytoreduction_V21)
        {
            bool bConverted = false;
            try
            {
                // Each pair collapses to one V21 code: 10 or 20 gives 50, 30 or 40 gives 60, 90 or
                // 91 gives 70, and 92 or 93 gives 80. Other values are unchanged.
                if (sSchemaID == "00551" || sSchemaID == "00552" || sSchemaID == "00553")
                { 
                    if (Volume_Post_Cytoreduction_V18 == "10" ||
                        Volume_Post_Cytoreduction_V18 == "20" )
                    {
                        Volume_Post_Cytoreduction_V21 = "50";
                        bConverted = true;
                    }
                    if (Volume_Post_Cytoreduction_V18 == "30" ||
                        Volume_Post_Cytoreduction_V18 == "40" )
                    {
                        Volume_Post_Cytoreduction_V21 = "60";
                        bConverted = true;
                    }
                    if (Volume_Post_Cytoreduction_V18 == "90" ||
                        Volume_Post_Cytoreduction_V18 == "91" )
                    {
                        Volume_Post_Cytoreduction_V21 = "70";
                        bConverted = true;
                    }
                    if (Volume_Post_Cytoreduction_V18 == "92" ||
                        Volume_Post_Cytoreduction_V18 == "93" )
                    {
                        Volume_Post_Cytoreduction_V21 = "80";
                        bConverted = true;
                    }
                }

                return bConverted;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.Residual_Tumor_Volume_Post_Cytoreduction");
            }
        }
        /// <summary>
        /// This is an EOD conversion based on Metric 2.0.
        /// Looks at Item 3800 - Schema ID = 00690 (Lacrimal Gland) 
        /// and Items 3843 (Grade Clinical), 3844 (Grade Pathological), 3845 (Grade Post Therapy).  
        /// Convert all values for this group from A,B,C or D (lower and uppercase) to 1,2,3,4.
        /// </summary>
        private bool Grade_Clinical_Pathological_Post_Therapy_Lacrimal_Gland(string sSchemaID,
                                                                             string sGrade_Clin_V18,
                                                                             ref string sGrade_Clin_V21,
                                                                             string sGrade_Path_V18,
                                                                             ref string sGrade_Path_V21,
                                                                             string sGrade_Post_V18,
                                                                             ref string sGrade_Post_V21)

        {
            bool bConverted = false;
            try
            {
                if (sSchemaID == "00690")
                {
                    var dataConversionLookup = new Dictionary<string, string>();
                    dataConversionLookup.Add("A", "1");
                    dataConversionLookup.Add("B", "2");
                    dataConversionLookup.Add("C", "3");
                    dataConversionLookup.Add("D", "4");

                    //Note:  Have to upper case, in v180, we allowed lower cases, we now only allow upper 
                    //cases for v210 for this edit
                    if (dataConversionLookup.ContainsKey(sGrade_Clin_V18.ToUpper()))
                    {
                        sGrade_Clin_V21 = dataConversionLookup[sGrade_Clin_V18.ToUpper()];
                        bConverted = true;
                    }
                    if (dataConversionLookup.ContainsKey(sGrade_Path_V18.ToUpper()))
                    {
                        sGrade_Path_V21 = dataConversionLookup[sGrade_Path_V18.ToUpper()];
                        bConverted = true;
                    }
                    if (dataConversionLookup.ContainsKey(sGrade_Post_V18.ToUpper()))
                    {
                        sGrade_Post_V21 = dataConversionLookup[sGrade_Post_V18.ToUpper()];
                        bConverted = true;
                    }
 
                }

                return bConverted;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.Grade_Clinical_Pathological_Post_Therapy_Lacrimal_Gland");
            }
        }

        // SEER GRADE UPDATES
        //This is an EOD conversion based on Metric 2E
        //Looks at Item 3800 - Schema ID = 00710 (Lymphoma Ocular Adnexa) and Items 3843 (Grade Clinical), 3844 (Grade Pathological), 3845 (Grade Post Therapy).
        //Convert values for this group from 4,5,L to 3,4,9.
        private bool Grade_Clinical_Pathological_Post_Therapy_Lymphoma_Ocular_Adnexa(string sSchemaID,
                                                                             string sGrade_Clin_V18,
                                                                             ref string sGrade_Clin_V21,
                                                                             string sGrade_Path_V18,
                                                                             ref string sGrade_Path_V21,
                                                                             string sGrade_Post_V18,
                                                                             ref string sGrade_Post_V21)
        {
            bool bConverted = false;
            try
            {
                if (sSchemaID == "00710")
                {
                    var dataConversionLookup = new Dictionary<string, string>();
                    dataConversionLookup.Add("4", "3");
                    dataConversionLookup.Add("5", "4");
                    dataConversionLookup.Add("L", "9");

                    // ToUpper only matters for "l", which maps to "9" just like "L".
                    if (dataConversionLookup.ContainsKey(sGrade_Clin_V18.ToUpper())) 
                    {
                        sGrade_Clin_V21 = dataConversionLookup[sGrade_Clin_V18.ToUpper()];
                        bConverted = true;
                    }
                    if (dataConversionLookup.ContainsKey(sGrade_Path_V18.ToUpper())) 
                    {
                        sGrade_Path_V21 = dataConversionLookup[sGrade_Path_V18.ToUpper()];
                        bConverted = true;
                    }
                    if (dataConversionLookup.ContainsKey(sGrade_Post_V18.ToUpper())) 
                    {
                        sGrade_Post_V21 = dataConversionLookup[sGrade_Post_V18.ToUpper()];
                        bConverted = true;
                    }
 
                }

                return bConverted;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.Grade_Clinical_Pathological_Post_Therapy_Lymphoma_Ocular_Adnexa");
            }
        }
        /// <summary>
        /// This is an EOD conversion based on Metric 3F.
        /// If Primary Site = C500-C509 and Histology = [8540 or 8543] (Paget Disease of Breast) and Behavior = 2 (In-Situ) and year >= 2018 and year <= 2020 then
        ///     if AJCC ID is XX, sAJCC_ID_V21 = “48.1”
        ///     if a TNM edition is given, TNM edition = 08 and manual review:
        ///         Title: TNM Edition, AJCC Staging and Paget Disease of Breast, Behavior In Situ
        /// </summary>
        /// <param name="iDxYear"></param>
        /// <param name="naaccrDataBuffer18"></param>
        /// <param name="sAJCC_ID_V21"></param>
        /// <param name="sTNM_Edition_V21"></param>
        /// <returns></returns>
        private string TNM_Edition_AJCC_Staging_Paget_Disease_Breast_Behavior_In_Situ(int iDxYear,
                                                                                    Dictionary<int, NAACCRItem> naaccrDataBuffer18,
                                                                                    ref string sAJCC_ID_V21,
                                                                                    ref string sTNM_Edition_V21)
        {
            string sTNMCaseEnhanced = "";
            try
            {
                string sPrimarySite = naaccrDataBuffer18[400].DataValue;
                string sHistology = naaccrDataBuffer18[522].DataValue;
                string sBehavior = naaccrDataBuffer18[523].DataValue;
                string sEdition = naaccrDataBuffer18[1060].DataValue;
                string sAJCCID = naaccrDataBuffer18[995].DataValue;
                int iPrimarySite = GetIntegerPrimarySite(sPrimarySite);
                // Primary Site C500–C509, 2018 through 2020. The site window is tested first, then
                // histology 8540 or 8543, then behavior 2.
                if (iDxYear >= 2018 && iDxYear <= 2020 && iPrimarySite >= 500 && iPrimarySite <= 509)
                {
                    if (sHistology == "8540" || sHistology == "8543")
                    {
                        if (sBehavior == "2")
                        {
                            if (sAJCCID.Trim() == "XX")
                            {
                                sAJCC_ID_V21 = "48.1";
                                sTNMCaseEnhanced = "AJCC";
                            }
                            if (sEdition.Trim() != "" && sEdition.Trim() != "00")
                            {
                                ManualReviewItems manRevItem = CreateNewManualReviewObject(naaccrDataBuffer18);
                                manRevItem.sTitle = "TNM Edition, AJCC Staging and Paget Disease of Breast, Behavior In Situ";
                                manRevItem.sDescription = "If Primary Site [400] = C500-C509 and Histology ICDO3 [522] = 8540 or 8543 and Behavior ICDO3 [523] = 2, AJCC ID converted from XX to 48.1 and now stageable; OPTIONAL review of TNM for those collecting/requiring AJCC TNM 8th Ed. ";
                                manRevItem.sSectionNumber = "7.0";
                                m_lstManReview.Add(manRevItem);


                                // Setting TNM edition
                                sTNM_Edition_V21 = "08";
                                sTNMCaseEnhanced = sTNMCaseEnhanced + ",TNM";
                            }
                        }
                    }
                }

                return sTNMCaseEnhanced;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.TNM_Edition_AJCC_Staging_Paget_Disease_Breast_Behavior_In_Situ");
            }
        }


        /// <summary>
        /// This implements the change to TNM 21 case for adding relevant staging system 
        /// versions given the diagnosis year from 2018 to 2020.  The version fields to be
        /// populated are 2117,2118,2156,2157,2158, and 2159.
        /// </summary>
        /// <param name="iDxYear"></param>
        /// <param name="s2117"></param>
        /// <param name="s2118"></param>
        /// <param name="s2156"></param>
        /// <param name="s2157"></param>
        /// <param name="s2158"></param>
        /// <param name="s2159"></param>
        private bool SetVersions(int iDxYear, 
                                 ref string s2117,
                                 ref string s2118,
                                 ref string s2156,
                                 ref string s2157,
                                 ref string s2158,
                                 ref string s2159)
        {
            try
            {
                string strVersion = "";
                string strTNMVersion = "";
                m_tnm9.GetVersion(out strVersion, out strTNMVersion);

                string strAJCCCurrent = m_tnm9.GetAJCCVersion();
                string strStagingSEER = m_tnm9.GetSEERVersion();

                bool bVersionsSet = false;
                // Every field uses the same 2018–2020 window, so all six are set together or none
                // are. 2118, 2157 and 2159 get fixed strings, while 2117, 2156 and 2158 come from
                // m_tnm9.
                if (iDxYear >= 2018 && iDxYear <= 2020)
                {
                    s2117 = strStagingSEER;
                    bVersionsSet = true;
                }

                if (iDxYear >= 2018 && iDxYear <= 2020)
                {
                    s2118 = "1.99";
                    bVersionsSet = true;
                }

                if (iDxYear >= 2018 && iDxYear <= 2020)
                {
                    s2156 = strAJCCCurrent;
                    bVersionsSet = true;
                }

                if (iDxYear >= 2018 && iDxYear <= 2020)
                {
                    s2157 = "08.XX.XX";
                    bVersionsSet = true;
                }

                if (iDxYear >= 2018 && iDxYear <= 2020)
                {
                    s2158 = strTNMVersion;
                    bVersionsSet = true;
                }

                if (iDxYear >= 2018 && iDxYear <= 2020)
                {
                    s2159 = "08.XX.XX.XXXX";
                    bVersionsSet = true;
                }

                return bVersionsSet;
            }
            catch(Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.SetVersions");
            }
        }

        //  From SEER Updates: 12.0 and declaration: Conversion of Version 2018 Cases to Version 2021 Format, “Surgery Utilization Pattern Changes”, dated August 2020.
        // Change 1506 from 99 to 98 when item 1430 is 0
        private bool Phase1_Radiation_Treatment_Modality(string PhaseI_Radiation_Treatment_Modality_V18, 
                                                         ref string PhaseI_Radiation_Treatment_Modality_V21,
                                                         string Reason_For_No_Radiation)
        {
            bool bConverted = false;
            try
            {
                // Exact match on both: 1506 goes from "99" to "98" only when 1430 is "0". Any
                // other combination leaves the copied value.
                if (PhaseI_Radiation_Treatment_Modality_V18 == "99" && Reason_For_No_Radiation == "0")
                {
                    PhaseI_Radiation_Treatment_Modality_V21 = "98";
                    bConverted = true;
                }

                return bConverted;
            }
            catch(Exception ex ) 
            {
                throw new Exception(ex.Message + " in NorthCon21.Phase1_Radiation_Treatment_Modality");
            }

                
        }
  
        /// <summary>
        /// Utility function used to determine whether a value lies withing a space limited group of items
        /// </summary>
        /// <param name="sGroup"></param>
        /// <param name="sComparator"></param>
        /// <returns></returns>
        private bool IsInGroup(string sGroup,
                               string sComparator)
        {
            bool bInGroup = false;
            try{
                // Splits on single spaces and compares exactly, case-sensitive and untrimmed.
                // "00112 " or "112" do not match "00112".
                string[] arrayGroup = sGroup.Split(' ');
                foreach (string sGroup_ in arrayGroup)
                {
                    if (sComparator == sGroup_)
                    {
                        bInGroup = true;
                        break;
                    }
                }

                return bInGroup;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.IsInGroup");
            }
        }
        /// <summary>
        /// Utility function used to obtain an integer version of primary site
        /// </summary>
        /// <param name="sPrimarySite"></param>
        /// <returns></returns>
        private int GetIntegerPrimarySite(string sPrimarySite)
        {
            int iPrimarySite = 0;
            try
            {
                // Skips the first character and parses the next three: "C541" gives 541 and "C559"
                // gives 559. A non-numeric value gives 0, which lies in none of the site ranges
                // tested. A value shorter than four characters throws.
                string temp = sPrimarySite.Substring(1, 3);
                int n;
                bool isNumeric = int.TryParse(temp, out n);
                if (isNumeric == true)
                {
                    iPrimarySite = Convert.ToInt32(temp);
                }

                return iPrimarySite;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.GetIntegerPrimarySite");
            }
        }

        private ManualReviewItems CreateNewManualReviewObject(Dictionary<int,NAACCRItem> naaccrDataBuffer18)
        {
            // The entry copies the V18 values at the moment of the call. DataValue is a string,
            // and later records replace it in the shared item objects, so the entry keeps this
            // record's values. Section, title and description start empty, and the calling rule
            // fills them.
            ManualReviewItems manRevItem = new ManualReviewItems();
            try
            {

                manRevItem.sPatientID = naaccrDataBuffer18[20].DataValue;// Patient ID

                manRevItem.sSequenceNumberCentral = naaccrDataBuffer18[380].DataValue;// Sequence Number-Central

                manRevItem.sReportingFacility = naaccrDataBuffer18[540].DataValue;// Reporting Facility

                manRevItem.sAccessionNumberHosp = naaccrDataBuffer18[550].DataValue;// Accession Number-Hosp

                manRevItem.sSequenceNumberHospital = naaccrDataBuffer18[560].DataValue;// Sequence Number-Hospital

                manRevItem.sSchemaID = naaccrDataBuffer18[3800].DataValue;// SSDI Schema ID

                manRevItem.sAJCCID = naaccrDataBuffer18[995].DataValue;// AJCC ID

                manRevItem.sPrimarySite = naaccrDataBuffer18[400].DataValue;// Primary Site

                manRevItem.sHistology = naaccrDataBuffer18[522].DataValue;// Histology
 
                manRevItem.sBehavior = naaccrDataBuffer18[523].DataValue;// Behavior Code ICDO3
 
                manRevItem.sEODPrimaryTumor = naaccrDataBuffer18[772].DataValue;// EOD Primary Tumor
 
                manRevItem.sEODRegionalNodes = naaccrDataBuffer18[774].DataValue;// EOD Regional Nodes

                manRevItem.sSectionNumber = "";
                manRevItem.sTitle = "";
                manRevItem.sDescription = "";

                return manRevItem;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.CreateNewManualReviewObject");
            }

        }
        /// <summary>
        /// This function breaks apart a mixed record type file, and breaks it into several rectangular files to produce using
        /// this utility.
        /// </summary>
        /// <param name="sDataFile"></param>
        private bool BreakFileIntoLikeRecordTypes(string sDataFile)
        {
            try
            {
                
                // The whole file is held in memory, grouped by its first character. Within each
                // type, records keep their original order.
                Dictionary<string, List<string>> recordTypeRecords = new Dictionary<string,List<string>>();
                StreamReader stReader = new StreamReader(sDataFile);
                while (!stReader.EndOfStream)
                {
                    string sRecord = stReader.ReadLine();
                    string sRecordType = sRecord.Substring(0, 1);
                    if (!recordTypeRecords.ContainsKey(sRecordType))
                    {
                        List<string> liRecord = new List<string>();
                        liRecord.Add(sRecord);
                        recordTypeRecords.Add(sRecordType, liRecord);
                    }
                    else
                    {
                        recordTypeRecords[sRecordType].Add(sRecord);
                    }
                }
                stReader.Close();
                foreach(KeyValuePair<string,List<string>> item in recordTypeRecords)
                {
                    string sOutputFileName = Path.GetFileName(sDataFile);
                    int iExtensionPos = sOutputFileName.IndexOf(".");
                    if (iExtensionPos > -1)
                    {
                        sOutputFileName = sOutputFileName.Substring(0, iExtensionPos);
                    }
                    string sFilePath = Path.GetDirectoryName(sDataFile);
                    string sRecordTypeFileName = Path.Combine(sFilePath, sOutputFileName + "_" + item.Key + Path.GetExtension(sDataFile));
                    if (File.Exists(sRecordTypeFileName))
                    {
                        DialogResult result = MessageBox.Show(sRecordTypeFileName + " already exists. Do you want to overwrite?", "", MessageBoxButtons.YesNo);

                        if (result == DialogResult.No)
                        {
                            // A declined overwrite skips that record type entirely and leaves it
                            // out of the split list.
                            continue;
                        }
                    }

                    // Added before writing. This list is what GetSplitFileCollection returns.
                    m_liSplitFileNames.Add(sRecordTypeFileName);
                    StreamWriter stWriter = new StreamWriter(sRecordTypeFileName);
                    // Records are written with CRLF endings whatever the input used.
                    stWriter.NewLine = "\r\n";
                    foreach (string sRecord in item.Value)
                    {
                        stWriter.WriteLine(sRecord);
                    }
                    stWriter.Close();
                }
                string sFileNames = "";

                foreach (string sFileName in m_liSplitFileNames)
                {
                    sFileNames = sFileNames + sFileName + "; ";
                }

                if (sFileNames != "")
                {
                    sFileNames = sFileNames.Substring(0, sFileNames.Length - 1);
                    
                    MessageBox.Show("The following input files have been created: " + sFileNames + "\nClick on OK to close this message and the conversion process will continue.");

                    
                }
                else
                {
                    // False means every record type was skipped and nothing was written.
                    return false;
                }

                return true;
            }
            catch(Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.BreakFileIntoLikeRecord");
            }
        }
        /// <summary>
        /// Function used to get manual review items from the list
        /// </summary>
        /// <returns></returns>
        public List<ManualReviewItems> GetManualReview()
        {
            // Returns the live list, not a copy. It grows while ConvertTo21 runs and is cleared at
            // the start of the next conversion.
            return m_lstManReview;
        }
        /// <summary>
        /// Check data file for consistency:
        /// all records have the length of the first record, the same record type and version 180.
        /// Used by PrepPlus: the user may continue despite inconsistencies, but bundles of mixed
        /// record types are rejected.
        /// </summary>
        /// <param name="sDataFile"></param>
        /// <returns></returns>
        public bool VerifyDataFile_ForPrepPlus(string sDataFile, NorthConDelegate callback)
        {
            // Runs the same checks as VerifyDataFile with different outcomes. Mixed record types
            // are always rejected and no split is offered. Other inconsistencies ask whether to
            // continue, and a clean file returns true without a message.
            if (!File.Exists(sDataFile))
            {
                MessageBox.Show("Input file is not found. Please make sure the name of your file and path are correct");
                return false;
            }

            StreamReader stReader = null;

            try
            {
                string sRegistryType = "";

                SetParameters(sDataFile, ref sRegistryType);


                if (m_sVersion != "180")
                {
                    MessageBox.Show("Input file must be of version 180");
                    return false;
                }
                if (Path.GetExtension(sDataFile).ToUpper().Trim() == ".XML")
                {
                    MessageBox.Show("File cannot be of the xml file type. File must be a valid NAACCR 180 fixed width file.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.VerifyDataFile");
            }

            //read the file line by line to see if the lines are all the same length. Most NAACCR files of type A will have 24196.
            try
            {
                
                int iLineCount = 0;
                bool bLengths = false;
                bool bMixedRecordType = false;
                bool bIncorrectVersion = false;
                string sVersion = string.Empty;
                char chRecordField = ' ';
                int lengthOfFirstRecord = 0;
                stReader = new StreamReader(sDataFile);


                StringBuilder issues = new StringBuilder();
                while (!stReader.EndOfStream)
                {
                    string sRecord = stReader.ReadLine();

                    if (iLineCount == 0)
                    {
                        //this is part of the 180 version specifications
                        chRecordField = sRecord[0];
                        lengthOfFirstRecord = sRecord.Length;
                        sVersion = sRecord.Substring(16, 3);

                        if (String.Compare(sVersion, "180", true) != 0)
                        {
                            issues.AppendLine("Record version Must Be 180, but is " + sVersion);
                            bIncorrectVersion = true;
                        }
                    }
                    else
                    {
                        if (!bIncorrectVersion && String.Compare(sVersion, "180", true) != 0)
                        {
                            issues.AppendLine("Record Version Must Be 180, but is " + sVersion);
                            bIncorrectVersion = true;
                        }
                        if (!bMixedRecordType && chRecordField != sRecord[0])
                        {
                            bMixedRecordType = true;
                            issues.AppendLine(string.Format("Record Type Mismatch: {0} and {1}", chRecordField, sRecord[0]));
                        }
                        if (!bLengths && lengthOfFirstRecord != sRecord.Length)
                        {
                            bLengths = true;
                            issues.AppendLine(String.Format("Length Mismatch: {0} and {1}", lengthOfFirstRecord, sRecord.Length));
                        }
                        if (!bIncorrectVersion && sVersion != sRecord.Substring(16, 3))
                        {
                            bIncorrectVersion = true;
                            issues.AppendLine("Version Mismatch: " + sVersion + " and " + sRecord.Substring(16, 3));
                        }


                    }
                    iLineCount = iLineCount + 1;
                    callback(this);
                }
                // No split happens in this method. The clear only discards names left by an
                // earlier verification.
                m_liSplitFileNames.Clear();  //no split files in this situations
                string strIssues = issues.ToString();
                if (!string.IsNullOrWhiteSpace(strIssues))
                {
                    if (!bMixedRecordType)
                    {
                        DialogResult result = MessageBox.Show(
                             "Warning: Inconsistencies detected in file:\n" + strIssues + " Do you want to continue?",
                             "Inconsistent File",
                             MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);


                        if (result == DialogResult.No)
                            return false;
                    }
                    else
                    {
                        MessageBox.Show("V18 Bundle has records of mixed types. Please use NorthCon utility to convert V18 bundles of mixed record types to V21 XML files of like record types");
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " in NorthCon21.VerifyDataFile");
            }
            finally
            {
                if (stReader != null)
                {
                    stReader.Close();
                }
            }
        }

        /// <summary>
        /// One entry per fired review rule, and a record can produce several. sSectionNumber
        /// identifies the rule, such as "2.2" for the oral cavity rule or "2.7A" and "2.7B" for the
        /// two fallopian tube checks.
        /// </summary>
        public class ManualReviewItems
        {
            public string sPatientID;
            public string sSequenceNumberCentral;
            public string sReportingFacility;
            public string sAccessionNumberHosp;
            public string sSequenceNumberHospital;
            public string sSchemaID;
            public string sAJCCID;
            public string sPrimarySite;
            public string sHistology;
            public string sBehavior;
            public string sEODPrimaryTumor;
            public string sEODRegionalNodes;
            public string sSectionNumber;
            public string sTitle;
            public string sDescription;
        }
    }
}

/*
 * Holds one computer record (two GUID strings, RAM and CPU integers and an OS version string) and
 * moves it between memory, XML files and a SQL Server table. XML passes through XmlSerializer over
 * the public properties, and WriteFile and ReadFile wrap ToXML and FromXML. Database writes build
 * T-SQL text by concatenation and hand it to IdLibrary.RunSqlNonQuery. Reads chain SqlOpen,
 * SqlRead and SqlSelectByWhere on a connection the caller owns. Every database method logs
 * exceptions and turns them into TriResult.FAIL, so callers test results instead of catching.
 * Tester and TestDatabase run these paths end to end, TestDatabase in the order drop, create,
 * insert, update, then an optional delete and drop.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.Serialization;
using NLog;
using TriResult = LantaRex.IdLibrary.TriResult;

namespace LantaRex 
{
    [Serializable()]	
	public class ComputerItem
	{
		/// <summary>
		/// Type.ToString gives the namespace-qualified name, here "LantaRex.ComputerItem"; the
		/// field is static, so XmlSerializer does not write it.
		/// </summary>
		public static string CLASS_NAME = typeof(ComputerItem).ToString();
		/// <summary>
		/// One NLog logger is shared by every instance and static method and is named after this
		/// class, so NLog rules on that name control all output from this file.
		/// </summary>
		private static Logger logger = LogManager.GetCurrentClassLogger();

		////////////////////////////////////////////////////////////////////////

        private string mUpperID;
        /// <summary>
        /// The row key for every ByLowerId method: selects, updates and deletes all match rows on
        /// this value.
        /// </summary>
        private string mLowerID;
        /// <summary>
        /// Reset sets this to -1; SQL text holds it as a bare integer, so it needs no quoting or
        /// escaping.
        /// </summary>
        private int mRam;
        private int mCpu;
        /// <summary>
        /// Goes into a varchar(255) column; SqlEscape doubles its single quotes before it is put
        /// between quotes in SQL text.
        /// </summary>
        private string mOsVersion;

        /// <summary>
        /// XmlSerializer reads and writes these public read/write properties, not the private
        /// fields, so each property name becomes an XML element name; renaming a property changes
        /// the file format that ReadFile accepts.
        /// </summary>
        public string UpperIDValue
        {
            get { return mUpperID; }
            set { mUpperID = value; }
        }

        public string LowerIDValue
        {
            get { return mLowerID; }
            set { mLowerID = value; }
        }

        public int RamValue
        {
            get { return mRam; }
            set { mRam = value; }
        }

        public int CpuValue
        {
            get { return mCpu; }
            set { mCpu = value; }
        }

        public string OsVersionValue
        {
            get { return mOsVersion; }
            set { mOsVersion = value; }
        }

        ////////////////////////////////////////////////////////////////////////

        public ComputerItem()
        {
            // XmlSerializer also builds objects through this parameterless constructor, so during
            // FromXML any element missing from the XML keeps the value Reset gives it.
            Reset();
        }

        public ComputerItem(string aUpperID, string aLowerID, int aRam,
            			int aCpu, string aOsVersion)
        {
            // No validation: null strings and negative numbers are stored as given.
            Set(aUpperID, aLowerID, aRam, aCpu, aOsVersion);
        }

        public ComputerItem(ComputerItem aItem)
        {
            // Copies each field from aItem; strings are immutable, so sharing the references
            // between the two objects cannot let one change the other. A null aItem throws
            // NullReferenceException.
            Set(aItem);
        }

        ////////////////////////////////////////////////////////////////////////

        public void Reset()
        {
            // BuildSample's fallback branch uses these same five values, so a reset item and
            // BuildSample(x, 0) print the same.
            mUpperID = "00000000-0000-0000-0000-000000000000";
            mLowerID = "00000000-0000-0000-0000-000000000000";
            mRam = -1;
            mCpu = -1;
            mOsVersion = "unused";
        }

        public void Set(string aUpperID, string aLowerID, int aRam,
            			int aCpu, string aOsVersion)
        {
            mUpperID = aUpperID;
        	mLowerID = aLowerID;
            mRam = aRam;
            mCpu = aCpu;
            mOsVersion = aOsVersion;
        }

        /// <summary>
        /// C# lets a class read the private fields of another instance of the same class, so this
        /// copies directly without the properties. A null aFrom throws, which ReadFile depends on
        /// to fail when FromXML returns null.
        /// </summary>
        public void Set(ComputerItem aFrom)
        {
            mUpperID = aFrom.mUpperID;
        	mLowerID = aFrom.mLowerID;
            mRam = aFrom.mRam;
            mCpu = aFrom.mCpu;
            mOsVersion = aFrom.mOsVersion;
        }

        ////////////////////////////////////////////////////////////////////////

        public static string ToStringP(ComputerItem aValue)
        {    
            // ToString cannot be called on a null reference, so this static form prints "null"
            // instead of throwing.
            if (aValue == null)
            {
                return ("null");
            }
            return (aValue.ToString());      
        }

        public override string ToString()
        {    
            // For BuildSample(g, 1) this prints the two GUIDs followed by ", mRam=1, mCpu=1,
            // mOsVersion='aaa'"; the quotes mark where the OS text begins and ends.
            return "mUpperID=" + mUpperID 
        		+ ", mLowerID=" + mLowerID
        		+ ", mRam=" + mRam 
        		+ ", mCpu=" + mCpu 
        		+ ", mOsVersion='" + mOsVersion + "'";
        }

        /// <summary>
        /// Builds the full multi-line block first; for a filtered level LogitToString returns ""
        /// and that empty line is still passed to logger.Log.
        /// </summary>
        public void Logit(LogLevel aLevel, string aIndent, string aHeader)
        {
            string lline = LogitToString(aLevel, aIndent, aHeader);
            logger.Log(aLevel, lline);
        } 

        /// <summary>
        /// Same flow as Logit, but with the short block that shows only mUpperID.
        /// </summary>
        public void LogitL(LogLevel aLevel, string aIndent, string aHeader)
        {
            string lline = LogitLToString(aLevel, aIndent, aHeader);
            logger.Log(aLevel, lline);
        } 


        public string LogitToString(LogLevel aLevel, string aIndent, string aHeader)
        {
            // Checking the level first means no string is built when this level would be dropped.
            if (!IdLibrary.WithinLoggerLevel(aLevel))
            {
                return ("");
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // With aIndent "   " the block is the header line, "       ComputerItem:", two field
            // lines indented by eight more spaces, and "       End of ComputerItem"; the last line
            // has no newline because the logger adds its own.
            sb.AppendLine(aIndent + aHeader);
            sb.AppendLine(aIndent + "    ComputerItem:");
            sb.AppendLine(aIndent + "        mUpperID=" + mUpperID
            		+ ", mLowerID=" + mLowerID
                    + ", mRam=" + mRam);
            sb.AppendLine(aIndent + "        mCpu=" + mCpu
                    + ", mOsVersion='" + mOsVersion + "'");
            sb.Append(aIndent + "    End of ComputerItem");
            return sb.ToString();
        } 

        /// <summary>
        /// A shorter version of LogitToString that keeps the header and end lines but shows only
        /// mUpperID.
        /// </summary>
        public string LogitLToString(LogLevel aLevel, string aIndent, string aHeader)
        {
            if (!IdLibrary.WithinLoggerLevel(aLevel))
            {
                return ("");
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine(aIndent + aHeader);
            sb.AppendLine(aIndent + "    ComputerItem:");
            sb.AppendLine(aIndent + "        mUpperID=" + mUpperID);
            sb.Append(aIndent + "    End of ComputerItem");
            return sb.ToString();
        } 


        ////////////////////////////////////////////////////////////////////////

        public string ToXML()
        {
            // Any serializer failure is logged and then rethrown as a plain Exception with message
            // "ToXML" and the original as InnerException; WriteFile catches it.
            try
            {
                // First convert ComputerItem to XML

                XmlSerializer ser = new XmlSerializer(typeof(ComputerItem));
                // IdLibrary's Utf8StringWriter collects the text in memory; ToString returns the
                // whole document, XML declaration included.
                using (var sww = new IdLibrary.Utf8StringWriter())
                {
                    ser.Serialize(sww, this);
                    return sww.ToString();
                }
            }
            catch (Exception e)
            {
                logger.Error("ToXML: Exception '" + e + "'");
                throw new Exception("ToXML", e);
            }
        }

        public ComputerItem FromXML(string xml)
        {
            // Stays null when xml is null or empty, so such input returns null without parsing.
            ComputerItem obj = null;

            if (xml != null && xml.Length > 0)
            {
                try
                {
                    // First convert XML to a ComputerItem

                    XmlSerializer ser = new XmlSerializer(typeof(ComputerItem));
                    StringReader sr = new StringReader(xml);
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // Prohibit makes the reader throw when the text contains a DOCTYPE, and a null
                    // XmlResolver stops it from fetching any external resource during parsing.
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;

                    // Returns a new object and leaves this instance as it was; ReadFile is what
                    // copies the result into this instance through Set.
                    obj = (ComputerItem)ser.Deserialize(XmlReader.Create(sr, settings));
                }
                catch (Exception e)
                {
                    logger.Error("FromXML: Got exception '" + e + "'");
                    throw new Exception("FromXML", e);
                }
            }
            return obj;
        }

        ////////////////////////////////////////////////////////////////////////

        public bool WriteFile(string fileName)
        {
            try
            {
                // Serialization runs before the file is opened, so a ToXML failure leaves any
                // existing file untouched.
                string xml = ToXML();
                // StreamWriter(string) creates the file or overwrites it, and writes UTF-8 with no
                // byte order mark.
                using (StreamWriter sw = new StreamWriter(fileName))
                {
                    sw.Write(xml);
                }
            }
            catch (Exception e)
            {
                // Failures are logged at Info, not Error, and reported only through the false
                // return.
                logger.Info("WriteFile: Got exception '" + e + "'");
                return (false);
            }
            return true;
        }

        public bool ReadFile(string fileName)
        {
            try
            {
                // Reads the whole file as text; if the constructor or ReadToEnd throws, the catch
                // below handles it.
                StreamReader sr = new StreamReader(fileName);
                string xml = sr.ReadToEnd();
                sr.Close();
                // An empty file makes FromXML return null, and Set(null) then throws, which the
                // catch turns into false. Set runs only after a successful parse, so after any
                // failure this instance keeps its old values.
                ComputerItem item = FromXML(xml);
                Set(item);
            }
            catch (Exception e)
            {
                logger.Info("ReadFile: Got exception '" + e + "'");
                return (false);
            }
            return true;
        }

        ////////////////////////////////////////////////////////////////////////
        
        public static bool Tester()
        {
        	// A relative name, so the file is written to and read from the process's current
        	// working directory.
        	string testFileName = "testComputer.xml";
        	
        	// Used as fi1's UpperID; BuildSample also gives it a fresh LowerID, so each run
        	// produces different values.
        	string guid1 = Guid.NewGuid().ToString();

            ComputerItem iv0;
            ComputerItem fi1;
            ComputerItem fi2;

            logger.Info("");
            logger.Info("Tester:1:");
            try
            {
            	//
            	// Test1: Constructors
            	//

            	iv0 = new ComputerItem();
            	// Case 1 gives Ram 1, Cpu 1 and OsVersion "aaa", with guid1 as UpperID.
            	fi1 = BuildSample(guid1, 1);
            	
            	// Copy-constructs fi2 and then changes only its UpperID, so the two Logit calls
            	// below print items that differ in that one field.
            	fi2 = new ComputerItem(fi1);
            	fi2.mUpperID = "2e823c87-15a6-4135-85ab-f290dd8d4357";
            	
            }
            catch (Exception e)
            {
                logger.Error("Tester: Constructor test got ex: " + e);
                return false;
            }
            
            try
            {
            	//
            	// Test2: Logit
            	//

                logger.Info("Tester: ToStringP(fi2)=[" + ToStringP(fi1) + "]");

                logger.Info("");
                // Logit prints every field with no indent; LogitL prints only UpperID with a
                // three-space indent.
                fi1.Logit(LogLevel.Info, "", "Tester: Logit without indent:");
                fi2.LogitL(LogLevel.Info, "   ", "Tester: LogitL with indent:");
            }
            catch (Exception e)
            {
                logger.Error("Tester: Logit test got ex: " + e);
                return false;
            }
          

            try
            {
            	//
            	// Test5: WriteFile and ReadFile
            	//

                logger.Info("");
                // WriteFile reports failure as false instead of throwing, so the outcome is
                // checked here instead of in the catch.
                if (!fi1.WriteFile(testFileName))
                {
                    logger.Info("Tester: WriteFile(" + testFileName + ") failed, returning false");
                    return false;
                }

                // iv0 starts with Reset values; after a successful ReadFile it holds fi1's values,
                // which the Logit call below shows.
                bool readOk = iv0.ReadFile(testFileName);

                if (!readOk)
                {
                    logger.Info("Tester: Read " + testFileName + " failed, returning false");
                    return false;
                }

                iv0.Logit(LogLevel.Info, "", "Tester: Read " + testFileName + ":");

             }
             
             catch (Exception e)
             {
                logger.Error("Tester: Read/Write test got ex: " + e);
                return false;
             }
             
        	//
        	// Wrap up
        	//
        	
             logger.Info("Tester: tests completed successfully");
             // Returns true only after construction, logging, write and read-back have all
             // succeeded; each earlier failure returns false at its own step.
             return true;
        }
        

        /// <summary>
        /// Selectors 1 to 3 pick fixed Ram, Cpu and OsVersion values; any other selector returns a
        /// Reset-equivalent item and ignores aUpperValue.
        /// </summary>
        public static ComputerItem BuildSample(string aUpperValue, int aValue)
        {
            logger.Info("BuildSample: aUpperValue='" + aUpperValue + "'");
            ComputerItem item;

            // A new GUID is made on every call, so two samples with the same selector still get
            // different LowerIDs and can be inserted as separate rows.
            string guid1 = Guid.NewGuid().ToString();
            
            string gi1;
            string gi2;
        	int ir;
        	int ic;
            string os;
            

            // For example, BuildSample("x", 2) yields UpperID "x", a fresh LowerID, Ram 2, Cpu 2
            // and OsVersion "bbb".
            if (aValue == 1)
            {
            	gi1 = "c78f72f3-0c6e-4b10-a2da-4ef869463455";
            	gi2 = "890ccc38-2022-4cdc-a2ee-22d678980fa9";
            	ir = 1;
            	ic = 1;
                os="aaa";

                // The constructor sets gi1 and gi2 as the IDs, and the two lines below replace
                // them at once with aUpperValue and the new guid1.
                item = new ComputerItem(gi1, gi2, ir, ic, os);
                item.UpperIDValue = aUpperValue;
                item.LowerIDValue = guid1;
                return (item);
            }
            else if (aValue == 2)
            {
            	gi1 = "c7e82360-21d8-43d0-b027-9765dbb5b7ed";
            	gi2 = "36c4a79b-1f0a-4342-bf7d-4ebc8d23b822";
            	ir = 2;
            	ic = 2;
                os="bbb";

                item = new ComputerItem(gi1, gi2, ir, ic, os);
                item.UpperIDValue = aUpperValue;
                item.LowerIDValue = guid1;
                return (item);
            }
            else if (aValue == 3)
            {
            	gi1 = "f734953d-12b5-4790-9df7-bdd56c036024";
            	gi2 = "8f7207b6-2b33-46ba-b712-0fb6f50335aa";
            	ir = 3;
            	ic = 3;
                os="ccc";

                item = new ComputerItem(gi1, gi2, ir, ic, os);
                item.UpperIDValue = aUpperValue;
                item.LowerIDValue = guid1;
                return (item);
            }
            else
            {
                // This branch skips the overwrite, so both IDs keep these values and aUpperValue
                // is not stored.
                item = new ComputerItem("00000000-0000-0000-0000-000000000000", "00000000-0000-0000-0000-000000000000", -1, -1, "unused");
                return (item);
            }
        }

        /// <summary>
        /// Sets Ram to 2, which differs from sample 1's value of 1, so TestDatabase's after-update
        /// read shows a changed column; it always returns true.
        /// </summary>
        public bool UpdateSample()
        {
            logger.Info("UpdateSample:1: mRam = 2");

            mRam = 2;
            return (true);
        }

        /// <summary>
        /// Doubles every single quote so the value stays inside one SQL string literal; "O'Neil"
        /// becomes "O''Neil". Null stays null, and concatenating null into a string gives "", so a
        /// null field becomes the literal ''.
        /// </summary>
        private static string SqlEscape(string aValue)
        {
            return (aValue == null ? null : aValue.Replace("'", "''"));
        }

        /// <summary>
        /// Every CreateTable overload ends in the six-argument form. This one passes a null
        /// connection and transaction, with IdLibrary's default database name and credentials.
        /// </summary>
        public static TriResult CreateTable(string aTableName)
        {
            return (CreateTable(aTableName, null, null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD));
        }

        /// <summary>
        /// Passes a null transaction, so with an existing connection this is the overload to use
        /// when no transaction is wanted.
        /// </summary>
        public static TriResult CreateTable(string aTableName, SqlConnection aConnection)
        {
            if (aConnection == null)
            {
                logger.Error("CreateTable: Null connection not allowed");
                return (TriResult.FAIL);
            }
            return (CreateTable(aTableName, aConnection, null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD));
        }

        /// <summary>
        /// Both connection and transaction must be non-null; either one missing gives FAIL before
        /// any SQL is sent.
        /// </summary>
        public static TriResult CreateTable(string aTableName, SqlConnection aConnection, SqlTransaction aTrans)
        {
            if (aConnection == null)
            {
                logger.Error("CreateTable: Null connection not allowed");
                return (TriResult.FAIL);
            }

            if (aTrans == null)
            {
                logger.Error("CreateTable: Null transaction not allowed");
                return (TriResult.FAIL);
            }
            return (CreateTable(aTableName, aConnection, aTrans, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD));
        }

        /// <summary>
        /// The same as the single-argument form, except that the caller supplies the database name
        /// and credentials.
        /// </summary>
        public static TriResult CreateTable(string aTableName, string aDbName, string aUserID, string aPassword)
        {
            return (CreateTable(aTableName, null, null, aDbName, aUserID, aPassword));
        }

        public static TriResult CreateTable(string aTableName, SqlConnection aConnection, SqlTransaction aTrans,
            				string aDbName, string aUserID, string aPassword)
        {
            try
            {
            	TriResult myTr;

                // For aTableName "ComputerItem" the command is "CREATE TABLE ComputerItem(UpperID
                // UNIQUEIDENTIFIER DEFAULT NEWID(), ... OsVersion varchar(255))"; the table name
                // goes in unquoted.
                string partOne     = "CREATE TABLE " + aTableName + "(";
                // The column order here is the order SqlRead reads back by index: 0 UpperID, 1
                // LowerID, 2 Ram, 3 Cpu, 4 OsVersion. The NEWID() defaults apply only to inserts
                // that leave out the ID columns, which InsertRecord never does.
                string partTwo     = "UpperID UNIQUEIDENTIFIER DEFAULT NEWID(), " +
                      "LowerID UNIQUEIDENTIFIER DEFAULT NEWID(), " +
                      "Ram int, " +
                      "Cpu int, " +
                      "OsVersion varchar(255)";
				string partThree   = ")";
                string sqlCommand  = partOne + partTwo + partThree;
                
                // IdLibrary.RunSqlNonQuery receives all six arguments; its TriResult is returned
                // to the caller unchanged.
                myTr = IdLibrary.RunSqlNonQuery(sqlCommand, 
                						aConnection, aTrans, aDbName, aUserID, aPassword);
                logger.Trace("CreateTable: RunSql returned " + myTr);
                if (myTr == TriResult.FAIL)
                {
                    return (myTr);
                }
                return (myTr);
            }
            catch (Exception e)
            {
                // Exceptions thrown while building or running the command become FAIL, so a caller
                // never has to catch.
                logger.Error("CreateTable: Got ex: " + e);
                return (TriResult.FAIL);
            }
        }
        

        /// <summary>
        /// Follows the same overload pattern as CreateTable: null connection and transaction, with
        /// the default database name and credentials.
        /// </summary>
        public static TriResult DropTable(string aTableName)
        {
            return (DropTable(aTableName, null, null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD));
        }

        public static TriResult DropTable(string aTableName, SqlConnection aConnection)
        {
            if (aConnection == null)
            {
                logger.Error("CreateTable: Null connection not allowed");
                return (TriResult.FAIL);
            }
            return (DropTable(aTableName, aConnection, null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD));
        }

        /// <summary>
        /// Rejects a null connection or transaction with FAIL before any SQL is sent.
        /// </summary>
        public static TriResult DropTable(string aTableName, SqlConnection aConnection, SqlTransaction aTrans)
        {
            if (aConnection == null)
            {
                logger.Error("DropTable: Null connection not allowed");
                return (TriResult.FAIL);
            }

            if (aTrans == null)
            {
                logger.Error("DropTable: Null transaction not allowed");
                return (TriResult.FAIL);
            }
            return (DropTable(aTableName, aConnection, aTrans, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD));
        }

        public static TriResult DropTable(string aTableName, string aDbName, string aUserID, string aPassword)
        {
            return (DropTable(aTableName, null, null, aDbName, aUserID, aPassword));
        }

        public static TriResult DropTable(string aTableName, SqlConnection aConnection, SqlTransaction aTrans,
            				string aDbName, string aUserID, string aPassword)
        {
            try
            {
            	TriResult myTr;
                // For "ComputerItem" this gives "DROP TABLE dbo.ComputerItem", so the name is
                // resolved in the dbo schema.
                string sqlCommand = "DROP TABLE dbo." + aTableName;
                
                myTr = IdLibrary.RunSqlNonQuery(sqlCommand, 
                						aConnection, aTrans, aDbName, aUserID, aPassword);
                logger.Trace("DropTable: RunSql returned " + myTr);
                if (myTr == TriResult.FAIL)
                {
                    return (myTr);
                }
                return (myTr);
            }
            catch (Exception e)
            {
                logger.Error("DropTable: Got ex: " + e);
                return (TriResult.FAIL);
            }
        }
        
        /// <summary>
        /// InsertRecord follows the same overload pattern as CreateTable, but it is an instance
        /// method because the row values come from this object's fields.
        /// </summary>
        public TriResult InsertRecord(string aTableName)
        {
            return (InsertRecord(aTableName, null, null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD));
        }

        public TriResult InsertRecord(string aTableName, SqlConnection aConnection)
        {
            if (aConnection == null)
            {
                logger.Error("InsertRecord: Null connection not allowed");
                return (TriResult.FAIL);
            }
            return (InsertRecord(aTableName, aConnection, null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD));
        }

        public TriResult InsertRecord(string aTableName, SqlConnection aConnection, SqlTransaction aTrans)
        {
            if (aConnection == null)
            {
                logger.Error("InsertRecord: Null connection not allowed");
                return (TriResult.FAIL);
            }

            if (aTrans == null)
            {
                logger.Error("InsertRecord: Null transaction not allowed");
                return (TriResult.FAIL);
            }
            return (InsertRecord(aTableName, aConnection, aTrans, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD));
        }

        public TriResult InsertRecord(string aTableName, string aDbName, string aUserID, string aPassword)
        {
            return (InsertRecord(aTableName, null, null, aDbName, aUserID, aPassword));
        }

        public TriResult InsertRecord(string aTableName, SqlConnection aConnection, SqlTransaction aTrans,
            				string aDbName, string aUserID, string aPassword)
        {
            try
            {
            	TriResult myTr;
                
                string partOne     = "INSERT INTO " + aTableName + " (";
                string partTwo     = "UpperID, LowerID, Ram, Cpu, OsVersion";
				string partThree   = ") Values (";
				// The three strings are escaped and quoted, while Ram and Cpu go in as bare
				// integers; for sample 1 this gives "'<upper>', '<lower>', 1, 1, 'aaa'".
				string partFour    = "'" + SqlEscape(mUpperID) + "', " +	
						"'" + SqlEscape(mLowerID) + "', " +	
				        "" + mRam + ", " +    
                        "" + mCpu + ", " +    
                        "'" + SqlEscape(mOsVersion) + "'";    
				string partFive    = ");";
                // The full text reads "INSERT INTO ComputerItem (UpperID, LowerID, Ram, Cpu,
                // OsVersion) Values (...);", with the values in the column order listed in
                // partTwo.
                string sqlCommand  = partOne + partTwo + partThree + partFour + partFive;

                
                myTr = IdLibrary.RunSqlNonQuery(sqlCommand, 
                						aConnection, aTrans, aDbName, aUserID, aPassword);
                logger.Info("InsertRecord:2: RunSqlNonQuery returned " + myTr);

                // FAIL is logged as an Error here; any other result from RunSqlNonQuery is passed
                // back as it is.
                if (myTr == TriResult.FAIL)
                {
                    logger.Error("InsertRecord: SQL INSERT command failed");
                    return (TriResult.FAIL);
                }
                else
                {
                    return (myTr);
                }

            }
            catch (Exception e)
            {
                logger.Error("InsertRecord: Got ex: " + e);
                return (TriResult.FAIL);
            }
        }
        
        /// <summary>
        /// Follows the same overload pattern as InsertRecord; the null-connection overloads leave
        /// connection handling to IdLibrary.
        /// </summary>
        public TriResult UpdateRecordByLowerId(string aTableName)
        {
            return (UpdateRecordByLowerId(aTableName, null, null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD));
        }

        public TriResult UpdateRecordByLowerId(string aTableName, SqlConnection aConnection)
        {
            if (aConnection == null)
            {
                logger.Error("UpdateRecordByLowerId: Null connection not allowed");
                return (TriResult.FAIL);
            }
            return (UpdateRecordByLowerId(aTableName, aConnection, null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD));
        }

        public TriResult UpdateRecordByLowerId(string aTableName, SqlConnection aConnection, SqlTransaction aTrans)
        {
            if (aConnection == null)
            {
                logger.Error("UpdateRecordByLowerId: Null connection not allowed");
                return (TriResult.FAIL);
            }

            if (aTrans == null)
            {
                logger.Error("UpdateRecordByLowerId: Null transaction not allowed");
                return (TriResult.FAIL);
            }
            return (UpdateRecordByLowerId(aTableName, aConnection, aTrans, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD));
        }

        public TriResult UpdateRecordByLowerId(string aTableName, string aDbName, string aUserID, string aPassword)
        {
            return (UpdateRecordByLowerId(aTableName, null, null, aDbName, aUserID, aPassword));
        }

        /// <summary>
        /// Rewrites every column of the row whose LowerID equals this object's mLowerID, using the
        /// in-memory values.
        /// </summary>
        public TriResult UpdateRecordByLowerId(string aTableName, SqlConnection aConnection, SqlTransaction aTrans,
            				string aDbName, string aUserID, string aPassword)
        {
            try
            {
            	TriResult myTr;
                
                // Because mLowerID feeds both SET LowerID and the WHERE clause, this method cannot
                // move a row to a new LowerID; it rewrites the other columns of the row that
                // already has that value.
                string partOne     = "UPDATE " + aTableName + " SET ";
                string partTwo     = 
                		"UpperID = '" + SqlEscape(mUpperID) + "', " +	
                		"LowerID = '" + SqlEscape(mLowerID) + "', " +	
        				"Ram = " + mRam + ", " +    
                        "Cpu = " + mCpu + ", " +    
                        "OsVersion = '" + SqlEscape(mOsVersion) + "'";    
				string partThree   = " WHERE LowerID =";
				string partFour    = "'" + SqlEscape(mLowerID) + "'";
				string partFive    = ";";
                // Example: "UPDATE ComputerItem SET UpperID = 'u', LowerID = 'l', Ram = 2, Cpu =
                // 1, OsVersion = 'aaa' WHERE LowerID ='l';".
                string sqlCommand  = partOne + partTwo + partThree + partFour + partFive;

                
                myTr = IdLibrary.RunSqlNonQuery(sqlCommand, 
                						aConnection, aTrans, aDbName, aUserID, aPassword);
                logger.Trace("UpdateRecordByLowerId: RunSqlNonQuery returned " + myTr);
                
                if (myTr == TriResult.FAIL)
                {
                    logger.Error("UpdateRecordByLowerId: SQL UPDATE command failed");
                    return (TriResult.FAIL);
                }
                else
                {
                    return (myTr);
                }

            }
            catch (Exception e)
            {
                logger.Error("UpdateRecordByLowerId: Got ex: " + e);
                return (TriResult.FAIL);
            }
        }
        
        ////////////////////////////////////////////////////////////////////////
        
        public TriResult DeleteRecordByWhere(string aTableName, string aWhereClause)
        {
            // aWhereClause is passed on unchanged; the other arguments take the defaults used
            // throughout this file.
            return (DeleteRecordByWhere(aTableName, null, null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD, aWhereClause));
        }

        public TriResult DeleteRecordByWhere(string aTableName, SqlConnection aConnection, string aWhereClause)
        {
            if (aConnection == null)
            {
                logger.Error("DeleteRecordByWhere: Null connection not allowed");
                return (TriResult.FAIL);
            }
            return (DeleteRecordByWhere(aTableName, aConnection, null, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD, aWhereClause));
        }

        /// <summary>
        /// Both connection and transaction must be non-null; either one missing gives FAIL before
        /// any SQL is sent.
        /// </summary>
        public TriResult DeleteRecordByWhere(string aTableName, SqlConnection aConnection, SqlTransaction aTrans, string aWhereClause)
        {
            if (aConnection == null)
            {
                logger.Error("DeleteRecordByWhere: Null connection not allowed");
                return (TriResult.FAIL);
            }

            if (aTrans == null)
            {
                logger.Error("DeleteRecordByWhere: Null transaction not allowed");
                return (TriResult.FAIL);
            }
            return (DeleteRecordByWhere(aTableName, aConnection, aTrans, IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD, aWhereClause));
        }

        public TriResult DeleteRecordByWhere(string aTableName, string aDbName, string aUserID, string aPassword, string aWhereClause)
        {
            return (DeleteRecordByWhere(aTableName, null, null, aDbName, aUserID, aPassword, aWhereClause));
        }

        public TriResult DeleteRecordByWhere(string aTableName, SqlConnection aConnection, SqlTransaction aTrans,
            				string aDbName, string aUserID, string aPassword, string aWhereClause)
        {
            try
            {
                // aWhereClause is put in verbatim and must be a complete condition such as
                // "LowerID = 'abc'"; an empty clause gives "DELETE FROM t WHERE ;", which is
                // invalid SQL, so it cannot delete every row.
                string partOne = "DELETE FROM " + aTableName + " WHERE ";
                string partTwo    = aWhereClause;
                string partThree   = ";";
                string sqlCommand  = partOne + partTwo + partThree;

                TriResult myTr;
                
                myTr = IdLibrary.RunSqlNonQuery(sqlCommand, 
                						aConnection, aTrans, aDbName, aUserID, aPassword);
                // FAIL is logged as an Error, and any other result is traced and returned as it
                // is.
                if (myTr == TriResult.FAIL)
                {
                    logger.Error("DeleteRecordByWhere: RunSqlNonQuery failed");
                    return (TriResult.FAIL);
                }
                logger.Trace("DeleteRecordByWhere: RunSql returned " + myTr);
                return (myTr);
            }
            catch (Exception e)
            {
                logger.Error("DeleteRecordByWhere: Got ex: " + e);
                return (TriResult.FAIL);
            }
        }


        /// <summary>
        /// Every DeleteRecordByLowerId overload builds "LowerID = '&lt;escaped mLowerID&gt;'" from
        /// this instance and passes it to the DeleteRecordByWhere overload with the same connection
        /// arguments.
        /// </summary>
        public TriResult DeleteRecordByLowerId(string aTableName)
        {
            return (DeleteRecordByWhere(aTableName, "LowerID = '" + SqlEscape(mLowerID) + "'"));
        }

        public TriResult DeleteRecordByLowerId(string aTableName, SqlConnection aConnection)
        {
            return (DeleteRecordByWhere(aTableName, aConnection, "LowerID = '" + SqlEscape(mLowerID) + "'"));
        }

        public TriResult DeleteRecordByLowerId(string aTableName, SqlConnection aConnection, SqlTransaction aTrans)
        {
            return (DeleteRecordByWhere(aTableName, aConnection, aTrans, "LowerID = '" + SqlEscape(mLowerID) + "'"));
        }

        public TriResult DeleteRecordByLowerId(string aTableName, string aDbName, string aUserID, string aPassword)
        {
            return (DeleteRecordByWhere(aTableName, aDbName, aUserID, aPassword, "LowerID = '" + SqlEscape(mLowerID) + "'"));
        }
        
        public TriResult DeleteRecordByLowerId(string aTableName, SqlConnection aConnection, SqlTransaction aTrans,
            						string aDbName, string aUserID, string aPassword)
        {
            return (DeleteRecordByWhere(aTableName, aConnection, aTrans, aDbName, aUserID, aPassword,
            		"LowerID = '" + SqlEscape(mLowerID) + "'"));
        }

        ////////////////////////////////////////////////////////////////////////


        public SqlDataReader SqlOpen(string aTableName, SqlConnection aConnection, string aWhereClause)
        {
            // Starts as null so the catch can tell whether ExecuteReader ever returned a reader
            // before the failure.
            SqlDataReader myReader = null;
 
            try
            {
                string partOne = "SELECT ";
                string partTwo     = "UpperID, LowerID, Ram, Cpu, OsVersion";
                // Example: "SELECT UpperID, LowerID, Ram, Cpu, OsVersion FROM ComputerItem WHERE
                // LowerID = 'abc';", with aWhereClause put in verbatim.
                string partThree    = " FROM " + aTableName + " WHERE " + aWhereClause + ";";
                string sqlCommand  = partOne + partTwo + partThree;

                logger.Trace("SqlOpen: command=[" + sqlCommand + "]");

                // The command has no transaction set, and SqlClient rejects such a command while
                // the connection has a pending local transaction, so select only between
                // transactions, as TestDatabase does after each commit.
                SqlCommand myCommand = new SqlCommand(sqlCommand, aConnection);
                myReader = myCommand.ExecuteReader();

                // The caller owns the returned reader and must close it before running another
                // command on the same connection, unless MARS is enabled.
                return (myReader);
            }
            catch (Exception e)
            {
                logger.Error("SqlOpen: Got ex: " + e);
                if (myReader != null && !myReader.IsClosed)
                    myReader.Close();
                return (null);
            }
        }

        /// <summary>
        /// Reads the next row only, so SqlSelectByWhere uses just the first matching row. When
        /// there are no rows it returns NOTFOUND and leaves every field as it was.
        /// </summary>
        public TriResult SqlRead(SqlDataReader myReader)
        {
            TriResult result = TriResult.SUCCESS;
        
            try
            {
                bool readOk = myReader.Read();
                if (!readOk)
                {
                    return(TriResult.NOTFOUND);
                }

                // Reads by column index, in the order of SqlOpen's SELECT list. A NULL in any
                // column makes the typed getter throw, and the catch closes the reader and returns
                // FAIL; fields already assigned by then keep their new values.
                mUpperID = myReader.GetGuid(0).ToString();
                mLowerID = myReader.GetGuid(1).ToString();
                mRam = myReader.GetInt32(2);
                mCpu = myReader.GetInt32(3);
                mOsVersion = myReader.GetString(4);
              
                return (result);
            }
            catch (Exception e)
            {
                logger.Error("SqlRead: Got ex: " + e);
                // Closing here releases the connection for the next command even when the caller
                // never reaches its own close.
                if (myReader != null && !myReader.IsClosed)
                    myReader.Close();
                return (TriResult.FAIL);
            }
        }

        /// <summary>
        /// Fills this instance from the row matching its own mLowerID, so set mLowerID first, as
        /// TestDatabase does on a fresh item. The connection stays open for the caller.
        /// </summary>
        public TriResult SqlSelectByLowerId(string aTableName, SqlConnection aConnection)
        {
            // Note: Do not close aConnection on exit

            return (SqlSelectByWhere(aTableName, aConnection, "LowerID = '" + SqlEscape(mLowerID) + "'"));
        }

        /// <summary>
        /// Results: FAIL if the open or the read fails, NOTFOUND if no row matches, and otherwise
        /// whatever SqlSelectSubrecords returns.
        /// </summary>
        public TriResult SqlSelectByWhere(string aTableName, SqlConnection aConnection, string aWhereClause)
        {
            SqlDataReader myReader = null;
 
            try
            {
                myReader = this.SqlOpen(aTableName, aConnection, aWhereClause);
                if (myReader == null)
                {
                    return (TriResult.FAIL);
                }

                TriResult result = this.SqlRead(myReader);
                // The reader is closed before SqlSelectSubrecords runs, so the connection is free
                // for any command that method issues.
                if (myReader != null && !myReader.IsClosed)
                    myReader.Close();
                    
                if (result != TriResult.SUCCESS)
                {
                    return (result);
                }
                
				// Reached only after a row has been loaded into this instance.
				return (SqlSelectSubrecords(aConnection));             
            }
            catch (Exception e)
            {
                logger.Error("SqlSelectByWhere: Got ex: " + e);

                if (myReader != null && !myReader.IsClosed)
                    myReader.Close();
                return (TriResult.FAIL);
            }
        }

        /// <summary>
        /// Returns SUCCESS without touching the connection; after a successful read in
        /// SqlSelectByWhere this value becomes that method's result.
        /// </summary>
        public TriResult SqlSelectSubrecords(SqlConnection aConnection)
        {
            // Note: Do not close aConnection on exit
 
            try
            {
            	TriResult result = TriResult.SUCCESS;
            
                return (result);
            }
            catch (Exception e)
            {
                logger.Error("SqlSelectSubrecords: Got ex: " + e);

                return (TriResult.FAIL);
            }
        }

        ////////////////////////////////////////////////////////////////////////
        ////////////////////////////////////////////////////////////////////////
        ////////////////////////////////////////////////////////////////////////
        



        public static bool TestDatabase(bool aDeleteAtEnd,
                            string aDbName, string aUserID, string aPassword)
        {
        	// Uses one connection for every step, with a separate transaction for each write.
        	// Every failure path closes the connection before returning false.
        	TriResult myTr;

            SqlConnection myConnection = null;
            SqlTransaction myTrans = null;
            ComputerItem it1;
            ComputerItem it2;

            // A fresh UpperID for the sample; BuildSample adds a fresh LowerID, so the existence
            // check in step 5 expects to find no row.
            string guidA = Guid.NewGuid().ToString();
            string whereClause;
            
            logger.Info("");
            logger.Info("TestDatabase:1:");

            try
            {
                it1 = BuildSample(guidA, 1);
                it1.Logit(LogLevel.Info, "", "TestDatabase: Sample record:");
            }
            catch (Exception e)
            {
                logger.Error("TestDatabase: Build sample record test got ex: " + e);
                return (false);
            }

            ///////////////////////////////////////////////////////

            logger.Info("TestDatabase:2: Testing OpenDb");
            try
            {
                // The first argument is null, so IdLibrary decides the server from its own
                // settings, with the given database name and credentials.
                myConnection = IdLibrary.OpenDbConnection(null, aDbName, aUserID, aPassword);
                if (myConnection == null)
                {
                    logger.Error("TestDatabase: Can't open connection to database '" + aDbName + "'");
                    return (false);
                }
            }
            catch (Exception e)
            {
                logger.Error("TestDatabase: Open test got ex: " + e);
                return (false);
            }

            ///////////////////////////////////////////////////////

            logger.Info("TestDatabase:3: Testing initial DropTable");
            try
            {
                // The table may not exist yet, so errors from this drop are only logged, and the
                // transaction is committed in both cases.
                myTrans = myConnection.BeginTransaction();
                myTr = DropTable("ComputerItem", myConnection, myTrans);
                if (IdLibrary.AnyIdError(myTr))
                {
                    logger.Info("TestDatabase: Initial drop of 'ComputerItem' returned " +
                            myTr + ", ignore");
                }
                else
                {
                    logger.Info("TestDatabase: Initial drop of 'ComputerItem' returned " + myTr);
                }
                
                myTrans.Commit();
                myTrans = null;
            }
            catch (Exception e)
            {
                logger.Error("TestDatabase: DropTable test got ex: " + e);
                if (myTrans != null)
                {
                    myTrans.Rollback();
                    myTrans = null;
                }                
                myConnection.Close();
                return (false);
            }

            ///////////////////////////////////////////////////////
            
            logger.Info("TestDatabase:4: Testing CreateTable");
            try
            {
                myTrans = myConnection.BeginTransaction();
                // Uses the connection-plus-transaction overload; any error result rolls back and
                // ends the test.
                myTr = CreateTable("ComputerItem", myConnection, myTrans);
                logger.Info("TestDatabase: CreateTable test returned " + myTr);
                if (IdLibrary.AnyIdError(myTr))
                {
                    logger.Info("TestDatabase: Create of 'ComputerItem' failed (Cnt=" + myTr + ")");
                    myTrans.Rollback();
                    myTrans = null;

                    myConnection.Close();
                    return (false);
                }
                else
                {
                    logger.Info("TestDatabase: Create of 'ComputerItem' success");
                }

                myTrans.Commit();
                myTrans = null;
                
            }
            catch (Exception e)
            {
                logger.Error("TestDatabase: CreateTable test got ex: " + e);
                if (myTrans != null)
                {
                    myTrans.Rollback();
                    myTrans = null;
                }
                myConnection.Close();
                return (false);
            }

            ///////////////////////////////////////////////////////
            
            logger.Info("TestDatabase:5: Testing InsertRecord");

            try
            {
                it2 = new ComputerItem();
                it2.mLowerID = it1.mLowerID;
                // Run outside a transaction because SqlOpen's command has none. Any result other
                // than NOTFOUND, FAIL included, stops the test before the insert.
                myTr = it2.SqlSelectByLowerId("ComputerItem", myConnection);

                logger.Info("TestDatabase:5.1: SqlSelectByLowerId returned " + myTr);
                
                if (myTr != TriResult.NOTFOUND)
                {
                    logger.Info("TestDatabase:5.2: Already a " + it1.mLowerID + " record in db. Insert will fail");
                    myConnection.Close();
                    return (false);
                }

                myTrans = myConnection.BeginTransaction();
                // The insert commits before the read-back below, because that select cannot run
                // while a transaction is pending on this connection.
                myTr = it1.InsertRecord("ComputerItem", myConnection, myTrans);
                if (IdLibrary.AnyIdError(myTr))
                {
                    logger.Info("TestDatabase: Insert record 1 for 'ComputerItem' failed (Cnt=" + myTr + ")");
                    myTrans.Rollback();
                    myTrans = null;

                    myConnection.Close();
                    return (false);
                }

                myTrans.Commit();
                myTrans = null;
                
                // A fresh item with only LowerID set shows that every other field comes from the
                // database row.
                it2 = new ComputerItem();
                it2.mLowerID = it1.mLowerID;
                myTr = it2.SqlSelectByLowerId("ComputerItem", myConnection);
                if (myTr != TriResult.SUCCESS)
                {
                    logger.Info("TestDatabase:5.4: Failed to get " + it1.mLowerID + " record from db.");
                    myConnection.Close();
                    return (false);
                }
                it2.Logit(LogLevel.Info, "", "TestDatabase: After insert:");

            }
            catch (Exception e)
            {
                logger.Error("TestDatabase: InsertRecord test got ex: " + e);
                if (myTrans != null)
                {
                    myTrans.Rollback();
                    myTrans = null;
                }
                myConnection.Close();
                return (false);
            }

            ///////////////////////////////////////////////////////
            
            logger.Info("TestDatabase:6: Testing UpdateRecordbyLowerId");
            
            try
            {
                // Built from it1's LowerID, which is a fresh GUID string with no quotes to escape;
                // it is reused for the read-back here and for the final delete.
                whereClause = "LowerID = '" + it1.mLowerID + "'";

                // Changes Ram in memory only; UpdateRecordByLowerId then writes the change to the
                // row with the same LowerID.
                if (!it1.UpdateSample())
                {
                    logger.Info("TestDatabase: Update Sample for 'ComputerItem' failed ");
                    myConnection.Close();
                    return (false);
                }
                it1.Logit(LogLevel.Info, "", "TestDatabase: After update sample:");

                myTrans = myConnection.BeginTransaction();
                // This step needs exactly SUCCESS, which is stricter than the AnyIdError checks in
                // steps 3 to 5.
                myTr = it1.UpdateRecordByLowerId("ComputerItem", myConnection, myTrans);
                if (myTr != TriResult.SUCCESS)
                {
                    logger.Info("TestDatabase: Update record 1 for 'ComputerItem' failed (Cnt=" + myTr + ")");
                    myTrans.Rollback();

                    myConnection.Close();
                    return (false);
                }
                myTrans.Commit();
                myTrans = null;
                
                it2 = new ComputerItem();
                it2.mLowerID = it1.mLowerID;
                // SqlSelectByWhere with whereClause should return the updated row, showing Ram 2
                // in the log below.
                myTr = it2.SqlSelectByWhere("ComputerItem", myConnection, whereClause);
                if (myTr != TriResult.SUCCESS)
                {
                    logger.Info("TestDatabase:6.4: Failed to get " + it1.mLowerID + " record from db.");
                    myConnection.Close();
                    return (false);
                }
                it2.Logit(LogLevel.Info, "", "TestDatabase: After update:");

            }
            catch (Exception e)
            {
                logger.Error("TestDatabase: UpdateRecord test got ex: " + e);

                if (myTrans != null)
                {
                    myTrans.Rollback();
                    myTrans = null;
                }
                myConnection.Close();
                return (false);
            }

            ///////////////////////////////////////////////////////

			if (aDeleteAtEnd)
			{
				// Cleanup runs only when asked for; otherwise the table and the updated row are
				// left in the database.
				if (!TestDatabaseFinalRecordDelete(myConnection, it1, whereClause))
				{
					logger.Info("TestDatabase: TestDatabaseFinalRecordDelete() failed");
					myConnection.Close();
					return (false);
				}

				if (!TestDatabaseDropTable(myConnection))
				{
					logger.Info("TestDatabase: TestDatabaseDropTable() failed");
					myConnection.Close();
					return (false);
				}
			}
			
            logger.Info("TestDatabase: tests completed successfully");

            // The connection was opened in step 2 and is closed here on the success path.
            myConnection.Close();
            return (true);
        }

        /// <summary>
        /// Deletes the row matching whereClause inside its own transaction, commits, then checks
        /// that a new select returns NOTFOUND. The caller keeps ownership of myConnection, and this
        /// method never closes it.
        /// </summary>
        public static bool TestDatabaseFinalRecordDelete(SqlConnection myConnection, ComputerItem fi1, string whereClause)
        {
        	TriResult myTr;
            SqlTransaction myTrans = null;

            ComputerItem fi2;

            logger.Info("TestDatabaseFinalRecordDelete:1: Testing DeleteRecordByWhere");
            try
            {
                myTrans = myConnection.BeginTransaction();
                // Only SUCCESS counts; any other result rolls back and returns false.
                myTr = fi1.DeleteRecordByWhere("ComputerItem", myConnection, myTrans, whereClause);
                if (myTr != TriResult.SUCCESS)
                {
                    logger.Info("TestDatabaseFinalTableDelete: Delete record for 'ComputerItem' failed (Cnt=" + myTr + ")");
                    if (myTrans != null)
                    {
                        myTrans.Rollback();
                        myTrans = null;
                    }
                    return (false);
                }
                myTrans.Commit();
                myTrans = null;
                
            	// We expect SqlSelectByWhere() to return notfound, so it1 will not be overwitten

                fi2 = new ComputerItem();
                fi2.mLowerID = fi1.mLowerID;
                // Any result other than NOTFOUND means the row is still there or the read failed,
                // so false is returned after logging whatever fi2 holds.
                myTr = fi2.SqlSelectByWhere("ComputerItem", myConnection, whereClause);
                if (myTr != TriResult.NOTFOUND)
                {
                    fi2.Logit(LogLevel.Error, "", "TestDatabaseFinalRecordDelete: Record was supposed to be deleted:");
                    return (false);
                }
                return (true);
            }
            catch (Exception e)
            {
                logger.Error("TestDatabaseFinalRecordDelete: DeleteRecordByWhere test got ex: " + e);
                if (myTrans != null)
                {
                    myTrans.Rollback();
                    myTrans = null;
                }
                return (false);
            }
        }

        /// <summary>
        /// Drops the table in its own transaction on the caller's open connection; anything but
        /// SUCCESS rolls back and returns false. The connection is left open.
        /// </summary>
        public static bool TestDatabaseDropTable(SqlConnection myConnection)
        {
        	TriResult myTr;
            SqlTransaction myTrans = null;

            logger.Info("TestDatabaseDropTable:1: Testing final DropTable");
            try
            {
                myTrans = myConnection.BeginTransaction();
                myTr = DropTable("ComputerItem", myConnection, myTrans);
                if (myTr != TriResult.SUCCESS)
                {
                    logger.Info("TestDatabaseDropTable: Final drop of 'ComputerItem' returned " +
                            myTr + ", returning false");
                    if (myTrans != null)
                    {
                        myTrans.Rollback();
                        myTrans = null;
                    }
                    return (false);
                }

                logger.Info("TestDatabaseDropTable: test completed successfully");
                // The commit comes after the success log, so an exception thrown by Commit still
                // reaches the catch, which rolls back and returns false.
                myTrans.Commit();
                myTrans = null;
                return (true);
            }
            catch (Exception e)
            {
                logger.Error("TestDatabaseDropTable: got ex: " + e);
                if (myTrans != null)
                {
                    myTrans.Rollback();
                    myTrans = null;
                }
                return (false);
            }
        }
    }
}

/*
 * Holds one floor record made of two GUID strings and an OfficeList, and moves it between memory,
 * log text, XML files and a SQL Server table. XML goes through XmlSerializer on the public
 * properties, and WriteFile and ReadFile wrap ToXML and FromXML, turning any exception into false.
 * The SQL methods build statement text from the two ids, run it through IdLibrary, then hand the
 * same connection, transaction and credentials to the matching OfficeList method, so parent and
 * child rows change together when one transaction is supplied. Reading goes SqlOpen, SqlRead, then
 * SqlSelectSubrecords, which loads the offices whose UpperID equals this item's LowerID. Tester
 * and TestDatabase run these paths end to end and stop with false at the first failing step.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using NLog;
using System.Data.SqlClient;

namespace LantaRex
{
    /// <summary>
    /// Serializable marks the type for runtime serialization. The XML paths below use XmlSerializer
    /// instead, which needs a public type with a public parameterless constructor and works from
    /// the public read/write properties.
    /// </summary>
    [Serializable]
    public class FloorItem
    {
        /// <summary>
        /// Namespace-qualified type name, "LantaRex.FloorItem", because Type.ToString returns the
        /// full name. As a static field it is not written by XmlSerializer.
        /// </summary>
        public static string CLASS_NAME = (typeof(FloorItem)).ToString();
        /// <summary>
        /// One NLog logger shared by every instance and named after this class. All Logit output,
        /// failure messages and test progress go through it.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Kept as text rather than Guid. It is written to and read from the UpperID column, but
        /// every lookup in this class keys on LowerID instead.
        /// </summary>
        private string mUpperID;
        /// <summary>
        /// Identifies this row for the update, delete and select-by-LowerId methods. It is also the
        /// value that child OfficeList rows carry in their UpperID column; SqlSelectSubrecords
        /// relies on that link.
        /// </summary>
        private string mLowerID;
        /// <summary>
        /// Child offices of this floor. Constructors, Reset, Set and SqlRead always assign a new
        /// list here, and ToString, the Logit methods and every SQL method call into it without a
        /// null check.
        /// </summary>
        private OfficeList mOffices;

        /// <summary>
        /// Plain accessors with no checks. Their names become the XML element names. Any text is
        /// accepted, but the SQL methods embed it in a quoted literal that the server has to
        /// convert to UNIQUEIDENTIFIER.
        /// </summary>
        public string UpperIDValue { get { return mUpperID; } set { mUpperID = value; } }
        public string LowerIDValue { get { return mLowerID; } set { mLowerID = value; } }
        /// <summary>
        /// Hands out and accepts the list object itself. Unlike Set, this does not build a new
        /// OfficeList, so the caller and this item then share one list.
        /// </summary>
        public OfficeList OfficesValue { get { return mOffices; } set { mOffices = value; } }

        /// <summary>
        /// XmlSerializer creates objects through this parameterless constructor during FromXML and
        /// then fills in the properties. Reset supplies the starting values.
        /// </summary>
        public FloorItem()
        {
            Reset();
        }
        /// <summary>
        /// Delegates to Set, so the office list stored here is a new OfficeList built from
        /// aOffices, not the caller's object.
        /// </summary>
        public FloorItem(string aUpperID, string aLowerID, OfficeList aOffices)
        {
            Set(aUpperID, aLowerID, aOffices);
        }
        /// <summary>
        /// Copy constructor. A null aItem throws NullReferenceException inside Set.
        /// </summary>
        public FloorItem(FloorItem aItem)
        {
            Set(aItem);
        }
        /// <summary>
        /// Returns the item to its starting state: both ids become the all-zero GUID text and the
        /// office list is empty.
        /// </summary>
        public void Reset()
        {
            mUpperID = "00000000-0000-0000-0000-000000000000";
            mLowerID = "00000000-0000-0000-0000-000000000000";
            mOffices = new OfficeList();
        }
        /// <summary>
        /// Strings are stored as given. Wrapping aOffices in a new OfficeList means that later
        /// changes to this item's list object do not act on the caller's list object.
        /// </summary>
        public void Set(string aUpperID, string aLowerID, OfficeList aOffices)
        {
            mUpperID = aUpperID;
            mLowerID = aLowerID;
            mOffices = new OfficeList(aOffices);
        }
        /// <summary>
        /// Reads the private fields of aFrom directly. A null aFrom throws at the first assignment,
        /// before any field changes, so a failed ReadFile leaves this item as it was.
        /// </summary>
        public void Set(FloorItem aFrom)
        {
            mUpperID = aFrom.mUpperID;
            mLowerID = aFrom.mLowerID;
            mOffices = new OfficeList(aFrom.mOffices);
        }

        /// <summary>
        /// Null-tolerant form of ToString for logging, so callers can log an item that may be
        /// missing without guarding it themselves.
        /// </summary>
        public static string ToStringP(FloorItem aValue)
        {
            if (aValue == null) { return "null"; }
            return aValue.ToString();
        }

        /// <summary>
        /// Produces one line such as "mUpperID=a, mLowerID=b, mOffices='…'", with the quoted part
        /// coming from OfficeList.ToString.
        /// </summary>
        public override string ToString()
        {
            return ("mUpperID=" + mUpperID
                + ", mLowerID=" + mLowerID
                + ", mOffices=\'" + mOffices.ToString() + "\'");
        }

        /// <summary>
        /// Builds the multi-line text and logs it at aLevel. When the level check in LogitToString
        /// fails, an empty message is still passed to NLog, which filters it by level as usual.
        /// </summary>
        public void Logit(NLog.LogLevel aLevel, string aIndent, string aHeader)
        {
            String s = LogitToString(aLevel, aIndent, aHeader);
            logger.Log(aLevel, s);
            return;
        }

        /// <summary>
        /// Short variant of Logit that uses LogitLToString, so only UpperID is shown.
        /// </summary>
        public void LogitL(NLog.LogLevel aLevel, string aIndent, string aHeader)
        {
            String s = LogitLToString(aLevel, aIndent, aHeader);
            logger.Log(aLevel, s);
            return;
        }

        /// <summary>
        /// Nested layout: with aIndent "  ", the header sits at 2 spaces, "FloorItem:" at 6, the id
        /// line at 10, and the office block is indented from 10 spaces. No trailing newline is
        /// added, so the result can be embedded in a parent's AppendLine.
        /// </summary>
        public String LogitToString(NLog.LogLevel aLevel, String aIndent, String aHeader)
        {
            // The level is checked first, so a disabled level costs no string building, including
            // the nested office text.
            if(IdLibrary.WithinLoggerLevel(aLevel) == false) { return ""; }
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(aIndent + aHeader);
            sb.AppendLine(aIndent + "    FloorItem:");
            sb.AppendLine(aIndent + "        mUpperID=" + mUpperID
                + ", mLowerID=" + mLowerID);
            // Passes the deeper indent down so the office block lines up under the id line.
            // AppendLine adds the line break that the nested text leaves off.
            sb.AppendLine(mOffices.LogitToString(aLevel, aIndent + "        ", "mOffices:"));
            sb.Append(aIndent + "    End of FloorItem");
            return sb.ToString();
        }

        /// <summary>
        /// Same frame as LogitToString but with no LowerID and no office block, for compact output.
        /// </summary>
        public String LogitLToString(NLog.LogLevel aLevel, String aIndent, String aHeader)
        {
            if(IdLibrary.WithinLoggerLevel(aLevel) == false) { return ""; }
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(aIndent + aHeader);
            sb.AppendLine(aIndent + "    FloorItem:");
            sb.AppendLine(aIndent + "        mUpperID=" + mUpperID);
            sb.Append(aIndent + "    End of FloorItem");
            return sb.ToString();
        }

        /// <summary>
        /// Serializes this item's public properties, including the office list, into a string. Any
        /// serializer failure is logged and rethrown wrapped in an Exception whose message is
        /// "ToXML", with the original as InnerException.
        /// </summary>
        public string ToXML()
        {
            try
            {
                // A new XmlSerializer is built on each call. For this constructor form the
                // framework caches the generated serializer assembly, so repeated calls do not
                // regenerate it.
                XmlSerializer oSer = new XmlSerializer(typeof(FloorItem));
                using (IdLibrary.Utf8StringWriter textWriter = new IdLibrary.Utf8StringWriter())
                {
                    oSer.Serialize(textWriter, this);
                    return textWriter.ToString();
                }
            }
            catch (Exception ex)
            {
                // Logs before rethrowing, so the failure shows in the log even when a caller such
                // as WriteFile swallows the exception.
                logger.Error("ToXML: Exception '" + ex + "'");
                throw new Exception("ToXML", ex);
            }
        }

        /// <summary>
        /// Returns a new FloorItem parsed from xml and does not change this instance. Null or empty
        /// input returns null without throwing; malformed XML throws a wrapped Exception whose
        /// message is "FromXML".
        /// </summary>
        public FloorItem FromXML(string xml)
        {
            FloorItem objData = null;
            // The length check is what lets empty input return null. A caller that passes the
            // result straight to Set then gets a NullReferenceException.
            if (xml != null && xml.Length > 0)
            {
                try
                {
                    XmlSerializer oSer = new XmlSerializer(typeof(FloorItem));
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // With DTDs prohibited, a document that contains a DOCTYPE throws at read time
                    // instead of being processed. A null resolver means no external resource is
                    // fetched.
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;
                    using (StringReader txtReader = new StringReader(xml))
                    using (XmlReader xmlReader = XmlReader.Create(txtReader, settings))
                    {
                        // The cast expects a root element that XmlSerializer maps to FloorItem,
                        // which is what ToXML produces. A different root throws
                        // InvalidOperationException, which is then wrapped.
                        objData = (FloorItem)oSer.Deserialize(xmlReader);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("FromXML: Got exception '" + ex + "'");
                    throw new Exception("FromXML", ex);
                }
            }
            return objData;
        }

        /// <summary>
        /// Returns true only when both serialization and the write succeed. Both failures are
        /// logged at Info level and reported as false, never thrown.
        /// </summary>
        public bool WriteFile(string fileName)
        {
            try
            {
                string xml = this.ToXML();
                // This StreamWriter constructor creates or overwrites the file and writes UTF-8
                // without a byte-order mark. The using block flushes and closes it before true is
                // returned.
                using (StreamWriter sw = new StreamWriter(fileName))
                {
                    sw.Write(xml);
                }
            }
            catch (Exception ex)
            {
                // Serialization errors from ToXML reach this catch too, so false does not tell
                // whether XML or file I/O failed.
                logger.Info("WriteFile: Got exception '" + ex + "'");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Loads the whole file, parses it and copies the result into this item. Missing files, bad
        /// XML and empty files all end in false. For an empty file, FromXML returns null and Set
        /// throws before changing any field.
        /// </summary>
        public bool ReadFile(string fileName)
        {
            try
            {
                StreamReader sr = new StreamReader(fileName);
                string xml = sr.ReadToEnd();
                sr.Close();
                // FromXML is called on this instance but returns a separate object; only Set below
                // changes this item.
                FloorItem tsi = FromXML(xml);
                // Copies through Set, so the loaded item's office list is placed in a new
                // OfficeList rather than reused directly.
                Set(tsi);
            }
            catch (Exception ex)
            {
                logger.Info("ReadFile: Got exception '" + ex + "'");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Self-test of construction, logging and the XML round trip. It writes testFloor.xml in
        /// the current working directory and leaves it there, and returns false at the first
        /// failing stage.
        /// </summary>
        public static bool Tester()
        {
            String testFileName = "testFloor.xml";
            bool bRes;
            logger.Info("");
            logger.Info("Tester:1:");
            String guid1 = Guid.NewGuid().ToString();

            FloorItem ti1, ti2, ti3;
            try
            {
                ti1 = new FloorItem();
                ti2 = BuildSample(guid1, 1);
                // ti3 is built by copying ti2 and then gets a different UpperID, so logging it
                // afterwards shows the copy and the original separately.
                ti3 = new FloorItem(ti2);
                ti3.UpperIDValue = @"42dccec8-6fcd-4d2b-ad48-e94bad851494";
            }
            catch (Exception ex)
            {
                logger.Error("Tester: Constructor test got ex: " + ex);
                return false;
            }

            try
            {
                logger.Info("Tester: ToStringP(fi2)=[" + ToStringP(ti2) + "]");
                logger.Info("");
                ti2.Logit(NLog.LogLevel.Info, "", "Tester: Logit without indent:");
                ti3.LogitL(NLog.LogLevel.Info, "   ", "Tester: LogitL with indent:");
            }
            catch (Exception ex)
            {
                logger.Error("Tester: Logit test got ex: " + ex);
                return false;
            }

            try
            {
                logger.Info("");
                // Writes the sample ti2, then reads it back into the empty ti1. ti1 then carries
                // ti2's ids and offices, which the final Logit displays.
                bRes = ti2.WriteFile(testFileName);
                if (!bRes)
                {
                    logger.Info("Tester: WriteFile(" + testFileName + ") failed, returning false");
                    return false;
                }
                // ReadFile replaces ti1's fields only on success, so when this returns false, ti1
                // still holds its reset values.
                bRes = ti1.ReadFile(testFileName);
                if (!bRes)
                {
                    logger.Info("Tester: Read " + testFileName + " failed, returning false");
                    return false;
                }
                ti1.Logit(NLog.LogLevel.Info, "", "Tester: Read " + testFileName + ":");
            }
            catch (Exception ex)
            {
                logger.Error("Tester: Read/Write test got ex: " + ex);
                return false;
            }
            logger.Info("Tester: tests completed successfully");
            return true;
        }

        /// <summary>
        /// Builds test data for aValue 1 to 3. Each branch builds an OfficeList sample from a new
        /// GUID, then sets UpperID to aUpperValue and LowerID to that same new GUID, replacing the
        /// ids passed to the constructor. Any other aValue yields zero GUIDs and an empty list, and
        /// ignores aUpperValue.
        /// </summary>
        public static FloorItem BuildSample(String aUpperValue, int aValue)
        {
            logger.Info("BuildSample: aUpperValue='" + aUpperValue + "'");
            // One new GUID per call is used both to seed the office sample and as this floor's
            // LowerID, so every call yields a LowerID not seen before.
            String guid1 = Guid.NewGuid().ToString();

            FloorItem fi;
            if (aValue == 1)
            {
                String id3 = @"b00b6748-74e5-4503-905a-f862089f7ab8";
                String id4 = @"595f75c3-39ee-43d3-8a95-5e301e2baf13";
                OfficeList ti = new OfficeList(OfficeList.BuildSample(guid1, aValue));
                fi = new FloorItem(id3, id4, ti);
                // The property assignments run after construction, so they decide the final ids.
                // With aValue 2, the result's UpperID is aUpperValue and its LowerID is guid1.
                fi.UpperIDValue = aUpperValue;
                fi.LowerIDValue = guid1;
            }
            else if (aValue == 2)
            {
                String id3 = @"4ad64b6d-78e7-4414-9002-b383f398dba1";
                String id4 = @"21dc3930-b068-4b89-bb2e-cdd0e2d096fb";
                OfficeList ti = new OfficeList(OfficeList.BuildSample(guid1, aValue));
                fi = new FloorItem(id3, id4, ti);
                fi.UpperIDValue = aUpperValue;
                fi.LowerIDValue = guid1;
            }
            else if (aValue == 3)
            {
                String id3 = @"05c5dbbc-12f3-4bce-b710-f9528f7989d0";
                String id4 = @"1415d8f8-29e8-4b99-b821-65e07d83f9e8";
                OfficeList ti = new OfficeList(OfficeList.BuildSample(guid1, aValue));
                fi = new FloorItem(id3, id4, ti);
                fi.UpperIDValue = aUpperValue;
                fi.LowerIDValue = guid1;
            }
            else
            {
                // Fallback for aValue outside 1 to 3: no logging of a choice, just all-zero ids
                // and no offices.
                fi = new FloorItem(
                    @"00000000-0000-0000-0000-000000000000", 
                    @"00000000-0000-0000-0000-000000000000", 
                    new OfficeList());
            }
            return fi;
        }

        /// <summary>
        /// Changes only the office data, through OfficeList.UpdateSample. The ids stay the same, so
        /// UpdateRecordByLowerId can still find the row afterwards.
        /// </summary>
        public bool UpdateSample()
        {
            return (mOffices.UpdateSample());
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a single-quoted SQL literal: O'Neil
        /// becomes O''Neil. Null returns null, which string concatenation then treats as empty
        /// text.
        /// </summary>
        private static string SqlQuote(string aValue)
        {
            if (aValue == null) { return null; }
            return aValue.Replace("'", "''");
        }

        /// <summary>
        /// Uses no connection or transaction and passes the IdLibrary default database name and
        /// credentials to the full overload.
        /// </summary>
        public static IdLibrary.TriResult CreateTable(String aTableName)
        {
            return CreateTable(aTableName, null, null,
                IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
        }
        /// <summary>
        /// Requires a connection but passes a null transaction, so the statements run on
        /// aConnection without one.
        /// </summary>
        public static IdLibrary.TriResult CreateTable(String aTableName, SqlConnection aConnection)
        {
            if (aConnection == null)
            {
                logger.Error("CreateTable: Null connection not allowed");
                return IdLibrary.TriResult.FAIL;
            }
            return CreateTable(aTableName, aConnection, null,
                IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
        }
        /// <summary>
        /// Both connection and transaction are required here. The null checks return FAIL before
        /// any SQL is built.
        /// </summary>
        public static IdLibrary.TriResult CreateTable(String aTableName, SqlConnection aConnection, 
            SqlTransaction aTrans)
        {
            if (aConnection == null)
            {
                logger.Error("CreateTable: Null connection not allowed");
                return IdLibrary.TriResult.FAIL;
            }
            if (aTrans == null)
            {
                logger.Error("CreateTable: Null transaction not allowed");
                return IdLibrary.TriResult.FAIL;
            }
            return CreateTable(aTableName, aConnection, aTrans,
                IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
        }
        /// <summary>
        /// Explicit database and credentials with no connection object; null connection and
        /// transaction go to the full overload.
        /// </summary>
        public static IdLibrary.TriResult CreateTable(String aTableName, String aDbName, 
            String aUserID, String aPassword)
        {
            return CreateTable(aTableName, null, null, aDbName, aUserID, aPassword);
        }
        /// <summary>
        /// Creates the floor table and then the child table, which is always named "OfficeList"
        /// whatever aTableName is. It stops with FAIL if the first step fails and otherwise returns
        /// OfficeList's result.
        /// </summary>
        public static IdLibrary.TriResult CreateTable(String aTableName, SqlConnection aConnection, 
            SqlTransaction aTrans, String aDbName, String aUserID, String aPassword)
        {
            try
            {
                IdLibrary.TriResult trires;
                String createCmd;
                String cmdStart;
                String cmdInternal;
                String cmdEnd;
                // For aTableName "FloorItem" the command becomes "CREATE TABLE FloorItem(UpperID
                // UNIQUEIDENTIFIER DEFAULT NEWID(), LowerID UNIQUEIDENTIFIER DEFAULT NEWID())".
                // The defaults apply only to inserts that leave a column out, and InsertRecord
                // always supplies both.
                cmdStart = "CREATE TABLE " + aTableName + "(";
                cmdInternal = "UpperID UNIQUEIDENTIFIER DEFAULT NEWID(), LowerID UNIQUEIDENTIFIER DEFAULT NEWID()";
                cmdEnd = ")";
                createCmd =  cmdStart + cmdInternal + cmdEnd;
                trires = IdLibrary.RunSqlNonQuery(createCmd, aConnection, aTrans,
                    aDbName, aUserID, aPassword);
                logger.Trace("CreateTable: RunSql returned " + trires);
                // Only FAIL stops the chain. Any other result, such as NOTFOUND, still proceeds to
                // create the child table.
                if (trires == IdLibrary.TriResult.FAIL) { return trires; }
                logger.Info("CreateTable:3: Calling OfficeList.CreateTable(OfficeList, aConnection, aTrans, aDbName, aUserID, aPassword)");
                // Runs on the same connection and transaction, so rolling back the caller's
                // transaction undoes both tables together.
                trires = OfficeList.CreateTable("OfficeList",
                    aConnection, aTrans, aDbName, aUserID, aPassword);
                if (trires == IdLibrary.TriResult.FAIL) 
                { 
                    logger.Error("CreateTable: OfficeList.CreateTable() failed");
                    return IdLibrary.TriResult.FAIL; 
                }
                logger.Trace("CreateTable: OfficeList.CreateTable() returned " + trires);
                return trires;
            }
            catch (Exception ex)
            {
                logger.Error("CreateTable: Got ex: " + ex);
                return IdLibrary.TriResult.FAIL;
            }
        }

        /// <summary>
        /// Same overload pattern as CreateTable: the defaults, connection only, connection plus
        /// required transaction, explicit credentials, and the full form.
        /// </summary>
        public static IdLibrary.TriResult DropTable(String aTableName)
        {
            return DropTable(aTableName, null, null,
                IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
        }
        public static IdLibrary.TriResult DropTable(String aTableName, SqlConnection aConnection)
        {
            if (aConnection == null)
            {
                logger.Error("CreateTable: Null connection not allowed");
                return IdLibrary.TriResult.FAIL;
            }
            return DropTable(aTableName, aConnection, null,
                IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
        }
        public static IdLibrary.TriResult DropTable(String aTableName, SqlConnection aConnection, 
            SqlTransaction aTrans)
        {
            if (aConnection == null)
            {
                logger.Error("DropTable: Null connection not allowed");
                return IdLibrary.TriResult.FAIL;
            }
            if (aTrans == null)
            {
                logger.Error("DropTable: Null transaction not allowed");
                return IdLibrary.TriResult.FAIL;
            }
            return DropTable(aTableName, aConnection, aTrans,
                IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
        }
        public static IdLibrary.TriResult DropTable(String aTableName, String aDbName, String aUserID, String aPassword)
        {
            return DropTable(aTableName, null, null, aDbName, aUserID, aPassword);
        }
        public static IdLibrary.TriResult DropTable(String aTableName, SqlConnection aConnection, 
            SqlTransaction aTrans, String aDbName, String aUserID, String aPassword)
        {
            try
            {
                IdLibrary.TriResult trires;
                String dropCmd;
                // The table is named with the dbo schema, so for "FloorItem" the command is "DROP
                // TABLE dbo.FloorItem". Dropping a missing table makes the server report an error.
                dropCmd = "DROP TABLE dbo." + aTableName;
                trires = IdLibrary.RunSqlNonQuery(dropCmd, aConnection, aTrans,
                    aDbName, aUserID, aPassword);
                logger.Trace("DropTable: RunSql returned " + trires);
                if (trires == IdLibrary.TriResult.FAIL) { return trires; }
                logger.Info("DropTable:3: Calling OfficeList.DropTable(OfficeList, aConnection, aTrans, aDbName, aUserID, aPassword)");
                // The child table is dropped only after the floor table's drop did not FAIL. If
                // the first drop fails, OfficeList stays in place.
                trires = OfficeList.DropTable("OfficeList",
                    aConnection, aTrans, aDbName, aUserID, aPassword);
                if (trires == IdLibrary.TriResult.FAIL) 
                { 
                    logger.Error("DropTable: OfficeList.DropTable() failed(" + trires + ")");
                    return IdLibrary.TriResult.FAIL; 
                }
                logger.Trace("DropTable: OfficeList.DropTable() returned " + trires);
                return trires;
            }
            catch (Exception ex)
            {
                logger.Error("DropTable: Got ex: " + ex);
                return IdLibrary.TriResult.FAIL;
            }
        }

        /// <summary>
        /// Default-credential form with no connection or transaction. It writes this item's row and
        /// then its offices.
        /// </summary>
        public IdLibrary.TriResult InsertRecord(String aTableName)
        {
            return InsertRecord(aTableName, null, null,
                IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
        }
        public IdLibrary.TriResult InsertRecord(String aTableName, SqlConnection aConnection)
        {
            if (aConnection == null)
            {
                logger.Error("InsertRecord: Null connection not allowed");
                return IdLibrary.TriResult.FAIL;
            }
            return InsertRecord(aTableName, aConnection, null,
                IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
        }
        public IdLibrary.TriResult InsertRecord(String aTableName, SqlConnection aConnection, 
            SqlTransaction aTrans)
        {
            if (aConnection == null)
            {
                logger.Error("InsertRecord: Null connection not allowed");
                return IdLibrary.TriResult.FAIL;
            }
            if (aTrans == null)
            {
                logger.Error("InsertRecord: Null transaction not allowed");
                return IdLibrary.TriResult.FAIL;
            }
            return InsertRecord(aTableName, aConnection, aTrans,
                IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
        }
        public IdLibrary.TriResult InsertRecord(String aTableName, 
            String aDbName, String aUserID, String aPassword)
        {
            return InsertRecord(aTableName, null, null, aDbName, aUserID, aPassword);
        }
        /// <summary>
        /// Inserts the parent row first and then asks mOffices to insert its rows into
        /// "OfficeList". With a transaction, a child failure returns FAIL and leaves the caller to
        /// roll back the parent insert.
        /// </summary>
        public IdLibrary.TriResult InsertRecord(String aTableName,
            SqlConnection aConnection, SqlTransaction aTrans, 
            String aDbName, String aUserID, String aPassword)
        {
            try
            {
                IdLibrary.TriResult trires;
                String cmdStart;
                String cmdColumns;
                String cmdBeforeValues;
                String cmdInternal;
                String cmdEnd;
                String cmdNew;
                cmdStart = "INSERT INTO " + aTableName + " (";
                cmdColumns = "UpperID, LowerID";
                cmdBeforeValues = ") Values (";
                // With ids a and b the statement becomes "INSERT INTO FloorItem (UpperID, LowerID)
                // Values ('a', 'b');". The quotes around each value are added here, while SqlQuote
                // only escapes quotes inside the value.
                cmdInternal =
                    "'" + SqlQuote(mUpperID) + "', '" + SqlQuote(mLowerID) + "'";
                cmdEnd = ");";

                // Log text and errors name the parent step separately from the child step below,
                // so the log shows which table failed.
                cmdNew = cmdStart + cmdColumns + cmdBeforeValues + cmdInternal + cmdEnd;
                trires = IdLibrary.RunSqlNonQuery(cmdNew, aConnection, aTrans, aDbName, aUserID, aPassword);
                logger.Info("InsertRecord:2: RunSqlNonQuery returned " + trires);
                if (trires == IdLibrary.TriResult.FAIL)
                {
                    logger.Error("InsertRecord: SQL INSERT command failed");
                    return IdLibrary.TriResult.FAIL;
                }

                logger.Info("InsertRecord:3: Calling mOffices.InsertRecord(OfficeList, aConnection, aTrans, aDbName, aUserID, aPassword)");
                // Passes the same connection, transaction and credentials through, so parent and
                // children land in the same unit of work.
                trires = mOffices.InsertRecord("OfficeList",
                    aConnection, aTrans, aDbName, aUserID, aPassword);
                if (trires == IdLibrary.TriResult.FAIL) 
                { 
                    logger.Error("InsertRecord: " + mOffices + ".InsertRecord() failed");
                    return IdLibrary.TriResult.FAIL; 
                }
                logger.Trace("InsertRecord: " + mOffices + ".InsertRecord() returned " + trires);
                return trires;
            }
            catch (Exception ex)
            {
                logger.Error("InsertRecord: Got ex: " + ex);
                return IdLibrary.TriResult.FAIL;
            }
        }

        /// <summary>
        /// The default form for updating by LowerID: no connection or transaction, and the
        /// IdLibrary default credentials.
        /// </summary>
        public IdLibrary.TriResult UpdateRecordByLowerId(String aTableName)
        {
            return UpdateRecordByLowerId(aTableName, null, null,
                IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
        }
        public IdLibrary.TriResult UpdateRecordByLowerId(String aTableName, SqlConnection aConnection)
        {
            if (aConnection == null)
            {
                logger.Error("UpdateRecordByLowerId: Null connection not allowed");
                return IdLibrary.TriResult.FAIL;
            }
            return UpdateRecordByLowerId(aTableName, aConnection, null,
                IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
        }
        public IdLibrary.TriResult UpdateRecordByLowerId(String aTableName, SqlConnection aConnection,
            SqlTransaction aTrans)
        {
            if (aConnection == null)
            {
                logger.Error("UpdateRecordByLowerId: Null connection not allowed");
                return IdLibrary.TriResult.FAIL;
            }
            if (aTrans == null)
            {
                logger.Error("UpdateRecordByLowerId: Null transaction not allowed");
                return IdLibrary.TriResult.FAIL;
            }
            return UpdateRecordByLowerId(aTableName, aConnection, aTrans,
                IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
        }
        public IdLibrary.TriResult UpdateRecordByLowerId(String aTableName,
            String aDbName, String aUserID, String aPassword)
        {
            return UpdateRecordByLowerId(aTableName, null, null, aDbName, aUserID, aPassword);
        }
        /// <summary>
        /// Rewrites both id columns of the row whose LowerID matches this item's LowerID, then has
        /// mOffices update its own rows. Since the WHERE value and the new LowerID are the same, a
        /// row's LowerID cannot be changed this way.
        /// </summary>
        public IdLibrary.TriResult UpdateRecordByLowerId(String aTableName,
            SqlConnection aConnection, SqlTransaction aTrans, 
            String aDbName, String aUserID, String aPassword)
        {
            try
            {
                IdLibrary.TriResult trires;
                String cmdStart;
                String cmdValues;
                String cmdWhere;
                String cmdWhatWhere;
                String cmdEnd;
                String cmdNew;
                cmdStart = "UPDATE " + aTableName +  " SET ";
                // With ids a and b the command is "UPDATE FloorItem SET UpperID = 'a', LowerID =
                // 'b' WHERE LowerID ='b';". It matches every row with that LowerID, and no rows
                // when none exists.
                cmdValues =
                    "UpperID = '" + SqlQuote(mUpperID) + "'" +
                    ", LowerID = '" + SqlQuote(mLowerID) + "'";
                cmdWhere = " WHERE LowerID =";
                // The WHERE value is quoted the same way as the SET values, so both refer to the
                // same literal.
                cmdWhatWhere = "'" + SqlQuote(mLowerID) + "'";
                cmdEnd = ";";
                cmdNew = cmdStart + cmdValues + cmdWhere +cmdWhatWhere + cmdEnd;
                trires = IdLibrary.RunSqlNonQuery(cmdNew, aConnection, aTrans, 
                    aDbName, aUserID, aPassword);
                logger.Trace("UpdateRecordByLowerId: RunSqlNonQuery returned " + trires);
                if (trires == IdLibrary.TriResult.FAIL)
                {
                    logger.Error("UpdateRecordByLowerId: SQL UPDATE command failed");
                    return IdLibrary.TriResult.FAIL;
                }

                logger.Info("UpdateRecordByLowerId:3: Calling mOffices.UpdateRecordByLowerId(OfficeList, aConnection, aTrans, aDbName, aUserID, aPassword)");
                // Only a FAIL result from the child update becomes FAIL here. Any other result is
                // passed back unchanged to the caller.
                trires = mOffices.UpdateRecordByLowerId("OfficeList",
                    aConnection, aTrans, aDbName, aUserID, aPassword);
                if (trires == IdLibrary.TriResult.FAIL)
                {
                    logger.Error("UpdateRecordByLowerId: " + mOffices + ".UpdateRecord() failed");
                    return IdLibrary.TriResult.FAIL;
                }
                logger.Trace("UpdateRecordByLowerId: " + mOffices + ".UpdateRecord() returned " + trires);
                return trires;
            }
            catch (Exception ex)
            {
                logger.Error("UpdateRecordByLowerId: Got ex: " + ex);
                return IdLibrary.TriResult.FAIL;
            }
        }

        /// <summary>
        /// Default-credential form. aWhereClause is placed after WHERE exactly as given, so the
        /// caller must supply the quoting.
        /// </summary>
        public IdLibrary.TriResult DeleteRecordByWhere(String aTableName, String aWhereClause)
        {
            return DeleteRecordByWhere(aTableName, null, null,
                IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD, aWhereClause);
        }
        public IdLibrary.TriResult DeleteRecordByWhere(String aTableName, 
            SqlConnection aConnection, String aWhereClause)
        {
            if (aConnection == null)
            {
                logger.Error("DeleteRecordByWhere: Null connection not allowed");
                return IdLibrary.TriResult.FAIL;
            }
            return DeleteRecordByWhere(aTableName, aConnection, null,
                IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD, aWhereClause);
        }
        public IdLibrary.TriResult DeleteRecordByWhere(String aTableName, 
            SqlConnection aConnection, SqlTransaction aTrans, String aWhereClause)
        {
            if (aConnection == null)
            {
                logger.Error("DeleteRecordByWhere: Null connection not allowed");
                return IdLibrary.TriResult.FAIL;
            }
            if (aTrans == null)
            {
                logger.Error("DeleteRecordByWhere: Null transaction not allowed");
                return IdLibrary.TriResult.FAIL;
            }
            return DeleteRecordByWhere(aTableName, aConnection, aTrans,
                IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD, aWhereClause);
        }
        public IdLibrary.TriResult DeleteRecordByWhere(String aTableName, 
            String aDbName, String aUserID, String aPassword, String aWhereClause)
        {
            return DeleteRecordByWhere(aTableName, null, null, aDbName, aUserID, aPassword, aWhereClause);
        }
        /// <summary>
        /// Deletes children first, then the parent rows matching aWhereClause. The child delete is
        /// driven by this item's mOffices, not by aWhereClause, so the item should hold the offices
        /// of the row being removed.
        /// </summary>
        public IdLibrary.TriResult DeleteRecordByWhere(String aTableName,
            SqlConnection aConnection, SqlTransaction aTrans, 
            String aDbName, String aUserID, String aPassword, 
            String aWhereClause)
        {
            try
            {
                IdLibrary.TriResult trires;
                String cmdStart;
                String cmdInternal;
                String cmdEnd;
                String cmdNew;

                logger.Info("DeleteRecordByWhere:3: Calling mOffices.DeleteRecordByLowerId(OfficeList, aConnection, aTrans, aDbName, aUserID, aPassword)");
                // The children are removed before the parent so that no office rows are left
                // pointing at a missing floor row when the parent delete succeeds.
                trires = mOffices.DeleteRecordByLowerId("OfficeList",  
                    aConnection, aTrans,
                    aDbName, aUserID, aPassword);
                if (trires == IdLibrary.TriResult.FAIL)
                {
                    logger.Error("DeleteRecordByWhere: " + mOffices + ".DeleteRecord() failed");
                    return IdLibrary.TriResult.FAIL;
                }
                logger.Trace("DeleteRecordByWhere: " + mOffices + ".DeleteRecord() returned " + trires);

                // For a clause "LowerID = 'b'" the command is "DELETE FROM FloorItem WHERE LowerID
                // = 'b';". An empty clause leaves "WHERE ;", which the server rejects.
                cmdStart = "DELETE FROM " + aTableName + " WHERE ";
                cmdInternal = aWhereClause;
                cmdEnd = ";";

                cmdNew = cmdStart + cmdInternal + cmdEnd;
                trires = IdLibrary.RunSqlNonQuery(cmdNew, aConnection, aTrans,
                    aDbName, aUserID, aPassword);
                if (trires == IdLibrary.TriResult.FAIL)
                {
                    logger.Error("DeleteRecordByWhere: RunSqlNonQuery failed");
                    return IdLibrary.TriResult.FAIL;
                }
                logger.Trace("DeleteRecordByWhere: RunSql returned " + trires);

                return trires;
            }
            catch (Exception ex)
            {
                logger.Error("DeleteRecordByWhere: Got ex: " + ex);
                return IdLibrary.TriResult.FAIL;
            }
        }

        /// <summary>
        /// Each overload builds a "LowerID = '…'" clause from this item's quoted LowerID and
        /// forwards it to the DeleteRecordByWhere overload with the same parameters.
        /// </summary>
        public IdLibrary.TriResult DeleteRecordByLowerId(String aTableName)
        { return DeleteRecordByWhere(aTableName, "LowerID = '" + SqlQuote(mLowerID) + "'"); }
        public IdLibrary.TriResult DeleteRecordByLowerId(String aTableName, SqlConnection aConnection)
        { return DeleteRecordByWhere(aTableName, aConnection, "LowerID = '" + SqlQuote(mLowerID) + "'"); }
        public IdLibrary.TriResult DeleteRecordByLowerId(String aTableName, SqlConnection aConnection,
            SqlTransaction aTrans)
        { return DeleteRecordByWhere(aTableName, aConnection, aTrans, "LowerID = '" + SqlQuote(mLowerID) + "'"); }
        public IdLibrary.TriResult DeleteRecordByLowerId(String aTableName, String aDbName,
            String aUserID, String aPassword)
        { return DeleteRecordByWhere(aTableName, aDbName, aUserID, aPassword, "LowerID = '" + SqlQuote(mLowerID) + "'"); }
        public IdLibrary.TriResult DeleteRecordByLowerId(String aTableName, SqlConnection aConnection, 
            SqlTransaction aTrans, String aDbName, String aUserID, String aPassword)
        { return DeleteRecordByWhere(aTableName, aConnection, aTrans, aDbName, aUserID, aPassword, "LowerID = '" + SqlQuote(mLowerID) + "'"); }

        /// <summary>
        /// Opens a reader over the UpperID and LowerID columns for the rows matching aWhereClause.
        /// It returns null on any failure, and the caller must close the reader on success.
        /// </summary>
        public SqlDataReader SqlOpen(String aTableName, SqlConnection aConnection, String aWhereClause)
        {
            SqlDataReader myReader = null;
            String cmdStart;
            String cmdSelect;
            String cmdWhere;
            String cmdInternal;
            String cmdEnd;
            String cmd;
            try
            {
                cmdStart = "SELECT ";
                cmdSelect = "UpperID, LowerID";
                cmdWhere = " FROM " + aTableName + " WHERE ";
                cmdInternal = aWhereClause;
                cmdEnd = ";";
                // For clause "LowerID = 'b'" the command is "SELECT UpperID, LowerID FROM
                // FloorItem WHERE LowerID = 'b';". The column order here fixes the ordinals that
                // SqlRead uses.
                cmd = cmdStart + cmdSelect + cmdWhere + cmdInternal + cmdEnd;
                logger.Trace("SqlOpen: command=[" + cmd + "]");

                // The command has no Transaction set. SqlClient rejects commands on a connection
                // that has a pending local transaction unless they are enlisted in it, so the
                // tests run selects only after committing.
                SqlCommand selectCommand = new SqlCommand(cmd, aConnection);
                myReader = selectCommand.ExecuteReader();
                return myReader;
            }
            catch (Exception ex)
            {
                logger.Error("SqlOpen: Got ex: " + ex);
                if (myReader != null) { if (!myReader.IsClosed) { myReader.Close(); } }
                return null;
            }
        }

        /// <summary>
        /// Reads at most one row into this item. It returns NOTFOUND when no row remains, SUCCESS
        /// after loading one, and FAIL when reading throws, closing the reader in that case.
        /// </summary>
        public IdLibrary.TriResult SqlRead(SqlDataReader myReader)
        {
            IdLibrary.TriResult res = IdLibrary.TriResult.SUCCESS;
            try
            {
                // Only the first row is consumed. When the WHERE clause matches several rows, the
                // rest are left unread for the caller to close.
                bool read1 = myReader.Read();
                if (read1 == false)
                {
                    return IdLibrary.TriResult.NOTFOUND;
                }

                // Ordinal 0 is UpperID and 1 is LowerID, matching SqlOpen's select list. GetGuid
                // needs UNIQUEIDENTIFIER columns and throws on NULL, which becomes FAIL.
                // Guid.ToString gives lowercase hyphenated text, so ids stored in uppercase come
                // back in lowercase.
                mUpperID = myReader.GetGuid(0).ToString();
                mLowerID = myReader.GetGuid(1).ToString();
                // The offices are cleared and not read here. SqlSelectSubrecords fills them
                // afterwards from the child table.
                mOffices = new OfficeList();
                return res;
            }
            catch (Exception ex)
            {
                logger.Error("SqlRead: Got ex: " + ex);
                if (myReader != null) { if (!myReader.IsClosed) { myReader.Close(); } }
                return IdLibrary.TriResult.FAIL;
            }
        }

        /// <summary>
        /// Looks up the row by this item's own LowerID and overwrites this item's fields with what
        /// it finds, including the reloaded offices.
        /// </summary>
        public IdLibrary.TriResult SqlSelectByLowerId(String aTableName, SqlConnection aConnection)
        {
            return SqlSelectByWhere(aTableName, aConnection,
                "LowerID = '" + SqlQuote(mLowerID) + "'");
        }
        /// <summary>
        /// Chains SqlOpen, SqlRead and SqlSelectSubrecords. NOTFOUND or FAIL from the row read is
        /// returned at once, without loading any offices.
        /// </summary>
        public IdLibrary.TriResult SqlSelectByWhere(String aTableName, SqlConnection aConnection, String aWhereClause)
        {
            SqlDataReader myReader = null;
            try
            {
                myReader = SqlOpen(aTableName, aConnection, aWhereClause);
                if (myReader == null)
                {
                    return IdLibrary.TriResult.FAIL;
                }
                IdLibrary.TriResult res1 = SqlRead(myReader);
                // The reader is closed before the child query. Without multiple active result
                // sets, a SqlConnection allows only one open reader at a time.
                if (myReader != null) { if (!myReader.IsClosed) { myReader.Close(); } }
                if (res1 != IdLibrary.TriResult.SUCCESS) { return res1; }

                // The overall result on a found row is the child load's result, so an office load
                // failure turns the whole select into FAIL.
                return SqlSelectSubrecords(aConnection);
            }
            catch (Exception ex)
            {
                logger.Error("SqlSelectByWhere: Got ex: " + ex);
                if (myReader != null) { if (!myReader.IsClosed) { myReader.Close(); } }
                return IdLibrary.TriResult.FAIL;
            }
        }

        /// <summary>
        /// Loads this floor's offices from "OfficeList" using the parent-child link of this class:
        /// child UpperID equals this item's LowerID.
        /// </summary>
        public IdLibrary.TriResult SqlSelectSubrecords(SqlConnection aConnection)
        {
            try
            {
                IdLibrary.TriResult trires = IdLibrary.TriResult.SUCCESS;

                // Matching on mLowerID rather than mUpperID is intended: with LowerID b the clause
                // is "UpperID = 'b'", which selects the offices inserted under this floor.
                String whereClause = "UpperID = '" + SqlQuote(mLowerID) + "'";

                logger.Info("SqlSelectSubrecords:3: Calling mOffices.SqlSelectByWhere(OfficeList, aConnection, whereClause)");
                trires = mOffices.SqlSelectByWhere("OfficeList", aConnection, whereClause);
                if (trires == IdLibrary.TriResult.FAIL)
                {
                    logger.Error("SqlSelectSubrecords: mOffices.SqlSelectByWhere() failed");
                    return IdLibrary.TriResult.FAIL;
                }
                logger.Trace("SqlSelectSubrecords: mOffices.SqlSelectByWhere() returned " + trires);

                return trires;
            }
            catch (Exception ex)
            {
                logger.Error("SqlSelectSubrecords: Got ex: " + ex);
                return IdLibrary.TriResult.FAIL;
            }
        }


        /// <summary>
        /// Full database test: a sample, a connection, a fresh FloorItem table, insert, read back,
        /// update, read back, then optional delete and drop. Every exit after the connection opens
        /// closes it. With aDeleteAtEnd false, the table and the test row stay in the database.
        /// </summary>
        public static bool TestDatabase(bool aDeleteAtEnd,
                String aDbName, String aUserID, String aPassword)
        {

            IdLibrary.TriResult trires, trires2;
            SqlConnection conn = null;
            SqlTransaction trans = null;
            String whereClause;

            logger.Info("");
            logger.Info("TestDatabase:1:");
            String guid1 = Guid.NewGuid().ToString();

            FloorItem ti1, ti2;
            try
            {
                ti1 = BuildSample(guid1, 1);
                ti1.Logit(NLog.LogLevel.Info, "", "TestDatabase: Sample record:");
            }
            catch (Exception ex)
            {
                logger.Error("TestDatabase: Build sample record test got ex: " + ex);
                return false;
            }

            logger.Info("TestDatabase:2: Testing OpenDb");
            try
            {
                // Opens its own connection from the given database name and credentials. A null
                // result ends the test before any table work.
                conn = IdLibrary.OpenDbConnection(null, aDbName, aUserID, aPassword);
                if (conn == null)
                {
                    logger.Error("TestDatabase: Can't open connection to database '" + aDbName + "'");
                    return false;
                }
            }
            catch (Exception ex)
            {
                logger.Error("TestDatabase: Open test got ex: " + ex);
                return false;
            }

            logger.Info("TestDatabase:3: Testing initial DropTable");
            try
            {
                // The first drop is expected to fail when the table does not exist yet, so its
                // result is only logged and the transaction is committed either way.
                trans = conn.BeginTransaction();
                trires = DropTable("FloorItem", conn, trans);
                if (IdLibrary.AnyIdError(trires))
                {
                    logger.Info("TestDatabase: Initial drop of 'FloorItem' returned "
                        + trires + ", ignore");
                }
                else { logger.Info("TestDatabase: Initial drop of 'FloorItem' returned "
                    + trires); }
                trans.Commit();
                trans = null;
            }
            catch (Exception ex)
            {
                logger.Error("TestDatabase: DropTable test got ex: " + ex);
                if (trans != null)
                {
                    trans.Rollback();
                    trans = null;
                }
                conn.Close();
                return false;
            }

            logger.Info("TestDatabase:4: Testing CreateTable");
            try
            {
                trans = conn.BeginTransaction();
                // Creates both tables inside one transaction. On error, rolling back removes
                // whatever part was created.
                trires = CreateTable("FloorItem", conn, trans);
                logger.Info("TestDatabase: CreateTable test returned " + trires);
                if (IdLibrary.AnyIdError(trires))
                {
                    logger.Info("TestDatabase: Create of 'FloorItem' failed (Cnt="+ trires + ")");
                    trans.Rollback();
                    trans = null;
                    conn.Close();
                    return false;
                }
                else { logger.Info("TestDatabase: Create of 'FloorItem' success"); }
                trans.Commit();
                trans = null;
            }
            catch (Exception ex)
            {
                logger.Error("TestDatabase: CreateTable test got ex: " + ex);
                if (trans != null)
                {
                    trans.Rollback();
                    trans = null;
                }
                conn.Close();
                return false;
            }

            logger.Info("TestDatabase:5: Testing InsertRecord");
            try
            {
                // ti2 gets only the sample's LowerID (a private field, reachable here because this
                // is the same class). The select then fills the rest of ti2, and NOTFOUND shows
                // the new table holds no such row yet.
                ti2 = new FloorItem();
                ti2.mLowerID = ti1.mLowerID;
                trires2 = ti2.SqlSelectByLowerId("FloorItem", conn);
                logger.Info("TestDatabase:5.1: SqlSelectByLowerId returned " + trires2);
                // Anything but NOTFOUND, including FAIL, stops the test here, since an existing
                // row or a broken read would make the insert check below meaningless.
                if (trires2 != IdLibrary.TriResult.NOTFOUND)
                {
                    logger.Info("TestDatabase:5.2: Already a " + ti1.mLowerID
                        + " record in db. Insert will fail");
                    conn.Close();
                    return false;
                }

                // The insert is committed before the read-back because the select runs without the
                // transaction.
                trans = conn.BeginTransaction();
                trires = ti1.InsertRecord("FloorItem", conn, trans);
                if (IdLibrary.AnyIdError(trires))
                {
                    logger.Info("TestDatabase: Insert record 1 for 'FloorItem' failed (Cnt="+ trires + ")");
                    trans.Rollback();
                    trans = null;
                    conn.Close();
                    return false;
                }
                trans.Commit();
                trans = null;

                ti2 = new FloorItem();
                ti2.mLowerID = ti1.mLowerID;
                trires2 = ti2.SqlSelectByLowerId("FloorItem", conn);
                if (trires2 != IdLibrary.TriResult.SUCCESS)
                {
                    logger.Info("TestDatabase:5.4: Failed to get " + ti1.mLowerID + " record from db.");
                    conn.Close();
                    return false;
                }
                ti2.Logit(NLog.LogLevel.Info, "", "TestDatabase: After insert:");
            }
            catch (Exception ex)
            {
                logger.Error("TestDatabase: InsertRecord test got ex: " + ex);
                if (trans != null) 
                { 
                    trans.Rollback(); 
                    trans = null; 
                }
                conn.Close();
                return false;
            }
 
            logger.Info("TestDatabase:6: Testing UpdateRecordbyLowerId");
            try
            {
                // This clause is built from ti1's LowerID without SqlQuote. It is used for the
                // post-update select and for the final delete.
                whereClause = "LowerID = '" + ti1.mLowerID + "'";
                // Changes the sample's offices in memory, so the update below has new child data
                // to write while the parent ids stay the same.
                if (!ti1.UpdateSample())
                {
                    logger.Info("TestDatabase: Update Sample for 'FloorItem' failed ");
                    conn.Close();
                    return false;
                }
                ti1.Logit(NLog.LogLevel.Info, "", "TestDatabase: After update sample:");

                trans = conn.BeginTransaction();
                // Here the update must return exactly SUCCESS, which is stricter than the
                // AnyIdError checks used for the create and insert steps.
                trires = ti1.UpdateRecordByLowerId("FloorItem", conn, trans);
                if (trires != IdLibrary.TriResult.SUCCESS)
                {
                    logger.Info("TestDatabase: Update record 1 for 'FloorItem' failed (Cnt=" + trires + ")");
                    trans.Rollback();
                    conn.Close();
                    return false;
                }
                trans.Commit();
                trans = null;

                ti2 = new FloorItem();
                ti2.mLowerID = ti1.mLowerID;
                // Reads back through the where-clause path instead of SqlSelectByLowerId. The
                // result goes into the new ti2, whose log should show the updated offices.
                trires2 = ti2.SqlSelectByWhere("FloorItem", conn, whereClause);
                if (trires2 != IdLibrary.TriResult.SUCCESS)
                {
                    logger.Info("TestDatabase:6.4: Failed to get " + ti1.mLowerID + " record from db.");
                    conn.Close();
                    return false;
                }
                ti2.Logit(NLog.LogLevel.Info, "", "TestDatabase: After update:");
            }
            catch (Exception ex)
            {
                logger.Error("TestDatabase: UpdateRecord test got ex: " + ex);
                if (trans != null) 
                { 
                    trans.Rollback();
                    trans = null; 
                }
                conn.Close();
                return false;
            }


            // Cleanup runs only when requested, removing the record first and then the tables, and
            // stopping at the first failing step.
            if (aDeleteAtEnd)
            {
                if (!TestDatabaseFinalRecordDelete(conn, ti1, whereClause)) 
                {
                    logger.Info("TestDatabase: TestDatabaseFinalRecordDelete() failed");
                    conn.Close();
                    return false; 
                }
                if (!TestDatabaseDropTable(conn)) 
                {
                    logger.Info("TestDatabase: TestDatabaseDropTable() failed");
                    conn.Close();
                    return false; 
                }
            }

            logger.Info("TestDatabase: tests completed successfully");
            conn.Close();
            return true;
        }

        /// <summary>
        /// Deletes the test record by whereClause and checks that it is gone. The office rows
        /// removed are those held in fi1's mOffices. It does not close myConnection; the caller
        /// owns it.
        /// </summary>
        public static bool TestDatabaseFinalRecordDelete(
                SqlConnection myConnection, FloorItem fi1, String whereClause)
        {
            IdLibrary.TriResult trires;
            FloorItem ti2;
            SqlTransaction trans = null;

            logger.Info("TestDatabaseFinalRecordDelete:1: Testing DeleteRecordByWhere");
            try
            {
                // The delete is committed before the check, because the select below runs outside
                // any transaction.
                trans = myConnection.BeginTransaction();
                trires = fi1.DeleteRecordByWhere("FloorItem", myConnection, trans, whereClause);
                if (trires != IdLibrary.TriResult.SUCCESS)
                {
                    logger.Info("TestDatabaseFinalTableDelete: Delete record for"
                        + " 'FloorItem' failed (Cnt=" + trires + ")");
                    if (trans != null)
                    {
                        trans.Rollback();
                        trans = null;
                    }
                    return false;
                }
                trans.Commit();
                trans = null;

                ti2 = new FloorItem();
                ti2.mLowerID = fi1.mLowerID;
                // NOTFOUND is the only passing result. SUCCESS means the row still exists, and
                // FAIL means the check itself broke; both make the test fail.
                trires = ti2.SqlSelectByWhere("FloorItem", myConnection, whereClause);
                if (trires != IdLibrary.TriResult.NOTFOUND)
                {
                    ti2.Logit(NLog.LogLevel.Error, "", 
                        "TestDatabaseFinalRecordDelete: Record was supposed to be deleted:");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("TestDatabaseFinalRecordDelete: DeleteRecordByWhere test got ex: " + ex);
                if (trans != null)
                {
                    trans.Rollback();
                    trans = null;
                }
                return false;
            }
        }

        /// <summary>
        /// Drops the FloorItem and OfficeList tables in one transaction and commits only when the
        /// result is exactly SUCCESS. The connection stays open for the caller to close.
        /// </summary>
        public static bool TestDatabaseDropTable(
                SqlConnection myConnection)
        {
            IdLibrary.TriResult trires;
            SqlTransaction trans = null;

            logger.Info("TestDatabaseDropTable:1: Testing final DropTable");
            try
            {
                trans = myConnection.BeginTransaction();
                // Uses the overload that requires a transaction, so both drops run inside trans
                // and a rollback leaves both tables in place.
                trires = DropTable("FloorItem", myConnection, trans);
                if (trires != IdLibrary.TriResult.SUCCESS)
                {
                    logger.Info("TestDatabaseDropTable: Final drop of 'FloorItem' returned "
                        + trires + ", returning false");
                    if (trans != null)
                    {
                        trans.Rollback();
                        trans = null;
                    }
                    return false;
                }
                else {
                    logger.Info("TestDatabaseDropTable: test completed successfully"); }
                trans.Commit();
                trans = null;
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("TestDatabaseDropTable: got ex: " + ex);
                if (trans != null)
                {
                    trans.Rollback();
                    trans = null;
                }
                return false;
            }
        }
    }
}

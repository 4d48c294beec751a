/*
 * Holds one person record as four strings and moves it between memory, log text, XML files and a
 * SQL Server table. Database work runs through overload chains: the shorter overloads check their
 * connection and transaction arguments and fill in IdLibrary's default database name and
 * credentials. Each chain ends in one full overload that builds the SQL text and hands it to
 * IdLibrary.RunSqlNonQuery. Reads go SqlSelectByWhere → SqlOpen → SqlRead → SqlSelectSubrecords
 * and overwrite this instance's fields with the first matching row. Tester and TestDatabase run
 * round trips; TestDatabase drives one shared connection through drop, create, insert, select,
 * update and select, then an optional delete and drop.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Serialization;
using NLog;

namespace LantaRex
{
	using TriResult = IdLibrary.TriResult;

	/// <summary>
	/// XmlSerializer needs the public parameterless constructor and serializes the public
	/// read/write properties below. The private m* fields are not written themselves, so the XML
	/// element names come from the property names.
	/// </summary>
	[Serializable()]
	public class PersonItem
	{
		/// <summary>
		/// Holds the namespace-qualified type name, "LantaRex.PersonItem".
		/// </summary>
		public static string CLASS_NAME = typeof(PersonItem).ToString();
		/// <summary>
		/// One logger, named after the class, shared by every instance and by the static test and
		/// table methods.
		/// </summary>
		private static Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Holds GUID text. The table stores it as UNIQUEIDENTIFIER, so InsertRecord and
		/// UpdateRecordByLowerId fail unless the value parses as a GUID.
		/// </summary>
		private string mUpperID;
		/// <summary>
		/// Holds GUID text and is the row key for the ...ByLowerId update, delete and select
		/// methods.
		/// </summary>
		private string mLowerID;
		private string mName;
		private string mEmployeeID;

		/// <summary>
		/// These properties are what XmlSerializer writes and reads. Renaming one changes the XML
		/// element name, and files that use the old name would no longer fill that field.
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

		public string NameValue
		{
			get { return mName; }
			set { mName = value; }
		}

		public string EmployeeIDValue
		{
			get { return mEmployeeID; }
			set { mEmployeeID = value; }
		}

		/// <summary>
		/// Reset leaves no field null. XmlSerializer also builds objects through this constructor
		/// before it applies the XML, so an element missing from the XML keeps its Reset value.
		/// </summary>
		public PersonItem()
		{
			Reset();
		}

		public PersonItem
		(
			string aUpperID,
			string aLowerID,
			string aName,
			string aEmployeeID
		)
		{
			// Sets all four fields as given. Nulls are stored unchanged.
			Set(aUpperID, aLowerID, aName, aEmployeeID);
		}

		/// <summary>
		/// Copies the other item's four string references. Strings are immutable, so later property
		/// sets on either object do not affect the other. A null aItem throws
		/// NullReferenceException.
		/// </summary>
		public PersonItem(PersonItem aItem)
		{
			Set(aItem);
		}

		/// <summary>
		/// Puts fixed non-null strings into all four fields. The default constructor calls this.
		/// </summary>
		public void Reset()
		{
			mUpperID = "00000000-0000-0000-0000-000000000000";
			mLowerID = "00000000-0000-0000-0000-000000000000";
			mName = "unused";
			mEmployeeID = "unused";
		}

		public void Set
		(
			string aUpperID,
			string aLowerID,
			string aName,
			string aEmployeeID
		)
		{
			mUpperID = aUpperID;
			mLowerID = aLowerID;
			mName = aName;
			mEmployeeID = aEmployeeID;
		}

		/// <summary>
		/// Reads the other instance's private fields directly. A null aFrom throws before any field
		/// is assigned, so this object stays unchanged. ReadFile relies on that when FromXML
		/// returns null.
		/// </summary>
		public void Set(PersonItem aFrom)
		{
			mUpperID = aFrom.mUpperID;
			mLowerID = aFrom.mLowerID;
			mName = aFrom.mName;
			mEmployeeID = aFrom.mEmployeeID;
		}

		/// <summary>
		/// A null-tolerant form of ToString for log lines. It yields the text "null" instead of
		/// throwing.
		/// </summary>
		static public string ToStringP(PersonItem aValue)
		{
			if (aValue == null) {
				return "null";
			}
			return aValue.ToString();
		}

		/// <summary>
		/// Name and employee ID are wrapped in single quotes so leading or trailing spaces show in
		/// logs.
		/// </summary>
		public override string ToString()
		{
			return "mUpperID=" + mUpperID +
				", mLowerID=" + mLowerID +
				", mName='" + mName + "'" +
				", mEmployeeID='" + mEmployeeID + "'";
		}

		/// <summary>
		/// Builds the full multi-line block and logs it at aLevel. When IdLibrary.WithinLoggerLevel
		/// rejects the level, the block is not built and an empty message is passed to logger.Log
		/// instead.
		/// </summary>
		public void Logit
		(
			NLog.LogLevel aLevel,
			string aIndent,
			string aHeader
		)
		{
			string LogMsg = LogitToString(aLevel, aIndent, aHeader);
			logger.Log(aLevel, LogMsg);
		}

		/// <summary>
		/// Same as Logit but uses the short block, which shows only UpperID.
		/// </summary>
		public void LogitL
		(
			NLog.LogLevel aLevel,
			string aIndent,
			string aHeader
		)
		{
			string LogMsg = LogitLToString(aLevel, aIndent, aHeader);
			logger.Log(aLevel, LogMsg);
		}

		/// <summary>
		/// With aIndent "  " and aHeader "H:", the lines are "  H:", "      PersonItem:", then two
		/// field lines indented by 10 spaces, then "      End of PersonItem". The last line gets no
		/// newline because the logger ends each message itself.
		/// </summary>
		public string LogitToString
		(
			NLog.LogLevel aLevel,
			string aIndent,
			string aHeader
		)
		{
			// Skips the StringBuilder work for levels that would not be logged.
			if (!IdLibrary.WithinLoggerLevel(aLevel)) {
				return "";
			}
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(aIndent + aHeader);
			sb.AppendLine(aIndent + "    PersonItem:");
			sb.AppendLine(aIndent + "        mUpperID=" + mUpperID +
				", mLowerID=" + mLowerID + ", mName='" + mName + "'");
			sb.AppendLine(aIndent + "        mEmployeeID='" + mEmployeeID + "'");
			sb.Append(aIndent + "    End of PersonItem");
			return sb.ToString();
		}

		/// <summary>
		/// Short form of LogitToString. Only UpperID appears between the header and end lines.
		/// </summary>
		public string LogitLToString
		(
			NLog.LogLevel aLevel,
			string aIndent,
			string aHeader
		)
		{
			if (!IdLibrary.WithinLoggerLevel(aLevel)) {
				return "";
			}
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(aIndent + aHeader);
			sb.AppendLine(aIndent + "    PersonItem:");
			sb.AppendLine(aIndent + "        mUpperID=" + mUpperID);
			sb.Append(aIndent + "    End of PersonItem");
			return sb.ToString();
		}

		/// <summary>
		/// Serializes this object's public properties to an XML string. Any exception is logged and
		/// rethrown wrapped, with the message "ToXML" and the original exception as InnerException.
		/// </summary>
		public string ToXML()
		{
			try
			{
				// Create an XmlSerializer for the PersonItem class
				XmlSerializer serializer = new
				    XmlSerializer(typeof(PersonItem));

				// XmlSerializer takes the encoding named in the XML declaration from the writer's
				// Encoding property. A plain StringWriter would declare UTF-16, so this writer
				// type decides what the declaration says.
				using (StringWriter sw = new IdLibrary.Utf8StringWriter())
				{
					serializer.Serialize(sw, this);
					return sw.ToString();
				}
			}
			catch (Exception ex) {
				logger.Error("ToXML: Exception '" + ex + "'");
				throw new Exception("ToXML", ex);
			}
		}

		/// <summary>
		/// Does not change this instance; it returns a new object, or null when xml is null or
		/// empty. Malformed XML throws, wrapped with the message "FromXML". Callers copy the result
		/// in with Set, as ReadFile does.
		/// </summary>
		public PersonItem FromXML(string xml)
		{
			PersonItem fromXmlPersonItem = null;
			if ((xml != null) && (xml.Length > 0))
			{
				try {
					XmlSerializer serializer = new XmlSerializer(typeof(PersonItem));
					fromXmlPersonItem = (PersonItem)serializer.Deserialize(new StringReader(xml));
				}
				catch (Exception ex) {
					logger.Error("FromXML: Got exception '" + ex + "'");
					throw new Exception("FromXML", ex);
				}
			}
			return fromXmlPersonItem;
		}

		/// <summary>
		/// Returns false instead of throwing and logs the failure only at Info level.
		/// </summary>
		public bool WriteFile(string fileName)
		{
			StreamWriter swFile;

			try {
				// Serializes before the file is opened, so a serialization failure leaves any
				// existing file untouched.
				string xml = ToXML();
				// StreamWriter(string) creates the file or overwrites an existing one. A missing
				// directory or a locked file throws and ends in false.
				using (swFile = new StreamWriter(fileName)) {
					swFile.Write(xml);
				}
			}
			catch (Exception ex) {
				logger.Info("WriteFile: Got exception '" + ex + "'");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Loads this instance from an XML file written by WriteFile. It returns false on a missing
		/// file, bad XML, or an empty file. An empty file makes FromXML return null and Set throw,
		/// and because Set throws before assigning, the fields keep their old values on every
		/// failure.
		/// </summary>
		public bool ReadFile(string fileName)
		{
			StreamReader srFile;
			string allText;
			PersonItem fiCopy;
			try {
				srFile = new StreamReader(fileName);
				allText = srFile.ReadToEnd();
				srFile.Close();
				fiCopy = FromXML(allText);
				Set(fiCopy);
			}
			catch (Exception ex) {
				logger.Info("ReadFile: Got exception '" + ex + "'");
				return false;
			}
			return true;
		}

		/// <summary>
		/// File round-trip self-test that writes testPerson.xml in the current working directory.
		/// Each phase has its own try block and returns false on its first failure. The data read
		/// back is logged for inspection, not compared.
		/// </summary>
		public static bool Tester()
		{
			PersonItem fi1;
			PersonItem fi2;
			PersonItem fi3;

			string testFile = "testPerson.xml";
			string guid1 = Guid.NewGuid().ToString();

			logger.Info("");
			logger.Info("Tester:1:");
			try {
				fi1 = new PersonItem();
				fi2 = BuildSample(guid1, 1);
				fi3 = new PersonItem(fi2);
				// Only fi3 changes, because the copy constructor gave it its own field values.
				// Logit on fi2 afterwards still shows the built UpperID.
				fi3.UpperIDValue = "0a88660f-0dd1-4f98-9c9b-e7763732d137";
			}
			catch (Exception ex) {
				logger.Error("Tester: Constructor test got ex: " + ex.ToString());
				return false;
			}

			logger.Info("Tester:2:");
			try {
				logger.Info("Tester: ToStringP(fi2)=["+ToStringP(fi2)+"]");
				logger.Info("");
				fi2.Logit(NLog.LogLevel.Info, "", "Tester: Logit without indent:");
				fi3.LogitL(NLog.LogLevel.Info, "   ", "Tester: LogitL with indent:");
			}
			catch (Exception ex) {
				logger.Error("Tester: Logit test got ex: " + ex.ToString());
				return false;
			}
	try
	{
		logger.Info("");
		if (!fi2.WriteFile(testFile)) {
			logger.Info("Tester: WriteFile("+testFile+") failed, returning false");
			return false;
		}
		Boolean result;
		// Replaces fi1's Reset values with fi2's values from the file.
		result = fi1.ReadFile(testFile);
		if (! result) {
			logger.Info("Tester: Read "+testFile+" failed, returning false");
			return false;
		}
		fi1.Logit(NLog.LogLevel.Info, "", "Tester: Read "+testFile+":");
	}
	catch (Exception ex)
	{
		logger.Error("Tester: Read/Write test got ex: " + ex.ToString());
		return false;
	}

			logger.Info("Tester: tests completed successfully");
			return true;
		}

		/// <summary>
		/// For aValue 1, 2 or 3, picks a fixed name and employee-ID pair. The hard-coded IDs in
		/// that branch are then replaced: UpperID with aUpperValue and LowerID with a fresh GUID.
		/// For example, BuildSample(g, 2) gives Name "bbb", UpperID g and a new random LowerID. Any
		/// other aValue returns the Reset values and ignores aUpperValue.
		/// </summary>
		public static PersonItem BuildSample(string aUpperValue, int aValue)
		{
			logger.Info("BuildSample: aUpperValue='"+aUpperValue+"'");
			string test_UpperID;
			string test_LowerID;
			string test_Name;
			string test_EmployeeID;
			PersonItem fi;

			// A new LowerID per call gives each sample a distinct row key, which the insert check
			// in TestDatabase expects.
			string guid1 = Guid.NewGuid().ToString();

			if (aValue == 1) {
				test_UpperID = "a454978a-0d3a-4cb9-9ec9-abba78c9eb17";
				test_LowerID = "909fad30-5753-471f-8c0f-7f312348b8d6";
				test_Name = "aaa";
				test_EmployeeID = "aaa";
				fi = new PersonItem(test_UpperID, test_LowerID, test_Name, test_EmployeeID);
				fi.UpperIDValue = aUpperValue;
				fi.LowerIDValue = guid1;
			}
			else if (aValue == 2) {
				test_UpperID = "06a55093-d5ab-4792-958c-86c406597327";
				test_LowerID = "37761d11-fbdc-4bea-965c-2f87a86764dc";
				test_Name = "bbb";
				test_EmployeeID = "bbb";
				fi = new PersonItem(test_UpperID, test_LowerID, test_Name, test_EmployeeID);
				fi.UpperIDValue = aUpperValue;
				fi.LowerIDValue = guid1;
			}
			else if (aValue == 3) {
				test_UpperID = "75e00183-9c5f-4656-9a48-b259a5b234d8";
				test_LowerID = "0810319d-f6c8-4064-b976-eb7a0ce425b5";
				test_Name = "ccc";
				test_EmployeeID = "ccc";
				fi = new PersonItem(test_UpperID, test_LowerID, test_Name, test_EmployeeID);
				fi.UpperIDValue = aUpperValue;
				fi.LowerIDValue = guid1;
			}
			else {
				fi = new PersonItem("00000000-0000-0000-0000-000000000000",
					                  "00000000-0000-0000-0000-000000000000",
					                  "unused",
					                  "unused");
			}
			return fi;
		}

		/// <summary>
		/// Changes only the in-memory name, so a following UpdateRecordByLowerId has a visible
		/// change to write. A sample built with aValue 1 goes from "aaa" to "bbb". Always returns
		/// true.
		/// </summary>
		public bool UpdateSample()
		{
			logger.Info("UpdateSample:1: mName = bbb");
			mName = "bbb";
			return true;
		}

		/// <summary>
		/// Doubles each single quote so the value can sit inside a T-SQL '...' literal; for
		/// example, O'Neil becomes O''Neil. Null returns null, which string concatenation turns
		/// into nothing, giving ''.
		/// </summary>
		private static string EscapeSql(string aValue)
		{
			if (aValue == null) {
				return null;
			}
			return aValue.Replace("'", "''");
		}

		/// <summary>
		/// Passes a null connection and transaction with IdLibrary's default database name and
		/// credentials. The full overload forwards them to IdLibrary.RunSqlNonQuery.
		/// </summary>
		static public TriResult CreateTable
		(
			string aTableName
		)
		{
			return CreateTable(aTableName,
				null,
				null,
				IdLibrary.DEFT_DBNAME,
				IdLibrary.DEFT_USERID,
				IdLibrary.DEFT_USERPASSWORD);
		}

		static public TriResult CreateTable
		(
			string aTableName,
			SqlConnection aConnection
		)
		{
			// Rejects null here so this form always uses the caller's connection, with no
			// transaction.
			if (aConnection == null) {
				logger.Error("CreateTable: Null connection not allowed");
				return TriResult.FAIL;
			}
			return CreateTable(aTableName,
				aConnection,
				null,
				IdLibrary.DEFT_DBNAME,
				IdLibrary.DEFT_USERID,
				IdLibrary.DEFT_USERPASSWORD);
		}

		static public TriResult CreateTable
		(
			string aTableName,
			SqlConnection aConnection,
			SqlTransaction aTrans
		)
		{
			// This form needs both a connection and a transaction. The transaction is left for the
			// caller to commit or roll back.
			if (aConnection == null) {
				logger.Error("CreateTable: Null connection not allowed");
				return TriResult.FAIL;
			}
			if (aTrans == null) {
				logger.Error("CreateTable: Null transaction not allowed");
				return TriResult.FAIL;
			}
			return CreateTable(aTableName,
				aConnection,
				aTrans,
				IdLibrary.DEFT_DBNAME,
				IdLibrary.DEFT_USERID,
				IdLibrary.DEFT_USERPASSWORD);
		}

		/// <summary>
		/// Like the single-argument form but with caller-supplied database name and credentials.
		/// </summary>
		static public TriResult CreateTable
		(
			string aTableName,
			string aDbName,
			string aUserID,
			string aPassword
		)
		{
			return CreateTable(aTableName,
				null,
				null,
				aDbName,
				aUserID,
				aPassword);
		}

		/// <summary>
		/// Builds the CREATE TABLE text and runs it. Any result other than an exception is returned
		/// as RunSqlNonQuery gave it; exceptions are logged and become FAIL. The NEWID() defaults
		/// only apply when an insert leaves a column out, and InsertRecord always supplies both ID
		/// columns.
		/// </summary>
		static public TriResult CreateTable
		(
			string aTableName,
			SqlConnection aConnection,
			SqlTransaction aTrans,
			string aDbName,
			string aUserID,
			string aPassword
		)
		{
			try {
				TriResult status;
				string sqlCommand;
				// For "PersonItem" this produces "CREATE TABLE PersonItem(UpperID UNIQUEIDENTIFIER
				// DEFAULT NEWID(), ..., EmployeeID varchar(255))".
				string SqlStart = "CREATE TABLE "+ aTableName +"(";
				string SqlMiddle = 
						"UpperID UNIQUEIDENTIFIER DEFAULT NEWID(), " +
						"LowerID UNIQUEIDENTIFIER DEFAULT NEWID(), " +
						"Name varchar(255), " +
						"EmployeeID varchar(255)";
				string SqlEnd = ")";
				sqlCommand = SqlStart + SqlMiddle + SqlEnd;
				status = IdLibrary.RunSqlNonQuery(sqlCommand, 
					aConnection,
					aTrans,
					aDbName,
					aUserID, 
					aPassword);
				logger.Trace("CreateTable: RunSql returned " + status.ToString());
				if (status == TriResult.FAIL) {
					return status;
				}
				return status;
			}
			catch (Exception ex) {
				logger.Error("CreateTable: Got ex: " + ex.ToString());
				return TriResult.FAIL;
			}
		}

		/// <summary>
		/// Same overload pattern as CreateTable: null connection and transaction with the default
		/// database name and credentials.
		/// </summary>
		public static TriResult DropTable
		(
			string aTableName
		)
		{
			return DropTable(aTableName,
				null, 
				null, 
				IdLibrary.DEFT_DBNAME,
				IdLibrary.DEFT_USERID, 
				IdLibrary.DEFT_USERPASSWORD);
		}

		/// <summary>
		/// Requires a connection; runs without a transaction.
		/// </summary>
		public static TriResult DropTable
		(
			string aTableName,
			SqlConnection aConnection
		)
		{
			if (aConnection == null) {
				logger.Error("CreateTable: Null connection not allowed");
				return TriResult.FAIL;
			}
			return DropTable(aTableName,
				aConnection, 
				null, 
				IdLibrary.DEFT_DBNAME,
				IdLibrary.DEFT_USERID, 
				IdLibrary.DEFT_USERPASSWORD);
		}

		/// <summary>
		/// Requires both a connection and a transaction; the caller commits or rolls back.
		/// </summary>
		public static TriResult DropTable
		(
			string aTableName,
			SqlConnection aConnection, 
			SqlTransaction aTrans
		)
		{
			if (aConnection == null) {
				logger.Error("DropTable: Null connection not allowed");
				return TriResult.FAIL;
			}
			if (aTrans == null) {
				logger.Error("DropTable: Null transaction not allowed");
				return TriResult.FAIL;
			}
			return DropTable(aTableName,
				aConnection, 
				aTrans, 
				IdLibrary.DEFT_DBNAME,
				IdLibrary.DEFT_USERID, 
				IdLibrary.DEFT_USERPASSWORD);
		}

		/// <summary>
		/// Caller-supplied database name and credentials with no connection or transaction.
		/// </summary>
		public static TriResult DropTable
		(
			string aTableName,
			string aDbName,
			string aUserID, 
			string aPassword
		)
		{
			return DropTable(aTableName,
				null,
				null,
				aDbName,
				aUserID, 
				aPassword);
		}

		/// <summary>
		/// Drops the table and maps exceptions to FAIL. TestDatabase ignores a failed first drop,
		/// because the table may not exist yet.
		/// </summary>
		public static TriResult DropTable
		(
			string aTableName,
			SqlConnection aConnection, 
			SqlTransaction aTrans,
			string aDbName,
			string aUserID, 
			string aPassword
		)
		{
			try {
				TriResult status;
				string sqlCommand;
				// The name is qualified with the dbo schema here, while create, insert, update,
				// delete and select use the bare name. The table must therefore sit in dbo for
				// this to find it.
				sqlCommand = "DROP TABLE dbo." + aTableName;
				status = IdLibrary.RunSqlNonQuery(sqlCommand, 
					aConnection,
					aTrans,
					aDbName,
					aUserID, 
					aPassword);
				logger.Trace("DropTable: RunSql returned " + status.ToString());
				if (status == TriResult.FAIL) {
					return status;
				}
				return status;
			}
			catch (Exception ex) {
				logger.Error("DropTable: Got ex: " + ex.ToString());
				return TriResult.FAIL;
			}
		}

		/// <summary>
		/// Same overload pattern: null connection and transaction with the default database name
		/// and credentials.
		/// </summary>
		public
		TriResult InsertRecord
		(
			string aTableName 
		)
		{
			return InsertRecord(aTableName,
				null, 
				null,
				IdLibrary.DEFT_DBNAME,
				IdLibrary.DEFT_USERID, 
				IdLibrary.DEFT_USERPASSWORD);
		}

		/// <summary>
		/// Requires a connection; runs without a transaction.
		/// </summary>
		public
		TriResult InsertRecord
		(
			string aTableName,
			SqlConnection aConnection
		)
		{
			if (aConnection == null) {
				logger.Error("InsertRecord: Null connection not allowed");
				return TriResult.FAIL;
			}
			return InsertRecord(aTableName,
				aConnection, 
				null,
				IdLibrary.DEFT_DBNAME,
				IdLibrary.DEFT_USERID, 
				IdLibrary.DEFT_USERPASSWORD);
		}

		/// <summary>
		/// Requires both a connection and a transaction; the caller commits or rolls back.
		/// </summary>
		public
		TriResult InsertRecord
		(
			string aTableName,
			SqlConnection aConnection, 
			SqlTransaction aTrans
		)
		{
			if (aConnection == null) {
				logger.Error("InsertRecord: Null connection not allowed");
				return TriResult.FAIL;
			}
			if (aTrans == null) {
				logger.Error("InsertRecord: Null transaction not allowed");
				return TriResult.FAIL;
			}
			return InsertRecord(aTableName,
				aConnection, 
				aTrans,
				IdLibrary.DEFT_DBNAME,
				IdLibrary.DEFT_USERID, 
				IdLibrary.DEFT_USERPASSWORD);
		}

		/// <summary>
		/// Caller-supplied database name and credentials with no connection or transaction.
		/// </summary>
		public
		TriResult InsertRecord
		(
			string aTableName,
			string aDbName,
			string aUserID, 
			string aPassword
		)
		{
			return InsertRecord(aTableName,
				null, 
				null,
				aDbName,
				aUserID, 
				aPassword);
		}

		/// <summary>
		/// Inserts one row from this instance's four fields. SQL Server converts the two ID
		/// literals to UNIQUEIDENTIFIER, so non-GUID text makes the statement fail and the method
		/// return FAIL. No uniqueness is enforced by the table, so inserting the same LowerID twice
		/// gives two rows.
		/// </summary>
		public
		TriResult InsertRecord
		(
			string aTableName,
			SqlConnection aConnection, 
			SqlTransaction aTrans,
			string aDbName,
			string aUserID, 
			string aPassword
		)
		{
			try {
				TriResult status;
				string sqlCommand;
				string SqlCols;
				string SqlValues;
				string SqlStart = "INSERT INTO "+aTableName+" (";
				string SqlMiddle = ") Values (";
				string SqlEnd = ");";

				SqlCols = "UpperID, LowerID, Name, EmployeeID";

				// Each value goes through EscapeSql and is quoted; a name of O'Neil becomes
				// 'O''Neil'.
				SqlValues = "'" + EscapeSql(mUpperID) + "', " +
					"'" + EscapeSql(mLowerID) + "', " +
					"'" + EscapeSql(mName) + "', " +
					"'" + EscapeSql(mEmployeeID) + "'";

				sqlCommand = SqlStart + SqlCols + SqlMiddle + SqlValues + SqlEnd;
				status = IdLibrary.RunSqlNonQuery(sqlCommand, 
					aConnection,
					aTrans,
					aDbName,
					aUserID, 
					aPassword);
				logger.Info("InsertRecord:2: RunSqlNonQuery returned " + status.ToString());
				if (status == TriResult.FAIL) {
					logger.Error("InsertRecord: SQL INSERT command failed");
					return TriResult.FAIL;
				}
				return status;

			}
			catch (Exception ex) {
				logger.Error("InsertRecord: Got ex: " + ex.ToString());
				return TriResult.FAIL;
			}
		}

		/// <summary>
		/// Same overload pattern: null connection and transaction with the default database name
		/// and credentials.
		/// </summary>
		public
		TriResult UpdateRecordByLowerId
		(
			string aTableName 
		)
		{
			return UpdateRecordByLowerId(aTableName,
				null, 
				null,
				IdLibrary.DEFT_DBNAME,
				IdLibrary.DEFT_USERID, 
				IdLibrary.DEFT_USERPASSWORD);
		}

		/// <summary>
		/// Requires a connection; runs without a transaction.
		/// </summary>
		public
		TriResult UpdateRecordByLowerId
		(
			string aTableName,
			SqlConnection aConnection
		)
		{
			if (aConnection == null) {
				logger.Error("UpdateRecordByLowerId: Null connection not allowed");
				return TriResult.FAIL;
			}
			return UpdateRecordByLowerId(aTableName,
				aConnection, 
				null,
				IdLibrary.DEFT_DBNAME,
				IdLibrary.DEFT_USERID, 
				IdLibrary.DEFT_USERPASSWORD);
		}

		/// <summary>
		/// Requires both a connection and a transaction; the caller commits or rolls back.
		/// </summary>
		public
		TriResult UpdateRecordByLowerId
		(
			string aTableName,
			SqlConnection aConnection, 
			SqlTransaction aTrans
		)
		{
			if (aConnection == null) {
				logger.Error("UpdateRecordByLowerId: Null connection not allowed");
				return TriResult.FAIL;
			}
			if (aTrans == null) {
				logger.Error("UpdateRecordByLowerId: Null transaction not allowed");
				return TriResult.FAIL;
			}
			return UpdateRecordByLowerId(aTableName,
				aConnection, 
				aTrans,
				IdLibrary.DEFT_DBNAME,
				IdLibrary.DEFT_USERID, 
				IdLibrary.DEFT_USERPASSWORD);
		}

		/// <summary>
		/// Caller-supplied database name and credentials with no connection or transaction.
		/// </summary>
		public
		TriResult UpdateRecordByLowerId
		(
			string aTableName,
			string aDbName,
			string aUserID, 
			string aPassword
		)
		{
			return UpdateRecordByLowerId(aTableName,
				null, 
				null,
				aDbName,
				aUserID, 
				aPassword);
		}

		/// <summary>
		/// Rewrites every row whose LowerID equals this instance's LowerID with all four current
		/// field values. Because LowerID is both the match key and a set value, this cannot move a
		/// row to a new LowerID, but it can change UpperID, Name and EmployeeID.
		/// </summary>
		public
		TriResult UpdateRecordByLowerId
		(
			string aTableName,
			SqlConnection aConnection,
			SqlTransaction aTrans,
			string aDbName,
			string aUserID, 
			string aPassword
		)
		{
			try {
				TriResult status;
				string sqlCommand;
				string SqlStart;
				string SqlMiddle;
				string SqlMiddle1;
				string SqlMiddle2;
				string SqlEnd;
				SqlStart = "UPDATE " + aTableName + " SET ";
				SqlMiddle1 = 
					"UpperID = '" + EscapeSql(mUpperID) + "', " +
					"LowerID = '" + EscapeSql(mLowerID) + "', " +
					"Name = '" + EscapeSql(mName) + "', " +
					"EmployeeID = '" + EscapeSql(mEmployeeID) + "'";
				// The key comes from the same field that is written back, so the row keeps its
				// LowerID.
				SqlMiddle2 = 
					" WHERE LowerID =" + "'" + EscapeSql(mLowerID) + "'";
				SqlEnd = ";";
				SqlMiddle = SqlMiddle1 + SqlMiddle2;
				sqlCommand = SqlStart + SqlMiddle + SqlEnd;
				status = IdLibrary.RunSqlNonQuery(sqlCommand, 
					aConnection,
					aTrans,
					aDbName,
					aUserID, 
					aPassword);
				logger.Trace("UpdateRecordByLowerId: RunSqlNonQuery returned " + status.ToString());
				if (status == TriResult.FAIL) {
					logger.Error("UpdateRecordByLowerId: SQL UPDATE command failed");
					return TriResult.FAIL;
				}
				return status;
			}
			catch (Exception ex) {
				logger.Error("UpdateRecordByLowerId: Got ex: " + ex.ToString());
				return TriResult.FAIL;
			}
		}

		/// <summary>
		/// Same overload pattern: null connection and transaction with the default database name
		/// and credentials. The where clause always comes last in these overloads.
		/// </summary>
		public
		TriResult DeleteRecordByWhere
		(
			string aTableName,
			string aWhereClause
		)
		{
			return DeleteRecordByWhere(aTableName,
				null,
				null,
				IdLibrary.DEFT_DBNAME,
				IdLibrary.DEFT_USERID,
				IdLibrary.DEFT_USERPASSWORD,
				aWhereClause);
		}

		/// <summary>
		/// Requires a connection; runs without a transaction.
		/// </summary>
		public
		TriResult DeleteRecordByWhere
		(
			string aTableName,
			SqlConnection aConnection,
			string aWhereClause
		)
		{
			if (aConnection == null) {
				logger.Error("DeleteRecordByWhere: Null connection not allowed");
				return TriResult.FAIL;
			}
			return DeleteRecordByWhere(aTableName,
				aConnection,
				null,
				IdLibrary.DEFT_DBNAME,
				IdLibrary.DEFT_USERID,
				IdLibrary.DEFT_USERPASSWORD,
				aWhereClause);
		}

		/// <summary>
		/// Requires both a connection and a transaction; the caller commits or rolls back.
		/// </summary>
		public
		TriResult DeleteRecordByWhere
		(
			string aTableName,
			SqlConnection aConnection,
			SqlTransaction aTrans,
			string aWhereClause
		)
		{
			if (aConnection == null) {
				logger.Error("DeleteRecordByWhere: Null connection not allowed");
				return TriResult.FAIL;
			}
			if (aTrans == null) {
				logger.Error("DeleteRecordByWhere: Null transaction not allowed");
				return TriResult.FAIL;
			}
			return DeleteRecordByWhere(aTableName,
				aConnection,
				aTrans,
				IdLibrary.DEFT_DBNAME,
				IdLibrary.DEFT_USERID,
				IdLibrary.DEFT_USERPASSWORD,
				aWhereClause);
		}

		/// <summary>
		/// Caller-supplied database name and credentials with no connection or transaction.
		/// </summary>
		public
		TriResult DeleteRecordByWhere
		(
			string aTableName,
			string aDbName,
			string aUserID,
			string aPassword,
			string aWhereClause
		)
		{
			return DeleteRecordByWhere(aTableName,
				null,
				null,
				aDbName,
				aUserID,
				aPassword,
				aWhereClause);
		}

		/// <summary>
		/// Deletes every row that matches aWhereClause. This method does not use the instance's
		/// fields, so any PersonItem can run it.
		/// </summary>
		public
		TriResult DeleteRecordByWhere
		(
			string aTableName,
			SqlConnection aConnection,
			SqlTransaction aTrans,
			string aDbName,
			string aUserID,
			string aPassword,
			string aWhereClause
		)
		{
			try {
				TriResult status;
				string sqlCommand;
				string SqlStart = "DELETE FROM "+aTableName+" WHERE ";
				// The clause is inserted as given, so the caller supplies finished T-SQL with
				// values already quoted. An empty or null clause yields "WHERE ;", which SQL
				// Server rejects, giving FAIL.
				string SqlMiddle = aWhereClause;
				string SqlEnd = ";";

				sqlCommand = SqlStart + SqlMiddle + SqlEnd ;
				status = IdLibrary.RunSqlNonQuery(sqlCommand, 
					aConnection,
					aTrans,
					aDbName,
					aUserID, 
					aPassword);

				if (status == TriResult.FAIL) {
					logger.Error("DeleteRecordByWhere: RunSqlNonQuery failed");
					return TriResult.FAIL;
				}
				logger.Trace("DeleteRecordByWhere: RunSql returned " + status.ToString());
				return status;
			}
			catch (Exception ex) {
				logger.Error("DeleteRecordByWhere: Got ex: " + ex.ToString());
				return TriResult.FAIL;
			}
		}

		/// <summary>
		/// Builds "LowerID = '&lt;escaped LowerID&gt;'" from this instance and calls the matching
		/// DeleteRecordByWhere overload. That overload supplies the null checks and the defaults.
		/// </summary>
		public
		TriResult DeleteRecordByLowerId
		(
			string aTableName
		)
		{
			return DeleteRecordByWhere(aTableName, 
				"LowerID = '" + EscapeSql(mLowerID) + "'");
		}

		public
		TriResult DeleteRecordByLowerId
		(
			string aTableName,
			SqlConnection aConnection
		)
		{
			return DeleteRecordByWhere(aTableName, 
				aConnection,
				"LowerID = '" + EscapeSql(mLowerID) + "'");
		}

		public
		TriResult DeleteRecordByLowerId
		(
			string aTableName,
			SqlConnection aConnection,
			SqlTransaction aTrans
		)
		{
			return DeleteRecordByWhere(aTableName, 
				aConnection,
				aTrans, 
				"LowerID = '" + EscapeSql(mLowerID) + "'");
		}

		public
		TriResult DeleteRecordByLowerId
		(
			string aTableName,
			string aDbName,
			string aUserID, 
			string aPassword
		)
		{
			return DeleteRecordByWhere(aTableName, 
				aDbName, aUserID, aPassword,
				"LowerID = '" + EscapeSql(mLowerID) + "'");
		}

		public
		TriResult DeleteRecordByLowerId
		(
			string aTableName,
			SqlConnection aConnection,
			SqlTransaction aTrans,
			string aDbName,
			string aUserID, 
			string aPassword
		)
		{
			return DeleteRecordByWhere(aTableName, 
				aConnection,
				aTrans,
				aDbName, aUserID, aPassword,
				"LowerID = '" + EscapeSql(mLowerID) + "'");
		}

		/// <summary>
		/// Runs a SELECT and returns the open reader, or null on any failure. The caller owns the
		/// reader and must close it; while it is open the connection cannot run other commands
		/// unless multiple active result sets are enabled.
		/// </summary>
		public
		SqlDataReader SqlOpen
		(
			string aTableName,
			SqlConnection aConnection,
			string aWhereClause
		)
		{
			SqlDataReader myReader = null;

			try {
				string sqlCommand;
				string SqlStart;
				string SqlMidCols;
				string SqlMid;

				SqlStart = "SELECT ";
				// The column order here fixes the ordinals 0 to 3 that SqlRead reads, so the two
				// must change together.
				SqlMidCols = "UpperID, LowerID, Name, EmployeeID";
				SqlMid = " FROM "+aTableName+" WHERE "+aWhereClause+";";

				sqlCommand = SqlStart+SqlMidCols+SqlMid;
				logger.Trace("SqlOpen: command=["+sqlCommand+"]");

				// The command gets no transaction. ADO.NET throws InvalidOperationException when a
				// connection with an uncommitted local transaction runs a command without it, so
				// TestDatabase commits before every select.
				var selectCommand = new SqlCommand(sqlCommand, aConnection);
				myReader = selectCommand.ExecuteReader();
				return myReader;

			}
			catch (Exception ex) {
				logger.Error("SqlOpen: Got ex: " + ex.ToString());
				if (myReader != null) {
					if (! myReader.IsClosed) {
						myReader.Close();
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Advances the reader one row and copies that row into this instance. It returns NOTFOUND,
		/// with the fields untouched, when no row is left. It returns FAIL, and closes the reader,
		/// when reading throws.
		/// </summary>
		public TriResult SqlRead(SqlDataReader myReader)
		{
			TriResult status = TriResult.SUCCESS;
			try {

				bool readStatus;
				readStatus = myReader.Read();
				if (!readStatus) {
					return TriResult.NOTFOUND;
				}

				// GetGuid needs a UNIQUEIDENTIFIER column. Guid.ToString gives the lowercase
				// hyphenated form, so ID text stored in upper case comes back in lower case.
				mUpperID = myReader.GetGuid(0).ToString();
				mLowerID = myReader.GetGuid(1).ToString();
				// GetString throws on a database NULL. In that case the two IDs have already been
				// overwritten when the FAIL comes back.
				mName = myReader.GetString(2);
				mEmployeeID = myReader.GetString(3);

				return status;
			}
			catch (Exception ex) {
				logger.Error("SqlRead: Got ex: " + ex.ToString());
				if (myReader != null) {
					if (! myReader.IsClosed) {
						myReader.Close();
					}
				}
				return TriResult.FAIL;
			}
		}

		/// <summary>
		/// Uses the current LowerID as the search key and then overwrites all fields with the row
		/// found. Set LowerIDValue before calling, as TestDatabase does with a fresh PersonItem.
		/// </summary>
		public TriResult SqlSelectByLowerId
		(
			string aTableName,
			SqlConnection aConnection
		)
		{
			return SqlSelectByWhere(aTableName,
				aConnection,
				"LowerID = '" + EscapeSql(mLowerID) + "'");
		}

		/// <summary>
		/// Loads the first row matching aWhereClause into this instance; further matching rows are
		/// ignored. It returns NOTFOUND or FAIL from the read as is; on SUCCESS it returns
		/// SqlSelectSubrecords' result.
		/// </summary>
		public TriResult SqlSelectByWhere
		(
			string aTableName,
			SqlConnection aConnection,
			string aWhereClause
		)
		{
			SqlDataReader aReader = null;
			try {
				TriResult status;
				aReader = SqlOpen(aTableName,
					aConnection,
					aWhereClause);
				if (aReader == null) {
					return TriResult.FAIL;
				}

				// Only one row is read, so with duplicate matches the row that wins depends on the
				// order the server returns them in.
				status = SqlRead(aReader);

				// Closes the reader before SqlSelectSubrecords so the connection is free for any
				// command that step runs.
				if (aReader != null) {
					if (! aReader.IsClosed) {
						aReader.Close();
					}
				}

				if (status != TriResult.SUCCESS) {
					return status;
				}

				return SqlSelectSubrecords(aConnection);
			}
			catch (Exception ex) {
				logger.Error("SqlSelectByWhere: Got ex: " + ex.ToString());
				if (aReader != null) {
					if (! aReader.IsClosed) {
						aReader.Close();
					}
				}
				return TriResult.FAIL;
			}
		}

		/// <summary>
		/// Returns SUCCESS without using aConnection, so a successful single-row read is enough for
		/// SqlSelectByWhere to succeed.
		/// </summary>
		public TriResult SqlSelectSubrecords
		(
			SqlConnection aConnection
		)
		{
			try {
				TriResult status = TriResult.SUCCESS;
				return status;
			}
			catch (Exception ex) {
				logger.Error("SqlSelectSubrecords: Got ex: " + ex.ToString());
				return TriResult.FAIL;
			}
		}

		/// <summary>
		/// Database round-trip test on a table fixed as "PersonItem", so any existing table of that
		/// name is dropped first. Each write runs in its own transaction and is committed before
		/// the next select. Every return after the connection opens closes it. With aDeleteAtEnd
		/// false, the table and updated row are left in place.
		/// </summary>
		public static bool TestDatabase(
			bool aDeleteAtEnd,
			string aDbName,
			string aUserID,
			string aPassword)
		{
			TriResult result;
			SqlConnection myConnection = null;
			SqlTransaction myTrans = null;
			PersonItem fi1;
			PersonItem fi2;

			string whereClause;
			string guid1 = Guid.NewGuid().ToString();

			logger.Info("");
			logger.Info("TestDatabase:1:");
			try {
				// A fresh GUID for UpperID, plus the new LowerID from BuildSample, gives a row
				// that cannot already be in the new table.
				fi1 = BuildSample(guid1, 1);
				fi1.Logit(NLog.LogLevel.Info, "", "TestDatabase: Sample record:");
			}
			catch (Exception ex) {
				logger.Error("TestDatabase: Build sample record test got ex: " + ex.ToString());
				return false;
			}

			logger.Info("TestDatabase:2: Testing OpenDb");
			try {
				myConnection = IdLibrary.OpenDbConnection(null,
					aDbName,
					aUserID,
					aPassword);
				if (myConnection == null) {
					logger.Error("TestDatabase: Can't open connection to database '" + aDbName + "'");
					return false;
				}
			}
			catch (Exception ex) {
				logger.Error("TestDatabase: Open test got ex: " + ex.ToString());
				return false;
			}

			logger.Info("TestDatabase:3: Testing initial DropTable");
			try {
				// An initial drop error is only logged, since the table is absent on a first run.
				// The transaction is committed either way.
				myTrans = myConnection.BeginTransaction();
				result = DropTable("PersonItem", myConnection, myTrans);
				if (IdLibrary.AnyIdError(result)) {
					logger.Info("TestDatabase: Initial drop of 'PersonItem' returned " + 
						result + ", ignore");
				}
				else {
					logger.Info("TestDatabase: Initial drop of 'PersonItem' returned " + result);
				}
				myTrans.Commit();
				myTrans = null;
			}
			catch (Exception ex) {
				logger.Error("TestDatabase: DropTable test got ex: " + ex.ToString());
				if (myTrans != null) {
					myTrans.Rollback();
					myTrans = null;
				}
				myConnection.Close();
				return false;
			}

			logger.Info("TestDatabase:4: Testing CreateTable");
			try {
				myTrans = myConnection.BeginTransaction();
				// Unlike the initial drop, a create failure ends the test after rolling back.
				result = CreateTable("PersonItem", myConnection, myTrans);
				logger.Info("TestDatabase: CreateTable test returned " + result);
				if (IdLibrary.AnyIdError(result)) {
					logger.Info("TestDatabase: Create of 'PersonItem' failed (Cnt=" + 
						result + ")");
					myTrans.Rollback();
					myTrans = null;
					myConnection.Close();
					return false;
				}

				logger.Info("TestDatabase: Create of 'PersonItem' success");
				myTrans.Commit();
				myTrans = null;
			}
			catch (Exception ex) {
				logger.Error("TestDatabase: CreateTable test got ex: " + ex.ToString());
				if (myTrans != null) {
					myTrans.Rollback();
					myTrans = null;
				}
				myConnection.Close();
				return false;
			}

			logger.Info("TestDatabase:5: Testing InsertRecord");
			try {
				fi2 = new PersonItem();
				// fi2 starts with Reset values and only the key copied in. On the freshly created
				// table, the expected result is NOTFOUND; SUCCESS or FAIL both stop the test.
				fi2.mLowerID = fi1.mLowerID;
				result = fi2.SqlSelectByLowerId("PersonItem", myConnection);
				logger.Info("TestDatabase:5.1: SqlSelectByLowerId returned " + result);
				if (result != TriResult.NOTFOUND) {
					logger.Info("TestDatabase:5.2: Already a " + fi1.mLowerID + " record in db. Insert will fail");
					myConnection.Close();
					return false;
				}
				myTrans = myConnection.BeginTransaction();
				// Committed before the re-select, because SqlOpen runs its command without the
				// transaction.
				result = fi1.InsertRecord("PersonItem", myConnection, myTrans);
				if (IdLibrary.AnyIdError(result)) {
					logger.Info("TestDatabase: Insert record 1 for 'PersonItem' failed (Cnt=" + 
						result + ")");
					myTrans.Rollback();
					myTrans = null;
					myConnection.Close();
					return false;
				}
				myTrans.Commit();
				myTrans = null;

				fi2 = new PersonItem();
				fi2.mLowerID = fi1.mLowerID;
				// Now expects SUCCESS; the logged fi2 should show fi1's values read back from the
				// table.
				result = fi2.SqlSelectByLowerId("PersonItem", myConnection);
				if (result != TriResult.SUCCESS) {
					logger.Info("TestDatabase:5.4: Failed to get " + fi1.mLowerID + " record from db.");
					myConnection.Close();
					return false;
				}
				fi2.Logit(NLog.LogLevel.Info, "", "TestDatabase: After insert:");
			}
			catch (Exception ex) {
				logger.Error("TestDatabase: InsertRecord test got ex: " + ex.ToString());
				if (myTrans != null) {
					myTrans.Rollback();
					myTrans = null;
				}
				myConnection.Close();
				return false;
			}

			logger.Info("TestDatabase:6: Testing UpdateRecordbyLowerId");
			try {
				// Built from the raw LowerID without EscapeSql, which is fine for GUID text since
				// it holds no quotes. The same clause is reused for the final delete and its
				// check.
				whereClause = "LowerID = '" + fi1.mLowerID + "'";
				// Name changes from "aaa" to "bbb" in memory only; the update below writes it to
				// the row.
				if (!fi1.UpdateSample()) {
					logger.Info("TestDatabase: Update Sample for 'PersonItem' failed ");
					myConnection.Close();
					return false;
				}

				fi1.Logit(NLog.LogLevel.Info, "", "TestDatabase: After update sample:");

				myTrans = myConnection.BeginTransaction();
				result = fi1.UpdateRecordByLowerId("PersonItem", myConnection, myTrans);
				if (result != TriResult.SUCCESS) {
					logger.Info("TestDatabase: Update record 1 for 'PersonItem' failed (Cnt=" + 
						result + ")");
					myTrans.Rollback();
					myConnection.Close();
					return false;
				}
				myTrans.Commit();
				myTrans = null;

				fi2 = new PersonItem();
				fi2.mLowerID = fi1.mLowerID;
				// Selects by the where clause. fi2's LowerID is set but not used by
				// SqlSelectByWhere, so the logged name should read "bbb".
				result = fi2.SqlSelectByWhere("PersonItem", myConnection, whereClause);
				if (result != TriResult.SUCCESS) {
					logger.Info("TestDatabase:6.4: Failed to get " + fi1.mLowerID + " record from db.");
					myConnection.Close();
					return false;
				}
				fi2.Logit(NLog.LogLevel.Info, "", "TestDatabase: After update:");
			}
			catch (Exception ex) {
				logger.Error("TestDatabase: UpdateRecord test got ex: " + ex.ToString());
				if (myTrans != null) {
					myTrans.Rollback();
					myTrans = null;
				}
				myConnection.Close();
				return false;
			}

			// The delete runs before the drop so that the delete-then-select check is exercised
			// first.
			if (aDeleteAtEnd) {
				if (!TestDatabaseFinalRecordDelete(myConnection, fi1, whereClause)) {
					logger.Info("TestDatabase: TestDatabaseFinalRecordDelete() failed");
					myConnection.Close();
					return false;
				}
				if (!TestDatabaseDropTable(myConnection)) {
					logger.Info("TestDatabase: TestDatabaseDropTable() failed");
					myConnection.Close();
					return false;
				}
			}

			logger.Info("TestDatabase: tests completed successfully");
			myConnection.Close();
			return true;
		}

		/// <summary>
		/// Deletes the test row in its own transaction, commits, then selects again and expects
		/// NOTFOUND. fi1 supplies only an instance and its LowerID. The connection stays open for
		/// the caller to close.
		/// </summary>
		public static bool TestDatabaseFinalRecordDelete(
			SqlConnection myConnection,
			PersonItem fi1,
			string whereClause)
		{
			TriResult result;
			SqlTransaction myTrans = null;

			logger.Info("TestDatabaseFinalRecordDelete:1: Testing DeleteRecordByWhere");
			try {
				PersonItem tempPer;
				myTrans = myConnection.BeginTransaction();
				result = fi1.DeleteRecordByWhere("PersonItem",
					myConnection,
					myTrans,
					whereClause);
				if (result != TriResult.SUCCESS) {
					logger.Info("TestDatabaseFinalTableDelete: Delete record for 'PersonItem' failed (Cnt=" + result + ")");
					if (myTrans != null) {
						myTrans.Rollback();
						myTrans = null;
					}
					return false;
				}
				myTrans.Commit();
				myTrans = null;

				// The new instance is used so that a row found by mistake is loaded and logged at
				// Error level without changing fi1.
				tempPer = new PersonItem();
				tempPer.mLowerID = fi1.mLowerID;
				result = tempPer.SqlSelectByWhere("PersonItem",
					myConnection,
					whereClause);
					if (result != TriResult.NOTFOUND) {
						tempPer.Logit(NLog.LogLevel.Error, "", "TestDatabaseFinalRecordDelete: Record was supposed to be deleted:");
						return false;
					}
			}
			catch (Exception ex) {
				logger.Error("TestDatabaseFinalRecordDelete: DeleteRecordByWhere test got ex: "+ex.ToString());
				if (myTrans != null) {
					myTrans.Rollback();
					myTrans = null;
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Drops the test table in its own transaction and requires SUCCESS, unlike the tolerant
		/// first drop in TestDatabase. The connection is left open for the caller.
		/// </summary>
		public static bool TestDatabaseDropTable(
			SqlConnection myConnection)
		{
			TriResult result;
			SqlTransaction myTrans = null;

			logger.Info("TestDatabaseDropTable:1: Testing final DropTable");
			try {
				myTrans = myConnection.BeginTransaction();
				result = DropTable("PersonItem", myConnection, myTrans);
				if (result != TriResult.SUCCESS) {
					logger.Info("TestDatabaseDropTable: Final drop of 'PersonItem' returned " +
						result + ", returning false");
					if (myTrans != null) {
						myTrans.Rollback();
						myTrans = null;
					}
					return false;
				}
				logger.Info("TestDatabaseDropTable: test completed successfully");
				myTrans.Commit();
				myTrans = null;
			}
			catch (Exception ex) {
				logger.Error("TestDatabaseDropTable: got ex: " + ex.ToString());
				if (myTrans != null) {
					myTrans.Rollback();
					myTrans = null;
				}
				return false;
			}
			return true;
		}

	}
}

using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Data.SqlClient;
using NLog;

namespace LantaRex
{
using TriResult = IdLibrary.TriResult;

[Serializable]    // Needed for .NET to serialize this class
public class PhoneItem
{
	//
	// Member field variables.
	//

	private string mUpperID;
	private string mLowerID;
	private string mManufacturer;
	private string mSerialNumber;

	// the identity of this class for contained objects
	public static string CLASS_NAME = (typeof(PhoneItem)).ToString();

	// our "ambient" logger
	private static Logger logger  = LogManager.GetCurrentClassLogger();

	public String UpperIDValue
	{
		get { return mUpperID; }
		set { mUpperID = value; }
	}

	public String LowerIDValue
	{
		get { return mLowerID; }
		set { mLowerID = value; }
	}

	public String ManufacturerValue
	{
		get { return mManufacturer; }
		set { mManufacturer = value; }
	}

	public String SerialNumberValue
	{
		get { return mSerialNumber; }
		set { mSerialNumber = value; }
	}


	//
	// Constructors
	//

    /**
	 * This constructor creates a new instance of our object with
	 * 'empty' attributes.
	 */
	public PhoneItem()
	{
		Reset();
	}

    /**
	 * This constructor creates a new instance of our object with
	 * the attributes set from the specified String arguments.
	 *
	 * @param aUpperID a String value for the Upper ID
	 * @param aLowerID a String value for the Lower ID
	 * @param aManufacturer a String value for the Manufacturer
	 * @param aSerialNumber a String value for the Serial Number
	 */
	public PhoneItem(String aUpperID, String aLowerID, String aManufacturer, String aSerialNumber)
	{
		Set(aUpperID, aLowerID, aManufacturer, aSerialNumber);
	}

    /**
	 * This constructor creates a new instance of our object with
	 * the attributes set from the specified PhoneItem
	 *
	 * @param aItem the PhoneItem object to use to set the new item
	 */
	public PhoneItem (PhoneItem aItem)
	{
		Set(aItem);
	}


	//
	// other member methods
	//

    /**
	 * Reset this object.
	 */
	public void Reset()
	{
		mUpperID = "00000000-0000-0000-0000-000000000000";
		mLowerID = "00000000-0000-0000-0000-000000000000";

		mManufacturer = "unused";
		mSerialNumber = "unused";
	}

    /**
	 * Set the values of this object with the specified values.
     *
	 * @param aUpperID a String value for the Upper ID
	 * @param aLowerID a String value for the Lower ID
	 * @param aManufacturer a String value for the Manufacturer
	 * @param aSerialNumber a String value for the Serial Number
	 */
	public void Set(String aUpperID, String aLowerID, String aManufacturer, String aSerialNumber)
	{
		mUpperID = aUpperID;
		mLowerID = aLowerID;

		mManufacturer = aManufacturer;
		mSerialNumber = aSerialNumber;
	}

    /**
	 * Copy the specified PhoneItem.
	 *
	 * @param aFrom the object from which to copy values
	 */
	public void Set(PhoneItem aFrom)
	{
		mUpperID = aFrom.mUpperID;
		mLowerID = aFrom.mLowerID;

		mManufacturer = aFrom.mManufacturer;
		mSerialNumber = aFrom.mSerialNumber;
	}

    /**
	 * A static version wrapper around our toString() method, to allow us
	 * to deal safely a null object in the toString() (and possibly any
	 * logXXX() method calls.  This should only be considered for "seldom"
	 * used (DEBUG, maybe INFO and WARNING) method calls as it creates more
	 * pressure on the memory manager, since it always returns a new
	 * String object.
	 *
	 * @param aValue the value to stringify
	 * @return the string correspoding to aValue
	 */
	public static String ToStringP(PhoneItem aValue)
	{
		if (aValue == null)
		{
			return("null");
		}
		return(aValue.ToString());
	}

    /**
	 * Return a string of all the values in this object.
	 *
	 * @return a String of all this object's attributes.
	 */
	public override string ToString()
	{
		return "mUpperID=" + mUpperID +
			", mLowerID=" + mLowerID +
			", mManufacturer='" + mManufacturer + "'" +
			", mSerialNumber='" + mSerialNumber +"'" ;
	}


    /**
	 * Log the contents of this object, at the specified log Level, with
	 * each line indented by aIndent.  If you (possibly, aHeader) is
	 * not null, the aHeader string is logged at aLevel before the contents
	 * of this.  Use of this method is preferred when the normal extra
	 * newlines in multi-line output are not desireable.
	 *
	 * @param aLevel the Log aLevel at which to log
	 * @param aIndent the string to append to each line logged
	 * @param aHeader a string to conditionally log before contents
	 * @throws a rethrow of any exception
	 */
	public void Logit(LogLevel aLevel, String aIndent, String aHeader)
	{
		String sOut = LogitToString(aLevel, aIndent, aHeader);

		logger.Log(aLevel, sOut);
	}

    /**
	 * Log the contents of this object, at the specified log Level, using
	 * aIndent as an indent, immediately before multi-line contents, and
	 * carriage returns between each line.  The 'L' means the target uses
	 * blank line separators. If you (possibly, aHeader) is not null, the
	 * aHeader string is logged at aLevel before the contents of this.
	 * Use of this method is preferred when the normal extra newlines in
	 * multi-line output are not desireable.
	 *
	 * @param aLevel the Log aLevel at which to log
	 * @param aIndent the string to append before each output
	 * @param aHeader a string to conditionally log before contents
	 * @throws a rethrow of any exception
	 */
	public void LogitL(LogLevel aLevel, String aIndent, String aHeader)
	{
		String sOut = LogitLToString(aLevel, aIndent, aHeader);

		logger.Log(aLevel, sOut);
	}

    /**
	 * Return the contents of this object, at the specified log Level, with
	 * each line indented by aIndent.  If you (possibly, aHeader) is
	 * not null, the aHeader string is included as output at aLevel before
	 * the contents of this.  Use of this method is preferred when the
	 * normal extra newlines in multi-line output are not desireable.
	 *
	 * @param aLevel the Log aLevel at which to log
	 * @param aIndent the indent prefix for each output
	 * @param aHeader a string to conditionally log before contents
	 * @throws a rethrow of any exception
	 */
	public String LogitToString(LogLevel aLevel, String aIndent, String aHeader)
	{
		if (!IdLibrary.WithinLoggerLevel(aLevel))
		{
			return "";
		}

		StringBuilder result = new StringBuilder();
		result.AppendLine(aIndent + aHeader);
		result.AppendLine(aIndent + "    PhoneItem:");
		result.AppendLine(aIndent + "        mUpperID=" + mUpperID +
			", mLowerID=" + mLowerID + ", mManufacturer='" + mManufacturer +
			"'");
		result.AppendLine(aIndent + "        mSerialNumber='" + mSerialNumber +
			"'");

		result.Append(aIndent + "    End of PhoneItem");

		return result.ToString();
	}

    /**
	 * Return the contents of this object, at the specified log Level, using
	 * aIndent as an indent before multi-line contents, and carriage returns
	 * between each line.  If you (possibly, aHeader) is not null, the
	 * aHeader string is included as output at aLevel before the contents
	 * of this.  Use of this method is preferred when the normal extra
	 * newlines in multi-line output are not desireable.
	 *
	 * @param aLevel the Log aLevel at which to log
	 * @param aIndent the string to append before each output
	 * @param aHeader a string to conditionally log before contents
	 * @throws a rethrow of any exception
	 */
	public String LogitLToString(LogLevel aLevel, String aIndent, String aHeader)
	{
		if (!IdLibrary.WithinLoggerLevel(aLevel))
		{
			return "";
		}

		StringBuilder result = new StringBuilder();
		result.AppendLine(aIndent + aHeader);
		result.AppendLine(aIndent + "    PhoneItem:");
		result.AppendLine(aIndent + "        mUpperID=" + mUpperID);

		result.Append(aIndent + "    End of PhoneItem");

		return result.ToString();
	}

    /**
     * Return the XML representation of this PhoneItem.
     *
     * @return The XML string for this object
     */
	public String ToXML()
	{
		try
		{
			XmlSerializer xmlser = new XmlSerializer(typeof(PhoneItem));
			using (StringWriter sw = new IdLibrary.Utf8StringWriter())
			{
				xmlser.Serialize(sw, this);
				return sw.ToString();
			}
		}
		catch (Exception e)
		{
			logger.Error("ToXML: Exception '" + e + "'");
			throw new Exception("ToXML", e);
		}
    }

    /**
     * Return a PhoneItem from the specified XML.
     *
     * @param xml The XML used to create the PhoneItem.
     * @return The created PhoneItem
     */
	public PhoneItem FromXML(String xml)
	{
		PhoneItem value = null;
		if ((xml != null) && (xml.Length > 0))
		{
			try
			{
				XmlSerializer xmlser = new XmlSerializer(typeof(PhoneItem));
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings))
				{
					value = (PhoneItem)xmlser.Deserialize(reader);
				}
			}
			catch (Exception e)
			{
				logger.Error("FromXML: Got exception '" + e + "'");
				throw new Exception("FromXML", e);
			}
		}
		return value;
	}

    /**
     * Write the contents of this object to the specified File as an XML file.
     *
	 * @param fileName the name of the file to write to.  Existing files
	 * are overwritten.
     * @return True if succes, else false.
     */
	public bool WriteFile(string fileName)
	{
		try
		{
			String xml = ToXML();
			using (StreamWriter sw = new StreamWriter(fileName))
			{
				sw.Write(xml);
			}
		}
		catch (Exception e)
		{
			logger.Info("WriteFile: Got exception '" + e + "'");
			return false;
		}
		return true;
	}

    /**
     * Read the contents of this PhoneItem from the specified XML file.
     *
     * @param fileName the path/file to read from
     * @return True if succes, else false.
     */
	public bool ReadFile(string fileName)
	{
		try
		{
			StreamReader reader = new StreamReader(fileName);
			string xml = reader.ReadToEnd();
			reader.Close();
			PhoneItem item = FromXML(xml);
			Set(item);
		}
		catch (Exception e)
		{
			logger.Info("ReadFile: Got exception '" + e + "'");
			return false;
		}
		return true;
	}

    /**
	 * A simple tester method to exercise the methods of this class.
	 *
	 * @return true if success, else false.
	 */
	public static bool Tester()
	{
		string testFile = "testPhone.xml";
		PhoneItem   fic;
		PhoneItem   fi1;
		PhoneItem   fi2;

		String uid = System.Guid.NewGuid().ToString(); // use for keys
 
		logger.Info("");
		logger.Info("Tester:1:");
		try
		{
			// Test 1 drives the constructors.
			fic = new PhoneItem();

			fi1 = PhoneItem.BuildSample(uid, 1);
			fi2 = new PhoneItem(fi1);
			fi2.UpperIDValue = "2810544e-5ae1-4d69-90ee-5d72c56be525";
		}
		catch (Exception e)
		{
			logger.Error("Tester: Constructor test got ex: " + e);
			return false;
		}

		try
		{
			// Test 2 and 3 drive the logit output methods
			logger.Info("Tester: ToStringP(fi2)=[" +
				  PhoneItem.ToStringP(fi1) + "]");
			logger.Info("");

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
			// Test 4 and 5 drive the writeFile and readfile.
			logger.Info("");
			if (!fi1.WriteFile(testFile))
			{
				logger.Info("Tester: WriteFile(" + testFile +
					") failed, returning false" );
				return false;
			}

			bool retval = fic.ReadFile(testFile);
			if(!retval)
			{
				logger.Info("Tester: Read " + testFile +
					" failed, returning false" );
				return false;
			}
			fic.Logit(LogLevel.Info, "", "Tester: Read " + testFile + ":");
		}
		catch (Exception e)
		{
			logger.Error("Tester: Read/Write test got ex: " + e);
			return false;
		}

		logger.Info("Tester: tests completed successfully");
		return true;
	}

	public static PhoneItem BuildSample(String aUpperValue, int aValue)
	{
		logger.Info("BuildSample: aUpperValue='" + aUpperValue + "'");

		string uid1;
		string uid2;
		string man1;
		string serial1;
		PhoneItem retval;

		String uid = System.Guid.NewGuid().ToString(); // use for keys
 
		if (aValue == 1)
		{
			uid1 = "b481ae20-08d7-450a-b131-4e2e27e369b1"; // HASH
			uid2 = "a14886ef-b444-4745-92c0-62e2a717e7d2"; // GUID
			man1 = "aaa";
			serial1 = "aaa";

			retval = new PhoneItem(uid1, uid2, man1, serial1);
			retval.UpperIDValue = aUpperValue;	// For testing
			retval.LowerIDValue = uid;
		}
		else if (aValue == 2) {
			uid1 = "88c6f573-73d4-4690-ab0c-d2d9028fcb7c"; // HASH
			uid2 = "20c01007-3922-470f-b680-c14b41c8f6a4"; // GUID
			man1 = "bbb";
			serial1 = "bbb";

			retval = new PhoneItem(uid1, uid2, man1, serial1);
			retval.UpperIDValue = aUpperValue;	// For testing
			retval.LowerIDValue = uid;
		}
		else if (aValue == 3) {
			uid1 = "6b728cd7-781e-46b6-a1b8-f5cc85e647d5"; // HASH
			uid2 = "bbc98f33-14cb-4bf2-a93e-a03891865832"; // GUID
			man1 = "ccc";
			serial1 = "ccc";

			retval = new PhoneItem(uid1, uid2, man1, serial1);
			retval.UpperIDValue = aUpperValue;	// For testing
			retval.LowerIDValue = uid;
		}
		else {
			retval = new PhoneItem("00000000-0000-0000-0000-000000000000", "00000000-0000-0000-0000-000000000000", "unused", "unused");
		}

		return retval;
	}

	public bool UpdateSample()
	{
		logger.Info("UpdateSample:1: mManufacturer = bbb");
		mManufacturer = "bbb";
		return true;
	}

	/**
	 * Escape a value for use inside a quoted SQL string literal.
	 *
	 * @param aValue the value to escape, maybe null
	 * @return the escaped value, or an empty string for null
	 */
	private static String SqlQuote(String aValue)
	{
		if (aValue == null)
		{
			return "";
		}
		return aValue.Replace("'", "''");
	}

	/**
	 * Create the named SQL table in the OfficeDemo database.
     *
	 * For INTERNAL USE ONLY.
	 *
	 * @return SUCCESS, NOTFOUND, or FAIL
	 */
	public static TriResult CreateTable(String aTableName)
	{
		return CreateTable(aTableName,
			null, null,
			IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
	}

	/**
	 * Create the named SQL table in the OfficeDemo database.
     *
	 * For INTERNAL USE ONLY.
	 *
	 * @return SUCCESS, NOTFOUND, or FAIL
	 */
	public static TriResult CreateTable(String aTableName, SqlConnection aConnection)
	{
		if (aConnection == null)
		{
			logger.Error("CreateTable: Null connection not allowed");
			return TriResult.FAIL;
		}

		return CreateTable(aTableName, aConnection, null,
			IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
	}

	/**
	 * Create the named SQL table in the OfficeDemo database.
     *
	 * For INTERNAL USE ONLY.
	 *
	 * @return SUCCESS, NOTFOUND, or FAIL
	 */
	public static TriResult CreateTable(String aTableName,
		SqlConnection aConnection, SqlTransaction aTrans)
	{
		if (aConnection == null)
		{
			logger.Error("CreateTable: Null connection not allowed");
			return TriResult.FAIL;
		}

		if (aTrans == null)
		{
			logger.Error("CreateTable: Null transaction not allowed");
			return TriResult.FAIL;
		}

		return CreateTable(aTableName, aConnection, aTrans,
			IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
	}

	/**
	 * Create the named SQL table in the specified database.
     *
	 * For INTERNAL USE ONLY.
	 *
	 * @param aDbName the Catalog (database name) to pass, maybe null
	 * @param aUserID the UserName to pass to the Connection, maybe null
	 * @param aPassword the Password to use, maybe null
	 * @return SUCCESS, NOTFOUND, or FAIL
	 */
	public static TriResult CreateTable(String aTableName,
		String aDbName, String aUserID, String aPassword)
	{

		// pass null so RunSqlNonQuery creates the connection
		return CreateTable(aTableName, null, null,
			aDbName, aUserID, aPassword);

	}

	/**
	 * Create the named SQL table in the specified database.
     *
	 * For INTERNAL USE ONLY.
	 *
	 * @return SUCCESS, NOTFOUND, or FAIL
	 */
	public static TriResult CreateTable(String aTableName,
		SqlConnection aConnection, SqlTransaction aTrans,
		String aDbName, String aUserID, String aPassword)
	{
		try
		{
			String cmd1 = "CREATE TABLE " + aTableName + "(";
			String cmd2 = "UpperID UNIQUEIDENTIFIER DEFAULT NEWID(), LowerID UNIQUEIDENTIFIER DEFAULT NEWID(), " +
			              "Manufacturer varchar(255), SerialNumber varchar(255)";
			String cmd3 = ")";

			String cmd  = cmd1 + cmd2 + cmd3;

			TriResult result = IdLibrary.RunSqlNonQuery(cmd,
						aConnection, aTrans,
						aDbName, aUserID, aPassword);

			logger.Trace("CreateTable: RunSql returned " + result);

			// Ignore any errors here, as they can occur if table already exists
			if (result == TriResult.FAIL)
			{
				return result;
			}
			return result;
		}
		catch(Exception e)
		{
			logger.Error("CreateTable: Got ex: " + e);
			return TriResult.FAIL;
		}
	}

	/**
	 * Drop a SQL table.
     *
	 * For INTERNAL USE ONLY.
	 *
	 * @return SUCCESS, NOTFOUND, or FAIL
	 */
	public static TriResult DropTable(String aTableName)
	{
		return DropTable(aTableName,
			null, null,
			IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
	}

	/**
	 * Drop a SQL table.
     *
	 * For INTERNAL USE ONLY.
	 *
	 * @return SUCCESS, NOTFOUND, or FAIL
	 */
	public static TriResult DropTable(String aTableName,
		SqlConnection aConnection)
	{
		if (aConnection == null)
		{
			logger.Error("CreateTable: Null connection not allowed");
			return TriResult.FAIL;
		}

		return DropTable(aTableName, aConnection, null,
			IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
	}

	/**
	 * Drop a SQL table.
     *
	 * For INTERNAL USE ONLY.
	 *
	 * @return SUCCESS, NOTFOUND, or FAIL
	 */
	public static TriResult DropTable(String aTableName,
		SqlConnection aConnection, SqlTransaction aTrans)
	{
		if (aConnection == null)
		{
			logger.Error("DropTable: Null connection not allowed");
			return TriResult.FAIL;
		}

		if (aTrans == null)
		{
			logger.Error("DropTable: Null transaction not allowed");
			return TriResult.FAIL;
		}

		return DropTable(aTableName, aConnection, aTrans,
			IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
	}

	/**
	 * Drop a SQL table.
     *
	 * For INTERNAL USE ONLY.
	 *
	 * @param aDbName the Catalog (database name) to pass, maybe null
	 * @param aUserID the UserName to pass to the Connection, maybe null
	 * @param aPassword the Password to use, maybe null
	 * @return SUCCESS, NOTFOUND, or FAIL
	 */
	public static TriResult DropTable(String aTableName,
		String aDbName, String aUserID, String aPassword)
	{
		// pass null so RunSqlNonQuery creates the connection
		return DropTable(aTableName, null, null,
			aDbName, aUserID, aPassword);
	}

	/**
	 * Drop a SQL table.
     *
	 * For INTERNAL USE ONLY.
	 *
	 * @return SUCCESS, NOTFOUND, or FAIL
	 */
	public static TriResult DropTable(String aTableName,
		SqlConnection aConnection, SqlTransaction aTrans,
		String aDbName, String aUserID, String aPassword)
	{
		try
		{
			String cmd = "DROP TABLE dbo." + aTableName;

			TriResult result = IdLibrary.RunSqlNonQuery(cmd,
						aConnection, aTrans,
						aDbName, aUserID, aPassword);

			logger.Trace("DropTable: RunSql returned " + result);

			// Ignore any errors here, as they can occur if table does not exist
			if (result == TriResult.FAIL)
			{
				return result;
			}
			return result;
		}
		catch(Exception e)
		{
			logger.Error("DropTable: Got ex: " + e);
			return TriResult.FAIL;
		}
	}

	/**
	 * Insert a record into the database.
	 * For INTERNAL USE ONLY (perhaps).
	 *
	 * This will return SUCCESS on a successful insert.  We should then
	 * do a SqlSelectByLowerId() on ourselves to select the server-generated
	 * UpperID to complete the record in our object.
	 *
	 * @return SUCCESS, or FAIL
	 */
	public TriResult InsertRecord(String aTableName)
	{
		return InsertRecord(aTableName,
			null, null,
			IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
	}

	/**
	 * Insert a record into the database.
	 * For INTERNAL USE ONLY (perhaps).
	 *
	 * This will return SUCCESS on a successful insert.  We should then
	 * do a SqlSelectByLowerId() on ourselves to select the server-generated
	 * UpperID to complete the record in our object.
	 *
	 * @return SUCCESS, or FAIL
	 */
	public TriResult InsertRecord(String aTableName,
		SqlConnection aConnection)
	{
		if (aConnection == null)
		{
			logger.Error("InsertRecord: Null connection not allowed");
			return TriResult.FAIL;
		}

		return InsertRecord(aTableName, aConnection, null,
			IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
	}

	/**
	 * Insert a record into the database.
	 * For INTERNAL USE ONLY (perhaps).
	 *
	 * This will return SUCCESS on a successful insert.  We should then
	 * do a SqlSelectByLowerId() on ourselves to select the server-generated
	 * UpperID to complete the record in our object.
	 *
	 * @return SUCCESS, or FAIL
	 */
	public TriResult InsertRecord(String aTableName,
		SqlConnection aConnection, SqlTransaction aTrans)
	{
		if (aConnection == null)
		{
			logger.Error("InsertRecord: Null connection not allowed");
			return TriResult.FAIL;
		}

		if (aTrans == null)
		{
			logger.Error("InsertRecord: Null transaction not allowed");
			return TriResult.FAIL;
		}

		return InsertRecord(aTableName, aConnection, aTrans,
			IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
	}

	/**
	 * Insert a record into the database.
	 * For INTERNAL USE ONLY (perhaps).
     *
	 * This will return SUCCESS on a successful insert.  We should then
	 * do a SqlSelectByLowerId() on ourselves to select the server-generated
	 * UpperID to complete the record in our object.
	 *
	 * @return SUCCESS, or FAIL
	 */
	public TriResult InsertRecord(String aTableName,
		String aDbName, String aUserID, String aPassword)
	{

		// pass null so RunSqlNonQuery creates the connection
		return InsertRecord(aTableName, null, null,
			aDbName, aUserID, aPassword);
	}

	/**
	 * Insert a record into the database.
	 * For INTERNAL USE ONLY (perhaps).
	 *
	 * This will return SUCCESS on a successful insert.  We should then
	 * do a SqlSelectByLowerId() on ourselves to select the server-generated
	 * UpperID to complete the record in our object.
	 *
	 * @return SUCCESS, or FAIL
	 */
	public TriResult InsertRecord(String aTableName,
		SqlConnection aConnection, SqlTransaction aTrans,
		String aDbName, String aUserID, String aPassword)
	{
		try {
			// INSERT INTO table (attr1, attr2,...) VALUES (val1, val2,...);
			String command1 = "INSERT INTO " + aTableName + " (";
			String command2 = "UpperID, LowerID, Manufacturer, SerialNumber";
			String command3 = ") Values (";
			String command4 = "'" + SqlQuote(mUpperID) + "', '" + SqlQuote(mLowerID) + "', " +
						"'" + SqlQuote(mManufacturer) + "', '" + SqlQuote(mSerialNumber) + "'";
			String command5 = ");";
			String command = command1 + command2 + command3 + command4 + command5;

			TriResult result = IdLibrary.RunSqlNonQuery(command,
						aConnection, aTrans,
						aDbName, aUserID, aPassword);

			logger.Info("InsertRecord:2: RunSqlNonQuery returned " + result);

			if (result == TriResult.FAIL)
			{
				logger.Error("InsertRecord: SQL INSERT command failed");
				return TriResult.FAIL;
			}

			return result;
		}
		catch(Exception e)
		{
			logger.Error("InsertRecord: Got ex: " + e);
			return TriResult.FAIL;
		}
	}

	/**
	 * Update a record in the database, based on the LowerID.
	 * For INTERNAL USE ONLY (perhaps).
     *
	 * This will return SUCCESS on a successful update.
	 *
	 * @return SUCCESS, or FAIL
	 */
	public TriResult UpdateRecordByLowerId(String aTableName)
	{

		return UpdateRecordByLowerId(aTableName, null, null,
			IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
	}

	/**
	 * Update a record in the database, based on the LowerID.
	 * For INTERNAL USE ONLY (perhaps).
     *
	 * This will return SUCCESS on a successful update.
	 *
	 * @return SUCCESS, or FAIL
	 */
	public TriResult UpdateRecordByLowerId(String aTableName,
		SqlConnection aConnection)
	{
		if (aConnection == null)
		{
			logger.Error("UpdateRecordByLowerId: Null connection not allowed");
			return TriResult.FAIL;
		}

		return UpdateRecordByLowerId(aTableName, aConnection, null,
			IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
	}

	/**
	 * Update a record in the database, based on the LowerID.
	 * For INTERNAL USE ONLY (perhaps).
     *
	 * This will return SUCCESS on a successful update.
	 *
	 * @return SUCCESS, or FAIL
	 */
	public TriResult UpdateRecordByLowerId(String aTableName,
		SqlConnection aConnection, SqlTransaction aTrans)
	{
		if (aConnection == null)
		{
			logger.Error("UpdateRecordByLowerId: Null connection not allowed");
			return TriResult.FAIL;
		}

		if (aTrans == null)
		{
			logger.Error("UpdateRecordByLowerId: Null transaction not allowed");
			return TriResult.FAIL;
		}

		return UpdateRecordByLowerId(aTableName, aConnection, aTrans,
			IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD);
	}

	/**
	 * Update a record in the database, based on the LowerID.
	 * For INTERNAL USE ONLY (perhaps).
     *
	 * This will return SUCCESS on a successful update.
	 *
	 * @return SUCCESS, or FAIL
	 */
	public TriResult UpdateRecordByLowerId(String aTableName,
		String aDbName, String aUserID, String aPassword)
	{

		// pass null so RunSqlNonQuery creates the connection
		return UpdateRecordByLowerId(aTableName, null, null,
			aDbName, aUserID, aPassword);
	}

	/**
	 * Update a record in the database, based on the LowerID.
	 * For INTERNAL USE ONLY (perhaps).
     *
	 * This will return SUCCESS on a successful update.
	 *
	 * @return SUCCESS, or FAIL
	 */
	public TriResult UpdateRecordByLowerId(String aTableName,
		SqlConnection aConnection, SqlTransaction aTrans,
		String aDbName, String aUserID, String aPassword)
	{
		try
		{
			// UPDATE table SET attr1=val1, attr2=val2,... WHERE condition;
			String command1 = "UPDATE " + aTableName + " SET ";
			String command2 = "UpperID = '" + SqlQuote(mUpperID) + "', " +
						   "LowerID = '" + SqlQuote(mLowerID) + "', " +
						   "Manufacturer = '" + SqlQuote(mManufacturer) + "', " +
						   "SerialNumber = '" + SqlQuote(mSerialNumber) + "'";
			String command3 = " WHERE LowerID =";
			String command4 = "'" + SqlQuote(mLowerID) + "'";
			String command5 = ";";
			String command  = command1 + command2 + command3 + command4 + command5;

			TriResult result = IdLibrary.RunSqlNonQuery(command,
						aConnection, aTrans, aDbName, aUserID, aPassword);

			logger.Trace("UpdateRecordByLowerId: RunSqlNonQuery returned " + result);

			if (result == TriResult.FAIL)
			{
				logger.Error("UpdateRecordByLowerId: SQL UPDATE command failed");
				return TriResult.FAIL;
			}
			return result;
		}
		catch(Exception e)
		{
			logger.Error("UpdateRecordByLowerId: Got ex: " + e);
			return TriResult.FAIL;
		}
	}

	/**
	 * Delete a record in the database, based on the passed where clause.
	 * For INTERNAL USE ONLY (perhaps).
     *
	 * This will return SUCCESS on a successful delette.
	 *
	 * @return SUCCESS, or FAIL
	 */
	public TriResult DeleteRecordByWhere(String aTableName, String aWhereClause)
	{

		return DeleteRecordByWhere(aTableName, null, null,
			IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD, aWhereClause);
	}

	/**
	 * Delete a record in the database, based on the passed where clause.
	 * For INTERNAL USE ONLY (perhaps).
     *
	 * This will return SUCCESS on a successful delette.
	 *
	 * @return SUCCESS, or FAIL
	 */
	public TriResult DeleteRecordByWhere(String aTableName,
		SqlConnection aConnection, String aWhereClause)
	{
		if (aConnection == null)
		{
			logger.Error("DeleteRecordByWhere: Null connection not allowed");
			return TriResult.FAIL;
		}

		return DeleteRecordByWhere(aTableName, aConnection, null,
			IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD, aWhereClause);
	}

	/**
	 * Delete a record in the database, based on the passed where clause.
	 * For INTERNAL USE ONLY (perhaps).
     *
	 * This will return SUCCESS on a successful delette.
	 *
	 * @return SUCCESS, or FAIL
	 */
	public TriResult DeleteRecordByWhere(String aTableName,
		SqlConnection aConnection, SqlTransaction aTrans, String aWhereClause)
	{
		if (aConnection == null)
		{
			logger.Error("DeleteRecordByWhere: Null connection not allowed");
			return TriResult.FAIL;
		}

		if (aTrans == null)
		{
			logger.Error("DeleteRecordByWhere: Null transaction not allowed");
			return TriResult.FAIL;
		}

		return DeleteRecordByWhere(aTableName, aConnection, aTrans,
			IdLibrary.DEFT_DBNAME, IdLibrary.DEFT_USERID, IdLibrary.DEFT_USERPASSWORD, aWhereClause);

	}

	/**
	 * Delete a record in the database, based on the passed where clause.
	 * For INTERNAL USE ONLY (perhaps).
     *
	 * This will return SUCCESS on a successful delette.
	 *
	 * @return SUCCESS, or FAIL
	 */
	public TriResult DeleteRecordByWhere(String aTableName,
		String aDbName, String aUserID, String aPassword, String aWhereClause)
	{

		// pass null so RunSqlNonQuery creates the connection
		return DeleteRecordByWhere(aTableName, null, null,
			aDbName, aUserID, aPassword, aWhereClause);
	}

	/**
	 * Delete a record in the database, based on the passed where clause.
	 * For INTERNAL USE ONLY (perhaps).
     *
	 * This will return SUCCESS on a successful delette.
	 *
	 * @return SUCCESS, or FAIL
	 */
	public TriResult DeleteRecordByWhere(String aTableName,
		SqlConnection aConnection, SqlTransaction aTrans,
		String aDbName, String aUserID, String aPassword, String aWhereClause)
	{
		try
		{
			// DELETE FROM table_name WHERE some_column=some_value;
			String command1 = "DELETE FROM " + aTableName + " WHERE ";
			String command2 = aWhereClause;

			String command3 = ";";
			String command  = command1 + command2 + command3;

			TriResult result = IdLibrary.RunSqlNonQuery(command,
						aConnection, aTrans,
						aDbName, aUserID, aPassword);

			// Delete should return SUCCESS
			if (result == TriResult.FAIL)
			{
				logger.Error("DeleteRecordByWhere: RunSqlNonQuery failed");
				return TriResult.FAIL;
			}

			logger.Trace("DeleteRecordByWhere: RunSql returned " + result);
			return result;
		}
		catch(Exception e)
		{
			logger.Error("DeleteRecordByWhere: Got ex: " + e);
			return TriResult.FAIL;
		}
	}

	/**
	 * Delete a record in the database, based on the LowerID.
	 * For INTERNAL USE ONLY (perhaps).
     *
	 * This will return SUCCESS on a successful delette.
	 *
	 * @return SUCCESS, or FAIL
	 */
	public TriResult DeleteRecordByLowerId(String aTableName)
	{
		return DeleteRecordByWhere(aTableName, "LowerID = '" + SqlQuote(mLowerID) + "'");
	}

	/**
	 * Delete a record in the database, based on the LowerID.
	 * For INTERNAL USE ONLY (perhaps).
     *
	 * This will return SUCCESS on a successful delette.
	 *
	 * @return SUCCESS, or FAIL
	 */
	public TriResult DeleteRecordByLowerId(String aTableName,
		SqlConnection aConnection)
	{
		return DeleteRecordByWhere(aTableName, aConnection, "LowerID = '" + SqlQuote(mLowerID) + "'");
	}

	/**
	 * Delete a record in the database, based on the LowerID.
	 * For INTERNAL USE ONLY (perhaps).
     *
	 * This will return SUCCESS on a successful delette.
	 *
	 * @return SUCCESS, or FAIL
	 */
	public TriResult DeleteRecordByLowerId(String aTableName,
		SqlConnection aConnection, SqlTransaction aTrans)
	{
		return DeleteRecordByWhere(aTableName, aConnection, aTrans, "LowerID = '" + SqlQuote(mLowerID) + "'");
	}

	/**
	 * Delete a record in the database, based on the LowerID.
	 * For INTERNAL USE ONLY (perhaps).
     *
	 * This will return SUCCESS on a successful delette.
	 *
	 * @return SUCCESS, or FAIL
	 */
	public TriResult DeleteRecordByLowerId(String aTableName,
		String aDbName, String aUserID, String aPassword)
	{
		return DeleteRecordByWhere(aTableName, aDbName, aUserID, aPassword,
				"LowerID = '" + SqlQuote(mLowerID) + "'");
	}

	/**
	 * Delete a record in the database, based on the LowerID.
	 * For INTERNAL USE ONLY (perhaps).
     *
	 * This will return SUCCESS on a successful delette.
	 *
	 * @return SUCCESS, or FAIL
	 */
	public TriResult DeleteRecordByLowerId(String aTableName,
		SqlConnection aConnection, SqlTransaction aTrans,
		String aDbName, String aUserID, String aPassword)
	{
		return DeleteRecordByWhere(aTableName, aConnection, aTrans,
			aDbName, aUserID, aPassword, "LowerID = '" + SqlQuote(mLowerID) + "'");
	}

	/**
	 * Do the first half of a SQL SELECT command.
     *
	 * Call SqlOpen() with a where clause, then pass the returned
	 * SqlDataReader to SqlRead() repeatedly (in a loop) to get the fields
	 * of this structure sent to you from the SQL Server.
	 *
	 * From code somewhere else:
	 *
	 * PhoneItem pi = new PhoneItem();
	 *
	 * myReader = pi.SqlOpen("PhoneItem", myConnection, whereClause);
	 * if (myReader == null)
	 * {
	 *     // handle query error here
	 * }
	 *
	 * // Do this in a loop
	 * if (pi.SqlRead(myReader) == TriResult.NOTFOUND)
	 * {
	 *     // handle EOF
	 * }
	 *
	 * // process fields after return from SqlRead() here
	 *
	 * @return the SqlDataReader for the query, or null on failure
	 */
	public SqlDataReader SqlOpen(String aTableName,
		SqlConnection aConnection, String aWhereClause)
	{
		SqlDataReader myReader = null;
		try
		{
			String command1 = "SELECT ";
			String command2 = "UpperID, LowerID, Manufacturer, SerialNumber";
			String command3 = " FROM " + aTableName + " WHERE " + aWhereClause + ";";
			String command = command1 + command2 + command3;

			logger.Trace("SqlOpen: command=[" + command + "]");

			SqlCommand myCommand = new SqlCommand(command, aConnection);

			myReader = myCommand.ExecuteReader();
			return myReader;
		}
		catch(Exception e)
		{
			logger.Error("SqlOpen: Got ex: " + e);

			if (myReader != null)
			{
				if (!myReader.IsClosed)
				{
					myReader.Close();
				}
			}
			return null;
		}
	}

	/**
	 * Do the second half of a SQL SELECT command.
     *
	 * After calling SqlOpen(), pass the returned SqlDataReader to SqlRead()
	 * repeatedly (in a loop) to get the fields of this structure sent to you
	 * from the SQL Server.
	 *
	 * @return TriResult SUCCESS, NOTFOUND (on EOF), or FAIL
	 */
	public TriResult SqlRead(SqlDataReader myReader)
	{
		TriResult result = TriResult.SUCCESS;

		try
		{
			bool found = myReader.Read();
			if (!found)
			{
				return TriResult.NOTFOUND;
			}

			// Now pull all the attributes of the PhoneItem from the returned
			// myReader and put them in this object
			mUpperID = myReader.GetGuid(0).ToString();
			mLowerID = myReader.GetGuid(1).ToString();
			mManufacturer = myReader.GetString(2);
			mSerialNumber = myReader.GetString(3);

			return result;
		}
		catch(Exception e)
		{
			logger.Error("SqlRead: Got ex: " + e);
			if (myReader != null)
			{
				if (!myReader.IsClosed)
				{
					myReader.Close();
				}
			}
			return TriResult.FAIL;
		}
	}

	/**
	 * Retrieve a record from the database, based on the LowerID.
     *
	 * Create a sub-object with mLowerID equal to the LowerID of the record
	 * you wish to get, then call this method with the connection and
	 * tableName.  After this method, the attributes of the sub-object will
	 * contain the information.
	 *
	 * @param aTableName the table name to use in the database command
	 * @param aConnection the connection to use for this command
	 * @return SUCCESS, NOTFOUND, or FAIL
	 */
	public TriResult SqlSelectByLowerId(String aTableName,
		SqlConnection aConnection)
	{
		return SqlSelectByWhere(aTableName, aConnection,
			"LowerID = '" + SqlQuote(mLowerID) + "'");
	}

	/**
	 * Retrieve a record from the database, based on the passed where clause.
     *
	 * After this method, the attributes of this object will contain the
	 * information of the first matching record.
	 *
	 * @param aTableName the table name to use in the database command
	 * @param aConnection the connection to use for this command
	 * @param aWhereClause the where clause to select the record
	 * @return SUCCESS, NOTFOUND, or FAIL
	 */
	public TriResult SqlSelectByWhere(String aTableName,
		SqlConnection aConnection, String aWhereClause)
	{
		SqlDataReader myReader = null;

		try
		{
			myReader = SqlOpen(aTableName, aConnection, aWhereClause);
			if (myReader == null)
			{
				return TriResult.FAIL;
			}

			TriResult result = SqlRead(myReader);

			if (myReader != null)
			{
				if (!myReader.IsClosed)
				{
					myReader.Close();
				}
			}

			if (result != TriResult.SUCCESS)
			{
				return result;
			}

			result = SqlSelectSubrecords(aConnection);
			return result;
		}
		catch(Exception e)
		{
			logger.Error("SqlSelectByWhere: Got ex: " + e);
			if (myReader != null)
			{
				if (!myReader.IsClosed)
				{
					myReader.Close();
				}
			}
			return TriResult.FAIL;
		}
	}

	/**
	 * Retrieve the subordinate records of this object from the database.
	 * This object has none, so this always returns SUCCESS.
	 *
	 * @param aConnection the connection to use for this activity
	 * @return SUCCESS, NOTFOUND, or FAIL
	 */
	public TriResult SqlSelectSubrecords(SqlConnection aConnection)
	{
		try
		{
			TriResult result = TriResult.SUCCESS;

			return result;
		}
		catch(Exception e)
		{
			logger.Error("SqlSelectSubrecords: Got ex: " + e);
			return TriResult.FAIL;
		}
	}

	/**
	 * A simple method to exercise the database methods of this class.
	 *
	 * @param aDeleteAtEnd flag on whether to delete the sample record and table
	 * @param aDbName the name of the database to test
	 * @param aUserID the SQL userid to use
	 * @param aPassword the SQL password to use
	 *
	 * @return true if success, else false
	 */
	public static bool TestDatabase(bool aDeleteAtEnd,
		String aDbName, String aUserID, String aPassword)
	{
		TriResult   tr;
		SqlConnection myConnection = null;
		SqlTransaction myTrans = null;
		PhoneItem   fi1;
		PhoneItem   fi2;
		String whereClause;

		String uid = System.Guid.NewGuid().ToString(); // use for keys

		logger.Info("");
		logger.Info("TestDatabase:1:");
		try
		{
			fi1 = BuildSample(uid, 1);
			fi1.Logit(LogLevel.Info, "", "TestDatabase: Sample record:");
		}
		catch (Exception e)
		{
			logger.Error("TestDatabase: Build sample record test got ex: " + e);
			return false;
		}

		logger.Info("TestDatabase:2: Testing OpenDb");	// all the rest require connection
		try
		{
			myConnection = IdLibrary.OpenDbConnection(null, aDbName, aUserID, aPassword);
			if (myConnection == null)
			{
				logger.Error("TestDatabase: Can't open connection to database '" +
					aDbName + "'");
				return false;
			}
		}
		catch (Exception e)
		{
			logger.Error("TestDatabase: Open test got ex: " + e);
			return false;
		}

		logger.Info("TestDatabase:3: Testing initial DropTable");
		try
		{
			myTrans = myConnection.BeginTransaction();
			tr = PhoneItem.DropTable("PhoneItem", myConnection, myTrans);

			// Ignore errors because any error implies PhoneItem doesn't exist
			// and that's what we want anyway.
			if (IdLibrary.AnyIdError(tr))
			{
				logger.Info("TestDatabase: Initial drop of 'PhoneItem' returned " +
					tr + ", ignore" );
			}
			else
			{
				logger.Info("TestDatabase: Initial drop of 'PhoneItem' returned " +
					tr );
			}
			myTrans.Commit(); myTrans = null;
		}
		catch (Exception e)
		{
			logger.Error("TestDatabase: DropTable test got ex: " + e);
			if (myTrans != null)
			{
				myTrans.Rollback(); myTrans = null;
			}
			myConnection.Close();

			return false;
		}

		logger.Info("TestDatabase:4: Testing CreateTable");
		try
		{
			myTrans = myConnection.BeginTransaction();
			tr = PhoneItem.CreateTable("PhoneItem", myConnection, myTrans);

			logger.Info("TestDatabase: CreateTable test returned " + tr);

			if (IdLibrary.AnyIdError(tr))
			{
				logger.Info("TestDatabase: Create of 'PhoneItem' failed (Cnt=" + tr + ")");
				myTrans.Rollback(); myTrans = null;
				myConnection.Close();
				return false;
			}
			logger.Info("TestDatabase: Create of 'PhoneItem' success");
			myTrans.Commit(); myTrans = null;
		}
		catch (Exception e)
		{
			logger.Error("TestDatabase: CreateTable test got ex: " + e);
			if (myTrans != null)
			{
				myTrans.Rollback(); myTrans = null;
			}
			myConnection.Close();

			return false;
		}

		logger.Info("TestDatabase:5: Testing InsertRecord");
		try {
			fi2 = new PhoneItem();
			fi2.mLowerID = fi1.mLowerID;
			tr = fi2.SqlSelectByLowerId("PhoneItem", myConnection);
			logger.Info("TestDatabase:5.1: SqlSelectByLowerId returned " + tr);
			if (tr != TriResult.NOTFOUND)
			{
				logger.Info("TestDatabase:5.2: Already a " + fi1.mLowerID +
					" record in db. Insert will fail");
				myConnection.Close();
				return false;
			}

			myTrans = myConnection.BeginTransaction();
			tr = fi1.InsertRecord("PhoneItem", myConnection, myTrans);
			if (IdLibrary.AnyIdError(tr))
			{
				logger.Info("TestDatabase: Insert record 1 for 'PhoneItem' failed (Cnt=" + tr + ")");
				myTrans.Rollback(); myTrans = null;
				myConnection.Close();
				return false;
			}
			myTrans.Commit(); myTrans = null;

			fi2 = new PhoneItem();
			fi2.mLowerID = fi1.mLowerID;
			tr = fi2.SqlSelectByLowerId("PhoneItem", myConnection);
			if (tr != TriResult.SUCCESS)
			{
				logger.Info("TestDatabase:5.4: Failed to get " + fi1.mLowerID +
					" record from db.");
				myConnection.Close();
				return false;
			}

			fi2.Logit(LogLevel.Info, "", "TestDatabase: After insert:");
		}
		catch (Exception e)
		{
			logger.Error("TestDatabase: InsertRecord test got ex: " + e);
			if (myTrans != null)
			{
				myTrans.Rollback(); myTrans = null;
			}
			myConnection.Close();

			return false;
		}

		logger.Info("TestDatabase:6: Testing UpdateRecordbyLowerId");
		try
		{
			whereClause = "LowerID = '" + fi1.mLowerID + "'";

			if (!fi1.UpdateSample()) // alter the object contents
			{
				logger.Info("TestDatabase: Update Sample for 'PhoneItem' failed ");
				myConnection.Close();
				return false;
			}
			fi1.Logit(LogLevel.Info, "", "TestDatabase: After update sample:");

			myTrans = myConnection.BeginTransaction();
			tr = fi1.UpdateRecordByLowerId("PhoneItem", myConnection, myTrans);
			if (tr != TriResult.SUCCESS)
			{
				logger.Info("TestDatabase: Update record 1 for 'PhoneItem' failed (Cnt=" + tr + ")");
				myTrans.Rollback();
				myConnection.Close();
				return false;
			}
			myTrans.Commit(); myTrans = null;

			fi2 = new PhoneItem();
			fi2.mLowerID = fi1.mLowerID;
			tr = fi2.SqlSelectByWhere("PhoneItem", myConnection, whereClause);
			if (tr != TriResult.SUCCESS)
			{
				logger.Info("TestDatabase:6.4: Failed to get " + fi1.mLowerID +
					" record from db.");
				myConnection.Close();
				return false;
			}

			fi2.Logit(LogLevel.Info, "", "TestDatabase: After update:");
		}
		catch (Exception e)
		{
			logger.Error("TestDatabase: UpdateRecord test got ex: " + e);
			if (myTrans != null)
			{
				myTrans.Rollback(); myTrans = null;
			}
			myConnection.Close();
			return false;
		}

		///////////////////////////////////////
		// Cleanup

		if (aDeleteAtEnd)
		{
			if (!TestDatabaseFinalRecordDelete(myConnection, fi1, whereClause))
			{
				logger.Info("TestDatabase: TestDatabaseFinalRecordDelete() failed");
				myConnection.Close();
				return false;
			}

			if (!TestDatabaseDropTable(myConnection))
			{
				logger.Info("TestDatabase: TestDatabaseDropTable() failed");
				myConnection.Close();
				return false;
			}
		}

		logger.Info("TestDatabase: tests completed successfully");
		myConnection.Close();
		return true;
	}

    /**
	 * A simple test for item.deleteRecord.
	 *
	 * @return true if success, else false
	 */
	public static bool TestDatabaseFinalRecordDelete(SqlConnection myConnection,
		PhoneItem fi1, String whereClause )
	{
		TriResult tr;
		PhoneItem fi2;
		SqlTransaction myTrans = null;

		logger.Info("TestDatabaseFinalRecordDelete:1: Testing DeleteRecordByWhere");
		try
		{
			myTrans = myConnection.BeginTransaction();
			tr = fi1.DeleteRecordByWhere("PhoneItem", myConnection, myTrans,
							whereClause);
			if (tr != TriResult.SUCCESS)
			{
				logger.Info("TestDatabaseFinalTableDelete: Delete record for 'PhoneItem' failed (Cnt=" + tr + ")");
				if (myTrans != null)
				{
					myTrans.Rollback(); myTrans = null;
				}
				return false;
			}
			myTrans.Commit(); myTrans = null;

			fi2 = new PhoneItem();
			fi2.mLowerID = fi1.mLowerID;
			tr = fi2.SqlSelectByWhere("PhoneItem", myConnection, whereClause);
			if (tr != TriResult.NOTFOUND)
			{
				fi2.Logit(LogLevel.Error, "",
					"TestDatabaseFinalRecordDelete: Record was supposed to be deleted:");
				return false;
			}
			return true;
		}
		catch (Exception e)
		{
			logger.Error("TestDatabaseFinalRecordDelete: DeleteRecordByWhere test got ex: " + e);
			if (myTrans != null)
			{
				myTrans.Rollback(); myTrans = null;
			}
			return false;
		}
	}


    /**
	 * A simple test to drop the table after the main test is completed.
	 *
	 * @return true if success, else false
	 */
	public static bool TestDatabaseDropTable(SqlConnection myConnection)
	{
		TriResult tr;
		SqlTransaction myTrans = null;

		logger.Info("TestDatabaseDropTable:1: Testing final DropTable");
		try
		{
			myTrans = myConnection.BeginTransaction();
			tr = PhoneItem.DropTable("PhoneItem", myConnection, myTrans);

			if (tr != TriResult.SUCCESS)
			{
				logger.Info("TestDatabaseDropTable: Final drop of 'PhoneItem' returned " +
					tr + ", returning false");
				if (myTrans != null)
				{
					myTrans.Rollback(); myTrans = null;
				}
				return false;
			}

			logger.Info("TestDatabaseDropTable: test completed successfully");
			myTrans.Commit(); myTrans = null;
			return true;
		}
		catch (Exception e)
		{
			logger.Error("TestDatabaseDropTable: got ex: " + e);
			if (myTrans != null)
			{
				myTrans.Rollback(); myTrans = null;
			}
			return false;
		}
	}
}
}

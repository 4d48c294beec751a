/*
 * Holds one office row (parent ID UpperID, own ID LowerID, a name) and moves it to and from a SQL
 * Server table named by each call's argument. Each write method builds one statement and hands it
 * to IdLibrary.RunSqlNonQuery with the fields as @parameters, then returns that call's TriResult;
 * update and delete find the row by LowerID. Reads take two steps: SqlOpen returns an open reader,
 * then each SqlRead copies the next row into this object until it gives NOTFOUND.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using NLog;

namespace LantaRex
{
	using TriResult = IdLibrary.TriResult;

	// One office of a floor: a child of OfficeList (UpperID = the list's LowerID), kept in
	// table OfficeItem. Values go to SQL Server as parameters.
	[Serializable()]
	public class OfficeItem
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Both IDs are GUID text. SqlRead stores GetGuid(...).ToString(), and the writes send them
		/// as strings that SQL Server converts to UNIQUEIDENTIFIER, so text not in GUID form makes
		/// the statement fail.
		/// </summary>
		private string mUpperID;
		private string mLowerID;
		private string mName;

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

		public OfficeItem()
		{
			mUpperID = "00000000-0000-0000-0000-000000000000";
			mLowerID = "00000000-0000-0000-0000-000000000000";
			mName = "unused";
		}

		/// <summary>
		/// OfficeList.AddItem and SqlSelectSubrecords keep copies made here, so later changes to
		/// the passed item, or the next row read into a reused item, don't reach the list.
		/// </summary>
		public OfficeItem(OfficeItem aItem)
		{
			mUpperID = aItem.mUpperID;
			mLowerID = aItem.mLowerID;
			mName = aItem.mName;
		}

		public string LogitToString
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
			sb.AppendLine(aIndent + "    OfficeItem:");
			sb.AppendLine(aIndent + "        mUpperID=" + mUpperID +
				", mLowerID=" + mLowerID + ", mName='" + mName + "'");
			sb.Append(aIndent + "    End of OfficeItem");
			return sb.ToString();
		}

		public static OfficeItem BuildSample(string aUpperValue, int aValue)
		{
			logger.Info("BuildSample: aUpperValue='"+aUpperValue+"'");
			OfficeItem fi = new OfficeItem();

			// Values 1, 2 and 3 give the names aaa, bbb and ccc. For example, BuildSample(p, 2)
			// gives UpperID p, Name bbb and a fresh random LowerID, so repeated calls make
			// distinct rows.
			if (aValue == 1) {
				fi.mName = "aaa";
			}
			else if (aValue == 2) {
				fi.mName = "bbb";
			}
			else if (aValue == 3) {
				fi.mName = "ccc";
			}
			else {
				return fi;
			}
			fi.mUpperID = aUpperValue;
			fi.mLowerID = Guid.NewGuid().ToString();
			return fi;
		}

		public bool UpdateSample()
		{
			logger.Info("UpdateSample:1: mName = bbb");
			// The IDs are untouched, so a later UpdateRecordByLowerId rewrites the same row; for a
			// sample built with aValue 2 the name stays the same.
			mName = "bbb";
			return true;
		}

		/// <summary>
		/// The names must match the placeholders in InsertRecord and UpdateRecordByLowerId. A new
		/// set is built on each call because a SqlParameter can belong to only one command at a
		/// time.
		/// </summary>
		private SqlParameter[] Parameters()
		{
			return new SqlParameter[] {
				new SqlParameter("@UpperID", mUpperID),
				new SqlParameter("@LowerID", mLowerID),
				new SqlParameter("@Name", mName) };
		}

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
			// The table name goes into the text because SQL cannot take it as a parameter. Nothing
			// makes LowerID unique, so an update or delete by LowerID acts on every row that
			// shares it.
			string sqlCommand = "CREATE TABLE " + aTableName + "(" +
				"UpperID UNIQUEIDENTIFIER DEFAULT NEWID(), " +
				"LowerID UNIQUEIDENTIFIER DEFAULT NEWID(), " +
				"Name varchar(255))";
			TriResult status = IdLibrary.RunSqlNonQuery(sqlCommand,
				aConnection, aTrans, aDbName, aUserID, aPassword);
			logger.Trace("CreateTable: RunSql returned " + status.ToString());
			return status;
		}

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
			TriResult status = IdLibrary.RunSqlNonQuery("DROP TABLE dbo." + aTableName,
				aConnection, aTrans, aDbName, aUserID, aPassword);
			logger.Trace("DropTable: RunSql returned " + status.ToString());
			return status;
		}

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
			string sqlCommand = "INSERT INTO " + aTableName + " (UpperID, LowerID, Name)" +
				" Values (@UpperID, @LowerID, @Name);";
			TriResult status = IdLibrary.RunSqlNonQuery(sqlCommand,
				aConnection, aTrans, aDbName, aUserID, aPassword, Parameters());
			logger.Info("InsertRecord:2: RunSqlNonQuery returned " + status.ToString());
			return status;
		}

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
			// LowerID is set and matched from the same parameter, so it never changes here;
			// changing mLowerID first makes the statement hit another row or none.
			string sqlCommand = "UPDATE " + aTableName +
				" SET UpperID = @UpperID, LowerID = @LowerID, Name = @Name" +
				" WHERE LowerID = @LowerID;";
			TriResult status = IdLibrary.RunSqlNonQuery(sqlCommand,
				aConnection, aTrans, aDbName, aUserID, aPassword, Parameters());
			logger.Trace("UpdateRecordByLowerId: RunSqlNonQuery returned " + status.ToString());
			return status;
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
			TriResult status = IdLibrary.RunSqlNonQuery(
				"DELETE FROM " + aTableName + " WHERE LowerID = @LowerID;",
				aConnection, aTrans, aDbName, aUserID, aPassword,
				new SqlParameter[] { new SqlParameter("@LowerID", mLowerID) });
			logger.Trace("DeleteRecordByLowerId: RunSql returned " + status.ToString());
			return status;
		}

		// The WHERE clause names its values as @parameters, given in aParameters.
		public
		SqlDataReader SqlOpen
		(
			string aTableName,
			SqlConnection aConnection,
			string aWhereClause,
			SqlParameter[] aParameters
		)
		{
			try {
				// This column order fixes the ordinals that SqlRead uses (0 UpperID, 1 LowerID, 2
				// Name). OfficeList passes "UpperID = @UpperID" with its own LowerID as the value.
				string sqlCommand = "SELECT UpperID, LowerID, Name FROM " + aTableName +
					" WHERE " + aWhereClause + ";";
				logger.Trace("SqlOpen: command=["+sqlCommand+"]");

				var selectCommand = new SqlCommand(sqlCommand, aConnection);
				selectCommand.Parameters.AddRange(aParameters);
				// The command carries no transaction, so ADO.NET throws here if the connection has
				// a pending local transaction, and that ends in null. Unless the connection allows
				// multiple active result sets, the caller must close the reader before its next
				// command.
				return selectCommand.ExecuteReader();
			}
			catch (Exception ex) {
				logger.Error("SqlOpen: Got ex: " + ex.ToString());
				return null;
			}
		}

		public TriResult SqlRead(SqlDataReader myReader)
		{
			try {
				if (!myReader.Read()) {
					return TriResult.NOTFOUND;
				}

				// A NULL in any column throws and gives FAIL. If Name is the NULL one, both IDs
				// have already been overwritten.
				mUpperID = myReader.GetGuid(0).ToString();
				mLowerID = myReader.GetGuid(1).ToString();
				mName = myReader.GetString(2);

				return TriResult.SUCCESS;
			}
			catch (Exception ex) {
				logger.Error("SqlRead: Got ex: " + ex.ToString());
				if (! myReader.IsClosed) {
					myReader.Close();
				}
				return TriResult.FAIL;
			}
		}
	}
}

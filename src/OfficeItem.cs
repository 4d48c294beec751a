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
			mName = "bbb";
			return true;
		}

		private SqlParameter[] IdParameters(bool aWithValues)
		{
			if (!aWithValues) {
				return new SqlParameter[] { new SqlParameter("@LowerID", mLowerID) };
			}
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
			string SqlCommand = "CREATE TABLE " + aTableName + "(" +
				"UpperID UNIQUEIDENTIFIER DEFAULT NEWID(), " +
				"LowerID UNIQUEIDENTIFIER DEFAULT NEWID(), " +
				"Name varchar(255))";
			TriResult cnt = IdLibrary.RunSqlNonQuery(SqlCommand,
				aConnection, aTrans, aDbName, aUserID, aPassword);
			logger.Trace("CreateTable: RunSql returned " + cnt.ToString());
			return cnt;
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
			TriResult cnt = IdLibrary.RunSqlNonQuery("DROP TABLE dbo." + aTableName,
				aConnection, aTrans, aDbName, aUserID, aPassword);
			logger.Trace("DropTable: RunSql returned " + cnt.ToString());
			return cnt;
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
			string SqlCommand = "INSERT INTO " + aTableName + " (UpperID, LowerID, Name)" +
				" Values (@UpperID, @LowerID, @Name);";
			TriResult cnt = IdLibrary.RunSqlNonQuery(SqlCommand,
				aConnection, aTrans, aDbName, aUserID, aPassword, IdParameters(true));
			logger.Info("InsertRecord:2: RunSqlNonQuery returned " + cnt.ToString());
			return cnt;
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
			string SqlCommand = "UPDATE " + aTableName +
				" SET UpperID = @UpperID, LowerID = @LowerID, Name = @Name" +
				" WHERE LowerID = @LowerID;";
			TriResult cnt = IdLibrary.RunSqlNonQuery(SqlCommand,
				aConnection, aTrans, aDbName, aUserID, aPassword, IdParameters(true));
			logger.Trace("UpdateRecordByLowerId: RunSqlNonQuery returned " + cnt.ToString());
			return cnt;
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
				aConnection, aTrans, aDbName, aUserID, aPassword, IdParameters(false));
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
				string SqlCommand = "SELECT UpperID, LowerID, Name FROM " + aTableName +
					" WHERE " + aWhereClause + ";";
				logger.Trace("SqlOpen: command=["+SqlCommand+"]");

				var cnt = new SqlCommand(SqlCommand, aConnection);
				cnt.Parameters.AddRange(aParameters);
				return cnt.ExecuteReader();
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

/*
 * The offices of a FloorItem: a parent record (two ID strings, a current index and a header)
 * with a list of OfficeItem children, following the pattern of ComputerList. Children carry the
 * list's LowerID as their UpperID (AddItem sets it). The list row goes to table OfficeList and the
 * children to table OfficeItem; create and insert handle the parent first, delete the children
 * first, and reads load the parent row, then its children. Values go to SQL Server as parameters.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using NLog;

namespace LantaRex
{
	[Serializable]
	public class OfficeList
	{
		// data values
		private string mUpperID;
		private string mLowerID;
		private List<OfficeItem> mTheList;
		private int mCurIdx;
		private string mHeader;

		// NLog logging
		private static Logger logger = LogManager.GetCurrentClassLogger();

		// Get and set the data items (XmlSerializer writes and rebuilds the list through these)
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
		public List<OfficeItem> TheListValue
		{
			get { return mTheList; }
			set { mTheList = value; }
		}
		public int CurIdxValue
		{
			get { return mCurIdx; }
			set { mCurIdx = value; }
		}
		public string HeaderValue
		{
			get { return mHeader; }
			set { mHeader = value; }
		}

		// No args constructor
		public OfficeList()
		{
			mUpperID = "00000000-0000-0000-0000-000000000000";
			mLowerID = "00000000-0000-0000-0000-000000000000";
			mTheList = new List<OfficeItem>();
			mCurIdx = -1;
			mHeader = "unused";
		}

		// Copy constructor: its own List, holding its own copies of the items
		public OfficeList(OfficeList aFrom)
		{
			mUpperID = aFrom.mUpperID;
			mLowerID = aFrom.mLowerID;
			mTheList = aFrom.mTheList.ConvertAll(item => new OfficeItem(item));
			mCurIdx = aFrom.mCurIdx;
			mHeader = aFrom.mHeader;
		}

		// Add a copy of the item, with UpperID = our LowerID
		public void AddItem(OfficeItem item)
		{
			OfficeItem itemTmp = new OfficeItem(item);
			itemTmp.UpperIDValue = mLowerID;
			mTheList.Add(itemTmp);
		}

		// convert this to a string summary for debug logs
		public override string ToString()
		{
			return "mUpperID=" + mUpperID + ", mLowerID=" + mLowerID +
				", mTheList='" + mTheList.ToString() + "', mCurIdx=" + mCurIdx + ", mHeader='" + mHeader + "'";
		} // end ToString()

		public string LogitToString(NLog.LogLevel aLevel, string aIndent, string aHeader)
		{
			// quit if they don't want a trace
			if (!IdLibrary.WithinLoggerLevel(aLevel))
			{
				return "";
			}

			StringBuilder sb = new StringBuilder();
			sb.AppendLine();
			sb.AppendLine(aIndent + aHeader + " OfficeList. CurIdx=" + mCurIdx + ", item count=" + mTheList.Count + ":");
			for (int i = 0; i < mTheList.Count; ++i)
			{
				sb.AppendLine(mTheList[i].LogitToString(aLevel, aIndent + "    ", "[" + i + "]:"));
			}
			sb.AppendLine(aIndent + "    mUpperID=" + mUpperID + ", mLowerID=" + mLowerID + ", mHeader='" + mHeader + "'");
			sb.Append(aIndent + "End of OfficeList");
			return sb.ToString();
		} // end LogitToString()

		// Build a sample list of three offices we can use for tests
		public static OfficeList BuildSample(string aUpperID, int aValue)
		{
			OfficeList list = new OfficeList();
			list.mUpperID = aUpperID;
			list.mLowerID = Guid.NewGuid().ToString();
			list.mCurIdx = 1;
			list.mHeader = "aaa";

			for (int i = 1; i <= 3; ++i)
			{
				list.AddItem(OfficeItem.BuildSample(list.mLowerID, aValue));
			}
			return list;
		} // end BuildSample()

		// Update the data in a sample list (used for database overwrite test)
		public bool UpdateSample()
		{
			foreach (OfficeItem item in mTheList)
			{
				if (!item.UpdateSample())
				{
					return false;
				}
			}
			return true;
		} // end UpdateSample()

		private SqlParameter[] Parameters()
		{
			return new SqlParameter[] {
				new SqlParameter("@UpperID", mUpperID),
				new SqlParameter("@LowerID", mLowerID),
				new SqlParameter("@CurIdx", mCurIdx),
				new SqlParameter("@Header", mHeader) };
		}

		// Create this table and the OfficeItem table
		public static IdLibrary.TriResult CreateTable(string aTableName, SqlConnection aConnection, SqlTransaction aTrans,
			string aDbName, string aUserID, string aPassword)
		{
			string tmpQuery = "CREATE TABLE " + aTableName + "(UpperID UNIQUEIDENTIFIER DEFAULT NEWID(), " +
				"LowerID UNIQUEIDENTIFIER DEFAULT NEWID(), CurIdx int, Header varchar(255))";
			IdLibrary.TriResult tmpRslt = IdLibrary.RunSqlNonQuery(tmpQuery, aConnection, aTrans, aDbName, aUserID, aPassword);
			logger.Trace("CreateTable: RunSql returned " + tmpRslt.ToString());
			if (tmpRslt == IdLibrary.TriResult.FAIL)
			{
				return tmpRslt;
			}
			return OfficeItem.CreateTable("OfficeItem", aConnection, aTrans, aDbName, aUserID, aPassword);
		} // end CreateTable()

		// Drop this table, then the OfficeItem table
		public static IdLibrary.TriResult DropTable(string aTableName, SqlConnection aConnection, SqlTransaction aTrans,
			string aDbName, string aUserID, string aPassword)
		{
			IdLibrary.TriResult tmpRslt = IdLibrary.RunSqlNonQuery("DROP TABLE dbo." + aTableName,
				aConnection, aTrans, aDbName, aUserID, aPassword);
			logger.Trace("DropTable: RunSql returned " + tmpRslt.ToString());
			if (tmpRslt == IdLibrary.TriResult.FAIL)
			{
				return tmpRslt;
			}
			return OfficeItem.DropTable("OfficeItem", aConnection, aTrans, aDbName, aUserID, aPassword);
		} // end DropTable()

		// Insert our row, then our children
		public IdLibrary.TriResult InsertRecord(string aTableName, SqlConnection aConnection, SqlTransaction aTrans,
			string aDbName, string aUserID, string aPassword)
		{
			string tmpQuery = "INSERT INTO " + aTableName + " (UpperID, LowerID, CurIdx, Header)" +
				" Values (@UpperID, @LowerID, @CurIdx, @Header);";
			IdLibrary.TriResult tmpRslt = IdLibrary.RunSqlNonQuery(tmpQuery, aConnection, aTrans, aDbName, aUserID, aPassword,
				Parameters());
			logger.Info("InsertRecord:2: RunSqlNonQuery returned " + tmpRslt.ToString());
			if (tmpRslt == IdLibrary.TriResult.FAIL)
			{
				logger.Error("InsertRecord: SQL INSERT command failed");
				return IdLibrary.TriResult.FAIL;
			}

			foreach (OfficeItem item in mTheList)
			{
				tmpRslt = item.InsertRecord("OfficeItem", aConnection, aTrans, aDbName, aUserID, aPassword);
				if (tmpRslt == IdLibrary.TriResult.FAIL)
				{
					logger.Error(item.LogitToString(NLog.LogLevel.Error, "", "item.InsertRecord: Failed to insert:"));
					return IdLibrary.TriResult.FAIL;
				}
			}
			return tmpRslt;
		} // end InsertRecord()

		// Update our row by its LowerID, then each child by its own
		public IdLibrary.TriResult UpdateRecordByLowerId(string aTableName, SqlConnection aConnection, SqlTransaction aTrans,
			string aDbName, string aUserID, string aPassword)
		{
			string tmpQuery = "UPDATE " + aTableName + " SET UpperID = @UpperID, LowerID = @LowerID, CurIdx = @CurIdx," +
				" Header = @Header WHERE LowerID = @LowerID;";
			IdLibrary.TriResult tmpRslt = IdLibrary.RunSqlNonQuery(tmpQuery, aConnection, aTrans, aDbName, aUserID, aPassword,
				Parameters());
			logger.Info("UpdateRecordByLowerId:2: RunSqlNonQuery returned " + tmpRslt.ToString());
			if (tmpRslt == IdLibrary.TriResult.FAIL)
			{
				logger.Error("UpdateRecordByLowerId: SQL UPDATE command failed");
				return IdLibrary.TriResult.FAIL;
			}

			foreach (OfficeItem item in mTheList)
			{
				tmpRslt = item.UpdateRecordByLowerId("OfficeItem", aConnection, aTrans, aDbName, aUserID, aPassword);
				if (tmpRslt == IdLibrary.TriResult.FAIL)
				{
					logger.Error(item.LogitToString(NLog.LogLevel.Error, "", "item.UpdateRecordByLowerId: Failed to update:"));
					return IdLibrary.TriResult.FAIL;
				}
			}
			return tmpRslt;
		} // end UpdateRecordByLowerId()

		// Delete our children, then our row, by LowerID
		public IdLibrary.TriResult DeleteRecordByLowerId(string aTableName, SqlConnection aConnection, SqlTransaction aTrans,
			string aDbName, string aUserID, string aPassword)
		{
			IdLibrary.TriResult tmpRslt;

			foreach (OfficeItem item in mTheList)
			{
				tmpRslt = item.DeleteRecordByLowerId("OfficeItem", aConnection, aTrans, aDbName, aUserID, aPassword);
				if (tmpRslt == IdLibrary.TriResult.FAIL)
				{
					logger.Error(item.LogitToString(NLog.LogLevel.Error, "", "item.DeleteRecordByLowerId: Failed to delete:"));
					return IdLibrary.TriResult.FAIL;
				}
			}

			tmpRslt = IdLibrary.RunSqlNonQuery("DELETE FROM " + aTableName + " WHERE LowerID = @LowerID;",
				aConnection, aTrans, aDbName, aUserID, aPassword,
				new SqlParameter[] { new SqlParameter("@LowerID", mLowerID) });
			logger.Trace("DeleteRecordByLowerId: RunSql returned " + tmpRslt.ToString());
			return tmpRslt;
		} // end DeleteRecordByLowerId()

		// Open a database read for a table
		public SqlDataReader SqlOpen(string aTableName, SqlConnection aConnection, string aWhereClause)
		{
			try
			{
				string tmpCommand = "SELECT UpperID, LowerID, CurIdx, Header FROM " + aTableName + " WHERE "
					+ aWhereClause + ";";
				logger.Trace("SqlOpen: command=[" + tmpCommand + "]");
				return new SqlCommand(tmpCommand, aConnection).ExecuteReader();
			}
			catch (Exception ex)
			{
				logger.Error("SqlOpen: Got ex: " + ex);
				return null;
			}
		} // end SqlOpen()

		// Fetch one row into this object, with an empty list for the children
		public IdLibrary.TriResult SqlRead(SqlDataReader myReader)
		{
			try
			{
				if (!myReader.Read())
				{
					return IdLibrary.TriResult.NOTFOUND;
				}

				mUpperID = myReader.GetGuid(0).ToString();
				mLowerID = myReader.GetGuid(1).ToString();
				mTheList = new List<OfficeItem>();
				mCurIdx = myReader.GetInt32(2);
				mHeader = myReader.GetString(3);
				return IdLibrary.TriResult.SUCCESS;
			}
			catch (Exception ex)
			{
				logger.Error("SqlRead: Got ex: " + ex);
				if (!myReader.IsClosed)
				{
					myReader.Close();
				}
				return IdLibrary.TriResult.FAIL;
			}
		} // end SqlRead()

		// Read the first row that aWhereClause finds, then its children
		public IdLibrary.TriResult SqlSelectByWhere(string aTableName, SqlConnection aConnection, string aWhereClause)
		{
			SqlDataReader myReader = this.SqlOpen(aTableName, aConnection, aWhereClause);
			if (myReader == null)
			{
				return IdLibrary.TriResult.FAIL;
			}

			IdLibrary.TriResult readResult = this.SqlRead(myReader);
			if (!myReader.IsClosed)
			{
				myReader.Close();
			}
			if (readResult != IdLibrary.TriResult.SUCCESS)
			{
				return readResult;
			}
			return this.SqlSelectSubrecords(aConnection);
		} // end SqlSelectByWhere()

		// Read the OfficeItem rows whose UpperID is our LowerID; NOTFOUND when there are none
		public IdLibrary.TriResult SqlSelectSubrecords(SqlConnection aConnection)
		{
			OfficeItem tmpItem = new OfficeItem();
			SqlDataReader myReader = tmpItem.SqlOpen("OfficeItem", aConnection, "UpperID = @UpperID",
				new SqlParameter[] { new SqlParameter("@UpperID", mLowerID) });
			if (myReader == null)
			{
				logger.Info("SqlSelectSubrecords: SqlOpen(OfficeItem) failed");
				return IdLibrary.TriResult.FAIL;
			}

			IdLibrary.TriResult rslt;
			while ((rslt = tmpItem.SqlRead(myReader)) == IdLibrary.TriResult.SUCCESS)
			{
				mTheList.Add(new OfficeItem(tmpItem));
			}
			if (!myReader.IsClosed)
			{
				myReader.Close();
			}

			if (rslt == IdLibrary.TriResult.FAIL)
			{
				logger.Info("SqlSelectSubrecords: SqlRead() failed");
				return IdLibrary.TriResult.FAIL;
			}
			return mTheList.Count > 0 ? IdLibrary.TriResult.SUCCESS : IdLibrary.TriResult.NOTFOUND;
		} // end SqlSelectSubrecords()
	}
}

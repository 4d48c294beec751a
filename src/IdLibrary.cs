/*
 * Wraps SQL Server access: OpenDbConnection builds a connection string from a server, database and
 * login, falls back to a local SQLExpress instance and the built-in login, and opens the
 * connection. Every RunSqlNonQuery overload ends in the seven-argument version. That version
 * either uses the caller's connection (and optional transaction) or opens and later closes its
 * own, runs one command, and maps the outcome to a TriResult. Failures inside are logged through
 * one shared NLog logger and returned as null, FAIL or NOTFOUND rather than thrown.
 * WithinLoggerLevel lets callers ask whether that logger would emit a given level.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using NLog;

namespace LantaRex
{
  [Serializable()]
  public class IdLibrary
  {
    /// <summary>
    /// Database the short RunSqlNonQuery overloads pass on; it only takes effect when those
    /// overloads have to open their own connection.
    /// </summary>
    public const string DEFT_DBNAME = "OfficeDemo";
    // The built-in login, which the short overloads of each class use: the settings
    // LANTAREX_DB_USER and LANTAREX_DB_PASSWORD (environment variables) give it.
    public static readonly string DEFT_USERID = Environment.GetEnvironmentVariable("LANTAREX_DB_USER") ?? "OfficeDemoUser";
    public static readonly string DEFT_USERPASSWORD = Environment.GetEnvironmentVariable("LANTAREX_DB_PASSWORD") ?? "<DB_PASSWORD>";

    public static string CLASS_NAME = typeof(IdLibrary).ToString();

    /// <summary>
    /// SUCCESS is 0. NOTFOUND comes only from RunSqlNonQuery, when the error text says an object
    /// does not exist.
    /// </summary>
    public enum TriResult { SUCCESS = 0, NOTFOUND, FAIL };

    // I have to override this just to get UTF8 output!
    public class Utf8StringWriter :System.IO.StringWriter
    {
        /// <summary>
        /// StringWriter reports UTF-16 by default, so a writer that reads this property, such as
        /// XmlWriter, would declare utf-16 in its output; reporting UTF8 makes it declare utf-8
        /// instead.
        /// </summary>
        public override Encoding Encoding
        {
            get{ return Encoding.UTF8; }
        }
    }

    // --------------------------------------------------------------------------------
    public static bool AnyIdError(TriResult aResult)
    {
        // NOTFOUND counts as an error here just like FAIL.
        if (aResult != TriResult.SUCCESS)
            return(true);

        return(false);
    } // AnyIdError

    // --------------------------------------------------------------------------------
    // Open one of our custom databases.
    public static SqlConnection OpenDbConnection(string aSourceName, string aDbName, string aUserID, string aPassword)
    {
        // Any exception from building or opening the connection is logged and turned into null, so
        // callers test for null instead of catching.
        try
        {
            logger.Info("OpenDbConnection:1: aSourceName='"+aSourceName+"', aDbName='"+aDbName+"'");

            SqlConnectionStringBuilder conn_str = new SqlConnectionStringBuilder();

            // A null server name means the SQLExpress named instance on the local machine.
            if (aSourceName == null)  
                conn_str.DataSource = @"localhost\SQLExpress";  
            else 
                conn_str.DataSource = aSourceName;

            conn_str.InitialCatalog = aDbName;

            // Both user and password fall back together based on aUserID alone: with a null
            // aUserID the built-in login is used and aPassword is ignored; with a given aUserID,
            // aPassword is used as passed.
            if (aUserID == null)  
                conn_str.UserID = DEFT_USERID; 
            else 
                conn_str.UserID = aUserID;

            if (aUserID == null) 
                conn_str.Password = DEFT_USERPASSWORD;  
            else 
                conn_str.Password = aPassword;

            SqlConnection rc_conn = new SqlConnection(conn_str.ConnectionString);
            // The opened connection belongs to the caller, who must close it.
            rc_conn.Open();

            return(rc_conn);
        }
        catch (Exception ex)
        {
            logger.Error("OpenDbConnection: Got ex: " + ex);
            return(null);
        }
    } // OpenDbConnection

    // --------------------------------------------------------------------------------
    // Execute standard sql non-query command.
    public static TriResult RunSqlNonQuery(string aCommand, 
                                         string aDbName, string aUserID, string aPassword)
    {
        // Null connection and transaction make the final overload open its own connection on the
        // local default server and close it afterwards.
        return(RunSqlNonQuery(aCommand, null, null, aDbName, aUserID, aPassword));
    } // RunSqlNonQuery

    // --------------------------------------------------------------------------------
    public static TriResult RunSqlNonQuery(string aCommand) 
    {
        return(RunSqlNonQuery(aCommand, null, null, DEFT_DBNAME, DEFT_USERID, DEFT_USERPASSWORD));
    } // RunSqlNonQuery

    // --------------------------------------------------------------------------------
    // Execute standard sql non-query command.
    public static TriResult RunSqlNonQuery(string aCommand, SqlConnection aConnection) 
    {
        if (aConnection == null) 
        {
            logger.Error("RunSqlNonQuery: Null connection not allowed");
            return(TriResult.FAIL);
        }

        // The default database and login passed here go unused, because the final overload only
        // needs them when it opens a connection itself.
        return(RunSqlNonQuery(aCommand, aConnection, null, DEFT_DBNAME, DEFT_USERID, DEFT_USERPASSWORD));
    } // RunSqlNonQuery

    // --------------------------------------------------------------------------------
    // Execute standard sql non-query command.
    public static TriResult RunSqlNonQuery(string aCommand, SqlConnection aConnection, SqlTransaction aTrans) 
    {
        if (aConnection == null) 
        {
            logger.Error("RunSqlNonQuery: Null connection not allowed");
            return(TriResult.FAIL);
        }

        if (aTrans == null) 
        {
            logger.Error("RunSqlNonQuery: Null transaction not allowed");
            return(TriResult.FAIL);
        }

        // SqlCommand requires the transaction to belong to aConnection; a mismatch throws on
        // execution, and that exception is caught and reported as FAIL.
        return(RunSqlNonQuery(aCommand, aConnection, aTrans, DEFT_DBNAME, DEFT_USERID, DEFT_USERPASSWORD));
    } // RunSqlNonQuery

    // --------------------------------------------------------------------------------
    // Execute standard sql non-query command.
    public static TriResult RunSqlNonQuery(string aCommand, SqlConnection aConnection, 
                                         SqlTransaction aTrans, string aDbName, 
                                         string aUserID, string aPassword)
    {
        // With no parameters, the command text runs exactly as given.
        return(RunSqlNonQuery(aCommand, aConnection, aTrans, aDbName, aUserID, aPassword, null));
    } // RunSqlNonQuery

    // --------------------------------------------------------------------------------
    // Execute sql non-query command whose values come as parameters (@Name in aCommand).
    public static TriResult RunSqlNonQuery(string aCommand, SqlConnection aConnection, 
                                         SqlTransaction aTrans, string aDbName, 
                                         string aUserID, string aPassword,
                                         SqlParameter[] aParameters)
    {
        SqlConnection rc_conn = null;

        try
        {
            logger.Trace("RunSqlNonQuery:1: aCommand='"+aCommand+"'");

            // A caller-supplied connection is never closed here; only one opened in this method
            // is.
            if (aConnection != null) 
            {
                rc_conn = aConnection;
            } else {
                rc_conn = OpenDbConnection(null, aDbName, aUserID, aPassword);
            }

            // OpenDbConnection has already logged why it returned null.
            if (rc_conn == null)
                return(TriResult.FAIL);

            SqlCommand cmd;
                
            if (aTrans != null) 
            {

                cmd = new SqlCommand(aCommand, rc_conn, aTrans);
            }
            else 
            {
                cmd = new SqlCommand(aCommand, rc_conn);
            }

            if (aParameters != null)
                cmd.Parameters.AddRange(aParameters);

            // The affected-row count is only logged. For example, an UPDATE matching no rows
            // returns 0 and still yields SUCCESS.
            int nmb_recs = cmd.ExecuteNonQuery();

            if (aConnection == null)
            {
                rc_conn.Close();
            }

            logger.Info("RunSqlNonQuery:3: aCommand='" + aCommand + "', returned cnt=" + nmb_recs);

            return(TriResult.SUCCESS);
        } 
        catch (Exception ex) 
        {
            TriResult rc;

            // SQL Server uses this wording when, for example, DROP TABLE names a missing table, so
            // such a statement reports NOTFOUND rather than FAIL. The match depends on the English
            // message text.
            if (ex.Message.Contains("because it does not exist")) 
            {
                logger.Info("RunSqlNonQuery: Got ex: " + ex.Message + ", returning NOTFOUND");
                rc = TriResult.NOTFOUND;
            } 
            else 
            {
                logger.Error("RunSqlNonQuery: Got ex: " + ex.Message + ", returning FAIL");
                rc = TriResult.FAIL;
            }

            // We can't show parameter values, as there might be passwords in there!
            logger.Info("RunSqlNonQuery: aCommand was'" + aCommand + "'");

            // rc_conn can still be null here if the exception arose before a connection was
            // assigned.
            if (aConnection == null)
            {
                if (rc_conn != null)
                    rc_conn.Close();
            }

            return rc;
        }
    } // RunSqlNonQuery

    // --------------------------------------------------------------------------------
    public static bool WithinLoggerLevel(LogLevel aLevel)
    {
        // Any level outside these six, such as LogLevel.Off, returns false.
        if (aLevel == LogLevel.Trace && logger.IsTraceEnabled)
            return(true);

        if (aLevel == LogLevel.Debug && logger.IsDebugEnabled)
            return(true);

        if (aLevel == LogLevel.Info && logger.IsInfoEnabled)
            return(true);

        if (aLevel == LogLevel.Warn && logger.IsWarnEnabled)
            return(true);

        if (aLevel == LogLevel.Error && logger.IsErrorEnabled)
            return(true);

        if (aLevel == LogLevel.Fatal && logger.IsFatalEnabled)
            return(true);

        return(false);
    } // WithinLoggerLevel

    // --------------------------------------------------------------------------------
    private static Logger logger = LogManager.GetCurrentClassLogger();
  } // IdLibrary
} // LantaRex

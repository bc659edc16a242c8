/*
 * Creates connections, commands, data adapters and parameters for Firebird, PostgreSQL and SQLite
 * behind the ADO.NET interfaces. It picks the provider from an integer code or from the runtime
 * type of the object passed in. The usual path is GetDbConnection or GetDefaultDbConnection for an
 * unopened connection, then GetDbCommand to bind SQL to it, SetParam or SetBlobParameter to add
 * values, and the typed getters to read results. The class holds only constants, so no state
 * carries over between calls.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;
using Npgsql;
using NpgsqlTypes;
using Microsoft.Data.Sqlite;

namespace CYBERO.Utils
{
	public enum DbTypes
	{
		FIREBIRD = DbUtils.ctFirebird
	}

	public class DbUtils
	{
		/// <summary>
		/// Connection type codes shared by GetDbConnection and GetCnTypeStr; only the Firebird,
		/// Postgres and SQLite codes produce a connection, while OLE-DB and ODBC get a label only.
		/// </summary>
		public const int ctOleDB = 1;
		public const int ctFirebird = 2;
		public const int ctPostgres = 3;
		public const int ctOdbc = 4;
		public const int ctSQLite = 5;

    public const string DefaultFbUser = "SYSDBA";
    public const string DefaultFbPwd = "FB_PASSWORD_PLACEHOLDER";
    public const string DefaultFbPort = "13050";
    public const string DefaultFb5PortPELMEMEX = "23050";
    public const string DefaultFb5PortZA = "33050";
    public const string DefaultFb5PwdPELMEMEX = "FB5_PASSWORD_PLACEHOLDER_1";
    public const string DefaultFb5PwdZA = "FB5_PASSWORD_PLACEHOLDER_2";

    /// <summary>
    /// Takes the connection type and string from BaseSettings after LoadAppConfig; the returned
    /// connection is not opened, and it is null when the configured type is not Firebird, Postgres
    /// or SQLite.
    /// </summary>
    public static IDbConnection GetDefaultDbConnection ()
		{
      BaseSettings settings = new BaseSettings ();
      settings.LoadAppConfig ();
      return DbUtils.GetDbConnection (settings.CnType, settings.CnStr);
    }

    public static IDbConnection GetDbConnection(int aType, string aCnStr)
		{
			IDbConnection con = null;

      // Any code other than the three handled here, including ctOleDB and ctOdbc, leaves con null,
      // so callers must check the result before opening it.
      switch (aType) {
        case ctFirebird:
          aCnStr = DbUtils.PrepareConnectionString(aCnStr);
          con = new FbConnection(aCnStr);
          break;
        case ctPostgres:
          con = new NpgsqlConnection(aCnStr);
          break;
        case ctSQLite:
          con = new SqliteConnection(aCnStr);
          break;
      }

      return con;
		}
		
    /// <summary>
    /// Replaces every occurrence of each token with the matching default constant, and leaves the
    /// string unchanged where a token is absent. The tokens do not overlap, since ###PORT### ends
    /// in ### while the Firebird 5 tokens continue with 5, so the order of the replacements does
    /// not matter. A null argument throws at the first Replace.
    /// </summary>
    public static string PrepareConnectionString (string aCnStr)
    {
      aCnStr = aCnStr.Replace ("###USER###", DefaultFbUser);
      aCnStr = aCnStr.Replace ("###PWD###", DefaultFbPwd);
      aCnStr = aCnStr.Replace ("###PORT###", DefaultFbPort);
      aCnStr = aCnStr.Replace ("###PORT5PELMEMEX###", DefaultFb5PortPELMEMEX);
      aCnStr = aCnStr.Replace ("###PORT5ZA###", DefaultFb5PortZA);
      aCnStr = aCnStr.Replace ("###PWD5PELMEMEX###", DefaultFb5PwdPELMEMEX);
      aCnStr = aCnStr.Replace ("###PWD5ZA###", DefaultFb5PwdZA);

      return aCnStr;
    }

    /// <summary>
    /// Thin wrapper over BeginTransaction; the connection must already be open, and DbWorker calls
    /// this both in Prepare and after each batch commit.
    /// </summary>
    public static IDbTransaction GetDbTransaction (IDbConnection aCon, IsolationLevel aLevel)
		{
			return aCon.BeginTransaction (aLevel);
		}

		/// <summary>
		/// Creates a new, unopened connection of the same provider from the source's
		/// ConnectionString, so the copy has its own session; any other connection type yields
		/// null.
		/// </summary>
		public static IDbConnection CloneConnection(IDbConnection aCon)
		{
			IDbConnection con = null;
			
			if(aCon is FbConnection) 
				con = new FbConnection(aCon.ConnectionString);
			else if(aCon is NpgsqlConnection)
				con = new NpgsqlConnection(aCon.ConnectionString);
      else if (aCon is SqliteConnection)
        con = new SqliteConnection (aCon.ConnectionString);

			return con;
		}

    /// <summary>
    /// Picks the command class from the runtime type of the connection so the command matches its
    /// provider; an unknown connection type yields null.
    /// </summary>
    public static IDbCommand GetDbCommand (string aSql, IDbConnection aCon)
		{
			IDbCommand dbc = null;

			if (aCon is FbConnection)
        dbc = new FbCommand (aSql, (FbConnection)aCon);
      else if(aCon is NpgsqlConnection)
				dbc = new NpgsqlCommand(aSql,(NpgsqlConnection)aCon);
      else if(aCon is SqliteConnection)
        dbc= new SqliteCommand(aSql, (SqliteConnection)aCon);

      return dbc;
		}

		public static IDbCommand GetDbCommand (string aSql, IDbConnection aCon, IDbTransaction aTrans)
		{
			IDbCommand dbc = GetDbCommand (aSql, aCon);
			
			// A null transaction leaves the command's Transaction untouched, so the same call
			// serves code with and without a transaction.
			if(aTrans != null)
				dbc.Transaction = aTrans;

			return dbc;
		}
		
		/// <summary>
		/// Returns the provider's adapter built around the command; a SqliteCommand or any other
		/// command type yields null, which callers must handle before calling Fill.
		/// </summary>
		public static DbDataAdapter GetDataAdapter(IDbCommand aCmd)
		{
			DbDataAdapter da = null;

			if (aCmd is FbCommand)
        da = new FbDataAdapter ((FbCommand)aCmd);
      else if(aCmd is NpgsqlCommand)
				da = new NpgsqlDataAdapter((NpgsqlCommand)aCmd);
      else if(aCmd is SqliteCommand)
        da = null;

      return da;
		}
		
		
		//Blob Parameter hinzufügen
		public static void SetBlobParameter(IDbCommand aCmd, string aParamter, byte[] aData)
		{
			// Adds a binary parameter sized to the array length (Binary for Firebird, Bytea for
			// Postgres, Blob for SQLite); a null array throws at aData.Length, and other command
			// types get no parameter at all.
			if (aCmd is FbCommand)
				((FbCommand)aCmd).Parameters.Add(aParamter, FbDbType.Binary, aData.Length).Value = aData;
      else if(aCmd is NpgsqlCommand)
				((NpgsqlCommand)aCmd).Parameters.Add(aParamter, NpgsqlDbType.Bytea, aData.Length).Value = aData;
      else if(aCmd is SqliteCommand)
        ((SqliteCommand)aCmd).Parameters.Add(aParamter, SqliteType.Blob, aData.Length).Value = aData;

    }
		
		public static void SetParam(IDbCommand cmd, ref string logstring, string param, object value)
		{
			IDbDataParameter parameter = cmd.CreateParameter();

			parameter.ParameterName = param;
			if(value == null)
				parameter.Value = DBNull.Value;
			else
				parameter.Value = value;
			
			cmd.Parameters.Add(parameter);
			if(logstring != null)
				logstring=logstring.Replace(param, value == null ? "NULL" : value.ToString());
		}
		public static void SetParam(IDbCommand cmd, string param, object value)
		{
			IDbDataParameter parameter = cmd.CreateParameter();

			parameter.ParameterName = param;
			if(value == null)
				parameter.Value = DBNull.Value;
			else
				parameter.Value = value;
			
			cmd.Parameters.Add(parameter);
		}

    public static string GetCnTypeStr(int aType)
    {
      string x = "unknown";

      switch (aType)
      {
        case ctOleDB:
          x = "OLE-DB";
          break;
        case ctFirebird:
          x = "Firebird";
          break;
        case ctPostgres:
          x = "Postgres";
          break;
        case ctOdbc:
          x = "ODBC";
          break;
        case ctSQLite:
          x = "SQLite";
          break;
      }

      return x;
    }

    /// <summary>
    /// Doubles each single quote so a value can sit inside a SQL string literal; for example it's
    /// becomes it''s. A null input throws.
    /// </summary>
    public static string PrepareString(string aInput)
    {
      return aInput.Replace("'", "''");
    }

    /// <summary>
    /// Lists a table's column names in their defined order, only for Firebird; any other connection
    /// returns an empty array. The connection must already be open, because ExecuteReader runs on
    /// it directly.
    /// </summary>
    public static string[] GetTableColumns(string aTable, IDbConnection aCon)
    {
      List<string> result = new List<string>(10);

      if (aCon is FbConnection )
      {
        StringBuilder sql = new StringBuilder();
        sql.Append("select rdb$field_name from rdb$relation_fields where rdb$relation_name=@RELNAME");
        sql.Append(" order by rdb$field_position");
        IDbCommand cmd = DbUtils.GetDbCommand(sql.ToString (), aCon);
        // Firebird stores unquoted identifiers in upper case, so the name is upper-cased to match
        // the system table.
        DbUtils.SetParam(cmd, "@RELNAME", aTable.ToUpper());
        IDataReader rdr = cmd.ExecuteReader();
        while (rdr.Read())
        {
          // System table names are fixed-length and padded with trailing spaces, so Trim is needed
          // for them to compare equal to ordinary strings.
          result.Add(rdr["RDB$FIELD_NAME"].ToString ().Trim() );
        }
        rdr.Close();
      }
      
      return result.ToArray();
    }

    /// <summary>
    /// Every typed getter below follows this pattern: DBNull gives the type's default, and any
    /// exception, such as a missing column or a failed conversion, is swallowed and gives the same
    /// default, so NULL and an error look alike to the caller.
    /// </summary>
    public static string GetString(IDataReader aReader, string aField)
    {
      try
      {
        if (!Convert.IsDBNull(aReader[aField]))
          return aReader[aField].ToString();
        else
          return "";
      }
      catch
      {
        return "";
      }
    }

    /// <summary>
    /// Gibt string von DataRow zurück, wenn NULL dann ""
    /// </summary>
    public static string GetString(DataRow aRow, string aField)
    {
      try
      {
        if (!Convert.IsDBNull(aRow[aField]))
          return aRow[aField].ToString();
        else
          return "";
      }
      catch
      {
        return "";
      }
    }

    /// <summary>
    /// Gibt double von Reader zurück, wenn NULL dann 0
    /// </summary>
    public static double GetDouble(IDataReader aReader, string aField)
    {
      try
      {
        if (!Convert.IsDBNull(aReader[aField]))
          return Convert.ToDouble (aReader[aField]);
        else
          return 0;
      }
      catch
      {
        return 0;
      }
    }

    /// <summary>
    /// Gibt double von DataRow zurück, wenn NULL dann 0
    /// </summary>
    public static double GetDouble(DataRow aRow, string aField)
    {
      try
      {
        if (!Convert.IsDBNull(aRow[aField]))
          return Convert.ToDouble(aRow[aField]);
        else
          return 0;
      }
      catch
      {
        return 0;
      }
    }

    /// <summary>
    /// Gibt int von Reader zurück, wenn NULL dann 0
    /// </summary>
    public static int GetInt(IDataReader aReader, string aField)
    {
      // Convert.ToInt32 rounds fractional values to the nearest even integer, so 2.5 gives 2 and
      // 3.5 gives 4; values outside the Int32 range overflow and yield 0 through the catch.
      try
      {
        if (!Convert.IsDBNull(aReader[aField]))
          return Convert.ToInt32  (aReader[aField]);
        else
          return 0;
      }
      catch
      {
        return 0;
      }
    }

    /// <summary>
    /// Gibt int von DataRow zurück, wenn NULL dann 0
    /// </summary>
    public static int GetInt(DataRow aRow, string aField)
    {
      try
      {
        if (!Convert.IsDBNull(aRow[aField]))
  				return Convert.ToInt32  (aRow[aField]);
        else
          return 0;
      }
      catch
      {
        return 0;
      }
    }

    /// <summary>
    /// Gibt Long von Reader zurück, wenn NULL dann 0
    /// </summary>
    public static long GetInt64(IDataReader aReader, string aField)
    {
      try
      {
        if (!Convert.IsDBNull(aReader[aField]))
          return Convert.ToInt64(aReader[aField]);
        else
          return 0;
      }
      catch
      {
        return 0;
      }
    }

    /// <summary>
    /// Gibt Long von DataRow zurück, wenn NULL dann 0
    /// </summary>
    public static long GetInt64(DataRow aRow, string aField)
    {
      try
      {
        if (!Convert.IsDBNull(aRow[aField]))
          return Convert.ToInt64(aRow[aField]);
        else
          return 0;
      }
      catch
      {
        return 0;
      }
    }

    /// <summary>
    /// Gibt ULong von Reader zurück, wenn NULL dann 0
    /// </summary>
    public static ulong GetUInt64(IDataReader aReader, string aField)
    {
      try
      {
        // A negative value makes Convert.ToUInt64 throw OverflowException, so -1 yields 0 here.
        if (!Convert.IsDBNull(aReader[aField]))
          return Convert.ToUInt64(aReader[aField]);
        else
          return 0;
      }
      catch
      {
        return 0;
      }
    }

    /// <summary>
    /// Gibt ULong von DataRow zurück, wenn NULL dann 0
    /// </summary>
    public static ulong GetUInt64(DataRow aRow, string aField)
    {
      try
      {
        if (!Convert.IsDBNull(aRow[aField]))
          return Convert.ToUInt64(aRow[aField]);
        else
          return 0;
      }
      catch
      {
        return 0;
      }
    }

    /// <summary>
    /// Gibt Short von Reader zurück, wenn NULL dann 0
    /// </summary>
    public static short GetInt16(IDataReader aReader, string aField)
    {
      try
      {
        if (!Convert.IsDBNull(aReader[aField]))
          return Convert.ToInt16(aReader[aField]);
        else
          return 0;
      }
      catch
      {
        return 0;
      }
    }

    /// <summary>
    /// Gibt Short von DataRow zurück, wenn NULL dann 0
    /// </summary>
    public static short GetInt16(DataRow aRow, string aField)
    {
      try
      {
        if (!Convert.IsDBNull(aRow[aField]))
          return Convert.ToInt16(aRow[aField]);
        else
          return 0;
      }
      catch
      {
        return 0;
      }
    }
    /// <summary>
    /// Gibt bool von Reader zurück, wenn NULL dann false
    /// </summary>
    public static bool GetBoolean(IDataReader aReader, string aField)
    {
      try
      {
        // The value is converted to an integer and any non-zero result is true: 1 and -1 give
        // true, a stored bool true converts to 1, and a non-numeric string such as yes fails
        // conversion and gives false.
        if (!Convert.IsDBNull(aReader[aField]))
          return Convert.ToInt32(aReader[aField]) != 0;
        else
          return false;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Gibt Boolean von DataRow zurück, wenn NULL dann false
    /// </summary>
    public static bool GetBoolean(DataRow aRow, string aField)
    {
      try
      {
        if (!Convert.IsDBNull(aRow[aField]))
          return Convert.ToInt32(aRow[aField]) != 0;
        else
          return false;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Gibt Timespan von Reader zurück, wenn NULL dann TimeSpan.MinValue
    /// </summary>
    public static TimeSpan GetTimeSpan(IDataReader aReader, string aField)
    {
      try
      {
        if (!Convert.IsDBNull(aReader[aField]))
        {
          // A TimeSpan value is used directly; otherwise the value is converted to DateTime and
          // only its time of day is kept, so a timestamp at 14:30 gives 14:30:00.
          if (aReader[aField] is TimeSpan time) return time;
          DateTime d = Convert.ToDateTime(aReader[aField]);
          return d.TimeOfDay;
        }
        else
          return TimeSpan.MinValue;
      }
      catch
      {
        return TimeSpan.MinValue;
      }
    }

    /// <summary>
    /// Gibt Timespan von DataRow zurück, wenn NULL dann TimeSpan.MinValue
    /// </summary>
    public static TimeSpan GetTimeSpan(DataRow aRow, string aField)
    {
      try
      {
        if (!Convert.IsDBNull(aRow[aField]))
        {
          if (aRow[aField] is TimeSpan time) return time;
          DateTime d = Convert.ToDateTime(aRow[aField]);
          return d.TimeOfDay;
        }
        else
          return TimeSpan.MinValue;
      }
      catch
      {
        return TimeSpan.MinValue;
      }
    }

    /// <summary>
    /// Gibt DateTime von Reader zurück, wenn NULL dann DateTime.MinValue
    /// </summary>
    public static DateTime GetDateTime(IDataReader aReader, string aField)
    {
      try
      {
        if (!Convert.IsDBNull(aReader[aField]))
          return Convert.ToDateTime(aReader[aField]);
        else
          return DateTime.MinValue;
      }
      catch
      {
        return DateTime.MinValue;
      }
    }

    /// <summary>
    /// Gibt DateTime von DataRow zurück, wenn NULL dann DateTime.MinValue
    /// </summary>
    public static DateTime GetDateTime(DataRow aRow, string aField)
    {
      try
      {
        if (!Convert.IsDBNull(aRow[aField]))
          return Convert.ToDateTime(aRow[aField]);
        else
          return DateTime.MinValue;
      }
      catch
      {
        return DateTime.MinValue;
      }
    }

    /// <summary>
    /// Gibt Unixzeitstamp von Reader zurück, wenn NULL dann 0
    /// </summary>
    public static uint GetUnixTimestamp(IDataReader aReader, string aField)
    {
      try
      {
        // Converts the value to DateTime and hands it to DateUtils.DateTimeToUnix; an exception
        // from either step yields 0.
        if (!Convert.IsDBNull(aReader[aField]))
          return DateUtils.DateTimeToUnix(Convert.ToDateTime(aReader[aField]));
        else
          return 0;
      }
      catch
      {
        return 0;
      }
    }

    /// <summary>
    /// Gibt Unixzeitstamp von DataRow zurück, wenn NULL dann 0
    /// </summary>
    public static uint GetUnixTimestamp(DataRow aRow, string aField)
    {
      try
      {
        if (!Convert.IsDBNull(aRow[aField]))
          return DateUtils.DateTimeToUnix(Convert.ToDateTime(aRow[aField]));
        else
          return 0;
      }
      catch
      {
        return 0;
      }
    }

    /// <summary>
    /// Gets a Bytearray from Reader - when NULL returns empty array
    /// </summary>
    public static byte[] GetByteArray(IDataReader aReader ,string aField)
    {
      try
      {
        if (!Convert.IsDBNull(aReader[aField]))
        {
          // A direct cast, not a conversion: a value that is not a byte array, such as a string,
          // throws InvalidCastException and yields an empty array, as NULL does.
          return (byte[])aReader[aField];
        }
        else
        {
          return new byte[0] { };
        }
      }
      catch
      {
        return new byte[0] { };
      }
    }

    /// <summary>
    /// Returns null both for DBNull and for any failure, so callers can tell a missing date apart
    /// without relying on DateTime.MinValue.
    /// </summary>
    public static DateTime? GetDateTimeNullable(IDataReader aReader, string aField)
    {
      try
      {
        if (!Convert.IsDBNull(aReader[aField]))
          return Convert.ToDateTime(aReader[aField]);
        else
          return null;
      }
      catch
      {
        return null;
      }
    }
  }
}

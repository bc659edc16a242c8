/*
 * Provides static ADO.NET helpers that hide which database provider is in use. Connections come
 * either from the CnType and CnStr app settings or from an explicit type code. GetDbCommand,
 * CloneConnection and GetDataAdapter check the runtime type of an existing connection or command
 * and create the matching Firebird, Npgsql, OLE DB or ODBC object, or null for any other type.
 * Parameter helpers map null to DBNull. The Get* readers turn a field of a data reader or DataRow
 * into a typed value and return a fixed default for DBNull or any failure.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.Common;
using System.Data.OleDb;

using FirebirdSql.Data.FirebirdClient;
using Npgsql;
using NpgsqlTypes;

using System.Collections.Generic;
using System.Configuration;

using System.Text;

namespace CYBERO.Utils
{
	public class DbUtils
	{
		/// <summary>
		/// Provider codes accepted by GetDbConnection and GetCnTypeStr and expected in the CnType
		/// app setting; ctSQLite is only named by GetCnTypeStr, and GetDbConnection has no branch
		/// for it.
		/// </summary>
		public const int ctOleDB = 1;
		public const int ctFirebird = 2;
		public const int ctPostgres = 3;
		public const int ctOdbc = 4;
		public const int ctSQLite = 5;

		/// <summary>
		/// Values GetDbConnection puts in place of the ###USER###, ###PWD### and ###PORT### tokens
		/// of a Firebird connection string.
		/// </summary>
		public const string DefaultFbUser = "SYSDBA";
		public const string DefaultFbPwd = "<FIREBIRD_PASSWORD>";
		public const string DefaultFbPort = "13050";

		/// <summary>
		/// Without a CnType setting the type defaults to Firebird, and a non-numeric value makes
		/// Convert.ToInt32 throw. The returned connection is not opened.
		/// </summary>
		public static IDbConnection GetDefaultDbConnection()
		{
			int CnType = ctFirebird;
			if (ConfigurationSettings.AppSettings["CnType"] != null) CnType = Convert.ToInt32(ConfigurationSettings.AppSettings["CnType"]);

			String CnStr = "";
			if (ConfigurationSettings.AppSettings["CnStr"] != null) CnStr = ConfigurationSettings.AppSettings["CnStr"].ToString();
			// An empty CnStr value falls back to the CNSTR key, so when neither key is set an
			// empty string is passed on.
			if (CnStr == "")
			{
				if (ConfigurationSettings.AppSettings["CNSTR"] != null) CnStr = ConfigurationSettings.AppSettings["CNSTR"].ToString();
			}

			return GetDbConnection(CnType, CnStr);
		}

		/// <summary>
		/// Returns an unopened connection for the code, or null for any code other than 1 to 4.
		/// </summary>
		public static IDbConnection GetDbConnection(int aType, string aCnStr)
		{
			IDbConnection result = null;
			switch (aType)
			{
				case ctOleDB:
					result = new OleDbConnection(aCnStr); break;

				case ctFirebird:
					// Only Firebird strings get token substitution: "Port=###PORT###" becomes
					// "Port=13050". The other providers receive aCnStr unchanged.
					aCnStr = aCnStr.Replace("###USER###", DefaultFbUser);
					aCnStr = aCnStr.Replace("###PWD###", DefaultFbPwd);
					aCnStr = aCnStr.Replace("###PORT###", DefaultFbPort);
					result = new FirebirdSql.Data.FirebirdClient.FbConnection(aCnStr); break;

				case ctPostgres:
					result = new NpgsqlConnection(aCnStr); break;

				case ctOdbc:
					result = new OdbcConnection(aCnStr); break;
			}
			return result;
		}

		/// <summary>
		/// DbWorker uses this both for its first transaction and for each new one after a batch
		/// commit.
		/// </summary>
		public static IDbTransaction GetDbTransaction(IDbConnection aCon, IsolationLevel aLevel)
		{
			IDbTransaction result = aCon.BeginTransaction(aLevel);
			return result;
		}

		/// <summary>
		/// Creates a new, unopened connection of the same provider from aCon's ConnectionString,
		/// giving a second independent session; any other connection type gives null.
		/// </summary>
		public static IDbConnection CloneConnection(IDbConnection aCon)
		{
			IDbConnection result = null;
			if (aCon is FirebirdSql.Data.FirebirdClient.FbConnection)
			{
				result = new FirebirdSql.Data.FirebirdClient.FbConnection(aCon.ConnectionString);
			}
			else
				if (aCon is NpgsqlConnection)
				{
					result = new NpgsqlConnection(aCon.ConnectionString);
				}
				else
					if (aCon is System.Data.OleDb.OleDbConnection)
					{
						result = new System.Data.OleDb.OleDbConnection(aCon.ConnectionString);
					}
					else
						if (aCon is System.Data.Odbc.OdbcConnection)
						{
							result = new System.Data.Odbc.OdbcConnection(aCon.ConnectionString);
						}
			return result;
		}

		/// <summary>
		/// Picks the command class by the runtime type of aCon and casts aCon to the type it just
		/// checked; any other type, or a null aCon, returns null.
		/// </summary>
		public static IDbCommand GetDbCommand(string aSql, IDbConnection aCon)
		{
			IDbCommand result = null;
			if (aCon is FirebirdSql.Data.FirebirdClient.FbConnection)
			{
				result = new FirebirdSql.Data.FirebirdClient.FbCommand(aSql, (FirebirdSql.Data.FirebirdClient.FbConnection)aCon);
			}
			else
				if (aCon is NpgsqlConnection)
				{
					result = new NpgsqlCommand(aSql, (NpgsqlConnection)aCon);
				}
				else
					if (aCon is System.Data.OleDb.OleDbConnection)
					{
						result = new System.Data.OleDb.OleDbCommand(aSql, (System.Data.OleDb.OleDbConnection)aCon);
					}
					else
						if (aCon is System.Data.Odbc.OdbcConnection)
						{
							result = new System.Data.Odbc.OdbcCommand(aSql, (System.Data.Odbc.OdbcConnection)aCon);
						}
			return result;
		}

		/// <summary>
		/// A null aTrans leaves the command without a transaction, so the same call serves both
		/// transactional and plain use.
		/// </summary>
		public static IDbCommand GetDbCommand(string aSql, IDbConnection aCon, IDbTransaction aTrans)
		{
			IDbCommand result = GetDbCommand(aSql, aCon);
			if (aTrans != null) result.Transaction = aTrans;

			return result;
		}

		/// <summary>
		/// The adapter is built on the given command, so filling it runs that command's SQL; an
		/// unsupported command type returns null.
		/// </summary>
		public static DbDataAdapter GetDataAdapter(IDbCommand aCmd)
		{
			DbDataAdapter result = null;
			if (aCmd is FirebirdSql.Data.FirebirdClient.FbCommand)
			{
				result = new FirebirdSql.Data.FirebirdClient.FbDataAdapter((FirebirdSql.Data.FirebirdClient.FbCommand)aCmd);
			}
			else
				if (aCmd is NpgsqlCommand)
				{
					result = new NpgsqlDataAdapter((NpgsqlCommand)aCmd);
				}
				else
					if (aCmd is System.Data.OleDb.OleDbCommand)
					{
						result = new System.Data.OleDb.OleDbDataAdapter((System.Data.OleDb.OleDbCommand)aCmd);
					}
					else
						if (aCmd is System.Data.Odbc.OdbcCommand)
						{
							result = new System.Data.Odbc.OdbcDataAdapter((System.Data.Odbc.OdbcCommand)aCmd);
						}
			return result;
		}

		/// <summary>
		/// Adds a binary parameter sized to the data length, Binary for Firebird and Bytea for
		/// Postgres; for OLE DB or ODBC commands no parameter is added.
		/// </summary>
		public static void SetBlobParameter(IDbCommand aCmd, string aParamter, byte[] aData)
		{
			if (aCmd is FirebirdSql.Data.FirebirdClient.FbCommand)
			{
				FirebirdSql.Data.FirebirdClient.FbCommand Cmd = (FirebirdSql.Data.FirebirdClient.FbCommand)aCmd;
				Cmd.Parameters.Add(aParamter, FirebirdSql.Data.FirebirdClient.FbDbType.Binary, aData.Length).Value = aData;
			}
			else
				if (aCmd is NpgsqlCommand)
				{
					NpgsqlCommand Cmd = (NpgsqlCommand)aCmd;
					Cmd.Parameters.Add(aParamter, NpgsqlTypes.NpgsqlDbType.Bytea, aData.Length).Value = aData;
				}
		}

		public static void SetParam(IDbCommand cmd, ref string logstring, string param, object value)
		{
			IDataParameter normal_param = cmd.CreateParameter();
			normal_param.ParameterName = param;
			if (value == null)
				normal_param.Value = DBNull.Value;
			else
				normal_param.Value = value;
			cmd.Parameters.Add(normal_param);
			if (logstring != null)
				logstring = logstring.Replace(param, value == null ? "NULL" : value.ToString());
		}

		/// <summary>
		/// Same as the overload above but without the log text; a null value is stored as
		/// DBNull.Value so the database receives SQL NULL.
		/// </summary>
		public static void SetParam(IDbCommand cmd, string param, object value)
		{
			IDataParameter normal_param = cmd.CreateParameter();
			normal_param.ParameterName = param;
			if (value == null)
				normal_param.Value = DBNull.Value;
			else
				normal_param.Value = value;
			cmd.Parameters.Add(normal_param);
		}

		/// <summary>
		/// Display names for the provider codes; any other code yields "unknown".
		/// </summary>
		public static string GetCnTypeStr(int aType)
		{
			string result = "unknown";
			switch (aType)
			{
				case ctOleDB: result = "OLE-DB"; break;
				case ctFirebird: result = "Firebird"; break;
				case ctPostgres: result = "Postgres"; break;
				case ctOdbc: result = "ODBC"; break;
				case ctSQLite: result = "SQLite"; break;
			}
			return result;
		}
		/// <summary>
		/// Doubles each single quote so text can sit inside a quoted SQL literal: it's becomes
		/// it''s. A null input throws.
		/// </summary>
		public static string PrepareString(string aInput)
		{
			return aInput.Replace("'", "''");
		}

		// table muss genaugenommen hier gross geschrieben werden, oder eine Ordnungsfunktion muss hereingebracht werden.
		public static string[] GetTableColumns(string aTable, IDbConnection aCon)
		{
			List<string> liste = new List<string>(10);

			// Only Firebird connections are queried; for every other provider the list stays empty
			// and an empty array is returned.
			if (aCon is FirebirdSql.Data.FirebirdClient.FbConnection)
			{
				// gibt eine liste in der reihenfolge wie die columns in der db liegen zurück.
				StringBuilder sql = new StringBuilder();
				// Reads column names from the Firebird system table. The upper-cased table name is
				// passed as a parameter, and sorting by field position makes the array follow the
				// table's column order.
				sql.Append("select rdb$field_name from rdb$relation_fields where rdb$relation_name=");
				sql.Append("@RelationName");
				sql.Append(" order by rdb$field_position");

				IDbCommand cmd = DbUtils.GetDbCommand(sql.ToString(), aCon);
				SetParam(cmd, "@RelationName", aTable.ToUpper());
				IDataReader dr = cmd.ExecuteReader();
				while (dr.Read())
				{
					// The system table pads names with trailing blanks, which Trim removes.
					liste.Add(dr["RDB$FIELD_NAME"].ToString().Trim());
				}
				// Closing the reader frees the connection for further commands.
				dr.Close();
			}

			return liste.ToArray();
		}

		/// <summary>
		/// Every Get* reader below follows one pattern: DBNull gives a fixed default. Any
		/// exception, such as a missing field or a failed conversion, is swallowed and gives the
		/// same default, so callers cannot tell a NULL from an error. Here the default is the empty
		/// string.
		/// </summary>
		public static string GetString(IDataReader aReader, string aField)
		{
			try
			{
				if (!Convert.IsDBNull(aReader[aField])) return aReader[aField].ToString();
				else return "";
			}
			catch
			{
				return "";
			}
		}
		public static string GetString(DataRow aRow, string aField)
		{
			try
			{
				if (!Convert.IsDBNull(aRow[aField])) return aRow[aField].ToString();
				else return "";
			}
			catch
			{
				return "";
			}
		}

		public static double GetDouble(IDataReader aReader, string aField)
		{
			try
			{
				if (!Convert.IsDBNull(aReader[aField])) return Convert.ToDouble(aReader[aField]);
				else return 0;
			}
			catch
			{
				return 0;
			}
		}
		public static double GetDouble(DataRow aRow, string aField)
		{
			try
			{
				if (!Convert.IsDBNull(aRow[aField])) return Convert.ToDouble(aRow[aField]);
				else return 0;
			}
			catch
			{
				return 0;
			}
		}
		public static int GetInt(IDataReader aReader, string aField)
		{
			try
			{
				if (!Convert.IsDBNull(aReader[aField])) return Convert.ToInt32(aReader[aField]);
				else return 0;
			}
			catch
			{
				return 0;
			}
		}
		public static int GetInt(DataRow aRow, string aField)
		{
			try
			{
				if (!Convert.IsDBNull(aRow[aField])) return Convert.ToInt32(aRow[aField]);
				else return 0;
			}
			catch
			{
				return 0;
			}
		}

		public static long GetInt64(IDataReader aReader, string aField)
		{
			try
			{
				if (!Convert.IsDBNull(aReader[aField])) return Convert.ToInt64(aReader[aField]);
				else return 0;
			}
			catch
			{
				return 0;
			}
		}
		public static long GetInt64(DataRow aRow, string aField)
		{
			try
			{
				if (!Convert.IsDBNull(aRow[aField])) return Convert.ToInt64(aRow[aField]);
				else return 0;
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>
		/// A negative stored value makes Convert.ToUInt64 throw, so it also yields 0.
		/// </summary>
		public static ulong GetUInt64(IDataReader aReader, string aField)
		{
			try
			{
				if (!Convert.IsDBNull(aReader[aField])) return Convert.ToUInt64(aReader[aField]);
				else return 0;
			}
			catch
			{
				return 0;
			}
		}
		public static ulong GetUInt64(DataRow aRow, string aField)
		{
			try
			{
				if (!Convert.IsDBNull(aRow[aField])) return Convert.ToUInt64(aRow[aField]);
				else return 0;
			}
			catch
			{
				return 0;
			}
		}

		public static Int16 GetInt16(IDataReader aReader, string aField)
		{
			try
			{
				if (!Convert.IsDBNull(aReader[aField])) return Convert.ToInt16(aReader[aField]);
				else return 0;
			}
			catch
			{
				return 0;
			}
		}
		public static Int16 GetInt16(DataRow aRow, string aField)
		{
			try
			{
				if (!Convert.IsDBNull(aRow[aField])) return Convert.ToInt16(aRow[aField]);
				else return 0;
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>
		/// Reads the field as an integer and treats any non-zero value as true: 1 or -1 give true
		/// and 0 gives false. A value Convert.ToInt32 cannot read, such as the text "true", throws
		/// and so gives false.
		/// </summary>
		public static bool GetBoolean(IDataReader aReader, string aField)
		{
			try
			{
				if (!Convert.IsDBNull(aReader[aField])) return (Convert.ToInt32(aReader[aField]) == 0 ? false : true);
				else return false;
			}
			catch
			{
				return false;
			}
		}

		public static bool GetBoolean(DataRow aRow, string aField)
		{
			try
			{
				if (!Convert.IsDBNull(aRow[aField])) return (Convert.ToInt32(aRow[aField]) == 0 ? false : true);
				else return false;
			}
			catch
			{
				return false;
			}
		}
		
		/// <summary>
		/// A TimeSpan from the provider is passed through. Otherwise the value is read as DateTime
		/// and its time of day is taken, so 14:30 on any day gives 14:30:00. NULL or a failure
		/// gives TimeSpan.MinValue.
		/// </summary>
		public static TimeSpan GetTimeSpan(IDataReader aReader, string aField)
		{
			try
			{
				if (!Convert.IsDBNull(aReader[aField]))
				{
					if (aReader[aField] is TimeSpan time) return time;
					DateTime value = Convert.ToDateTime(aReader[aField]);
					return value.TimeOfDay;
				}
				return TimeSpan.MinValue;
			}
			catch
			{
				return TimeSpan.MinValue;
			}
		}

		public static TimeSpan GetTimeSpan(DataRow aRow, string aField)
		{
			try
			{
				if (!Convert.IsDBNull(aRow[aField]))
				{
					if (aRow[aField] is TimeSpan time) return time;
					DateTime value = Convert.ToDateTime(aRow[aField]);
					return value.TimeOfDay;
				}
				return TimeSpan.MinValue;
			}
			catch
			{
				return TimeSpan.MinValue;
			}
		}
				
		/// <summary>
		/// NULL or a failed conversion yields DateTime.MinValue.
		/// </summary>
		public static DateTime GetDateTime(IDataReader aReader, string aField)
		{
			try
			{
				if (!Convert.IsDBNull(aReader[aField])) return Convert.ToDateTime(aReader[aField]);
				return DateTime.MinValue;
			}
			catch
			{
				return DateTime.MinValue;
			}
		}

		public static DateTime GetDateTime(DataRow aRow, string aField)
		{
			try
			{
				if (!Convert.IsDBNull(aRow[aField])) return Convert.ToDateTime(aRow[aField]);
				return DateTime.MinValue;
			}
			catch
			{
				return DateTime.MinValue;
			}
		}

		/// <summary>
		/// The DateTime is handed to DateUtils.DateTimeToUnix; NULL or any exception, including one
		/// from that call, yields 0.
		/// </summary>
		public static UInt32 GetUnixTimestamp(IDataReader aReader, string aField)
		{
			try
			{
				if (!Convert.IsDBNull(aReader[aField])) return DateUtils.DateTimeToUnix(Convert.ToDateTime(aReader[aField]));
				return 0;
			}
			catch
			{
				return 0;
			}
		}

		public static UInt32 GetUnixTimestamp(DataRow aRow, string aField)
		{
			try
			{
				if (!Convert.IsDBNull(aRow[aField])) return DateUtils.DateTimeToUnix(Convert.ToDateTime(aRow[aField]));
				return 0;
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>
		/// Casts the value straight to byte[], so a field of another type fails the cast and
		/// returns an empty array, as NULL does.
		/// </summary>
		public static byte[] GetByteArray(IDataReader aReader, string aField)
		{
			try
			{
				if (!Convert.IsDBNull(aReader[aField])) return (byte[])aReader[aField];
				return new byte[0];
			}
			catch
			{
				return new byte[0];
			}
		}

		/// <summary>
		/// Unlike GetDateTime, NULL and failures both yield null instead of DateTime.MinValue.
		/// </summary>
		public static DateTime? GetDateTimeNullable(IDataReader aReader, string aField)
		{
			try
			{
				if (!Convert.IsDBNull(aReader[aField])) return Convert.ToDateTime(aReader[aField]);
				return null;
			}
			catch
			{
				return null;
			}
		}
	}
}

/*
 * Wraps one reusable prepared command for Firebird or Postgres. The caller builds the SQL with
 * Append and declares parameters, then opens a connection from the string or hands one in with
 * SetConnection. Prepare attaches the connection and transaction and fixes the text; after that,
 * values are set by name or index and the statement can run repeatedly. With transactions on,
 * ExecuteNonQuery commits and starts a fresh transaction every CommitAnz executions, an execution
 * error rolls back and drops the transaction, and Close commits or rolls back what remains.
 * Failures surface as plain Exception objects with the cause as inner exception.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;

using FirebirdSql.Data.FirebirdClient;
using Npgsql;

namespace CYBERO.Utils
{
	public class DbWorker
	{
		private ConnectionType ConType;
		private IsolationLevel IsoLevel;


		private string CNSTR = "";
		/// <summary>
		/// Set by the second constructor or by handing in a transaction; Prepare, ExecuteNonQuery
		/// and Close only touch Transaktion while this is true.
		/// </summary>
		private bool UseTransaktion = false;
		private bool IsPrepared = false;
		private IDbConnection Connection			= null;
		private IDbTransaction Transaktion			= null;

		/// <summary>
		/// CommitAnz is the batch size for intermediate commits, with 0 meaning none; AktExecuteAnz
		/// counts successful ExecuteNonQuery calls since the last commit.
		/// </summary>
		private int CommitAnz = 0;
		private int AktExecuteAnz = 0;

		private IDbCommand Command = null;
		/// <summary>
		/// SQL text collected by Append; it reaches the command only when Prepare runs.
		/// </summary>
		private StringBuilder sql = new StringBuilder();

		/// <summary>
		/// The command object is created up front so parameters can be declared before any
		/// connection exists; for any type other than Firebird or Postgres it stays null.
		/// </summary>
		public DbWorker(string aCNSTR, ConnectionType aConType)
		{
			ConType = aConType;
			CNSTR = aCNSTR;
			if (ConType == ConnectionType.ctFirebird) Command = new FbCommand();
			else
				if (ConType == ConnectionType.ctProstgres) Command = new NpgsqlCommand();
		}


		public DbWorker(string aCNSTR, ConnectionType aConType, bool aTransaktion, IsolationLevel aIsolationLevel,
			int aAnzTransaktionsCommit)
			: this(aCNSTR, aConType)
		{
			this.UseTransaktion = aTransaktion;
			// An aAnzTransaktionsCommit of 0 keeps all work in one transaction until Close.
			this.CommitAnz = aAnzTransaktionsCommit;
			IsoLevel = aIsolationLevel;
		}

		public void Append(object aSQL)
		{
			sql.Append(aSQL);
		}

		/// <summary>
		/// Declares a parameter with a type but no value; values come later through SetParameter,
		/// and the index-based setters rely on the order of these calls. For other connection types
		/// nothing is added.
		/// </summary>
		public void AddParameter(DbType aType, string aParamName)
		{
			if (ConType == ConnectionType.ctFirebird)
			{
				FbParameter para = new FbParameter();
				para.ParameterName = aParamName;
				para.DbType = aType;
				Command.Parameters.Add(para);
			}
			else
				if (ConType == ConnectionType.ctProstgres)
				{
					NpgsqlParameter para = new NpgsqlParameter();
					para.ParameterName = aParamName;
					para.DbType = aType;
					Command.Parameters.Add(para);
				}
		}

		public void AddParameters(DbType aType, params string[] aParamNames)
		{
			for (int i = 0; i < aParamNames.Length; i++)
			{
				AddParameter(aType, aParamNames[i]);
			}
		}

		/// <summary>
		/// Maps a CLR type, plain or nullable, to a DbType, with double going to DbType.Decimal;
		/// any unlisted type, such as bool or decimal, throws.
		/// </summary>
		public void AddParameter(Type aType, string aParamName)
		{
			if (aType == typeof(string)) AddParameter(DbType.String, aParamName);
			else
				if ((aType == typeof(short)) || (aType == typeof(short?)))  AddParameter(DbType.Int16, aParamName);
				else
					if ((aType == typeof(int)) || (aType == typeof(int?))) AddParameter(DbType.Int32, aParamName);
					else
						if ((aType == typeof(long)) || (aType == typeof(long?))) AddParameter(DbType.Int64, aParamName);
						else
							if ((aType == typeof(double)) || (aType == typeof(double?))) AddParameter(DbType.Decimal, aParamName);
							else
								if ((aType == typeof(DateTime)) || (aType == typeof(DateTime?))) AddParameter(DbType.DateTime, aParamName);
								else
									if ((aType == typeof(byte)) || (aType == typeof(byte?))) AddParameter(DbType.Byte, aParamName);
									else
										if ((aType == typeof(UInt16)) || (aType == typeof(UInt16?))) AddParameter(DbType.UInt16, aParamName);
										else
											if ((aType == typeof(UInt32)) || (aType == typeof(UInt32?))) AddParameter(DbType.UInt32, aParamName);
											else
												if ((aType == typeof(SByte)) || (aType == typeof(SByte?))) AddParameter(DbType.SByte, aParamName);
										else
													RaiseFehler("Type nicht erkannt! " + aType.ToString(), null);
		}

		// if a transaktion is given use this transaktion, otherwise a new transaktion
		public void SetConnection(IDbConnection aConnection, IDbTransaction aTransaction)
		{
			// The connection is used as given, so it must be open before Prepare, and Close will
			// close it as well. A null transaction leaves UseTransaktion unchanged, so Prepare may
			// still start its own.
			this.Connection = aConnection;
			Transaktion = aTransaction;
			if (aTransaction != null) UseTransaktion = true;
		}

		public void SetTransaction(IDbTransaction aTransaction)
		{
			Transaktion = aTransaction;
			if (aTransaction != null) UseTransaktion = true;
			// Unlike SetConnection, this also binds the transaction to the command at once, so it
			// can be called after Prepare.
			Command.Transaction = Transaktion;
		}

		public void Commit()
		{
			// Acts only on the current transaction and starts no replacement, unlike the batch
			// commit in ExecuteNonQuery.
			Transaktion.Commit();
		}

		public void Rollback()
		{
			Transaktion.Rollback();
		}

		public void OpenConnection()
		{
			if (CNSTR != "")
			{
				try
				{
					// ConType is cast to its integer value and passed as the provider code; a
					// failure to open is rethrown with the original as inner exception.
					Connection = DbUtils.GetDbConnection((int) ConType, CNSTR);
					Connection.Open();
				}
				catch (Exception e)
				{
					RaiseFehler("Error beim Connection öffnen: " + e.Message, e);
				}
			}
			else RaiseFehler("Connectionstring wurde nicht angegeben!", null);
		}

		// commits the transaction if open and closes the connection
		public void Close(bool aCommit)
		{
			// Commits or rolls back only a transaction actually in use, then closes the connection
			// whether or not it was opened here.
			if (UseTransaktion && Transaktion != null)
			{
				if (aCommit) Transaktion.Commit();
				else Transaktion.Rollback();
			}
			if (Connection != null) Connection.Close();
		}

		/// <summary>
		/// sql statement aufbauen und prepared setzen.
		/// </summary>
		public void Prepare()
		{
			// Preparation needs an open connection, from either OpenConnection or SetConnection.
			if (Connection.State == ConnectionState.Open)
			{
				Command.Connection = Connection;

				if (UseTransaktion)
				{
					// The transaction is started here with IsoLevel when none was handed in.
					if (Transaktion == null) Transaktion = DbUtils.GetDbTransaction(Connection, IsoLevel);
					Command.Transaction = Transaktion;
				}

				// Text appended after this point only takes effect after another Prepare.
				Command.CommandText = sql.ToString();
				Command.Prepare();
				IsPrepared = true;
			}
			else RaiseFehler("Connection nicht geöffnet!", null);
		}

		public void SetParameter(string aParamName, object aParamValue)
		{
			if (CheckPrepared())
			{
				SetParamValue(aParamName, aParamValue);
			}
		}


		public void SetParameter(int aParamIndex, object aParamValue)
		{
			if (CheckPrepared())
			{
				SetParamValue(aParamIndex, aParamValue);
			}
		}

		/// <summary>
		/// Value i goes to the parameter declared i-th, so the arguments must follow the
		/// AddParameter order.
		/// </summary>
		public void SetParameters(params object[] aParamValues)
		{
			if (CheckPrepared())
			{
				for (int i = 0; i < aParamValues.Length; i++)
				{
					SetParamValue(i, aParamValues[i]);
				}
			}
		}


		/// <summary>
		/// aLength is used as the exclusive end index, not a count: (2, 5, x) sets the parameters
		/// at indices 2, 3 and 4 to x.
		/// </summary>
		public void SetParameters(int aStart, int aLength, object aParamValue)
		{
			if (CheckPrepared())
			{
				for (int i = aStart; i < aLength; i++)
				{
					SetParamValue(i, aParamValue);
				}
			}
		}


		private void SetParamValue(int aParamIndex, object aParamValue)
		{
			// The cast to the provider's parameter type depends on ConType matching the command
			// created in the constructor.
			if (ConType == ConnectionType.ctFirebird) ((FbParameter)Command.Parameters[aParamIndex]).Value = aParamValue;
			else
				if (ConType == ConnectionType.ctProstgres) ((NpgsqlParameter)Command.Parameters[aParamIndex]).Value = aParamValue;
		}


		private void SetParamValue(string aParamName, object aParamValue)
		{
			if (ConType == ConnectionType.ctFirebird) ((FbParameter)Command.Parameters[aParamName]).Value = aParamValue;
			else
				if (ConType == ConnectionType.ctProstgres) ((NpgsqlParameter)Command.Parameters[aParamName]).Value = aParamValue;
		}


		public int ExecuteNonQuery()
		{
			if (CheckPrepared())
			{
				int result = -1;
				try
				{
					result = Command.ExecuteNonQuery();
					// With CommitAnz 100, the 100th successful call commits, starts a new
					// transaction with the same IsoLevel, binds it to the command and resets the
					// counter to 0, so large loads commit in chunks.
					AktExecuteAnz++;
					if ((UseTransaktion) && (Transaktion != null))
					{
						if ((CommitAnz > 0) && (AktExecuteAnz >= CommitAnz))
						{
							Transaktion.Commit();
							// neue Transaktion
							Transaktion = DbUtils.GetDbTransaction(Connection, IsoLevel);
							Command.Transaction = Transaktion;
							AktExecuteAnz = 0;
						}
					}
				}
				catch (Exception e)
				{
					// The failed transaction is rolled back and cleared before the error is
					// rethrown; RaiseFehler always throws, so the return below is reached only on
					// success.
					if (UseTransaktion)
					{
						Transaktion.Rollback();
						Transaktion = null;
					}
					RaiseFehler("Ausführungsfehler: " + e.Message, e);
				}

				return result;
			}
			return -1;
		}

		/// <summary>
		/// ExecuteScalar and ExecuteReader do not count toward the batch commit.
		/// </summary>
		public object ExecuteScalar()
		{
			if (CheckPrepared())
			{
				object result = null;
				try
				{
					result = Command.ExecuteScalar();
				}
				catch (Exception e)
				{
					if (UseTransaktion)
					{
						Transaktion.Rollback();
						Transaktion = null;
					}
					RaiseFehler("Ausführungsfehler: " + e.Message, e);
				}

				return result;
			}
			return null;
		}


		public IDataReader ExecuteReader()
		{
			if (CheckPrepared())
			{
				IDataReader result = null;
				try
				{
					result = Command.ExecuteReader();
				}
				catch (Exception e)
				{
					if (UseTransaktion)
					{
						Transaktion.Rollback();
						Transaktion = null;
					}
					RaiseFehler("Ausführungsfehler: " + e.Message, e);
				}

				return result;
			}
			return null;
		}

		/// <summary>
		/// Builds a text dump of the SQL, the parameter count, and each parameter name with its
		/// value, for logs or error messages.
		/// </summary>
		public string GetData()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("SQL: ");
			sb.AppendLine(Command.CommandText);
			sb.Append("Parameter: Anz - ");
			sb.AppendLine(Command.Parameters.Count.ToString());
			foreach (IDbDataParameter para in Command.Parameters)
			{
				sb.Append(para.ParameterName);
				sb.Append(" -- ");
				sb.AppendLine(para.Value.ToString());
			}
			return sb.ToString();
		}

		#region Privat
		/// <summary>
		/// Throws when Prepare has not run; otherwise returns true.
		/// </summary>
		private bool CheckPrepared()
		{
			if (!IsPrepared) RaiseFehler("Statement noch nicht Prepared!", null);
			return IsPrepared;
		}
		/// <summary>
		/// Always throws a plain Exception, wrapping aException as inner exception when one is
		/// given.
		/// </summary>
		private void RaiseFehler(string aMsg, Exception aException)
		{
			if (aException == null) throw (new Exception(aMsg));
			else throw (new Exception(aMsg, aException));
		}
		#endregion
	}
}

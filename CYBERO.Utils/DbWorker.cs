/*
 * Wraps one parameterised SQL statement on a Firebird or Postgres connection so it can be prepared
 * once and executed many times, optionally inside a transaction that commits every N executions.
 * The expected order is: construct, build the SQL with Append, declare parameters with
 * AddParameter, open a connection with OpenConnection or supply one with SetConnection, call
 * Prepare, then set values and execute repeatedly, and finish with Close. Failures become a thrown
 * Exception through RaiseFehler, and an execution failure inside a transaction rolls it back
 * first.
 */
using System;
using System.Data;
using System.Text;

using FirebirdSql.Data.FirebirdClient;
using Npgsql;

namespace CYBERO.Utils
{
	/// <summary>
	/// Klasse fürs leichtere Arbeiten mit DB
	/// </summary>
	public class DbWorker
	{
		private bool UseTransaktion = false;
		private bool IsPrepared = false;
    private ConnectionType ConType;
		private IDbConnection Connection = null;
		private IDbTransaction Transaktion = null;
		private IsolationLevel IsoLevel = IsolationLevel.Unspecified;
		/// <summary>
		/// CommitAnz is the batch size for intermediate commits (0 disables them), and
		/// AktExecuteAnz counts successful executions since the last commit.
		/// </summary>
		private int CommitAnz = 0;
		private int AktExecuteAnz = 0;

		private System.Text.StringBuilder sql = new StringBuilder();
		/// <summary>
		/// One command object is reused for every execution; its parameter list keeps the order of
		/// the AddParameter calls, which the index-based setters rely on.
		/// </summary>
		private IDbCommand Command = null;
		private string CNSTR = "";

    public DbWorker (string aCNSTR, ConnectionType aConType)
		{
			this.ConType = aConType;
			this.CNSTR = aCNSTR;

      if (ConType == ConnectionType.ctFirebird)
      {
        this.Command = new FbCommand ();
      }
      else if(ConType == ConnectionType.ctProstgres)
      {
        this.Command = new NpgsqlCommand();
      }
    }

    /// <summary>
    /// aAnzTransaktionsCommit sets the batch size; with aTransaktion true, Prepare begins a
    /// transaction at aIsolationLevel if none was supplied.
    /// </summary>
    public DbWorker(string aCNSTR, ConnectionType aConType, bool aTransaktion, IsolationLevel aIsolationLevel, int aAnzTransaktionsCommit)
			: this(aCNSTR , aConType)
		{
			this.UseTransaktion = aTransaktion;
			this.CommitAnz = aAnzTransaktionsCommit;
			this.IsoLevel = aIsolationLevel;
		}
		
		public void Append(object aSQL)
		{
			sql.Append(aSQL);
		}
		
		public void AddParameter(DbType aType, string aParamName)
		{
			if(this.ConType == ConnectionType.ctFirebird)
            {
				FbParameter fbpara = new FbParameter();
				fbpara.ParameterName = aParamName;
				fbpara.DbType = aType;
				this.Command.Parameters.Add(fbpara);
		    }
			else if(this.ConType == ConnectionType.ctProstgres)
			{
				NpgsqlParameter fbpara = new NpgsqlParameter();
				fbpara.ParameterName = aParamName;
				fbpara.DbType = aType;
				this.Command.Parameters.Add(fbpara);
			}
		}
		
		public void AddParameters(DbType aType, params string[] aParamNames)
		{
			for(int i=0;i<aParamNames.Length;i++)
			{
				AddParameter(aType,aParamNames[i]);
			}
		}
		
		/// <summary>
		/// Maps a CLR type, nullable or not, to a DbType; double maps to DbType.Decimal, and any
		/// type not listed, such as bool, throws.
		/// </summary>
		public void AddParameter(Type aType, string aParamName)
		{
			if(aType == typeof(System.String))
				AddParameter(DbType.String, aParamName);
			else if(aType == typeof(System.Int16) || aType == typeof (System.Int16) || aType == typeof(Nullable<System.Int16>)|| aType == typeof(Nullable<System.Int16>))
				AddParameter(DbType.Int16, aParamName);
			else if(aType == typeof(System.Int32) || aType == typeof(Nullable<System.Int32>))
				AddParameter(DbType.Int32, aParamName);
			else if(aType == typeof(System.Int64) || aType == typeof(Nullable<System.Int64>))
				AddParameter(DbType.Int64, aParamName);
			else if(aType == typeof(System.Double)|| aType == typeof(Nullable<System.Double>))
				AddParameter(DbType.Decimal, aParamName);
			else if(aType == typeof(System.DateTime)|| aType == typeof(Nullable<System.DateTime>))
				AddParameter(DbType.DateTime, aParamName);
			else if (aType == typeof(System.Byte) || aType == typeof(Nullable<System.Byte>))
				AddParameter(DbType.Byte, aParamName);
			else if (aType == typeof(System.UInt16) || aType == typeof(Nullable<System.UInt16>))
				AddParameter(DbType.UInt16, aParamName);
			else if (aType == typeof(System.UInt32) || aType == typeof(Nullable<System.UInt32>))
				AddParameter(DbType.UInt32, aParamName);
			else if (aType == typeof(System.SByte) || aType == typeof(Nullable<System.SByte>))
				AddParameter(DbType.SByte, aParamName);
			else
				RaiseFehler("Type nicht erkannt! " + aType.ToString(),null);
		}
		
		/// <summary>
		/// Takes an existing connection and optional transaction instead of OpenConnection; the
		/// command is bound to them only in Prepare, and Close will still close this connection.
		/// </summary>
		public void SetConnection(IDbConnection aConnection, IDbTransaction aTransaction)
		{
			this.Connection = aConnection;
			this.Transaktion = aTransaction;
			if(aTransaction != null)
				this.UseTransaktion = true;
		}
		
		/// <summary>
		/// Unlike SetConnection, binds the transaction to the command at once, so it can replace a
		/// transaction between executions.
		/// </summary>
		public void SetTransaction(IDbTransaction aTransaction)
		{
			this.Transaktion = aTransaction;
			if(aTransaction != null)
				this.UseTransaktion = true;
			
			this.Command.Transaction = this.Transaktion;
		}
		
		public void Commit()
		{
			this.Transaktion.Commit();
		}

    public void Rollback()
    {
      this.Transaktion.Rollback();
    }

    public void OpenConnection()
		{
			if(CNSTR != "")
			{
				try
				{
					// The enum is cast to the DbUtils integer codes, so a connection is created
					// only when its numeric value matches one GetDbConnection handles; a null
					// result fails at Open and is reported through RaiseFehler.
					this.Connection = DbUtils.GetDbConnection((int)this.ConType, CNSTR);
					this.Connection.Open();
				}
				catch(Exception ex)
				{
					RaiseFehler("Error beim Connection öffnen: " + ex.Message,ex);
				}
			}
			else
			{
				RaiseFehler("Connectionstring wurde nicht angegeben!",null);
			}			
		}
		
		/// <summary>
		/// aCommit chooses commit or rollback of the current transaction, when transactions are in
		/// use and one is still held, before the connection is closed.
		/// </summary>
		public void Close(bool aCommit)
		{
			if(this.UseTransaktion && this.Transaktion != null)
			{
				if(aCommit)
					this.Transaktion.Commit();
				else
					this.Transaktion.Rollback();
			}

			if(this.Connection != null)
				this.Connection.Close();
		}
		
		public void Prepare()
		{
			if(this.Connection.State == ConnectionState.Open)
			{
				this.Command.Connection = Connection;
                if (this.UseTransaktion)
                {
                    // A transaction supplied through SetConnection or SetTransaction is reused; a
                    // new one at IsoLevel is begun only when none exists.
                    if (this.Transaktion == null)
                        this.Transaktion = DbUtils.GetDbTransaction(this.Connection, this.IsoLevel);
                    this.Command.Transaction = this.Transaktion;
                }

                // The SQL text is fixed here, so Append calls after Prepare take effect only once
                // Prepare runs again.
                this.Command.CommandText = this.sql.ToString();
				this.Command.Prepare();
				this.IsPrepared = true;
			}
			else
			{
				RaiseFehler("Connection nicht geöffnet!",null);
			}
		}
		
		public void SetParameter(string aParamName, object aParamValue)
		{
			if(CheckPrepared())
			{
				this.SetParamValue(aParamName,aParamValue);
			}
		}
		public void SetParameter(int aParamIndex, object aParamValue)
		{
			if(CheckPrepared())
			{
				this.SetParamValue(aParamIndex,aParamValue);
			}
		}
		public void SetParameters(params object[] aParamValues)
		{
			if(CheckPrepared())
			{
				for(int i=0;i<aParamValues.Length;i++)
				{
					this.SetParamValue(i,aParamValues[i]);
				}
			}
		}
		
		/// <summary>
		/// aLength acts as the exclusive end index: (2, 5, x) sets parameters 2, 3 and 4 to x.
		/// </summary>
		public void SetParameters(int aStart, int aLength, object aParamValue)
		{
			if(CheckPrepared())
			{
				for(int i=aStart; i<aLength; i++)
				{
					this.SetParamValue(i,aParamValue);
				}
			}
		}
		
		private void SetParamValue(int aParamIndex, object aParamValue)
		{
			if(this.ConType == ConnectionType.ctFirebird)
            {
				((FbParameter)this.Command.Parameters[aParamIndex]).Value = aParamValue;
		    }
			else if (this.ConType == ConnectionType.ctProstgres)
			{
				((NpgsqlParameter)this.Command.Parameters[aParamIndex]).Value = aParamValue;
			}
		}
		
		private void SetParamValue(string aParamName, object aParamValue)
		{
			if(this.ConType == ConnectionType.ctFirebird)
            {
				((FbParameter )this.Command.Parameters[aParamName]).Value = aParamValue;
		    }
			else if (this.ConType == ConnectionType.ctProstgres)
			{
				((NpgsqlParameter )this.Command.Parameters[aParamName]).Value = aParamValue;
			}
		}
		
		public int ExecuteNonQuery()
		{
			if(CheckPrepared())
			{
				int iAnz = -1;
				try
				{
					iAnz = this.Command.ExecuteNonQuery();
					this.AktExecuteAnz ++;
					// With CommitAnz 100 the transaction commits after the 100th, 200th and so on
					// execution; a fresh transaction at the same IsoLevel is then begun and bound
					// to the command, and the counter restarts at 0.
					if(this.UseTransaktion && this.Transaktion != null && this.CommitAnz > 0 && this.AktExecuteAnz >= this.CommitAnz)
					{
						this.Transaktion.Commit();
						this.Transaktion = DbUtils.GetDbTransaction(this.Connection,this.IsoLevel);
						this.Command.Transaction = this.Transaktion;
						this.AktExecuteAnz = 0;
					}
				}
				catch(Exception ex)
				{
					// Clearing the field makes a later Prepare begin a new transaction, and stops
					// batch commits until one is set.
					if(this.UseTransaktion)
					{
						this.Transaktion.Rollback();
						this.Transaktion = null;
					}
					RaiseFehler("Ausführungsfehler: " + ex.Message,ex);
				}
				
				return iAnz;
			}
			else
				return -1;
		}
		
		public object ExecuteScalar()
		{
			if(CheckPrepared())
			{
				object objReturn = null;
				try
				{
					objReturn = this.Command.ExecuteScalar();
				}
				catch(Exception ex)
				{
					if(this.UseTransaktion)
					{
						this.Transaktion.Rollback();
						this.Transaktion = null;
					}
					RaiseFehler("Ausführungsfehler: " + ex.Message,ex);
				}
				
				return objReturn;
			}
			else
				return null;
		}
		
		public IDataReader ExecuteReader()
		{
			if(CheckPrepared())
			{
				IDataReader reader = null;
				try
				{
					reader = this.Command.ExecuteReader();
				}
				catch(Exception ex)
				{
					if(this.UseTransaktion)
					{
						this.Transaktion.Rollback();
						this.Transaktion = null;
					}
					RaiseFehler("Ausführungsfehler: " + ex.Message,ex);
				}
				
				return reader;
			}
			else
				return null;
		}
		
		public string GetData() 
		{
			StringBuilder erg = new StringBuilder();
			
			erg.Append("SQL: ");
			erg.AppendLine(this.Command.CommandText);
			erg.Append("Parameter: Anz - ");
			erg.AppendLine(this.Command.Parameters.Count.ToString());
			foreach(IDbDataParameter  para in this.Command.Parameters)
			{
				erg.Append(para.ParameterName);
				erg.Append(" -- ");
				erg.AppendLine(para.Value.ToString());
			}
			
			return erg.ToString();
		}
		
		/// <summary>
		/// Throws through RaiseFehler when Prepare has not run, so it only ever returns true.
		/// </summary>
		private bool CheckPrepared()
		{
			if(!this.IsPrepared)
			{
				RaiseFehler("Statement noch nicht Prepared!",null);
			}

			return this.IsPrepared;
		}
		
		/// <summary>
		/// Always throws; the inner exception is attached when given, so the provider's original
		/// error is kept.
		/// </summary>
		private void RaiseFehler(string aMsg, Exception aException)
		{
			if(aException == null)
				throw new Exception(aMsg);
			else
				throw new Exception(aMsg,aException);
		}
	}
}

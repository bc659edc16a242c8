using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Xml;
using System.Text;
using System.Runtime.CompilerServices;
using FirebirdSql.Data.FirebirdClient;
using Npgsql;

namespace CYBERO.Utils
{
	public class DBScript: BaseObject
	{
		public String PackageFilename = "";
		public String CnStr = "";
		public int DB_Type = 2;

		public DBScript(String aFilename) : base()
		{			
			PackageFilename = aFilename;
		}

		// Scriptausfuehrung basierend auf XML-Datei starten
		public bool StartScript()
		{
			bool RetVal = false;
			try
			{
				// XML-Skriptdatei oeffnen
				XmlDocument doc = new XmlDocument();
				doc.Load(PackageFilename);
				XmlNodeList lst = doc.DocumentElement.ChildNodes;

				bool Success = true;
				String fname = "";
				foreach(XmlNode n in lst)
				{
					// Kommentare und andere Knoten überspringen
					if (!n.Name.ToUpper().Equals("SCRIPT") && !n.Name.ToUpper().Equals("IMPORT"))
						continue;
					Success = false;
					// SQL-Skript
					if (n.Name.ToUpper().Equals("SCRIPT"))
					{
						XmlNode attr = n.Attributes["filename"];
						if (attr != null)
						{
							fname = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(PackageFilename), attr.Value);
							WriteLog("Info", "DbScript.StartScript", "SQL-File: " + fname, 2);
							Success = Script(fname);
						}
					}
					else
					// Daten aus XML importieren
					if (n.Name.ToUpper().Equals("IMPORT"))
					{
						XmlNode attr = n.Attributes["filename"];
						if (attr != null)
						{
							fname = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(PackageFilename), attr.Value);
							WriteLog("info", "DbScript.StartScript", "Import-Data: " + fname, 2);
							Success = Import(fname);
						}
					}

					if (Success == false)
						break;
				}
				RetVal = Success;
			}
			catch(Exception e)
			{
				WriteLog("Error", "DbScript.StartScript", e.Message + Environment.NewLine + e.StackTrace, 0);
			}
			
			return RetVal;
		}

		// SQL-Skriptdatei ausfuehren
		private bool Script(String aFile)
		{
			bool RetVal = false;
			IDbConnection con = null;
			String curSql = "";
			try
			{
				con = DbUtils.GetDbConnection(DB_Type, CnStr);
				con.Open();
				
				XmlDocument doc = new XmlDocument();
				doc.Load(aFile);
				foreach(XmlNode n in doc.DocumentElement.ChildNodes)
				{
					if (n.Name.ToUpper().Equals("SQL"))
					{
						try
						{
							curSql = n.InnerText;							
							DbUtils.GetDbCommand(curSql, con).ExecuteNonQuery();
						}
						catch(FbException e)
						{
							if (e.ErrorCode == -2147467259)
							{
								WriteLog("Error", "DbScript.Script", "SQL: " + curSql, 0);
								WriteLog("Error", "DbScript.Script", "E.Message: " + e.Message, 0);
								WriteLog("Error", "DbScript.Script", "E.ErrorCode: " + e.ErrorCode.ToString(), 0);
								// ignore table exists 
							}
							else
								throw e;
						}
					}
				}
				RetVal = true;
			}
			catch(Exception ex)
			{
				WriteLog("Error", "DbScript.Script", "SQL: " + curSql + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace, 0);
			}
			finally
			{
				if ((con != null) && (con.State == ConnectionState.Open))
					con.Close();
			}
			return RetVal;
		}
		
		// XML-Datendatei importieren in Zieltabelle
		private bool Import(String aFile)
		{
			bool RetVal = false;
			IDbConnection con = null;
			try
			{
				con = DbUtils.GetDbConnection(DB_Type, CnStr);
				con.Open();
				
				XmlDocument doc = new XmlDocument();				
				doc.Load(aFile);

				// Importklassen erzeugen
				XmlNodeList lst = doc.DocumentElement.ChildNodes;
				Hashtable tables = new Hashtable();

				// Definition: Tabellen, Spalten und Typ einlesen				
				foreach(XmlNode n in lst)
				{
					if (n.Name.ToUpper().Equals("DEFINITION"))
					{
						foreach(XmlNode tn in n.ChildNodes)
						{
							XmlNode na = tn.Attributes["name"];
							if (na != null)
							{
								ImportTable imprec = new ImportTable();
                                imprec.OnLogV2 = WriteLog;
                                imprec.TableName = na.Value;

                                // Encoding einlesen
                                XmlNode enc = tn.Attributes["encoding"];
                                if (enc != null)
                                    imprec.SetEncoding(enc.Value);  

                                tables.Add(na.Value, imprec);
								foreach (XmlNode cn in tn.ChildNodes)
								{
									na = cn.Attributes["name"];
									XmlNode na2 = cn.Attributes["type"];
									if ((na != null) && (na2 != null))
									{
										imprec.AddColumn(na.Value, na2.Value);
									}
								}

								// PK-Status setzen
								imprec.CheckPK(con);
							}
						}
					}
					else
					// Daten der Tabellen einlesenl
					if(n.Name.ToUpper().Equals("DATA"))
					{
						foreach (XmlNode tn in n.ChildNodes)
						{
							XmlNode na = tn.Attributes["name"];
							if (na != null)
							{
								
								ImportTable imprec = (ImportTable)tables[na.Value];
								if (imprec != null)
								{
									foreach (XmlNode rn in tn.ChildNodes)
									{
										imprec.ClearValues();
										foreach (XmlNode cn in rn.ChildNodes)
										{
											XmlNode na2 = cn.Attributes["name"];
											XmlNode na3 = cn.Attributes["value"];
											if ((na2 != null) && (na3 != null))
											{
                                                String aType = imprec.GetType(na2.Value);
                                                String tmpVal = "";
                                                if (aType.Equals("memo") || aType.Equals("blob"))
                                                {
                                                    FileStream fStream = new FileStream(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(PackageFilename), na3.Value), System.IO.FileMode.Open, System.IO.FileAccess.Read);
                                                    StreamReader sr = new StreamReader(fStream, imprec.encoding);
                                                    tmpVal = sr.ReadToEnd();
                                                    sr.Close();
                                                    fStream.Close();
                                                }
                                                else
                                                    tmpVal = na3.Value;
                                                imprec.SetValue(na2.Value, tmpVal);
											}
										}
										imprec.PostRecord(con);
										
									}
								}
							}
						}
					}
				}
				RetVal = true;
			}
			catch (Exception ex)
			{
				WriteLog("Error", "DbScript.Import", ex.Message + Environment.NewLine + ex.StackTrace, 0);
			}
			finally
			{
				if ((con != null) && (con.State == ConnectionState.Open))
					con.Close();
			}
			return RetVal;
		}

	}

	// Tabelleninfos fuer den Datenimport
	class ImportTable : BaseObject
	{
		public String TableName = "";
		private ArrayList columns = new ArrayList(30);
		public Encoding encoding = Encoding.GetEncoding(1252);

#if NET
		// .NET (nicht Framework) kennt die Codepage 1252 erst mit dem CodePages-Provider
		static ImportTable()
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}
#endif

        public void SetEncoding(String aEncoding)
        {
            if (aEncoding == "UTF8")
                encoding = Encoding.UTF8;
            else
            {
                try
                {
                    Int32 enc = Convert.ToInt32(aEncoding);
                    encoding = Encoding.GetEncoding(enc);
                }
                catch
                {
                }
            }
        }

        public void AddColumn(String aName, String aTyp)
		{
			ImportColumn impcol = new ImportColumn();
			impcol.Name = aName;
			impcol.Typ = aTyp;
			columns.Add(impcol);
		}

		public void ClearValues()
		{
			foreach(var item in columns)
			{
				((ImportColumn)item).Value = "";
			}
		}

		public void SetValue(String aColumn, String aVal)
		{
			foreach(ImportColumn col in columns)
			{
				if (col.Name.Equals(aColumn))
				{
					col.Value = aVal;
					break;
				}
			}
		}
        public String GetType(String aColumn)
        {
            String RetVal = "";
            foreach (ImportColumn col in columns)
            {
                if (col.Name.Equals(aColumn))
                {
                    RetVal = col.Typ;
                    break;
                }
            }
            return RetVal;
        }

        public bool PostRecord(IDbConnection aCon)
		{		
			if (CheckDS(aCon))
			{
				Update(aCon);
			}
			else
			{
				Insert(aCon);
			}
			return true;
		}

		// PKs selektieren und Spaltenstatus anpassen
		public void CheckPK(IDbConnection con)
		{			
			IDbCommand cmd = DbUtils.GetDbCommand("select iseg.RDB$FIELD_NAME as Name\r\n" +
						"from RDB$RELATION_CONSTRAINTS RC\r\n" +
						"join rdb$index_segments iseg on iseg.RDB$INDEX_NAME=RC.RDB$INDEX_NAME\r\n" +
						"where RC.RDB$CONSTRAINT_TYPE='PRIMARY KEY'\r\n" +
						"and RC.RDB$RELATION_NAME=@TableName\r\n" +
						"order by iseg.RDB$FIELD_POSITION", con);
			IDbDataParameter tableParam = cmd.CreateParameter();
			tableParam.ParameterName = "@TableName";
			tableParam.Value = TableName;
			cmd.Parameters.Add(tableParam);
			IDataReader iread = cmd.ExecuteReader();
			String PKCols = "";
			while(iread.Read())
			{
				PKCols = iread.GetString(0).Trim();
				foreach(ImportColumn col in columns)
					if (col.Name.Equals(PKCols))
					{
						col.PK = true;
						break;
					}
						
			}
		}

		private bool CheckDS(IDbConnection aCon)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("select count(*) from ");
			sb.Append(TableName);
			sb.Append(" where ");
			int cnt = 0;
			foreach(ImportColumn col in columns)
			{
				if (col.PK)
				{
					if (cnt > 0)
					   sb.Append(" and ");
					sb.Append(GetCondition(col));
					cnt++;
				}
			}
			if (cnt > 0)
			{
				if (Convert.ToInt32(DbUtils.GetDbCommand(sb.ToString(), aCon).ExecuteScalar()) > 0)
					return true;
				else
					return false;
			}
			else
				return false;
		}

		// Insert-Statement mit Spaltennamen und Werten aufbauen
		private bool Insert(IDbConnection aCon)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("insert into ");
			sb.Append(TableName);
			sb.Append(" (");
			int cnt = 0;
			foreach(ImportColumn col in columns)
			{
				if (cnt > 0)
					sb.Append(", ");
				sb.Append(col.Name);
				cnt++;
			}
			sb.Append(") values (");
			cnt = 0;
			foreach(ImportColumn col in columns)
			{
				if (cnt > 0)
					sb.Append(", ");
				sb.Append(GetValue(col));
				cnt++;
			}
			sb.Append(")");
			try
			{
                IDbCommand cmd = DbUtils.GetDbCommand(sb.ToString(), aCon);
                cmd = CreateMemoParameters(cmd);
                cmd.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				WriteLog("Error", "ImportTable.Insert", sb.ToString() + Environment.NewLine + e.Message + Environment.NewLine + e.StackTrace, 0);
				throw e;
			}
			return true;
		}

		// Update-Statement mit Spaltennamen und Werten plus Bestimmung der PK-Werte aufbauen
		private bool Update(IDbConnection aCon)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("update ");
			sb.Append(TableName);
			sb.Append(" set ");
			int cnt = 0;
			foreach(ImportColumn col in columns)
			{
				if (cnt > 0)
					sb.Append(", ");
				sb.Append(GetAssignment(col));				
				cnt++;
			}
			sb.Append(" where ");
			cnt = 0;
			foreach(ImportColumn col in columns)
			{
				if (col.PK)
				{
					if (cnt > 0)
						sb.Append(" and ");
					sb.Append(GetCondition(col));
					cnt++;
				}
			}
			try
			{
                IDbCommand cmd = DbUtils.GetDbCommand(sb.ToString(), aCon);
                cmd = CreateMemoParameters(cmd);
                cmd.ExecuteNonQuery();
            }
            catch(Exception e)
            {
                WriteLog("Error", "ImportTable.Update", sb.ToString() + Environment.NewLine + e.Message + Environment.NewLine + e.StackTrace, 0);
                throw e;
            }
            return true;
        }

        private IDbCommand CreateMemoParameters(IDbCommand cmd)
        {
            try
            {
                foreach (ImportColumn col in columns)
                {
                    if (col.Typ.Equals("memo") || col.Typ.Equals("blob"))
                    {
                        if (col.Typ.Equals("memo"))
                        {
                            ((FbCommand)cmd).Parameters.Add(new FbParameter("@" + col.Name, FbDbType.VarChar));
                            if (!col.Value.Equals(""))
                                ((FbCommand)cmd).Parameters["@" + col.Name].Value = col.Value;
                            else
                                ((FbCommand)cmd).Parameters["@" + col.Name].Value = null;
                        }
                        else
                        {
                            if (!col.Value.Equals(""))
                            {
                                ((FbCommand)cmd).Parameters.Add(new FbParameter("@" + col.Name, FbDbType.Text));
                                ((FbCommand)cmd).Parameters["@" + col.Name].Value = col.Value;
                            }
                            else
                            {
                                ((FbCommand)cmd).Parameters.Add(new FbParameter("@" + col.Name, FbDbType.VarChar));
                                ((FbCommand)cmd).Parameters["@" + col.Name].Value = null;
                            }
                        }
                    }
                }
                cmd.Prepare();
            }
            catch
            {
            }
            return cmd;
        }

        private String GetCondition(ImportColumn aCol)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append(aCol.Name);
			if (aCol.Value.Equals(""))
				sb.Append(" is null");
			else
			{
				sb.Append(" = ");
				sb.Append(GetValue(aCol));
			}
			return sb.ToString();
		}

		private String GetAssignment(ImportColumn aCol)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append(aCol.Name);
			sb.Append(" = ");
			sb.Append(GetValue(aCol));
			
			return sb.ToString();
		}

		private String GetValue(ImportColumn aCol)
		{
			StringBuilder sb = new StringBuilder();

			if (aCol.Typ.Equals("string"))
			{
				sb.Append("'");
				sb.Append(aCol.Value.Replace("'", "''"));
				sb.Append("'");
			}
            else
                if ((aCol.Typ.Equals("memo")) || (aCol.Typ.Equals("blob")))
                sb.Append("@" + aCol.Name);
            else
                if ((aCol.Typ.Equals("datetime")) 
						|| (aCol.Typ.Equals("date")) 
						|| (aCol.Typ.Equals("time")) 
					)
			{
				if (aCol.Value != "")
				{
					sb.Append("'");
					sb.Append(aCol.Value.Replace("'", "''"));
					sb.Append("'");
				}else
					sb.Append("null");
			}
			else
				if ((aCol.Typ.Equals("integer"))
                        || (aCol.Typ.Equals("smallint"))
                        || (aCol.Typ.Equals("double")) 
						|| (aCol.Typ.Equals("float")))
			{
				if (aCol.Value != "")
				{
					String tmpNum = aCol.Value.Replace(",", ".");
					double parsed;
					if (!double.TryParse(tmpNum, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
						throw new FormatException("Invalid numeric value for column " + aCol.Name);
					sb.Append(tmpNum);
				}
				else
					sb.Append("null");
			}
			return sb.ToString();
		}
	}
	
	class ImportColumn
	{
		public String Name = "";
		public String Typ = "";
		public String Value = "";
		public bool PK = false;
	}
}

using System;
using CYBERO.Delegates;
using FirebirdSql.Data.FirebirdClient;
using Npgsql;
using System.Data;
using System.Text;
using System.Data.Common;

namespace CYBERO.Utils
{

  /// <summary>
  /// Builds SQL statements as text for several database types and runs each on a fresh connection
  /// that is closed afterwards. Errors are mostly logged and turned into 0, false or an empty table
  /// rather than thrown.
  /// </summary>
  public class SQLHelper
  {
    /// <summary>
    /// Receives every generated statement at LogLevels.SQL and every caught exception at ERROR or
    /// higher.
    /// </summary>
    public static CYBERO.Delegates.LoggingDelegate OnLog = null;

    /// <summary>
    /// DBType values passed to every method. Only ctFirebird and ctPostgres get dialect-specific
    /// SQL or column lookup; all others take the generic path.
    /// </summary>
    public const int ctOleDB = 1;
    public const int ctFirebird = 2;
    public const int ctPostgres = 3;
    public const int ctOdbc = 4;

    /// <summary>
    /// The connection string is kept and handed to DbUtils for every call.
    /// </summary>
    public SQLHelper(string aCnStr)
    {
      CnStr = aCnStr;
    }

    /// <summary>
    /// Selects datarows from DB in place, using a where, order by and join SQL-Syntax
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="columns"></param>
    /// <param name="where"></param>
    /// <param name="order"></param>
    /// <param name="join"></param>
    /// <returns></returns>
    public DataTable SELECT(int DBType, string table, string columns, string where, string order, int limit, string joinstate)
    {
      return pselect(DBType, table, columns, where, order, limit, joinstate);
    }

    /// <summary>
    /// Selects datarows from DB in place, using a where, order by SQL-Syntax
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="columns"></param>
    /// <param name="where"></param>
    /// <param name="order"></param>
    /// <returns></returns>
    public DataTable SELECT(int DBType, string table, string columns, string where, string order, int limit)
    {
      return pselect(DBType, table, columns, where, order, limit, "");
    }

    /// <summary>
    /// Selects datarows from DB in place, using a where, order by SQL-Syntax
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="columns"></param>
    /// <param name="where"></param>
    /// <param name="order"></param>
    /// <returns></returns>
    public DataTable SELECT(int DBType, string table, string columns,  string where, string order)
    {
      return pselect(DBType, table, columns, where, order, 0, "");
    }

    /// <summary>
    /// Selects datarows from DB in place, using a where SQL-Syntax
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="columns"></param>
    /// <param name="where"></param>
    /// <returns></returns>
    public DataTable SELECT(int DBType, string table, string columns, string where)
    {
      return pselect(DBType, table, columns, where, "", 0, "");
    }

    /// <summary>
    /// Selects datarows from DB in place
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="columns"></param>
    /// <returns></returns>
    public DataTable SELECT(int DBType, string table, string columns)
    {
      return pselect(DBType, table, columns, "", "", 0, "");
    }

    /// <summary>
    /// Selects datarows from DB in place
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <returns></returns>
    public DataTable SELECT(int DBType, string table)
    {
      return pselect(DBType, table, "*", "", "", 0, "");
    }

    /// <summary>
    /// Selects datarows from DB, columns are taken from the object
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="where"></param>
    /// <param name="order"></param>
    /// <returns></returns>
    public DataTable SELECT(int DBType, string table, object obj, string where, string order, int limit)
    {
      string columns = iselectObj(obj);
      return pselect(DBType, table, columns, where, order, limit, "");
    }

    /// <summary>
    /// Selects datarows from DB in place, using a where, order by SQL-Syntax
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="columns"></param>
    /// <param name="where"></param>
    /// <param name="order"></param>
    /// <returns></returns>
    public DataTable SELECT(int DBType, string table, object obj, string where, string order)
    {
      string columns = iselectObj(obj);
      return pselect(DBType, table, columns, where, order, 0, "");
    }

    /// <summary>
    /// Selects datarows from DB in place, using a where, order by SQL-Syntax
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="columns"></param>
    /// <param name="where"></param>
    /// <returns></returns>
    public DataTable SELECT(int DBType, string table, object obj, string where)
    {
      string columns = iselectObj(obj);

      return pselect(DBType, table, columns, where, "", 0, "");
    }

    /// <summary>
    /// Selects datarows from DB in place
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="columns"></param>
    /// <returns></returns>
    public DataTable SELECT(int DBType, string table, object obj)
    {
      string columns = iselectObj(obj);
      return pselect(DBType, table, columns, "", "", 0, "");
    }
    /// <summary>
    /// Runs the given SQL unchanged. Errors behave as in ExecuteQuery.
    /// </summary>
    public DataTable SELECT_ONLY(int DBType, string aSQL)
    {
      
      return ExecuteQuery(DBType, aSQL);
    }

    /// <summary>
    /// GetFields() without flags returns public fields only, static ones included; properties are
    /// ignored. Names are joined as "a, b, c" in reflection order. An object without public fields
    /// yields an empty column list.
    /// </summary>
    private static string iselectObj(object obj)
    {
      System.Reflection.FieldInfo[] objFields = obj.GetType().GetFields();

      string columns = "";
      foreach (System.Reflection.FieldInfo objField in objFields)
      {
        if (columns != "") columns += ", ";
        columns += objField.Name.ToString();
      }

      return columns;
    }



    /// <summary>
    /// Common select function
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="columns"></param>
    /// <param name="where"></param>
    /// <param name="order"></param>
    /// <param name="join"></param>
    /// <returns></returns>
    private DataTable pselect(int DBType, string table, string columns, string where, string order, int limit, string join)
    {
      DataTable tbl = new DataTable();
      StringBuilder sql = new StringBuilder();
      try
      {
        // Firebird puts the row limit before the column list ("select first 5 ..."). Every other
        // type gets a trailing " limit 5". A limit of 0 or less adds neither.
        if ((limit > 0) && (DBType == ctFirebird))
        {
          sql.Append("select first ");
          sql.Append(limit);
          sql.Append(" ");
        }
        else
        {
          sql.Append("select ");
        }
        sql.Append(columns);
        sql.Append(" from ");
        sql.Append(table);
        // The join text is always inserted between blanks, even when empty, so joinstate must
        // carry its own JOIN keyword.
        sql.Append(" " + join + " ");
        if (where != "")
        {
          sql.Append(" where ");
          sql.Append(where);
        }
        if (order != "")
        {
          sql.Append(" order by ");
          sql.Append(order);
        }
        if ((limit > 0) && (DBType != ctFirebird))
        {
          sql.Append(" limit ");
          sql.Append(limit);
        }
        sql.Append(";");
        SQLHelper.WriteLog(sql.ToString(), (int)LogLevels.SQL);
      }
      catch (Exception ex)
      {
        SQLHelper.WriteLog(ex.ToString(), (int)LogLevels.ERROR);
      }

      return ExecuteQuery(DBType, sql.ToString());
    }

    /// <summary>
    /// Never throws. An open or query failure is logged and an empty DataTable with no columns is
    /// returned, so callers see the same result as an empty query.
    /// </summary>
    private DataTable ExecuteQuery(int DBType, string aSQL)
    {
      DataTable ret = new DataTable();
      try
      {
        IDbConnection Connection = DbUtils.GetDbConnection(DBType, CnStr);
        Connection.Open();
        try
        {
          DbDataAdapter adap;
          adap = DbUtils.GetDataAdapter(DbUtils.GetDbCommand(aSQL, Connection));

          DataSet ds = new DataSet("ds0");
          adap.Fill(ds);

          // Only the first result set is returned; the adapter fills it as the DataSet's first
          // table.
          ret = ds.Tables[0];
        }
        catch (Exception ex)
        {
          SQLHelper.WriteLog(ex.ToString(), (int)LogLevels.ERROR);
        }
        finally
        {
          Connection.Close();
        }
      }
      catch (Exception ex)
      {
        SQLHelper.WriteLog("Error Open Connection", (int)LogLevels.ERROR);
        SQLHelper.WriteLog(ex.ToString(), (int)LogLevels.ERROR);
      }
      return ret;
    }

    /// <summary>
    /// Get aggregate function result
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="agg"></param>
    /// <param name="column"></param>
    /// <param name="where"></param>
    /// <returns></returns>
    public System.Object SELECT_AGGREGATE(int DBType, string table, string aggregate, string column, string where)
    {
      System.Object ret = pselect_agg(DBType, table, aggregate, column, where);

      return ret;
    }

    /// <summary>
    /// Get aggregate function result
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="agg"></param>
    /// <param name="column"></param>
    /// <returns></returns>
    public object SELECT_AGGREGATE(int DBType, string table, string aggregate, string column)
    {
      object ret = pselect_agg(DBType, table, aggregate, column, "");

      return ret;
    }

    /// <summary>
    /// Common select function for aggregates
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="agg"></param>
    /// <param name="column"></param>
    /// <param name="where"></param>
    /// <returns></returns>
    private System.Object pselect_agg(int DBType, string table, string aggregate, string column, string where)
    {
      System.Object ret = new System.Object();
      StringBuilder sql = new StringBuilder();
      try
      {
        sql.Append("select ");
        sql.Append(aggregate);
        sql.Append("(");
        sql.Append(column);
        sql.Append(")");
        sql.Append(" from ");
        sql.Append(table);
        if (where != "")
        {
          sql.Append(" where ");
          sql.Append(where);
        }
        sql.Append(";");
        SQLHelper.WriteLog(sql.ToString(), (int)LogLevels.SQL);
      }
      catch (Exception ex)
      {
        SQLHelper.WriteLog(ex.ToString(), (int)LogLevels.ERROR);
      }

      // Unlike ExecuteQuery, opening the connection sits outside the try, so a connection failure
      // propagates to the caller.
      IDbConnection Connection = DbUtils.GetDbConnection(DBType, CnStr);
      Connection.Open();
      try
      {
        // With no rows ExecuteScalar gives null, and an aggregate over no rows usually gives
        // DBNull.Value. If the command fails, the plain object created above is returned instead
        // of either.
        ret = DbUtils.GetDbCommand(sql.ToString(), Connection).ExecuteScalar();
      }
      catch (Exception ex)
      {
        SQLHelper.WriteLog(ex.ToString(), (int)LogLevels.ERROR);
      }
      finally
      {
        Connection.Close();
      }

      return ret;
    }

    /// <summary>
    /// fill an object (simple bridge pattern)
    /// </summary>
    /// <param name="obj">an object containing a member for each datatable column</param>
    /// <param name="tbl">the table containg the matching values</param>
    public Object SELECT_INTO(int DBType, string table, object obj, string where, string order)
    {
      string sql_columns = iselectObj(obj);
      // Limit 1 keeps only the first row; with Firebird this becomes "select first 1".
      DataTable TAB = pselect(DBType, table, sql_columns, where, order, 1, "");

      if (TAB.Rows.Count > 0)
      {
        System.Reflection.FieldInfo[] objFields = obj.GetType().GetFields();
        foreach (DataColumn col in TAB.Columns)
        {
          foreach (System.Reflection.FieldInfo objField in objFields)
          {
            // Columns are matched to fields case-insensitively and trimmed, so a field Name fills
            // a column NAME. DBNull is stored as null, which fails for value-type fields. Such a
            // failure is logged and only that field is skipped.
            if (objField.Name.ToUpper().Trim() == col.ColumnName.ToUpper().Trim())
            {
              try
              {
                object o;
                if (Convert.IsDBNull(TAB.Rows[0][col]))
                  o = null;
                else
                  o = TAB.Rows[0][col];
                objField.SetValue(obj, o);
              }
              catch (Exception ex)
              {
                SQLHelper.WriteLog(ex.ToString(), (int)LogLevels.ERROR);
              }
            }
          }
        }
      }
      // The same instance is returned after being filled in place. With no matching row every
      // field keeps its previous value.
      return obj;
    }

    /// <summary>
    /// Inserts a new record to DB in place
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="columns"></param>
    /// <param name="values"></param>
    /// <returns></returns>
    public int INSERT(int DBType, string table, string columns, string values)
    {
      return pinsert(DBType, table, columns, values, false);
    }


    /// <summary>
    /// Inserts a new record to DB, columns are taken from the object
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="columns"></param>
    /// <param name="values"></param>
    /// <returns></returns>
    public int INSERT(int DBType, string table, object obj)
    {
      int ret = 0;
      string columns = "";
      string values = "";

      System.Reflection.FieldInfo[] objFields = obj.GetType().GetFields();

      // Struktur der Tabelle holen
      DataTable table_columns = new DataTable();



      if (DBType == SQLHelper.ctFirebird)
      {
        try
        {
          // Firebird keeps unquoted identifiers upper-case in rdb$relation_fields, so the table
          // name is upper-cased before the compare.
          string w_table = "rdb$relation_name = '" + table.ToUpper().Trim().Replace("'", "''") + "'";
          table_columns = this.SELECT(SQLHelper.ctFirebird, "rdb$relation_fields", "rdb$field_name", w_table);
        }
        catch
        {
          WriteLog("Firebird Fehler SQL-HELPER.INSERT - Getting Columns", (int)LogLevels.FatalERROR);
        }
      }
      else if (DBType == SQLHelper.ctPostgres)
      {
        try
        {
          // Postgres keeps unquoted names lower-case. The name is used inside an anchored regex,
          // ^(name)$, so it must match pg_class.relname as a whole. Only tables visible on the
          // search path count.
          string w_table = "a.attnum > 0 AND NOT a.attisdropped AND a.attrelid = ( SELECT c.oid  FROM pg_catalog.pg_class c  LEFT JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace WHERE c.relname ~ '^(" + table.ToLower().Trim().Replace("'", "''") + ")$' AND pg_catalog.pg_table_is_visible(c.oid) )";
          table_columns = table_columns = this.SELECT(SQLHelper.ctPostgres, "pg_catalog.pg_attribute a ", "a.attname", w_table);
        }
        catch
        {
          WriteLog("Postgres Fehler SQL-HELPER.UPDATE - Getting Columns", (int)LogLevels.FatalERROR);
        }
      }

      // Sql-Statements zusammenstellen
      if (table_columns.Rows.Count > 0)
      {
        foreach (System.Reflection.FieldInfo objField in objFields)
        {
          bool found = false;
          for (int j = 0; j < table_columns.Rows.Count; j++)
          {
            // Field names and catalog names are compared trimmed and upper-cased, because Firebird
            // pads rdb$field_name with blanks.
            if (table_columns.Rows[j][0].ToString().ToUpper().Trim() == objField.Name.ToUpper().Trim())
            {
              found = true;
              break;
            }
          }
          if (found)
          {
            if (objField.GetValue(obj) != null)
            {
              if (columns != "") { columns += ", "; values += ", "; }
              columns += objField.Name.ToString();
              // Null fields were already left out of the column list, so the database default
              // applies to them. The object UPDATE writes NULL for the same fields instead.
              if (objField.FieldType.ToString().ToLower() == "system.string")
              {
                values += "'" + objField.GetValue(obj).ToString().Replace("'", "''") + "'";
              }
              else if (objField.FieldType.ToString().ToLower() == "system.datetime")
              {
                // DateTime.MinValue and DateTime.MaxValue stand for "no date" and are written as
                // SQL NULL. A value at exactly midnight is sent as a date only, e.g. 2024-03-07
                // 00:00 becomes '07.03.2024'. Any other time uses the current culture's ToString.
                if (Convert.ToDateTime(objField.GetValue(obj)) != DateTime.MinValue && Convert.ToDateTime(objField.GetValue(obj)) != DateTime.MaxValue)
                {
                  var cdt = Convert.ToDateTime(objField.GetValue(obj));
                  if (cdt.Hour == 0 && cdt.Minute == 0 && cdt.Second == 0)
                  {
                    values += "'" + cdt.ToString("dd.MM.yyyy") + "'";
                  }
                  else
                  {
                    values += "'" + cdt.ToString() + "'";
                  }
                }
                else
                {
                  values += "NULL";
                }
              }
              else if (objField.FieldType.ToString().ToLower() == "system.byte[]")
              {
                values += "NULL";
              }
              else if (objField.GetValue(obj).ToString().Contains(","))
              {
                values += objField.GetValue(obj).ToString().Replace(",", ".");
              }
              else
              {
                values += objField.GetValue(obj).ToString();
              }
            }
          }
        }
        if (columns.Length > 0 && values.Length > 0)
          ret = pinsert(DBType, table, columns, values, false);
      }

      return ret;
    }


    /// <summary>
    /// Inserts a new record to DB and returns the new ID
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="columns"></param>
    /// <param name="values"></param>
    /// <returns></returns>
    public int INSERT_RETID(int DBType, string table, string columns, string values)
    {
      return pinsert(DBType, table, columns, values, true);
    }


    /// <summary>
    /// Common insert function
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="columns"></param>
    /// <param name="all_values"></param>
    /// <returns></returns>
    private int pinsert(int DBType, string table, string columns, string values, bool RetNew)
    {
      int ret = 0;

      StringBuilder sql = new StringBuilder();
      try
      {
        sql.Append("insert into ");
        sql.Append(table);
        sql.Append(" ( ");
        sql.Append(columns);
        sql.Append(" ) values ( ");
        sql.Append(values);
        sql.Append(" )");
        // RETURNING id needs a column named id whose value converts to int. On any failure 0 is
        // returned, the same as "no rows affected".
        if (RetNew)
        {
          sql.Append(" RETURNING id");
        }
        SQLHelper.WriteLog(sql.ToString(), (int)LogLevels.SQL);
      }
      catch (Exception ex)
      {
        SQLHelper.WriteLog(ex.ToString(), (int)LogLevels.ERROR);
      }
      // Connection open errors are not caught here and reach the caller.
      IDbConnection Connection = DbUtils.GetDbConnection(DBType, CnStr);
      Connection.Open();
      try
      {
        var cmd = DbUtils.GetDbCommand(sql.ToString(), Connection);

        if (RetNew)
        {
          ret = Convert.ToInt32(cmd.ExecuteScalar());
        }
        else
        {
          ret = cmd.ExecuteNonQuery();
        }
      }
      catch (Exception ex)
      {
        SQLHelper.WriteLog(ex.ToString(), (int)LogLevels.ERROR);
      }
      finally
      {
        Connection.Close();
      }

      return ret;
    }

    /// <summary>
    /// Update a DB-Table in place
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="updatestr">columns and Values syntax for update statement</param>
    /// <param name="where">where clause, excluding the where</param>
    /// <returns></returns>
    public int UPDATE(int DBType, string table, string updatestr, string where)
    {
      return pupdate(DBType, table, updatestr, where);
    }

    /// <summary>
    /// Updates a record in the DB, columns are taken from the herein hosted object, left side of where-clause
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="where">situation on the left side of the where-clause</param>
    /// <returns></returns>
    public int UPDATE(int DBType, string table, object obj, string where)
    {
      // Struktur der Tabelle holen
      DataTable table_columns = new DataTable();
      int ret = 0;

      if (DBType == SQLHelper.ctFirebird)
      {
        try
        {
          string w_table = "rdb$relation_name = '" + table.ToUpper().Trim().Replace("'", "''") + "'";
          table_columns = this.SELECT(SQLHelper.ctFirebird, "rdb$relation_fields", "rdb$field_name", w_table);
        }
        catch
        {
          WriteLog("Firebird Fehler SQL-HELPER.INSERT - Getting Columns", (int)LogLevels.FatalERROR);
        }
      }
      else if (DBType == SQLHelper.ctPostgres)
      {
        try
        {
          string w_table = "a.attnum > 0 AND NOT a.attisdropped AND a.attrelid = ( SELECT c.oid  FROM pg_catalog.pg_class c  LEFT JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace WHERE c.relname ~ '^(" + table.ToLower().Trim().Replace("'", "''") + ")$' AND pg_catalog.pg_table_is_visible(c.oid) )";
          table_columns = table_columns = this.SELECT(SQLHelper.ctPostgres, "pg_catalog.pg_attribute a ", "a.attname", w_table);
        }
        catch
        {
          WriteLog("Postgres Fehler SQL-HELPER.UPDATE - Getting Columns", (int)LogLevels.FatalERROR);
        }
      }

      if (table_columns.Rows.Count > 0)
      {
        // Builds "col=value, ..." only for fields that exist in the table; an empty result means
        // no field matched.
        string updatestr = uselectObj(obj, table_columns);
        if (updatestr.Length > 0)
        {
          ret = pupdate(DBType, table, updatestr, where);
        }
        else
        {
          WriteLog("SQL-Update: ungültiger SQL-Code - Object", (int)LogLevels.WARNING);
        }
      }

      return ret;
    }

    public int UPDATE(int DBType, string table, object obj, System.Reflection.FieldInfo match)
    {
      int ret = 0;

      // Struktur der Tabelle holen
      DataTable table_columns = new DataTable();

      if (DBType == SQLHelper.ctFirebird)
      {
        try
        {
          string w_table = "rdb$relation_name = '" + table.ToUpper().Trim().Replace("'", "''") + "'";
          table_columns = this.SELECT(SQLHelper.ctFirebird, "rdb$relation_fields", "rdb$field_name", w_table);
        }
        catch
        {
          WriteLog("Firebird Fehler SQL-HELPER.UPDATE - Getting Columns", (int)LogLevels.FatalERROR);
        }
      }
      else if (DBType == SQLHelper.ctPostgres)
      {
        try
        {
          string w_table = "a.attnum > 0 AND NOT a.attisdropped AND a.attrelid = ( SELECT c.oid  FROM pg_catalog.pg_class c  LEFT JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace WHERE c.relname ~ '^(" + table.ToLower().Trim().Replace("'", "''") + ")$' AND pg_catalog.pg_table_is_visible(c.oid) )";
          table_columns = table_columns = this.SELECT(SQLHelper.ctPostgres, "pg_catalog.pg_attribute a ", "a.attname", w_table);
        }
        catch
        {
          WriteLog("Postgres Fehler SQL-HELPER.UPDATE - Getting Columns", (int)LogLevels.FatalERROR);
        }
      }

      if (table_columns.Rows.Count > 0)
      {
        string updatestr = uselectObj(obj, table_columns);
        // The key is sent as a bound parameter, while the SET values are still written into the
        // text.
        string where = match.Name.ToString() + "=@match";

        if (where.Length > 0)
        {
          if (updatestr.Length > 0)
          {
            // A null key is turned into DBNull.Value so pupdate still binds @match; pupdate skips
            // binding for a plain null.
            ret = pupdate(DBType, table, updatestr, where, match.GetValue(obj) ?? DBNull.Value);
          }
          else
          {
            WriteLog("SQL-Update: ungültiger SQL-Code Object (updatestr)", (int)LogLevels.WARNING);
          }
        }
        else
        {
          WriteLog("SQL-Update: ungültiger SQL-Code Object (where)", (int)LogLevels.WARNING);
        }
      }

      return ret;
    }


    /// <summary>
    /// Updates a record in the DB, columns are taken from the herein hosted DataTable, left side of where-clause, SQL-datatype-detection
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="tbl">DataTable with all mathing rows inside</param>
    /// <param name="match">column of the datatable to perform the where-condition</param>
    /// <returns>Updated Columns</returns>
    public int UPDATE(int DBType, string table, DataTable tbl, DataColumn match)
    {
      int ret = 0;

      for (int i = 0; i < tbl.Rows.Count; i++)
      {
        string updatestr = uselectRow(tbl.Rows[i]);
        // Caption is used as the column name for both the where text and the row lookup. The row
        // indexer looks up by ColumnName, so the two must be equal; Caption defaults to
        // ColumnName.
        string where = match.Caption.ToString() + "=@match";
        if (where.Length > 0)
        {
          if (updatestr.Length > 0)
          {
            // Each row runs as its own statement on its own connection, with no shared
            // transaction. The return value sums the affected rows over all rows.
            ret += pupdate(DBType, table, updatestr, where, tbl.Rows[i][match.Caption.ToString()]);
          }
          else
          {
            WriteLog("SQL-Update: ungültiger SQL-Code DataTable (updatestr)", (int)LogLevels.WARNING);
          }
        }
        else
        {
          WriteLog("SQL-Update: ungültiger SQL-Code DataTable (where)", (int)LogLevels.WARNING);
        }
      }

      return ret;
    }


    private static string uselectObj(object obj, DataTable table_columns)
    {
      System.Reflection.FieldInfo[] objFields = obj.GetType().GetFields();

      string values = "";
      foreach (System.Reflection.FieldInfo objField in objFields)
      {
        bool found = false;
        for (int j = 0; j < table_columns.Rows.Count; j++)
        {
          if (table_columns.Rows[j][0].ToString().ToUpper().Trim() == objField.Name.ToString().ToUpper().Trim())
          {
            found = true;
            break;
          }
        }
        if (found)
        {
          if (values != "") values += ", ";
          values += objField.Name.ToString();
          values += "=";
          // Here a null field is written as NULL, whereas the object INSERT leaves it out.
          if (objField.GetValue(obj) == null)
          {
            values += "NULL";
          }
          else if (objField.FieldType.ToString().ToLower() == "system.string")
          {
            values += "'" + objField.GetValue(obj).ToString().Replace("'", "''") + "'";
          }
          else if (objField.FieldType.ToString().ToLower() == "system.datetime")
          {
            if (Convert.ToDateTime(objField.GetValue(obj)) != DateTime.MinValue && Convert.ToDateTime(objField.GetValue(obj)) != DateTime.MaxValue)
            {
              var cdt = Convert.ToDateTime(objField.GetValue(obj));
              if (cdt.Hour == 0 && cdt.Minute == 0 && cdt.Second == 0)
              {
                values += "'" + cdt.ToString("dd.MM.yyyy") + "'";
              }
              else
              {
                values += "'" + cdt.ToString() + "'";
              }
            }
            else
            {
              values += "NULL";
            }
          }
          else if (objField.FieldType.ToString().ToLower() == "system.byte[]")
          {
            values += "NULL";
          }
          else if (objField.GetValue(obj).ToString().Contains(","))
          {
            values += objField.GetValue(obj).ToString().Replace(",", ".");
          }
          else
          {
            values += objField.GetValue(obj).ToString();
          }
        }
      }

      return values;
    }

    /// <summary>
    /// Every column of the row is written, the match column included. Any value whose text is
    /// empty, DBNull or an empty string, becomes NULL.
    /// </summary>
    private static string uselectRow(DataRow row)
    {
      string stmt = "";
      for (int i = 0; i < row.Table.Columns.Count; i++)
      {
        if (stmt != "") stmt += ", ";
        stmt += row.Table.Columns[i].Caption;
        stmt += "=";
        if (row[i].ToString().Length == 0)
        {
          stmt += "NULL";
        }
        else if ((row[i].GetType().ToString().ToLower() == "system.datetime") || (row[i].GetType().ToString().ToLower() == "system.string"))
        {
          stmt += "'" + row[i].ToString().Replace("'", "''") + "'";
        }
        else
        {
          stmt += Convert.ToString(row[i], System.Globalization.CultureInfo.InvariantCulture);
        }
      }
      return stmt;
    }


    /// <summary>
    /// Common update function
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="updatestr"></param>
    /// <param name="where"></param>
    /// <returns></returns>
    private int pupdate(int DBType, string table, string updatestr, string where, object aMatchValue = null)
    {
      int ret = 0;

      StringBuilder sql = new StringBuilder();
      try
      {
        sql.Append("update ");
        sql.Append(table);
        sql.Append(" set ");
        sql.Append(updatestr);
        sql.Append(" where ");
        sql.Append(where);
        sql.Append(";");
        SQLHelper.WriteLog(sql.ToString(), (int)LogLevels.SQL);
      }
      catch (Exception ex)
      {
        SQLHelper.WriteLog(ex.ToString(), (int)LogLevels.ERROR);
      }
      IDbConnection Connection = DbUtils.GetDbConnection(DBType, CnStr);
      Connection.Open();
      try
      {
        IDbCommand cmd = DbUtils.GetDbCommand(sql.ToString(), Connection);
        // Only a non-null value gets bound, so callers that filter on @match must pass
        // DBNull.Value rather than null, or the statement runs with an unbound parameter.
        if (aMatchValue != null) DbUtils.SetParam(cmd, "@match", aMatchValue);
        ret = cmd.ExecuteNonQuery();
      }
      catch (Exception ex)
      {
        SQLHelper.WriteLog(ex.ToString(), (int)LogLevels.ERROR);
      }
      finally
      {
        Connection.Close();
      }

      return ret;
    }


    /// <summary>
    /// Delete a record from
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="where"></param>
    /// <returns></returns>
    public int DELETE(int DBType, string table, string where)
    {
      return pdelete(DBType, table, where);
    }

    /// <summary>
    /// Common delete function
    /// </summary>
    /// <param name="DBType"></param>
    /// <param name="table"></param>
    /// <param name="where"></param>
    /// <returns></returns>
    private int pdelete(int DBType, string table, string where)
    {
      int ret = 0;

      StringBuilder sql = new StringBuilder();
      try
      {
        sql.Append("delete from ");
        sql.Append(table);
        // The where keyword is always emitted, so the caller must pass a condition.
        sql.Append(" where ");
        sql.Append(where);
        sql.Append(";");
        SQLHelper.WriteLog(sql.ToString(), (int)LogLevels.SQL);
      }
      catch (Exception ex)
      {
        SQLHelper.WriteLog(ex.ToString(), (int)LogLevels.ERROR);
      }
      IDbConnection Connection = DbUtils.GetDbConnection(DBType, CnStr);
      Connection.Open();
      try
      {
        ret = DbUtils.GetDbCommand(sql.ToString(), Connection).ExecuteNonQuery();
      }
      catch (Exception ex)
      {
        SQLHelper.WriteLog(ex.ToString(), (int)LogLevels.ERROR);
      }
      finally
      {
        Connection.Close();
      }

      return ret;
    }

    /// <summary>
    /// Returns true, if a table contains matching rows for the where syntax 
    /// </summary>
    /// <param name="DBType">The DBType, see class members</param>
    /// <param name="table">The referred table</param>
    /// <param name="where">the where clause syntax</param>
    /// <returns></returns>
    public bool EXISTS(int DBType, string table, string where)
    {
      return pexists(DBType, table, where);
    }
    private bool pexists(int DBType, string table, string where)
    {

      bool ret = false;
      object o = new object();

      StringBuilder sql = new StringBuilder();
      try
      {
        // Same dialect split as pselect: Firebird "first 1" before the columns, others "limit 1"
        // at the end.
        if (DBType == SQLHelper.ctFirebird)
        {
          sql.Append("select first 1 * ");
        }
        else
        {
          sql.Append("select * ");
        }
        sql.Append(" from ");
        sql.Append(table);
        if (where != "")
        {
          sql.Append(" where ");
          sql.Append(where);
        }
        if (DBType != SQLHelper.ctFirebird)
        {
          sql.Append(" limit 1");
        }
        sql.Append(";");
        SQLHelper.WriteLog(sql.ToString(), (int)LogLevels.SQL);
      }
      catch (Exception ex)
      {
        SQLHelper.WriteLog(ex.ToString(), (int)LogLevels.ERROR);
      }

      IDbConnection Connection = DbUtils.GetDbConnection(DBType, CnStr);
      Connection.Open();
      try
      {
        // ExecuteScalar returns the first column of the first row. A row whose first column is
        // NULL still yields DBNull.Value, which is not null, so any matching row counts as
        // existing.
        o = DbUtils.GetDbCommand(sql.ToString(), Connection).ExecuteScalar();

        if (o != null)
        { ret = true; }
        else
        { ret = false; }
      }
      catch (Exception ex)
      {
        SQLHelper.WriteLog(ex.ToString(), (int)LogLevels.ERROR);
      }
      finally
      {
        Connection.Close();
      }

      return ret;
    }

    public static void WriteLog(string aMsg, int aLevel)
    {
      // Logging is a no-op until OnLog is assigned. The delegate is static and shared by every
      // SQLHelper instance.
      if (OnLog != null)
      {
        OnLog(aMsg, aLevel);
      }
    }

    /// <summary>
    /// The username and session id are accepted but not passed on; only message and level reach
    /// OnLog.
    /// </summary>
    public static void WriteLog(string aMsg, int aLevel, string aUsername, uint aSessionID)
    {
      if (OnLog != null)
      {
        OnLog(aMsg, aLevel);
      }
    }

    private string CnStr = "";
  }
}

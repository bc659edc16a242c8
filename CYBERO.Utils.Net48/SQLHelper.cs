/*
 * Builds SQL text from table names, column lists, clauses and the public fields of plain objects,
 * runs it, and returns tables, scalars, affected-row counts or existence flags. Public methods
 * hand their arguments to private p-prefixed builders. Each builder assembles the statement in a
 * StringBuilder, sends it to the static OnLog hook at the SQL level, gets a connection for the
 * instance's connection string through DbUtils, executes, and closes the connection in finally.
 * The object-based INSERT and UPDATE first read the target table's column names from the Firebird
 * or Postgres catalog, so only fields matching a real column are written. Errors while executing a
 * command are logged rather than thrown, leaving the method's initial result such as 0, false or
 * an empty table.
 */
using System;
using System.Reflection;
using System.Data;
using System.Text;
using CYBERO.Delegates;

namespace CYBERO.Utils
{
	public class SQLHelper{

        /// <summary>
        /// Static, so one hook receives log output from every SQLHelper instance; while it is null,
        /// WriteLog drops every message.
        /// </summary>
        public static LoggingDelegate OnLog;

        /// <summary>
        /// Database type codes passed as DBType to DbUtils; inside this class only ctFirebird and
        /// ctPostgres change the generated SQL, and every type other than Firebird gets the
        /// trailing LIMIT form.
        /// </summary>
        public const int ctOleDB = 1;
        public const int ctFirebird = 2;
        public const int ctPostgres = 3;
        public const int ctOdbc = 4;

        /// <summary>
        /// Connection string set once in the constructor and handed to DbUtils.GetDbConnection for
        /// every statement this instance runs.
        /// </summary>
        string CnStr = "";

        public SQLHelper(string aCnStr) {
            CnStr = aCnStr;
        }
        
        #region SELECT
        /// <summary>
        /// joinstate is written verbatim between the table name and the where clause. The shorter
        /// overloads pass "" for it, 0 for limit (no row cap) and "" for a missing where or order,
        /// which leaves that clause out.
        /// </summary>
        public DataTable SELECT(int DBType, string table, string columns, string where, string order, int limit,string joinstate) {
            DataTable ret = new DataTable();
            ret = pselect(DBType, table, columns, where, order, limit, joinstate);
            return ret;
        }
        public DataTable SELECT(int DBType, string table, string columns, string where, string order, int limit){
            DataTable ret = new DataTable();
            ret = pselect(DBType, table, columns, where, order, limit,"");
            return ret;
        }

        public DataTable SELECT(int DBType, string table, string columns, string where, string order){
            DataTable ret = new DataTable();
            ret = pselect(DBType, table, columns, where, order, 0,"");
            return ret;
        }

        public DataTable SELECT(int DBType, string table, string columns, string where){
            DataTable ret = new DataTable();
            ret = pselect(DBType, table, columns, where, "", 0,"");
            return ret;
        }

        public DataTable SELECT(int DBType, string table, string columns){
            DataTable ret = new DataTable();
            ret = pselect(DBType, table, columns, "", "", 0,"");
            return ret;
        }

        public DataTable SELECT(int DBType, string table){
            DataTable ret = new DataTable();
            ret = pselect(DBType, table, "*", "", "", 0,"");
            return ret;
        }

        /// <summary>
        /// Columns are taken from obj's public field names via iselectObj; the values of those
        /// fields are not read.
        /// </summary>
        public DataTable SELECT(int DBType, string table, object obj, string where, string order, int limit){
            DataTable ret = new DataTable();
            string columns = iselectObj(obj);
            ret = pselect(DBType, table, columns, where, order, limit,"");
            return ret;
        }

        public DataTable SELECT(int DBType, string table, object obj, string where, string order){
            DataTable ret = new DataTable();
            string columns = iselectObj(obj);
            ret = pselect(DBType, table, columns, where, order, 0,"");
            return ret;
        }

        public DataTable SELECT(int DBType, string table, object obj, string where){
            DataTable ret = new DataTable();
            string columns = iselectObj(obj);
            ret = pselect(DBType, table, columns, where, "", 0,"");
            return ret;
        }

        public DataTable SELECT(int DBType, string table, object obj){
            DataTable ret = new DataTable();
            string columns = iselectObj(obj);
            ret = pselect(DBType, table, columns, "", "", 0,"");
            return ret;
        }

        /// <summary>
        /// Runs aSQL unchanged through ExecuteQuery, without sending it to the log.
        /// </summary>
        public DataTable SELECT_ONLY(int DBType, string aSQL){
            DataTable ret = new DataTable();
            ret = ExecuteQuery(DBType, aSQL);
            return ret;
        }

        /// <summary>
        /// Joins the names of the public fields returned by GetFields with ", ", so an object with
        /// public fields Id and Name gives "Id, Name". Properties are not included, and obj must
        /// not be null because GetType is called on it.
        /// </summary>
        private static string iselectObj(object obj) {
            string ret = "";
            Type type = obj.GetType();

            FieldInfo[] infos = type.GetFields();

            foreach (FieldInfo info in infos) {
                if (ret != "") {
                    ret += ", ";
                }
                ret += info.Name.ToString();
            }

            return ret;
        }

        /// <summary>
        /// Firebird caps rows with "first n" right after select, other types with a trailing "limit
        /// n"; a limit of 0 or less adds neither. For columns "a, b", table T, where "x=1", order
        /// "a" and limit 5, Firebird gives "select first 5 a, b from T   where x=1 order by a;" and
        /// Postgres "select a, b from T   where x=1 order by a limit 5;". The extra spaces come
        /// from the join slot, which is always written even when empty.
        /// </summary>
        private DataTable pselect(int DBType, string table, string columns, string where, string order, int limit, string join) {
            DataTable ret = new DataTable();

            StringBuilder sb = new StringBuilder();
            try {
                if (limit > 0 && DBType == SQLHelper.ctFirebird) {
                    sb.Append("select first ");
                    sb.Append(limit);
                    sb.Append(" ");
                }
                else
                    sb.Append("select ");

                sb.Append(columns);
                sb.Append(" from ");
                sb.Append(table);
                sb.Append(" "+join+" ");

                // Callers must pass "" rather than null to omit a clause: null is not equal to "",
                // so the keyword would still be appended with nothing after it.
                if (where != "") {
                    sb.Append(" where ");
                    sb.Append(where);
                }

                if (order != "") {
                    sb.Append(" order by ");
                    sb.Append(order);
                }
                if (limit > 0 && DBType != SQLHelper.ctFirebird) {
                    sb.Append(" limit ");
                    sb.Append(limit);
                }
                sb.Append(";");

                WriteLog(sb.ToString(), LogLevels.SQL);
            }
            catch(Exception ex) {
                WriteLog(ex.ToString(), LogLevels.exceptions);
            }
            ret = ExecuteQuery(DBType, sb.ToString());
            return ret;
        }

        /// <summary>
        /// Fills a DataSet through the provider's data adapter and returns only its first table. A
        /// failure while opening or executing is logged, not thrown, and the caller gets the
        /// DataTable created at the start, with no columns and no rows. This is why SELECT_INTO
        /// checks Rows.Count before reading.
        /// </summary>
        private DataTable ExecuteQuery(int DBType, string aSQL)
        {
            DataTable ret = new DataTable();
            try
            {
                IDbConnection sqlConn = DbUtils.GetDbConnection(DBType, CnStr);
                sqlConn.Open();
                try
                {
                    IDbCommand cmd = DbUtils.GetDbCommand(aSQL, sqlConn);
                    IDbDataAdapter adapter = DbUtils.GetDataAdapter(cmd);
                    DataSet set = new DataSet("ds0");
                    adapter.Fill(set);
                    ret = set.Tables[0];
                }
                catch (Exception ex)
                {
                    WriteLog(ex.ToString(), LogLevels.exceptions);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
            catch (Exception ex)
            {
                // Reached when getting or opening the connection throws, so the log shows which
                // stage failed ahead of the exception text.
                WriteLog("Error Open Connection", LogLevels.exceptions);
                WriteLog(ex.ToString(), LogLevels.exceptions);
            }
            return ret;
        }

        #endregion

        #region SELECT-AGGREGATE
        //Select Aggregatfunktion 
        public object SELECT_AGGREGATE(int DBType, string table, string aggregate, string column, string where) {
            object ret = new object();
            ret = pselect_agg(DBType, table, aggregate, column, where);
            return ret;
        }

        public object SELECT_AGGREGATE(int DBType, string table, string aggregate, string column) {
            object ret = new object();
            ret = pselect_agg(DBType, table, aggregate, column, "");
            return ret;
        }

        /// <summary>
        /// Builds "select aggregate(column) from table[ where ...];", so aggregate "max", column
        /// "id", table T and no where give "select max(id) from T;". It returns ExecuteScalar's
        /// single cell, which is DBNull.Value for a NULL result such as max over no rows. If the
        /// command fails, the plain object created at the start is returned, so callers should
        /// check the type before converting.
        /// </summary>
        private object pselect_agg(int DBType, string table, string aggregate, string column, string where) {
            object val = new object();
            StringBuilder sb = new StringBuilder();
            try {
                sb.Append("select ");
                sb.Append(aggregate);
                sb.Append("(");
                sb.Append(column);
                sb.Append(")");
                sb.Append(" from ");
                sb.Append(table);

                if (where != "") {
                    sb.Append(" where ");
                    sb.Append(where);
                }
                sb.Append(";");

                WriteLog(sb.ToString(), LogLevels.SQL);
            }
            catch (Exception e) {
                WriteLog(e.ToString(), LogLevels.exceptions);
            }

            // Open sits outside the try, unlike in ExecuteQuery, so a failure to connect reaches
            // the caller instead of being logged.
            IDbConnection sqlConn = DbUtils.GetDbConnection(DBType, CnStr);
            sqlConn.Open();

            try {
                IDbCommand cmd = DbUtils.GetDbCommand(sb.ToString(), sqlConn);
                val = cmd.ExecuteScalar();
            }
            catch (Exception e) {
                WriteLog(e.ToString(), LogLevels.exceptions);
            }
            finally {
                sqlConn.Close();
            }
            return val;
        }
        #endregion

        #region SELECT_INTO

        /// <summary>
        /// Reads at most one row (limit 1) for obj's public field names. Each returned column is
        /// copied into the field whose name matches it, ignoring case and surrounding spaces, with
        /// DBNull turned into null. The same obj instance is filled in place and returned; if no
        /// row matched or the query failed, it comes back unchanged. A field whose SetValue throws,
        /// for example on a value that cannot be assigned to the field's type, is logged and left
        /// as it was, while the other fields are still copied.
        /// </summary>
        public object SELECT_INTO(int DBType, string table, object obj, string where, string order) {
            string ret = "";

            ret = iselectObj(obj);
            DataTable aTable = pselect(DBType, table, ret, where, order, 1,"");
            if (aTable.Rows.Count > 0) {
                Type type = obj.GetType();
                FieldInfo[] fields = type.GetFields();
           
                foreach (DataColumn col in aTable.Columns) {
                    foreach (FieldInfo fi in fields) {
                        if (fi.Name.ToUpper().Trim() == col.ColumnName.ToUpper().Trim()) {
                            try {
                                object val;
                                if (Convert.IsDBNull(aTable.Rows[0][col])) {
                                    val = null;
                                }
                                else {
                                    val = aTable.Rows[0][col];
                                }
                                fi.SetValue(obj, val);
                            }
                            catch (Exception ex) {
                                WriteLog(ex.ToString(), LogLevels.exceptions);
                            }
                        }
                    }
                }                
            }
            return obj;
        }
        #endregion

        #region INSERT
        public int INSERT(int DBType, string table, string columns, string values) {
            int ret = 0;
            ret = pinsert(DBType, table, columns, values, false);
            return ret;
        }

        /// <summary>
        /// Writes only fields whose name matches a column of the target table (case-insensitive,
        /// trimmed) and whose value is not null; null fields are left out of both lists. The column
        /// list is read from the catalog only for Firebird and Postgres. For any other DBType the
        /// table stays empty, nothing runs, and 0 is returned.
        /// </summary>
        public int INSERT(int DBType, string table, object obj) {
            int ret = 0;
            string columns = "";
            string values = "";

            Type type = obj.GetType();
            FieldInfo[] infos = type.GetFields();

            //Select table_columns
            DataTable table_columns = new DataTable();
            if (DBType == SQLHelper.ctFirebird) {
                try {
                    // Firebird stores unquoted identifiers in upper case, hence ToUpper, and
                    // single quotes are doubled so the name stays inside the literal. Catalog
                    // field names come back padded with spaces, which the Trim in the matching
                    // loop strips.
                    string w = "rdb$relation_name = '"+table.ToUpper().Trim().Replace("'", "''")+"'";
                    table_columns = SELECT(SQLHelper.ctFirebird, "rdb$relation_fields", "rdb$field_name", w);
                }
                catch {
                    WriteLog("Firebird Fehler SQL-HELPER.INSERT - Getting Columns", LogLevels.Error);
                }
            }
            else if (DBType == SQLHelper.ctPostgres)
            {
                try
                {
                    // Selects the table's live user columns: attnum > 0 drops system columns, NOT
                    // attisdropped drops deleted ones, and pg_table_is_visible limits the match to
                    // a table reachable through the search path. relname is matched by an anchored
                    // regex on the lower-cased name, because Postgres folds unquoted names to
                    // lower case.
                    string w = "a.attnum > 0 AND NOT a.attisdropped AND a.attrelid = ( SELECT c.oid " +
                               " FROM pg_catalog.pg_class c " +
                               " LEFT JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace WHERE c.relname ~ '^(" + table.ToLower().Trim().Replace("'", "''") + ")$' " +
                               " AND pg_catalog.pg_table_is_visible(c.oid) )";
                    table_columns = table_columns = SELECT(SQLHelper.ctPostgres, "pg_catalog.pg_attribute a ",
                                                            "a.attname", w);
                }
                catch
                {
                    WriteLog("Postgres Fehler SQL-HELPER.UPDATE - Getting Columns", LogLevels.Error);
                }
            }
            // An empty result here, whether from an unknown table, a failed lookup or another
            // DBType, means nothing is inserted.
            if (table_columns.Rows.Count > 0)
            {

                foreach (FieldInfo info in infos)
                {
                    bool found = false;
                    for (int i = 0; i < table_columns.Rows.Count; i++)
                    {
                        if (table_columns.Rows[i][0].ToString().ToUpper().Trim() == info.Name.ToUpper().Trim())
                        {
                            found = true;
                            break;
                        }
                    }
                    if (found)
                    {
                        if (info.GetValue(obj) != null)
                        {
                            if (columns != "")
                            {
                                columns += ", ";
                                values += ", ";
                            }
                            columns += info.Name.ToString();
                            // Literals are chosen by field type; strings are quoted with inner
                            // quotes doubled, so O'Neil becomes 'O''Neil'.
                            if (info.FieldType.ToString().ToLower() == "system.string")
                            {
                                values = values + "'" + info.GetValue(obj).ToString().Replace("'", "''") + "'";
                            }
                            else if (info.FieldType.ToString().ToLower() == "system.datetime")
                            {
                                // DateTime.MinValue, the value of an unset field, and MaxValue are
                                // written as NULL. A value at exactly midnight is written as
                                // 'dd.MM.yyyy'; any other uses DateTime.ToString() in the current
                                // culture, which the database must be able to parse.
                                if (Convert.ToDateTime(info.GetValue(obj)) != System.DateTime.MinValue &&
                                    Convert.ToDateTime(info.GetValue(obj)) != System.DateTime.MaxValue)
                                {
                                    DateTime v = Convert.ToDateTime(info.GetValue(obj));
                                    if (v.Hour == 0 && v.Minute == 0 && v.Second == 0)
                                        values = values + "'" + v.ToString("dd.MM.yyyy") + "'";
                                    else
                                        values = values + "'" + v.ToString() + "'";
                                }
                                else
                                    values += "NULL";
                            }
                            else if (info.FieldType.ToString().ToLower() == "system.byte[]")
                            {
                                values += "NULL";
                            }
                            else if (info.GetValue(obj).ToString().Contains(","))
                            {
                                // Other values use ToString() in the current culture, with commas
                                // replaced by dots, so a decimal shown as "3,5" under a
                                // comma-decimal culture is written 3.5.
                                values += info.GetValue(obj).ToString().Replace(",", ".");
                            }
                            else
                            {
                                values += info.GetValue(obj).ToString();
                            }
                        }
                    }
                }                
                // Without this check, an object with no qualifying fields would produce "insert
                // into T (  ) values (  )".
                if (columns.Length > 0 && values.Length > 0) {
                    ret = pinsert(DBType, table, columns, values, false);
                }
            }
            return ret; 
        }

        /// <summary>
        /// Appends " RETURNING id" and returns the new row's id from ExecuteScalar, so the table
        /// needs a column named id; values is used verbatim, as in the string INSERT.
        /// </summary>
        public int INSERT_RETID(int DBType, string table, string columns, string values)
        {
            return pinsert(DBType, table, columns, values, true);
        }

        /// <summary>
        /// The statement gets no trailing semicolon; RETURNING id is appended directly after the
        /// closing parenthesis. With RetNew false the result is ExecuteNonQuery's affected-row
        /// count, and a failed command gives 0.
        /// </summary>
        private int pinsert(int DBType, string table, string columns, string values, bool RetNew) {
            int ret = 0;
            StringBuilder sb = new StringBuilder();

            try {

                sb.Append("insert into ");
                sb.Append(table);
                sb.Append(" ( ");
                sb.Append(columns);
                sb.Append(" ) values ( ");
                sb.Append(values);
                sb.Append(" )");
                if (RetNew)
                    sb.Append(" RETURNING id");
                WriteLog(sb.ToString(), LogLevels.SQL);
            }
            catch (Exception e) {
                WriteLog(e.ToString(), LogLevels.exceptions);
            }

            IDbConnection sqlConn = DbUtils.GetDbConnection(DBType, CnStr);
            sqlConn.Open();

            try {
                IDbCommand cmd = DbUtils.GetDbCommand(sb.ToString(), sqlConn);
                // Convert.ToInt32 throws on a DBNull id; the catch below logs that and 0 is
                // returned.
                if (RetNew)
                    ret = Convert.ToInt32(cmd.ExecuteScalar());
                else
                    ret = cmd.ExecuteNonQuery();
            }
            catch (Exception e) {
                WriteLog(e.ToString(), LogLevels.exceptions);
            }
            finally {
                sqlConn.Close();
            }
            return ret;
        }
        #endregion

        #region UPDATE

        /// <summary>
        /// updatestr is the raw "col=value, ..." list and where the raw condition; both go into the
        /// statement unchanged.
        /// </summary>
        public int UPDATE(int DBType, string table, string updatestr, string where)
        {
            int ret = 0;
            ret = pupdate(DBType, table, updatestr, where);
            return ret;
        }

        //Update mit object Parameter über table_columns
        public int UPDATE(int DBType, string table, object obj, string where) {
            DataTable table_columns = new DataTable();
            int ret = 0;

            //Select Firebird table_columns
            if (DBType == SQLHelper.ctFirebird) {
                try
                {
                    string w = "rdb$relation_name = '" + table.ToUpper().Trim().Replace("'", "''") + "'";
                    table_columns = SELECT(SQLHelper.ctFirebird, "rdb$relation_fields", "rdb$field_name", w);
                }
                catch {
                    WriteLog("Firebird Fehler SQL-HELPER.INSERT - Getting Columns", LogLevels.Error);
                }
            }
            //Select Postgres table_columns
            else if (DBType == SQLHelper.ctPostgres)
            {
                try
                {
                    string w = "a.attnum > 0 AND NOT a.attisdropped AND a.attrelid = ( SELECT c.oid " +
                           " FROM pg_catalog.pg_class c " +
                           " LEFT JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace WHERE c.relname ~ '^(" + table.ToLower().Trim().Replace("'", "''") + ")$' " +
                           " AND pg_catalog.pg_table_is_visible(c.oid) )";
                    table_columns = table_columns = SELECT(SQLHelper.ctPostgres, "pg_catalog.pg_attribute a ",
                                                            "a.attname", w);
                }
                catch
                {
                    WriteLog("Postgres Fehler SQL-HELPER.UPDATE - Getting Columns", LogLevels.Error);
                }
            }
            if (table_columns.Rows.Count > 0) { 
                string updatestr = uselectObj(obj, table_columns);
                if (updatestr.Length > 0) {
                    ret = pupdate(DBType, table, updatestr, where);
                }
                else {
                    WriteLog("SQL-Update: ungültiger SQL-Code - Object", LogLevels.Debug);
                }
            }
            return ret;
        }

        //Update mit match als Index (where-Clausel einfacher zu bilden)
        public int UPDATE(int DBType, string table, object obj, FieldInfo match){
            int ret = 0;
            DataTable table_columns = new DataTable();

            //Select Firebird table_columns
            if (DBType == SQLHelper.ctFirebird){
                try
                {
                    string w = "rdb$relation_name = '" + table.ToUpper().Trim().Replace("'", "''") + "'";
                    table_columns = SELECT(SQLHelper.ctFirebird, "rdb$relation_fields", "rdb$field_name", w);
                }
                catch
                {
                    WriteLog("Firebird Fehler SQL-HELPER.UPDATE - Getting Columns", LogLevels.Error);
                }
            }
            //Select Postgres table_columns
            else if (DBType == SQLHelper.ctPostgres)
            {
                try
                {
                    string w = "a.attnum > 0 AND NOT a.attisdropped AND a.attrelid = ( SELECT c.oid " +
                               " FROM pg_catalog.pg_class c " +
                               " LEFT JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace WHERE c.relname ~ '^(" + table.ToLower().Trim().Replace("'", "''") + ")$' " +
                               " AND pg_catalog.pg_table_is_visible(c.oid) )";
                    table_columns = table_columns = SELECT(SQLHelper.ctPostgres, "pg_catalog.pg_attribute a ",
                                                            "a.attname", w);
                }
                catch
                {
                    WriteLog("Postgres Fehler SQL-HELPER.UPDATE - Getting Columns", LogLevels.Error);
                }
            }
            if (table_columns.Rows.Count > 0) { 
                string updatestr = uselectObj(obj, table_columns);
                string awhere = match.Name.ToString() + "=@match";

                if (awhere.Length > 0)
                {
                    if (updatestr.Length > 0)
                    {
                        ret = pupdate(DBType, table, updatestr, awhere, match.GetValue(obj) ?? DBNull.Value);
                    }
                    else
                    {
                        WriteLog("SQL-Update: ungültiger SQL-Code Object (updatestr)", LogLevels.Debug);
                    }
                }
                else {
                    WriteLog("SQL-Update: ungültiger SQL-Code Object (where)", LogLevels.Debug);
                }
            }
            return ret;
        }

        //Update Mehrere Datensätze Datatable mit match als Index (where-Clausel einfacher zu bilden)
        public int UPDATE(int DBType, string table, DataTable tbl, DataColumn match){
            int ret = 0;
            for(int i=0;i<tbl.Rows.Count;i++){
                string updatestr = uselectRow(tbl.Rows[i]);
                string awhere = match.Caption.ToString() + "=@match";

                if (awhere.Length > 0){
                    // The row's match cell is bound as @match; an empty cell holds DBNull.Value
                    // rather than null, so pupdate still binds it.
                    if (updatestr.Length > 0)
                        ret+=pupdate(DBType, table, updatestr, awhere, tbl.Rows[i][match.Caption.ToString()]);
                    else{
                        WriteLog("SQL-Update: ungültiger SQL-Code DataTable (updatestr)", LogLevels.Debug);
                    }
                }
                else {
                    WriteLog("SQL-Update: ungültiger SQL-Code DataTable (where)", LogLevels.Debug);
                }
            }
            return ret;
        }

        //Generata Columns und Values
        private static string uselectObj(object obj, DataTable table_columns) {
            string uselectstr = "";
            Type type = obj.GetType();
            FieldInfo[] infos = type.GetFields();
            foreach (FieldInfo info in infos) {

                //check for existing table column
                bool found = false;
                for (int i = 0; i < table_columns.Rows.Count; i++) {
                    if (table_columns.Rows[i][0].ToString().ToUpper().Trim() == info.Name.ToString().ToUpper().Trim()) {
                        found = true;
                        break;
                    }
                }
                if (found) {
                    if (uselectstr != "") {
                        uselectstr += ", ";
                    }
                    uselectstr += info.Name.ToString();
                    uselectstr += "=";

                    if (info.GetValue(obj) == null) {
                        uselectstr += "NULL";
                    }
                    else if (info.FieldType.ToString().ToLower() == "system.string") {
                        uselectstr = uselectstr + "'" + info.GetValue(obj).ToString().Replace("'", "''") + "'";
                    }
                    else if (info.FieldType.ToString().ToLower() == "system.datetime") {
                        if (Convert.ToDateTime(info.GetValue(obj)) != System.DateTime.MinValue && Convert.ToDateTime(info.GetValue(obj)) != System.DateTime.MaxValue) {
                            DateTime v = Convert.ToDateTime(info.GetValue(obj));
                            if (v.Hour == 0 && v.Minute == 0 && v.Second == 0)
                                uselectstr = uselectstr + "'" + v.ToString("dd.MM.yyyy") + "'";
                            else
                                uselectstr = uselectstr + "'" + v.ToString() + "'";
                        }
                        else
                            uselectstr += "NULL";
                    }
                    else if (info.FieldType.ToString().ToLower() == "system.byte[]") {
                        uselectstr += "NULL";
                    }
                    else if (info.GetValue(obj).ToString().Contains(",")) {
                        uselectstr += info.GetValue(obj).ToString().Replace(",", ".");
                    }
                    else {
                        uselectstr += info.GetValue(obj).ToString();
                    }
                }
            }
            return uselectstr;
        }

        /// <summary>
        /// Turns every column of the row into "caption=literal". Cells whose text is empty, which
        /// covers DBNull and empty strings, become NULL. DateTime and string cells are quoted,
        /// DateTime in the current culture's ToString format; other types use the invariant
        /// culture, so a decimal 3.5 is written 3.5 whatever the thread culture. Unlike uselectObj,
        /// DateTime.MinValue is quoted rather than written as NULL.
        /// </summary>
        private static string uselectRow(DataRow row){
            string uselectstr="";
            for(int i=0; i<row.Table.Columns.Count;i++){
                if (uselectstr != "") {
                    uselectstr += ", ";
                }
                uselectstr += row.Table.Columns[i].Caption;
                uselectstr += "=";
                if (row[i].ToString().Length==0) {
                    uselectstr += "NULL";
                }else if (row[i].GetType().ToString().ToLower() == "system.datetime" || row[i].GetType().ToString().ToLower() == "system.string"){
                    uselectstr = uselectstr + "'" + row[i].ToString().Replace("'", "''") + "'";
                }else{
                    uselectstr += Convert.ToString(row[i], System.Globalization.CultureInfo.InvariantCulture);
                }                
            }
            return uselectstr;
        }

        private int pupdate(int DBType, string table, string updatestr, string where, object aMatchValue = null) {
            int ret = 0;
            StringBuilder sb = new StringBuilder();
            try {

                sb.Append("update ");
                sb.Append(table);
                sb.Append(" set ");
                sb.Append(updatestr);
                sb.Append(" where ");
                sb.Append(where);
                sb.Append(";");

                WriteLog(sb.ToString(), LogLevels.SQL);

            }
            catch (Exception e) {
                WriteLog(e.ToString(), LogLevels.exceptions);

            }

            IDbConnection sqlConn = DbUtils.GetDbConnection(DBType, CnStr);
            sqlConn.Open();
            try {
                IDbCommand cmd = DbUtils.GetDbCommand(sb.ToString(), sqlConn);
                if (aMatchValue != null) DbUtils.SetParam(cmd, "@match", aMatchValue);
                ret = cmd.ExecuteNonQuery();
            }
            catch (Exception e) {
                WriteLog(e.ToString(), LogLevels.exceptions);
            }
            finally {
                sqlConn.Close();
            }
            return ret;
        }
        #endregion

        #region DELETE
        /// <summary>
        /// Deletes every row matching where, which is inserted verbatim, and returns the
        /// affected-row count, or 0 if the command fails.
        /// </summary>
        public int DELETE(int DBType, string table, string where) {
            int ret = 0;
            ret = pdelete(DBType, table, where);
            return ret;
        }

        private int pdelete(int DBType, string table, string where) {
            int ret = 0;
            StringBuilder sb = new StringBuilder();
            try {
                sb.Append("delete from ");
                sb.Append(table);
                sb.Append(" where ");
                sb.Append(where);
                sb.Append(";");
                WriteLog(sb.ToString(), LogLevels.SQL);
            }
            catch (Exception e) {
                WriteLog(e.ToString(), LogLevels.exceptions);
            }

            IDbConnection sqlConn = DbUtils.GetDbConnection(DBType, CnStr);
            sqlConn.Open();
            try {
                IDbCommand cmd = DbUtils.GetDbCommand(sb.ToString(), sqlConn);
                ret = cmd.ExecuteNonQuery();
            }
            catch (Exception e) {
                WriteLog(e.ToString(), LogLevels.exceptions);
            }
            finally {
                sqlConn.Close();
            }

            return ret;
        }
        #endregion

        #region EXISTS
        public bool EXISTS(int DBType, string table, string where) {
            bool ret = false;
            ret = pexists(DBType, table, where);
            return ret;
        }

        /// <summary>
        /// Selects at most one row, with "first 1" on Firebird and "limit 1" elsewhere, and checks
        /// ExecuteScalar, which returns null when no row exists. A row whose first column is NULL
        /// yields DBNull.Value, not null, so it still counts as existing. A failed command leaves
        /// the result false, the same as no match.
        /// </summary>
        private bool pexists(int DBType, string table, string where) {
            bool ret = false;

            object Val=new object();

            StringBuilder sb = new StringBuilder();
            try {
                if (DBType==SQLHelper.ctFirebird)
                    sb.Append("select first 1 * ");
                else
                    sb.Append("select * ");
                sb.Append(" from ");
                sb.Append(table);
                if (where != "") {
                    sb.Append(" where ");
                    sb.Append(where);
                };
                if (DBType != SQLHelper.ctFirebird)
                    sb.Append(" limit 1");
                sb.Append(";");
                WriteLog(sb.ToString(), LogLevels.SQL);
            }
            catch (Exception e) {
                WriteLog(e.ToString(), LogLevels.exceptions);
            }

            IDbConnection sqlConn = DbUtils.GetDbConnection(DBType, CnStr);
            sqlConn.Open();
            try {
                IDbCommand cmd = DbUtils.GetDbCommand(sb.ToString(), sqlConn);
                Val = cmd.ExecuteScalar();

                if (Val != null) {
                    ret = true;
                }
                else {
                    ret = false;
                }
            }
            catch (Exception e) {
                WriteLog(e.ToString(), LogLevels.exceptions);
            }
            finally {
                sqlConn.Close();
            }
            return ret;
        }
        #endregion

        #region LogFunction
        public static void WriteLog(string aMsg, int aLevel){
            if (OnLog!=null) {
                OnLog(aMsg, aLevel);
            }
        }

        public static void WriteLog(string aMsg, int aLevel, string aUsername, uint aSessionID) {
            if (OnLog != null) {
                OnLog(aMsg, aLevel);
            }
        }
        #endregion

    }

}

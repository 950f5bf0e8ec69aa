/*
 * Wraps one Oracle connection per instance and offers helpers that build SQL text, bind parameters
 * and run queries, updates, batch inserts, stored procedure calls and transactions on it. The
 * constructor opens the connection from the static DBConnectionString override, or from the
 * configured "DB" connection string when that override is null or equal to it. Every method then
 * reuses the open connection. Most methods assign a new OracleCommand to the shared command field,
 * so calls on one instance must not overlap. UpDateTableByCondition chains GetColumnDataType,
 * GetParamFromSQL and BatchInsertDataTable, and the configuration readers call ExecuteSql, which
 * finds parameter names by the same colon scan as GetParamFromSQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Configuration;
using Oracle.ManagedDataAccess.Client;
using System.Data;

namespace WFDataHelper
{
    public class DataHelper
    {
        #region 数据库连接工具

        /// <summary>
        /// Static, so a value set here applies to every instance created afterwards; null, or a
        /// value equal to the configured string, both select the configured string.
        /// </summary>
        public static string DBConnectionString;
        /// <summary>
        /// Read when each instance is created, before the constructor body runs; if the "DB" entry
        /// is absent the indexer returns null and ToString throws outside the constructor's try
        /// block.
        /// </summary>
        private string ConnectionStrings = ConfigurationManager.ConnectionStrings["DB"].ToString();

        /// <summary>
        /// Opened in the constructor and shared by every method of the instance; stays null if the
        /// OracleConnection constructor itself threw.
        /// </summary>
        private OracleConnection connection = null;
        /// <summary>
        /// Holds the last command built; most methods overwrite it, so it is not a stable handle
        /// between calls.
        /// </summary>
        private OracleCommand command = null;

        public DataHelper()
        {
            try
            {
                // A value equal to the configured string is treated the same as no override.
                if (DBConnectionString == null || DBConnectionString == ConnectionStrings)
                {
                    connection = new OracleConnection(ConnectionStrings);
                }
                else
                {
                    connection = new OracleConnection(DBConnectionString);
                }

                // If opening fails, only the message is printed and the object is still
                // constructed, so the error reappears on the first call that uses the connection.
                connection.Open();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Reads column names and Oracle type names for a table from the cols dictionary view. The
        /// name is upper-cased in SQL, so "orders" and "ORDERS" match. UpDateTableByCondition reads
        /// the result by the Column_Name and Data_Type names.
        /// </summary>
        public DataTable GetColumnDataType(string TableName)
        {
            DataTable DataTable = new DataTable();
            command = new OracleCommand("select Column_Name,Data_Type from cols where TABLE_name=upper(:TableName)", connection);
            command.Parameters.Add("TableName", OracleDbType.Varchar2, TableName, ParameterDirection.Input);
            OracleDataAdapter DataAdapter = new OracleDataAdapter(command);
            DataAdapter.Fill(DataTable);
            DataAdapter.Dispose();
            return DataTable;
        }

        /// <summary>
        /// Returns the first column of the first row that matches the Condition text, or an empty
        /// string when no row matches, so callers get either a database value (possibly DBNull) or
        /// "". Field, TableName and Condition are pasted into the SQL as given.
        /// </summary>
        public object getFieldDataByCondition(string TableName, string Field, string Condition)
        {
            DataTable DataTable = new DataTable();
            string SQL = "select " + Field + " from " + TableName + " where " + Condition;
            Console.WriteLine(SQL);
            command = new OracleCommand(SQL, connection);
            OracleDataAdapter DataAdapter = new OracleDataAdapter();
            DataAdapter.SelectCommand = command;
            DataAdapter.Fill(DataTable);
            if (DataTable.Rows.Count > 0)
            {
                DataAdapter.Dispose();
                return DataTable.Rows[0][0];
            }
            else {
                return "";
            }
        }

        /// <summary>
        /// Replaces each '?' in order with :Param0, :Param1 and so on, and binds Parameters by
        /// position as Varchar2. For "select a from t where x=? and y=?" the split gives three
        /// pieces, iParameters is 2, and the text becomes "... x=:Param0 and y=:Param1". Returns a
        /// DataTable when there is at least one '?', and a message string otherwise, so callers
        /// must check the type. Parameters needs at least as many values as there are '?'.
        /// </summary>
        public object ExecutePrintSQL(string SQL, params string[] Parameters)
        {
            string[] param = SQL.Split('?');
            int iParameters = param.Length-1;
            if (iParameters > 0)
            {
                StringBuilder TempString = new StringBuilder();
                for (int i = 0; i < iParameters; i++)
                {
                    // Each piece before a '?' is followed by its placeholder; the piece after the
                    // last '?' is appended after the loop.
                    TempString.Append(param[i] + ":Param" + i);
                }
                TempString.Append(param[iParameters]);
                command = new OracleCommand(TempString.ToString(), connection);
                for (int i = 0; i < iParameters; i++)
                {
                    command.Parameters.Add("Param" + i, OracleDbType.Varchar2, Parameters[i], ParameterDirection.Input);
                }
                OracleDataAdapter DataAdapter = new OracleDataAdapter(command);
                DataTable DataTable = new DataTable();
                DataAdapter.Fill(DataTable);
                command.Dispose();
                DataAdapter.Dispose();
                return DataTable;
            }
            else
                return "参数错误，请检查SQL语句";
        }

        /// <summary>
        /// count(1) comes back as an Oracle NUMBER, and it is parsed from its text into an int.
        /// </summary>
        public int getRowCount(string TableName, string Condition)
        {
            DataTable DataTable = new DataTable();
            string SQL = "select count(1) from " + TableName + " where " + Condition;
            Console.WriteLine(SQL);
            command = new OracleCommand(SQL, connection);
            OracleDataAdapter DataAdapter = new OracleDataAdapter(command);
            DataAdapter.Fill(DataTable);
            int RowCount = int.Parse(DataTable.Rows[0][0].ToString());
            return RowCount;
        }

        /// <summary>
        /// Same as the overload above but without a where clause; this overload does not print the
        /// SQL.
        /// </summary>
        public int getRowCount(string TableName)
        {
            DataTable DataTable = new DataTable();
            string SQL = "select count(1) from " + TableName;
            command = new OracleCommand(SQL, connection);
            OracleDataAdapter DataAdapter = new OracleDataAdapter(command);
            DataAdapter.Fill(DataTable);
            int RowCount = int.Parse(DataTable.Rows[0][0].ToString());
            return RowCount;
        }

        /// <summary>
        /// Joins Fields with AddField and appends "and rownum=1", so at most one row comes back.
        /// Condition must be a complete boolean expression because "and" follows it directly.
        /// </summary>
        public DataTable getFieldsDataByCondition(string TableName, string[] Fields, string Condition)
        {
            DataTable DataTable = new DataTable();
            string SQL = "select ";
            SQL += AddField(Fields);
            SQL += " from " + TableName + " where " + Condition + " and rownum=1";
            Console.WriteLine(SQL);
            command = new OracleCommand(SQL, connection);
            OracleDataAdapter DataAdapter = new OracleDataAdapter(command);
            DataAdapter.Fill(DataTable);

            return DataTable;

        }

        /// <summary>
        /// Inserts each row with one statement whose bind names equal the DataTable column names.
        /// For columns ID and NAME the SQL is "insert into T (ID,NAME) values (:ID,:NAME)". Every
        /// value is bound as Varchar2, and an empty table inserts nothing.
        /// </summary>
        public void InsertDataTable(DataTable DataTable, string TableName)
        {
            string[] Columns = DataTable.Columns.Cast<DataColumn>().Select(col => col.ColumnName).ToArray();
            string SQL = "insert into " + TableName + " (" + string.Join(",", Columns) + ") values (:" + string.Join(",:", Columns) + ")";
            Console.WriteLine(SQL);
            for (int i = 0; i < DataTable.Rows.Count; i++)
            {
                // A fresh command for each row keeps that row's parameters separate; reusing one
                // command would add the same names again.
                command = new OracleCommand(SQL, connection);
                for (int j = 0; j < DataTable.Columns.Count; j++)
                {
                    command.Parameters.Add(Columns[j], OracleDbType.Varchar2, DataTable.Rows[i][j], ParameterDirection.Input);
                }
                command.ExecuteNonQuery();
                command.Dispose();
            }
        }

        /// <summary>
        /// Reads one page with Oracle ROWNUM. The inner query caps the rows at CurrentPage*PageSize
        /// and the outer one keeps RN above (CurrentPage-1)*PageSize, so page 3 with size 20 keeps
        /// RN 41 to 60. Each comma-separated item of Fields may read "expr as alias": only the
        /// expressions are selected, and the columns are renamed to the aliases afterwards. Items
        /// must not contain commas of their own. Only condition[0] is used, and a blank value means
        /// no where clause.
        /// </summary>
        public DataTable getFieldsDatasByPageing(string TableName, string Fields, int CurrentPage, int PageSize, string Caller, params string[] condition)
        {
            DataTable table = new DataTable();
            StringBuilder strb = new StringBuilder();
            string[] caption = GetCaptionFromField(Fields);
            string[] field = GetField(Fields);
            strb.Append(" select * from (select RowNum RN, A.* from (select ");
            strb.Append(AddField(caption));
            if (condition.Length != 0 && condition[0].Trim() != "")
            {
                strb.Append(" from " + TableName + " where " + condition[0] + " ) A where ROWNUM <=" + CurrentPage * PageSize + ") where RN>" + ((CurrentPage - 1) * PageSize));
            }
            else {
                strb.Append(" from " + TableName + ") A where ROWNUM <= " + CurrentPage * PageSize + ") where RN> " + ((CurrentPage - 1) * PageSize));
            }
            Console.WriteLine(strb.ToString());
            command = new OracleCommand(strb.ToString(), connection);
            OracleDataAdapter DataAdapter = new OracleDataAdapter(command);
            DataAdapter.Fill(table);
            // Drops the RN column added by the paging wrapper, so column positions line up with
            // the caption and field arrays.
            table.Columns.RemoveAt(0);
            foreach (DataColumn col in table.Columns)
            {
                // IndexOf gives the column's position, which matches the item's position in Fields
                // because columns come back in select order. Aliases must be distinct or the
                // rename throws.
                col.ColumnName = field[table.Columns.IndexOf(col)];
                col.Caption = caption[table.Columns.IndexOf(col)];
            }

            return table;

        }


        /// <summary>
        /// 根据条件，列名得到相关字段信息。
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="Fields"></param>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable getFieldsDatasByCondition(string TableName, string[] Fields, string Condition)
        {
            // Unlike getFieldsDataByCondition, no rownum limit is added, so every matching row is
            // returned.
            DataTable DataTable = new DataTable();

            string SQL = "select ";
            SQL += AddField(Fields);
            SQL += " from " + TableName + " where " + Condition;
            Console.WriteLine(SQL);
            command = new OracleCommand(SQL, connection);
            OracleDataAdapter DataAdapter = new OracleDataAdapter(command);
            DataAdapter.Fill(DataTable);

            return DataTable;
        }


        /// <summary>
        /// 根据列名得到相关字段信息。
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="Fields"></param>
        /// <returns></returns>
        public DataTable getFieldsDatas(string TableName, string Fields)
        {
            // Fields is one comma-separated string used exactly as written, and there is no where
            // clause.
            DataTable DataTable = new DataTable();

            string SQL = "select ";
            SQL += Fields;
            SQL += " from " + TableName;
            command = new OracleCommand(SQL, connection);
            OracleDataAdapter DataAdapter = new OracleDataAdapter(command);
            DataAdapter.SelectCommand = command;
            DataAdapter.Fill(DataTable);

            foreach (DataColumn col in DataTable.Columns)
            {
                // Every column's caption is replaced by the same fixed text, overwriting the
                // default caption, which is the column name.
                col.Caption = "测试测试";
            }

            DataAdapter.Dispose();
            return DataTable;
        }


        /// <summary>
        /// 根据表名，和一个Datatable（UI得到的Datatable）传入数据库进行更新或插入操作。
        /// </summary>
        /// <param name="DataTable"></param>
        /// <param name="TableName"></param>
        /// <param name="PrimaryKey"></param>
        /// <param name="sql"></param>
        public void UpDateTableByCondition(DataTable DataTable, string TableName, string PrimaryKey, params string[] sql)
        {
            // Saves a UI table. Columns missing from the database table are dropped. Rows whose
            // PrimaryKey value is empty are inserted through the insert statement in sql[0], and
            // the remaining rows are updated in one array-bound statement keyed on PrimaryKey. The
            // passed table is changed in place: columns and new rows are removed from it. A null
            // table does nothing.
            if (DataTable == null)
            {
                return;
            }
            string SQL = "";
            StringBuilder TableColumns = new StringBuilder();
            DataTable ColumnsInfos = GetColumnDataType(TableName);
            for (int i = 0; i < ColumnsInfos.Rows.Count; i++)
            {
                // Builds "#COL1#COL2..." from the dictionary column names.
                TableColumns.Append("#" + ColumnsInfos.Rows[i]["Column_Name"].ToString());
            }
            //移除不必要的字段
            for (int i = DataTable.Columns.Count - 1; i >= 0; i--)
            {
                // A trailing '#' is added to the list, so a column matches only as a whole name.
                // In "#ID#NAME#", "#NAME#" is found but "#NAM#" is not. The UI name is upper-cased
                // first, so the test expects upper-case names in the dictionary.
                if (!(TableColumns.ToString() + "#").Contains("#" + DataTable.Columns[i].ColumnName.ToUpper() + "#"))
                {
                    // Walking from the last column down keeps the indexes of columns not yet
                    // visited valid after RemoveAt.
                    DataTable.Columns.RemoveAt(i);
                }
            }
            TableColumns.Clear();

            //得到新添加行，
            int NewAddRowCount = 0;
            for (int i = 0; i < DataTable.Rows.Count; i++)
            {
                // DBNull converts to an empty string, so database nulls and "" both mark a row as
                // new.
                if (DataTable.Rows[i][PrimaryKey] == null || DataTable.Rows[i][PrimaryKey].ToString() == "")
                {
                    NewAddRowCount++;
                }
            }


            if (sql.Length != 0)
            {
                if (NewAddRowCount > 0)
                {
                    // iParams counts the colons in the insert statement, which equals the number
                    // of names GetParamFromSQL returns. For "insert into T (A,B) values (:A,:B)"
                    // both give 2, with names A and B. Each name must also be a column of the UI
                    // table, because values are read by that name.
                    int iParams = sql[0].Split(':').Length - 1;
                    string[] Params = GetParamFromSQL(sql[0]);
                    // Laid out column by column: one array per parameter, with one value per new
                    // row. This is the shape BatchInsertDataTable binds with ArrayBindCount.
                    string[][] ParamValue = new string[iParams][];

                    for (int i = 0; i < iParams; i++)
                    {
                        ParamValue[i] = new string[NewAddRowCount];
                    }

                    //由于存储NewAddRow多余的数据列 其数据可以通过Sql语句完成， 所以一并删去。
                    int AddCounter = 0;
                    // Walking backwards lets RemoveAt drop each new row without skipping the next
                    // one. Values are therefore stored in reverse row order, and that order is the
                    // same for every parameter.
                    for (int i = DataTable.Rows.Count - 1; i >= 0; i--)
                    {
                        if (DataTable.Rows[i][PrimaryKey] == null || DataTable.Rows[i][PrimaryKey].ToString() == "")
                        {
                            for (int j = 0; j < iParams; j++)
                            {
                                ParamValue[j][AddCounter] = DataTable.Rows[i][Params[j]].ToString();

                            }
                            // New rows leave the table, so the update below covers only existing
                            // rows.
                            DataTable.Rows.RemoveAt(i);
                            AddCounter++;
                        }
                    }

                    // The string[][] passes as the object[][] params argument through array
                    // covariance.
                    BatchInsertDataTable(sql[0], Params, ParamValue);
                }
            }
            // Each remaining column becomes "COL=:COL," using its Caption, which equals ColumnName
            // unless a caller set it. The primary key column is included when present.
            SQL += "update " + TableName + " set ";
            foreach (DataColumn item in DataTable.Columns)
            {
                if (!item.DataType.ToString().Equals("System.DateTime"))
                {
                    SQL += item.Caption + "=:" + item.Caption + ",";
                }
                else
                {
                    SQL += item.Caption + "=:" + item.Caption + ",";
                }

            }
            // Removes the trailing comma left by the loop.
            SQL = SQL.Remove(SQL.Length - 1, 1);
            SQL += " where " + PrimaryKey + "=:" + PrimaryKey;
            command = new OracleCommand(SQL, connection);
            OracleDataAdapter UpDateDataAdapter = new OracleDataAdapter(command);

            // ArrayBindCount makes one ExecuteNonQuery run the update once per row, and each
            // parameter supplies an array with one element per row.
            command.ArrayBindCount = DataTable.Rows.Count;
            OracleDbType DBType = OracleDbType.Varchar2;
            for (int i = 0; i < DataTable.Columns.Count; i++)
            {
                object[] RowData = new object[DataTable.Rows.Count];
                // A column is bound as Date only when the dictionary reports DATE for its
                // upper-cased caption; every other type, NUMBER included, is sent as Varchar2.
                DBType = ColumnsInfos.Select("Column_Name='" + DataTable.Columns[i].Caption.ToUpper() + "' and Data_Type='DATE'").Length > 0 ? OracleDbType.Date : OracleDbType.Varchar2;
                for (int j = 0; j < DataTable.Rows.Count; j++)
                {
                    DateTime ParameterDateTime = DateTime.Now;
                    // Values whose text does not parse as a date, such as DBNull with its empty
                    // text, are passed on unchanged.
                    if (DBType == OracleDbType.Date && DateTime.TryParse(DataTable.Rows[j][i].ToString(), out ParameterDateTime))
                    {
                        RowData[j] = ParameterDateTime;
                    }
                    else
                    {
                        RowData[j] = DataTable.Rows[j][i];
                    }
                }
                command.Parameters.Add(new OracleParameter(DataTable.Columns[i].Caption, DBType, RowData, ParameterDirection.Input));
            }

            UpDateDataAdapter.UpdateCommand = command;
            // Skipped when every row was new or the table had no rows.
            if (DataTable.Rows.Count > 0)
            {
                command.ExecuteNonQuery();
            }
            command.Dispose();
            UpDateDataAdapter.Dispose();

        }

        /// <summary>
        /// Builds an empty table that describes a lookup UI from its dbfindsetui row. ds_dbcaption,
        /// split on '#', gives the column names. ds_findtoui, split on '#' with each item cut at
        /// its first comma, gives the captions, paired by position. For "A#B" and "X,1#Y,2" the
        /// columns are A and B, captioned X and Y. Returns null when no row matches.
        /// </summary>
        public DataTable GetDbFindDataTable(string field, string caller)
        {
            string SQL = "select * from dbfindsetui where ds_caller=:caller and ds_whichui=:field";
            // The values follow the order of the placeholders, :caller then :field, because
            // ExecuteSql pairs them by position.
            DataTable DataTable = (DataTable)ExecuteSql(SQL, "select", caller, field);
            if (DataTable.Rows.Count != 0)
            {
                string[] CaptionName = DataTable.Rows[0]["ds_findtoui"].ToString().Split('#');
                string[] InnerName = DataTable.Rows[0]["ds_dbcaption"].ToString().Split('#');
                string Table = DataTable.Rows[0]["ds_tables"].ToString();
                for (int i = 0; i < CaptionName.Length; i++)
                {
                    CaptionName[i] = CaptionName[i].Split(',')[0];

                }
                DataTable NewTable = new DataTable();

                for (int i = 0; i < InnerName.Length; i++)
                {

                    NewTable.Columns.Add(InnerName[i]);
                    NewTable.Columns[i].Caption = CaptionName[i];
                }
                return NewTable;
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// Reads layout rows for Caller from one of three configuration tables, chosen by Type
        /// without regard to case. It then selects those rows' field expressions from the table
        /// named in the first layout row, filtered by the condition text. Result columns take the
        /// captions as names and keep the field text as Caption, so captions must be distinct. Any
        /// other Type leaves the query text empty.
        /// </summary>
        public DataTable GetConfigureData(string Caller, string Type, string condition)
        {

            DataTable DataTable = new DataTable();
            StringBuilder Sql = new StringBuilder();
            string strField = "";
            string strCaption = "";
            string strTable = "";
            switch (Type.ToUpper())
            {
                case "DATALIST":
                    strField = "dld_field";
                    strCaption = "dld_caption";
                    strTable = "dld_table";
                    Sql.Append("select * from datalistdetail where dld_caller=:Caller");
                    break;
                case "FORM":
                    strField = "fd_field";
                    strCaption = "fd_caption";
                    strTable = "fd_table";
                    Sql.Append("select * from formdetail where fd_foid=( select fo_id from form where fo_caller=:Caller)");
                    break;
                case "DETAILGRID":
                    strField = "dg_field";
                    strCaption = "dg_caption";
                    strTable = "dg_table";
                    Sql.Append("select * from detailgrid  where dg_caller=:Caller");
                    break;

            }
            // Caller is the only placeholder in every branch, so one Varchar2 parameter is enough.
            command = new OracleCommand(Sql.ToString(), connection);
            command.Parameters.Add("Caller", OracleDbType.Varchar2, Caller, ParameterDirection.Input);
            OracleDataAdapter DataAdapter = new OracleDataAdapter(command);
            DataAdapter.Fill(DataTable);
            Sql.Clear();
            Sql.Append("select ");
            string[] strColumnsCaption = new string[DataTable.Rows.Count];
            string[] strColumnsField = new string[DataTable.Rows.Count];
            DataTable ActualData = new DataTable();
            foreach (DataRow item in DataTable.Rows)
            {
                strColumnsCaption[DataTable.Rows.IndexOf(item)] = item[strCaption].ToString();
                strColumnsField[DataTable.Rows.IndexOf(item)] = item[strField].ToString();
                Sql.Append(item[strField] + ",");
            }
            // Checked before the trailing comma is trimmed, so an empty layout returns a table
            // with no columns instead of running a select with nothing in it.
            if (DataTable.Rows.Count == 0)
            {
                return ActualData;
            }
            Sql.Remove(Sql.Length - 1, 1);
            // The source table comes from the first layout row only, and condition is appended as
            // raw text.
            string ActualSql = Sql + " from " + DataTable.Rows[0][strTable] + " where " + condition;

            // No values are passed, so ExecuteSql skips its colon scan and leaves colons in the
            // field expressions or condition alone.
            ActualData = (DataTable)ExecuteSql(ActualSql, "select");
            for (int i = 0; i < strColumnsCaption.Length; i++)
            {
                // Column i belongs to layout row i, because the select list was built in row
                // order.
                ActualData.Columns[i].ColumnName = strColumnsCaption[i];
                ActualData.Columns[i].Caption = strColumnsField[i];
            }
            return ActualData;
        }

        /// <summary>
        /// Same lookup as the overload above without a where clause; this overload also disposes
        /// its adapter and command.
        /// </summary>
        public DataTable GetConfigureData(string Caller, string Type)
        {

            DataTable DataTable = new DataTable();
            StringBuilder Sql = new StringBuilder();
            string strField = "";
            string strCaption = "";
            string strTable = "";
            switch (Type.ToUpper())
            {
                case "DATALIST":
                    strField = "dld_field";
                    strCaption = "dld_caption";
                    strTable = "dld_table";
                    Sql.Append("select * from datalistdetail where dld_caller=:Caller");
                    break;
                case "FORM":
                    strField = "fd_field";
                    strCaption = "fd_caption";
                    strTable = "fd_table";
                    Sql.Append("select * from formdetail where fd_foid=( select fo_id from form where fo_caller=:Caller)");
                    break;
                case "DETAILGRID":
                    strField = "dg_field";
                    strCaption = "dg_caption";
                    strTable = "dg_table";
                    Sql.Append("select * from detailgrid  where dg_caller=:Caller");
                    break;

            }
            command = new OracleCommand(Sql.ToString(), connection);
            command.Parameters.Add("Caller", OracleDbType.Varchar2, Caller, ParameterDirection.Input);
            OracleDataAdapter DataAdapter = new OracleDataAdapter(command);
            DataAdapter.Fill(DataTable);
            Sql.Clear();
            Sql.Append("select ");
            string[] strColumnsCaption = new string[DataTable.Rows.Count];
            string[] strColumnsField = new string[DataTable.Rows.Count];
            DataTable ActualData = new DataTable();
            foreach (DataRow item in DataTable.Rows)
            {
                strColumnsCaption[DataTable.Rows.IndexOf(item)] = item[strCaption].ToString();
                strColumnsField[DataTable.Rows.IndexOf(item)] = item[strField].ToString();
                Sql.Append(item[strField] + ",");
            }
            if (DataTable.Rows.Count == 0)
            {
                return ActualData;
            }
            Sql.Remove(Sql.Length - 1, 1);
            string ActualSql = Sql + " from " + DataTable.Rows[0][strTable];

            ActualData = (DataTable)ExecuteSql(ActualSql, "select");
            for (int i = 0; i < strColumnsCaption.Length; i++)
            {
                ActualData.Columns[i].ColumnName = strColumnsCaption[i];
                ActualData.Columns[i].Caption = strColumnsField[i];
            }
            DataAdapter.Dispose();
            command.Dispose();
            return ActualData;
        }

        /// <summary>
        /// True when count(1) over the raw Condition is above zero. count always yields one row, so
        /// Rows[0] exists.
        /// </summary>
        public bool CheckExist(string TableName, string Condition)
        {
            string SQL = "select count(1) from " + TableName + " where " + Condition;
            command = new OracleCommand(SQL, connection);
            OracleDataAdapter DataAdapter = new OracleDataAdapter(command);
            DataTable DataTable = new DataTable();
            Console.WriteLine(SQL);
            DataAdapter.Fill(DataTable);
            if (int.Parse(DataTable.Rows[0][0].ToString()) > 0)
            {
                command.Dispose();
                DataAdapter.Dispose();
                return true;

            }
            else
            {
                command.Dispose();
                DataAdapter.Dispose();
                return false;

            }
        }

        /// <summary>
        /// Runs SQL according to Type, matched without regard to case. SELECT returns a filled
        /// DataTable, DELETE and UPDATE return the affected-row count as object, and INSERT returns
        /// null. Any other Type executes nothing and returns null. The values in names are bound as
        /// Varchar2 to the placeholders in the order they appear.
        /// </summary>
        public object ExecuteSql(string SQL, string Type, params object[] names)
        {
            object ReturnValue = null;
            command = new OracleCommand(SQL, connection);
            if (names.Length != 0)
            {
                // Every colon starts a parameter name, read up to the next space, comma or closing
                // parenthesis, so "where a=:x and b=:y" gives x and y. A name used twice yields
                // two parameters. names needs one value per colon, and extra values are ignored.
                string[] Param = SQL.Split(':');
                StringBuilder[] ParamName = new StringBuilder[Param.Length - 1];
                //提取参数
                for (int i = 0; i < Param.Length - 1; i++)
                {
                    char[] chars = Param[i + 1].ToCharArray();
                    ParamName[i] = new StringBuilder();
                    for (int j = 0; j < chars.Length; j++)
                    {
                        if (chars[j] != ' ' && chars[j] != ',' && chars[j] != ')')
                        {
                            ParamName[i].Append(chars[j]);
                        }
                        else
                        {
                            break;
                        }
                    }

                }
                //赋予参数命名
                for (int i = 0; i < ParamName.Length; i++)
                {
                    command.Parameters.Add(new OracleParameter(ParamName[i].ToString(), OracleDbType.Varchar2, names[i], ParameterDirection.Input));
                }
            }
            Console.WriteLine(SQL);
            switch (Type.ToUpper())
            {
                case "SELECT":
                    ReturnValue = new DataTable();
                    OracleDataAdapter DataAdapter = new OracleDataAdapter(command);
                    DataAdapter.Fill((DataTable)ReturnValue);
                    DataAdapter.Dispose();
                    break;
                case "DELETE":
                    ReturnValue = command.ExecuteNonQuery();

                    break;
                case "UPDATE":
                    ReturnValue = command.ExecuteNonQuery();

                    break;
                case "INSERT":
                    command.ExecuteNonQuery();

                    break;

            }

            command.Dispose();
            return ReturnValue;
        }

        /// <summary>
        /// Test-runs a statement inside a transaction that is always rolled back, so errors surface
        /// as exceptions and no changes are kept. Each '?' becomes :Param with a null Varchar2
        /// value, so every placeholder shares that one name.
        /// </summary>
        public void CheckSQL(string SQL)
        {
            int iParameters = SQL.Split('?').Length - 1;
            SQL = SQL.Replace("?", ":Param");

            // The rollback sits in finally, so it runs whether execution succeeds or throws, and
            // any exception still propagates.
            OracleTransaction tx = connection.BeginTransaction();
            command = new OracleCommand(SQL, connection);
            command.Transaction = tx;
            for (int i = 0; i < iParameters; i++)
            {
                command.Parameters.Add("Param", OracleDbType.Varchar2, DBNull.Value, ParameterDirection.Input);
            }
            try
            {
                command.ExecuteNonQuery();
            }
            finally
            {
                tx.Rollback();
            }
            command.Dispose();
        }

        /// <summary>
        /// Uses a local command, so the shared command field is left untouched.
        /// </summary>
        public int GetDistinctRowCount(string TableName, string Field)
        {

            DataTable dt = new DataTable();
            string SQL = "select count(distinct " + Field + ") from " + TableName;
            Console.WriteLine(SQL);
            OracleCommand CountCommand = new OracleCommand(SQL, connection);
            OracleDataAdapter DataAdapter = new OracleDataAdapter(CountCommand);
            DataAdapter.Fill(dt);
            return int.Parse(dt.Rows[0][0].ToString());


        }

        /// <summary>
        /// Reads the current number for Caller from MaxNumbers, then increments it, and returns the
        /// value read before the increment. With no matching row it returns "" and the update
        /// changes nothing.
        /// </summary>
        public string GetSerialNumberByCaller(string Caller)
        {
            DataTable SeqTable = (DataTable)ExecuteSql("select mn_number from MaxNumbers where mn_tablename=:Caller", "select", Caller);
            string SelectSeqNumber = SeqTable.Rows.Count > 0 ? SeqTable.Rows[0][0].ToString() : "";
            ExecuteSql("update MaxNumbers set mn_number=mn_number+1 where mn_tablename=:Caller", "update", Caller);
            return SelectSeqNumber;
        }

        /// <summary>
        /// Deletes each row whose ID column equals any value in DeleteID, in one array-bound
        /// execution. For {"3","7"} the delete runs once with 3 and once with 7.
        /// </summary>
        public void DeleteDataByID(string TableName, string ID, string[] DeleteID)
        {
            string sql = "delete from " + TableName + " where " + ID + " =:DeleteID";
            command = new OracleCommand(sql, connection);
            command.ArrayBindCount = DeleteID.Length;
            command.Parameters.Add(new OracleParameter("DeleteID", OracleDbType.Varchar2, DeleteID, ParameterDirection.Input));
            command.ExecuteNonQuery();
            command.Dispose();
        }

        /// <summary>
        /// SeqName goes directly before .NEXTVAL, so each call advances the sequence by one and
        /// returns the new value as text.
        /// </summary>
        public string GetSEQ(string SeqName)
        {
            DataTable dt = (DataTable)ExecuteSql("SELECT " + SeqName + ".NEXTVAL FROM DUAL", "select");
            return dt.Rows[0][0].ToString();
        }

        /// <summary>
        /// names[0] holds the parameter names, and each later element holds one value array:
        /// names[0][k] names the values in names[k+1]. names[1] sets ArrayBindCount, so every value
        /// array needs that length. For {{"A","B"},{1,2},{"x","y"}} the statement runs twice,
        /// binding A=1,B=x and then A=2,B=y.
        /// </summary>
        public void BatchInsert(string sql, params object[][] names)
        {
            command = new OracleCommand(sql, connection);
            command.ArrayBindCount = names[1].Length;
            Console.WriteLine(sql);
            for (int i = 1; i <= names[0].Length; i++)
            {
                command.Parameters.Add(new OracleParameter(names[0][i - 1].ToString(), OracleDbType.Varchar2, names[i], ParameterDirection.Input));
            }
            command.ExecuteNonQuery();
            command.Dispose();
        }

        /// <summary>
        /// Unlike BatchInsert, names and values come separately: param[i] names param1[i], and the
        /// length of param1[0] sets how many times the statement runs.
        /// </summary>
        public void BatchInsertDataTable(string sql, string[] param, params object[][] param1)
        {
            command = new OracleCommand(sql, connection);
            command.ArrayBindCount = param1[0].Length;
            for (int i = 0; i < param.Length; i++)
            {
                command.Parameters.Add(new OracleParameter(param[i], OracleDbType.Varchar2, param1[i], ParameterDirection.Input));
            }
            command.ExecuteNonQuery();
            command.Dispose();
        }

        /// <summary>
        /// listagg returns the datalistdetail fields for Caller as one comma-joined string ordered
        /// by dld_id. The aggregate always yields one row, so with no matches the null value
        /// converts to "".
        /// </summary>
        public string GetDataList(string TableName, string Caller)
        {
            DataTable DataTable = new DataTable();
            string Query = " select listagg(dld_field,',') within group (order by dld_id)  from datalistdetail where dld_caller=:Caller";
            command = new OracleCommand(Query, connection);
            command.Parameters.Add("Caller", OracleDbType.Varchar2, Caller, ParameterDirection.Input);
            OracleDataAdapter DataAdapter = new OracleDataAdapter(command);
            DataAdapter.Fill(DataTable);
            command.Dispose();
            return DataTable.Rows[0][0].ToString();
        }

        /// <summary>
        /// 通过唯表代码及调用程序获得配置
        /// </summary>
        /// <param name="Code">配置代码</param>
        /// <param name="Caller">调用程序</param>
        public object GetConfig(string Code, string Caller)
        {
            // Returns the Data column of the first configs row for Code and Caller, keeping its
            // database type, or "" when no row exists.
            string Query = "select * from configs where code=:Code and caller=:Caller";
            DataTable DataTable = (DataTable)ExecuteSql(Query, "select", Code, Caller);
            if (DataTable.Rows.Count == 0)
            {
                return "";
            }
            else
            {
                return DataTable.Rows[0]["Data"];
            }

        }

        /// <summary>
        /// 将列数据类型表转换为DataTable结构
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public DataTable DataTypeColumnToDataTable(DataTable dt)
        {
            // Turns a column list like the one GetColumnDataType returns (name in column 0, type
            // in column 1) into a one-row sample table with one column per name. NUMBER, VARCHAR2,
            // DATE, FLOAT and CLOB get a sample value, and any other type leaves the cell DBNull.
            // The new columns are string columns, so 0 and 1.0 are stored as text.
            DataTable returnDataTable = new DataTable();
            // The single row exists before any column does; each column added later extends it
            // with a DBNull cell that the checks below may fill.
            returnDataTable.Rows.Add();
            foreach (DataRow rows in dt.Rows)
            {
                returnDataTable.Columns.Add(rows[0].ToString());
                // A row's index in dt equals the index of the column just added, because each row
                // adds exactly one column.
                int index = dt.Rows.IndexOf(rows);

                if (rows[1].ToString() == "NUMBER")
                {
                    returnDataTable.Rows[0][index] = 0;

                }
                if (rows[1].ToString() == "VARCHAR2")
                {
                    returnDataTable.Rows[0][index] = "这是一段文字";

                }
                if (rows[1].ToString() == "DATE")
                {
                    returnDataTable.Rows[0][index] = DateTime.Now.ToString("yyyy-MM-dd");

                }
                if (rows[1].ToString() == "FLOAT")
                {
                    returnDataTable.Rows[0][index] = 1.0;

                }
                if (rows[1].ToString() == "CLOB")
                {
                    returnDataTable.Rows[0][index] = "一段长文字";

                }
            }
            return returnDataTable;
        }

        /// <summary>
        /// Runs "update T set &lt;update&gt; where &lt;condition&gt;" with both parts as raw text
        /// and no parameters.
        /// </summary>
        public void UpdateByCondition(string TableName, string update, string condition)
        {
            string Sql = "update " + TableName + " set " + update + " where " + condition;
            Console.WriteLine(Sql);
            command = new OracleCommand(Sql, connection);
            command.ExecuteNonQuery();
            command.Dispose();
        }

        /// <summary>
        /// Uses BatchInsert's layout: param[0] lists the names, later elements hold the value
        /// arrays, and the length of param[1] sets ArrayBindCount. With no arrays passed, the
        /// procedure is called without parameters.
        /// </summary>
        public void CallProcedure(string ProcedureName, params object[][] param)
        {
            command = new OracleCommand(ProcedureName, connection);
            command.CommandType = CommandType.StoredProcedure;
            if (param.Length > 0)
            {
                command.ArrayBindCount = param[1].Length;
                for (int i = 1; i <= param[0].Length; i++)
                {
                    command.Parameters.Add(new OracleParameter(param[0][i - 1].ToString(), OracleDbType.Varchar2, param[i], ParameterDirection.Input));
                }
            }

            command.ExecuteNonQuery();
            command.Dispose();
        }
        /// <summary>
        /// 执行SQL事务
        /// </summary>
        /// <param name="SQL"></param>
        public void ExecuteSQLTran(params string[] SQL)
        {
            // Runs the non-empty statements in order on one transaction and commits only when all
            // succeed. An OracleException rolls them all back and is rethrown as a plain Exception
            // with the same message.
            OracleTransaction tx = connection.BeginTransaction();
            command = new OracleCommand();
            command.Connection = connection;
            command.Transaction = tx;

            try
            {
                foreach (string item in SQL)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        command.CommandText = item;
                        command.ExecuteNonQuery();
                    }
                }
                tx.Commit();
            }
            catch (OracleException e)
            {
                tx.Rollback();
                throw new Exception(e.Message);
            }
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// 将列名转换为一段在SQL语句中的字符串。
        /// </summary>
        /// <param name="Fields"></param>
        /// <returns></returns>
        private string AddField(string[] Fields)
        {
            // Starts with a space so the result can follow "select" directly: {"A","B"} gives "
            // A,B". An empty array gives "", because Substring also cuts off the leading space.
            string strField = " ";
            for (int i = 0; i < Fields.Length; i++)
            {
                strField = strField + Fields[i] + ",";
            }
            return strField.Substring(0, strField.Length - 1);
        }

        /// <summary>
        /// 将SQL中列信息转换为一段Caption字符串。
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private static string[] GetCaptionFromField(string field)
        {
            // Keeps each comma-separated item up to its last " as ", trimmed, or the whole item
            // when there is none, so "a.name as nm, id" gives {"a.name","id"}. The match is
            // case-sensitive, so " AS " is not split.
            string[] caption = field.Split(',');
            for (int i = 0; i < caption.Length; i++)
            {
                caption[i] = caption[i].Substring(0, caption[i].LastIndexOf(" as ") < 0 ? caption[i].Length : caption[i].LastIndexOf(" as ")).Trim();
            }
            return caption;
        }
        /// <summary>
        /// 将SQL中列信息转换为一段列名字符串。
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private static string[] GetField(string field)
        {
            // The counterpart of GetCaptionFromField: it keeps the text after the last " as " (4
            // characters), so "a.name as nm, id" gives {"nm","id"}.
            string[] fields = field.Split(',');
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = fields[i].Substring(fields[i].LastIndexOf(" as ") < 0 ? 0 : fields[i].LastIndexOf(" as ") + 4).Trim();
            }
            return fields;
        }
        /// <summary>
        /// 将SQL中语句参数转换为一段列名字符串。
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static string[] GetParamFromSQL(string SQL)
        {
            // Uses the same colon scan as ExecuteSql and returns the names as strings, so "values
            // (:A,:B)" gives {"A","B"}. The count always equals the number of colons, which
            // UpDateTableByCondition relies on.
            string[] param = SQL.Split(':');
            StringBuilder[] ParamName = new StringBuilder[param.Length - 1];
            string[] Return = new string[param.Length - 1];
            //提取参数
            for (int i = 0; i < param.Length - 1; i++)
            {
                char[] chars = param[i + 1].ToCharArray();
                ParamName[i] = new StringBuilder();
                for (int j = 0; j < chars.Length; j++)
                {
                    if (chars[j] != ' ' && chars[j] != ',' && chars[j] != ')')
                    {
                        ParamName[i].Append(chars[j]);
                    }
                    else
                    {
                        break;
                    }
                }

            }
            for (int i = 0; i < param.Length - 1; i++)
            {
                Return[i] = ParamName[i].ToString();
            }
            return Return;
        }

        #endregion



    }
}

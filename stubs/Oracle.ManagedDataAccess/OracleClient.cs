// Stand-in for Oracle's client (Oracle.ManagedDataAccess.Client) and an Oracle Database, for machines
// without one: only the members that WFDataHelper calls, handing the SQL on to SQLite (Microsoft.Data.Sqlite).
// "Data Source=HOST/SERVICE;..." opens the file SERVICE.db in the working directory. The Oracle SQL that
// WFDataHelper sends is rewritten for SQLite: cols, dual, ROWNUM, listagg, NAME.NEXTVAL and a stored procedure
// NAME (CommandType.StoredProcedure), which is a view NAME whose INSTEAD OF INSERT trigger is its body.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType { Date, Varchar2 }

    public sealed class OracleException : Exception
    {
        internal OracleException(string message) : base(message) { }
    }

    public sealed class OracleConnection
    {
        // Sequences live in the database file; cols and dual are views of each connection.
        private const string SetupSql = @"
create table if not exists oracle_sequences (name text primary key, value integer);
create temp view dual as select 'X' as DUMMY;
create temp view cols as select upper(t.name) as TABLE_NAME, upper(c.name) as COLUMN_NAME,
    upper(trim(substr(c.type, 1, instr(c.type || '(', '(') - 1))) as DATA_TYPE
    from main.sqlite_schema t join pragma_table_info(t.name) c where t.type = 'table' order by t.name, c.cid;";

        internal readonly SqliteConnection Sqlite;

        public OracleConnection(string connectionString)
        {
            string source = new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"].ToString();
            Sqlite = new SqliteConnection("Data Source=" + source.Substring(source.IndexOf('/') + 1) + ".db");
        }

        public void Open()
        {
            try
            {
                Sqlite.Open();
                using SqliteCommand setup = Sqlite.CreateCommand();
                setup.CommandText = SetupSql;
                setup.ExecuteNonQuery();
            }
            catch (SqliteException e)
            {
                throw new OracleException(e.Message);
            }
        }

        public OracleTransaction BeginTransaction() => new OracleTransaction(Sqlite.BeginTransaction());
    }

    public sealed class OracleTransaction
    {
        internal readonly SqliteTransaction Sqlite;

        internal OracleTransaction(SqliteTransaction sqlite) { Sqlite = sqlite; }

        public void Commit() => Sqlite.Commit();

        public void Rollback() => Sqlite.Rollback();
    }

    public sealed class OracleParameter
    {
        public OracleParameter(string parameterName, OracleDbType type, object value, ParameterDirection direction)
        {
            // The type and direction are dropped here. Oracle's parameter keeps OracleDbType and
            // Direction and fills an output parameter's Value after the call, which never happens
            // in this stub.
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; }
        public object Value { get; }
    }

    public sealed class OracleParameterCollection : List<OracleParameter>
    {
        public OracleParameter Add(string name, OracleDbType type, object value, ParameterDirection direction)
        {
            OracleParameter parameter = new OracleParameter(name, type, value, direction);
            Add(parameter);
            return parameter;
        }
    }

    public sealed class OracleCommand : IDisposable
    {
        private const RegexOptions IgnoreCase = RegexOptions.IgnoreCase;

        public OracleCommand() { }

        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public OracleConnection Connection { get; set; }
        public OracleTransaction Transaction { get; set; }
        public int ArrayBindCount { get; set; }
        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        public int ExecuteNonQuery()
        {
            int rows = 0;
            // Each element of an array bind runs as a statement of its own, where Oracle sends the
            // whole array in one call; the count returned is the sum over all runs.
            for (int k = 0; k < Math.Max(ArrayBindCount, 1); k++)
            {
                rows += Run(k, command => command.ExecuteNonQuery());
            }
            return rows;
        }

        /// <summary>
        /// Does nothing here, while Oracle's command releases its resources on Dispose.
        /// </summary>
        public void Dispose() { }

        // Runs the statement once, with the k-th element of each array value when ArrayBindCount is set.
        // Values bind by name: a name that stands in the SQL more than once takes the first value given for it.
        internal T Run<T>(int k, Func<SqliteCommand, T> execute)
        {
            try
            {
                using SqliteCommand command = Connection.Sqlite.CreateCommand();
                command.Transaction = Transaction?.Sqlite;
                command.CommandText = Translate(command);
                foreach (OracleParameter parameter in Parameters.DistinctBy(parameter => parameter.ParameterName))
                {
                    object value = ArrayBindCount > 0 ? ((Array)parameter.Value).GetValue(k) : parameter.Value;
                    command.Parameters.AddWithValue(parameter.ParameterName, value ?? DBNull.Value);
                }
                return execute(command);
            }
            catch (Exception e) when (e is SqliteException || e is InvalidOperationException)
            {
                throw new OracleException(e.Message);
            }
        }

        private string Translate(SqliteCommand command)
        {
            string sql = CommandText;
            if (CommandType == CommandType.StoredProcedure)
            {
                IEnumerable<string> names = Parameters.Select(parameter => parameter.ParameterName);
                sql = Parameters.Count == 0 ? "insert into " + sql + " default values"
                    : "insert into " + sql + " (" + string.Join(",", names)
                        + ") values (" + string.Join(",", names.Select(name => ":" + name)) + ")";
            }
            sql = Regex.Replace(sql, @"\band\s+rownum\s*=\s*1\b", "limit 1", IgnoreCase);
            sql = Regex.Replace(sql, @"\bwhere\s+rownum\s*<=\s*(\d+)", "limit $1", IgnoreCase);
            sql = Regex.Replace(sql, @"\brownum\b", "row_number() over ()", IgnoreCase);
            sql = Regex.Replace(sql, @"\blistagg\s*\((.+?)\)\s*within\s+group\s*\((.+?)\)", "group_concat($1 $2)", IgnoreCase);
            return Regex.Replace(sql, @"\b(\w+)\.nextval\b", match => NextValue(command, match.Groups[1].Value), IgnoreCase);
        }

        private static string NextValue(SqliteCommand command, string sequence)
        {
            using SqliteCommand next = command.Connection.CreateCommand();
            next.Transaction = command.Transaction;
            next.CommandText = "insert into oracle_sequences values (upper(:name), 1) "
                + "on conflict (name) do update set value = value + 1 returning value";
            next.Parameters.AddWithValue("name", sequence);
            return next.ExecuteScalar().ToString();
        }
    }

    public sealed class OracleDataAdapter : DataAdapter
    {
        public OracleDataAdapter() { }

        public OracleDataAdapter(OracleCommand selectCommand) { SelectCommand = selectCommand; }

        public OracleCommand SelectCommand { get; set; }
        public OracleCommand UpdateCommand { get; set; }

        // Loads the rows, left Unchanged.
        public int Fill(DataTable table)
        {
            return SelectCommand.Run(0, command =>
            {
                using SqliteDataReader reader = command.ExecuteReader();
                return Fill(new[] { table }, reader, 0, 0);
            });
        }
    }
}

// Stand-in for ODP.NET's OracleCommand: turns the Oracle SQL that the library sends into SQL that
// MariaDB runs in Oracle mode (see OracleSql), binds :name placeholders by name or by position as
// ODP.NET does, runs an array-bound statement once for each element, and reports server errors
// as OracleException.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using MySqlConnector;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleCommand : Component, IDbCommand
    {
        private readonly OracleParameterCollection moParameters = new OracleParameterCollection();

        public OracleCommand()
        {
        }

        public OracleCommand(string cmdText, OracleConnection conn)
        {
            CommandText = cmdText;
            Connection = conn;
        }

        public string CommandText { get; set; }

        public CommandType CommandType { get; set; } = CommandType.Text;

        public OracleConnection Connection { get; set; }

        // As in ODP.NET, a command runs in its connection's open transaction whatever is set here.
        public OracleTransaction Transaction { get; set; }

        public bool BindByName { get; set; }

        public int ArrayBindCount { get; set; }

        public OracleParameterCollection Parameters
        {
            get { return moParameters; }
        }

        public int ExecuteNonQuery()
        {
            int lnRows = 0;
            int lnCount = ArrayBindCount > 0 ? ArrayBindCount : 1;
            for (int lnRow = 0; lnRow < lnCount; lnRow++)
            {
                using (MySqlCommand loCommand = Prepare(ArrayBindCount > 0 ? lnRow : -1))
                {
                    lnRows += Run(() => loCommand.ExecuteNonQuery());
                }
            }
            return lnRows;
        }

        // The library sets CommandText through IDbCommand; the interface's other members are not called.
        int IDbCommand.CommandTimeout { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        IDbConnection IDbCommand.Connection { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        IDataParameterCollection IDbCommand.Parameters { get { throw new NotSupportedException(); } }
        IDbTransaction IDbCommand.Transaction { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        UpdateRowSource IDbCommand.UpdatedRowSource { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        void IDbCommand.Cancel() { throw new NotSupportedException(); }
        IDbDataParameter IDbCommand.CreateParameter() { throw new NotSupportedException(); }
        IDataReader IDbCommand.ExecuteReader() { throw new NotSupportedException(); }
        IDataReader IDbCommand.ExecuteReader(CommandBehavior behavior) { throw new NotSupportedException(); }
        object IDbCommand.ExecuteScalar() { throw new NotSupportedException(); }
        void IDbCommand.Prepare() { throw new NotSupportedException(); }

        // Fills the table as OracleDataAdapter.Fill does: columns are added as the result names
        // them (upper case, as Oracle reports unquoted names), a number as decimal (Oracle's NUMBER)
        // and a column of nulls only ('' from DUAL) as text.
        internal int Fill(DataTable table)
        {
            using (MySqlCommand loCommand = Prepare(-1))
            {
                return Run(() =>
                {
                    using (MySqlDataReader loReader = loCommand.ExecuteReader())
                    {
                        string[] laNames = new string[loReader.FieldCount];
                        for (int i = 0; i < loReader.FieldCount; i++)
                        {
                            string lcName = OracleSql.ColumnName(loReader.GetName(i), CommandText);
                            string lcUnique = lcName;
                            for (int n = 1; laNames.Contains(lcUnique, StringComparer.OrdinalIgnoreCase); n++)
                            {
                                lcUnique = lcName + n;
                            }
                            laNames[i] = lcUnique;
                            if (!table.Columns.Contains(lcUnique))
                            {
                                Type loType = loReader.GetFieldType(i);
                                bool llNumber = loType.IsPrimitive && loType != typeof(bool) && loType != typeof(char);
                                table.Columns.Add(lcUnique, llNumber || loType == typeof(decimal) ? typeof(decimal) : loType == typeof(object) ? typeof(string) : loType);
                            }
                        }
                        int lnRows = 0;
                        while (loReader.Read())
                        {
                            DataRow loRow = table.NewRow();
                            for (int i = 0; i < laNames.Length; i++)
                            {
                                loRow[laNames[i]] = loReader.IsDBNull(i) ? DBNull.Value : loReader.GetValue(i);
                            }
                            table.Rows.Add(loRow);
                            loRow.AcceptChanges();
                            lnRows++;
                        }
                        return lnRows;
                    }
                });
            }
        }

        // Builds the MariaDB command for one execution; tnRow picks the element of array-bound
        // values, -1 when the values are not arrays.
        private MySqlCommand Prepare(int tnRow)
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
            {
                throw new InvalidOperationException("Connection must be open for this operation");
            }
            List<OracleParameter> laBound = new List<OracleParameter>();
            string lcSql;
            if (CommandType == CommandType.StoredProcedure)
            {
                laBound.AddRange(moParameters.Items);
                lcSql = "CALL " + CommandText + "(" + string.Join(",", laBound.Select((p, i) => "@p" + i)) + ")";
            }
            else
            {
                lcSql = OracleSql.Translate(CommandText, lcName =>
                {
                    OracleParameter loParameter = BindByName
                        ? moParameters.Items.FirstOrDefault(p => string.Equals(p.ParameterName.TrimStart(':'), lcName, StringComparison.OrdinalIgnoreCase))
                        : moParameters.Items.ElementAtOrDefault(laBound.Count);
                    if (loParameter == null)
                    {
                        throw new OracleException("ORA-01008: not all variables bound", 1008, null);
                    }
                    laBound.Add(loParameter);
                    return "@p" + (laBound.Count - 1);
                }, Connection.IsDatecolumn);
            }
            MySqlCommand loCommand = new MySqlCommand(lcSql, Connection.Inner, Connection.Transaction?.Inner);
            for (int i = 0; i < laBound.Count; i++)
            {
                object loValue = laBound[i].Value;
                if (tnRow >= 0 && loValue is Array && !(loValue is byte[]))
                {
                    loValue = ((Array)loValue).GetValue(tnRow);
                }
                // Oracle reads a text in its default date format as a date where one is compared or stored.
                DateTime? ldDate = loValue is string ? OracleSql.Defaultdate((string)loValue) : null;
                loValue = ldDate ?? loValue;
                // Oracle compares a CHAR bind with a CHAR column blank-padded; MariaDB's CHAR
                // columns hold no trailing blanks, so a CHAR bind loses its own.
                if ((laBound[i].OracleDbType == OracleDbType.Char || laBound[i].OracleDbType == OracleDbType.NChar) && loValue is string)
                {
                    loValue = ((string)loValue).TrimEnd(' ');
                }
                loCommand.Parameters.AddWithValue("@p" + i, loValue ?? DBNull.Value);
            }
            return loCommand;
        }

        internal static T Run<T>(Func<T> work)
        {
            try
            {
                return work();
            }
            catch (MySqlException loException)
            {
                throw new OracleException(loException.Message, loException.Number, loException);
            }
        }

        internal static void Run(Action work)
        {
            Run(() => { work(); return 0; });
        }
    }
}

// Stand-in for IBM's Informix .NET provider (IBM.Data.Informix), which cannot be had here: only the members
// MessageArchiver calls, handing on to Npgsql against the stand-in Connection server database in stubs/unity-db.
// It turns the Informix forms the program sends into PostgreSQL and reads each result fully before handing it
// back, since Informix lets several readers stay open on one connection.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace IBM.Data.Informix
{
    public enum IfxType { BigInt, Boolean, DateTime, Int8, Integer, LVarChar, NVarChar, SmallInt, VarChar }

    public sealed class IfxConnection : IDisposable
    {
        internal readonly NpgsqlConnection Connection;

        /// <summary>Informix keys: Host, Service (the port), Database, UID, PWD; the others are ignored.</summary>
        public IfxConnection(string pConnectionString)
        {
            var builder = new NpgsqlConnectionStringBuilder();
            foreach (string pair in pConnectionString.Split(';'))
            {
                int i = pair.IndexOf('=');
                if (i < 0) continue;
                string value = pair.Substring(i + 1);
                switch (pair.Substring(0, i).Trim().ToLower())
                {
                    case "host": builder.Host = value; break;
                    case "service": builder.Port = int.Parse(value); break;
                    case "database": builder.Database = value; break;
                    case "uid": builder.Username = value; break;
                    case "pwd": builder.Password = value; break;
                }
            }
            Connection = new NpgsqlConnection(builder.ConnectionString);
        }

        public ConnectionState State => Connection.State;
        public void Open() => Connection.Open();
        public void Close() => Connection.Close();
        public IfxCommand CreateCommand() => new IfxCommand("", this);
        public void Dispose() => Connection.Dispose();
    }

    public sealed class IfxParameter
    {
        public IfxParameter() { }
        public IfxParameter(string pParameterName, IfxType pIfxType) { ParameterName = pParameterName; IfxType = pIfxType; }
        public string ParameterName { get; set; }
        public IfxType IfxType { get; set; }
        public object Value { get; set; }
    }

    public sealed class IfxParameterCollection : List<IfxParameter>
    {
        public void Add(object pParameter) => base.Add((IfxParameter)pParameter);
        public void Add(string pParameterName, object pValue) => base.Add(new IfxParameter(pParameterName, IfxType.NVarChar) { Value = pValue });
    }

    public sealed class IfxCommand : IDisposable
    {
        public IfxCommand() { }
        public IfxCommand(string pCommandText, IfxConnection pConnection) { CommandText = pCommandText; Connection = pConnection; }
        public string CommandText { get; set; }
        public IfxConnection Connection { get; set; }
        /// <summary>
        /// Stored but never read, so CommandType.StoredProcedure changes nothing; only the execute
        /// procedure text form is turned into a call.
        /// </summary>
        public CommandType CommandType { get; set; }
        public IfxParameterCollection Parameters { get; } = new IfxParameterCollection();

        public int ExecuteNonQuery() { using (var command = ToNpgsql()) return command.ExecuteNonQuery(); }
        public object ExecuteScalar() { using (var command = ToNpgsql()) return command.ExecuteScalar(); }
        /// <summary>
        /// pBehavior is ignored here, so CommandBehavior.CloseConnection leaves the connection
        /// open, unlike ADO.NET providers, which close it when the reader is closed.
        /// </summary>
        public IfxDataReader ExecuteReader(CommandBehavior pBehavior = CommandBehavior.Default) => new IfxDataReader(Fill(new DataTable()));
        public void Dispose() { }

        internal DataTable Fill(DataTable pTable)
        {
            using (var command = ToNpgsql())
            using (var reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    if (!pTable.Columns.Contains(reader.GetName(i))) pTable.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                }
                var values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(values);
                    pTable.Rows.Add(values);
                }
            }
            return pTable;
        }

        // Informix SQL as the program sends it, made PostgreSQL: ? → $n, execute procedure → SELECT * FROM, FIRST n → LIMIT n
        private NpgsqlCommand ToNpgsql()
        {
            string text = CommandText.Trim();
            Match match = Regex.Match(text, @"^SET\s+LOCK\s+MODE\s+TO\s+WAIT\s+(\d+)$", RegexOptions.IgnoreCase);
            if (match.Success) text = "SET lock_timeout = '" + match.Groups[1].Value + "s'";
            match = Regex.Match(text, @"^execute\s+procedure\s+(\w+)\s*(\(.*\))$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            bool procedure = match.Success;
            if (procedure) text = "SELECT * FROM " + match.Groups[1].Value + match.Groups[2].Value;
            match = Regex.Match(text, @"^SELECT\s+FIRST\s+(\d+)\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (match.Success) text = "SELECT " + match.Groups[2].Value + " LIMIT " + match.Groups[1].Value;
            text = Regex.Replace(text, @"::datetime\s+year\s+to\s+fraction", "::timestamp", RegexOptions.IgnoreCase);

            var sql = new StringBuilder();
            bool quoted = false;
            int parameterNumber = 0;
            foreach (char c in text)
            {
                if (c == '\'') quoted = !quoted;
                if (!quoted && c == '?') sql.Append('$').Append(++parameterNumber);
                else if (!quoted && procedure && c == '=') sql.Append("=>");
                else sql.Append(c);
            }

            var command = new NpgsqlCommand(sql.ToString(), Connection.Connection);
            foreach (IfxParameter parameter in Parameters)
            {
                // Each parameter's IfxType is ignored: every non-null value goes as its string
                // form with an unknown type for PostgreSQL to infer, unlike the real provider,
                // which sends the declared Informix type.
                object value = parameter.Value == null || parameter.Value is DBNull ? (object)DBNull.Value : Convert.ToString(parameter.Value);
                command.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Unknown, Value = value });
            }
            return command;
        }
    }

    public sealed class IfxDataReader
    {
        private readonly DataTable _table;
        private int _row = -1;
        internal IfxDataReader(DataTable pTable) { _table = pTable; }
        public bool HasRows => _table.Rows.Count > 0;
        public bool Read() => ++_row < _table.Rows.Count;
        public object this[int pIndex] => _table.Rows[_row][pIndex];
        public object this[string pName] => _table.Rows[_row][pName];
        public void Close() { }
    }

    public sealed class IfxDataAdapter : IDisposable
    {
        private readonly IfxCommand _command;
        public IfxDataAdapter(IfxCommand pCommand) { _command = pCommand; }
        /// <summary>
        /// Returns nothing here, while the real adapter's Fill returns the number of rows added.
        /// </summary>
        public void Fill(DataTable pDataTable) => _command.Fill(pDataTable);
        public void Fill(DataSet pDataSet) => pDataSet.Tables.Add(_command.Fill(new DataTable("Table")));
        public void Dispose() { }
    }
}

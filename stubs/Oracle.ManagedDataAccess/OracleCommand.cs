// Stand-in for the Oracle client's commands (see OracleConnection.cs). It translates the Oracle
// SQL that the callers send into PostgreSQL and runs it through Npgsql:
// - an anonymous BEGIN ... END; block of statements runs its statements one after another;
// - array binding (ArrayBindCount) runs the statement or block once per array element;
// - :name placeholders bind by name, or by position unless BindByName is set;
// - a stored procedure is called by its name, with the parameters in the order they were added;
// - SYSDATE becomes LOCALTIMESTAMP(0), and an alias before an UPDATE's SET target is dropped.
// Oracle functions that PostgreSQL lacks (NVL, TRUNC of a date) come from db/schema.sql.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleCommand : IDisposable
    {
        // A quoted literal, a PostgreSQL cast, or a :name placeholder.
        private static readonly Regex moPlaceholder = new Regex(@"'(?:[^']|'')*'|::|:(\w+)");

        public string CommandText { get; set; } = string.Empty;
        public CommandType CommandType { get; set; } = CommandType.Text;
        public OracleConnection Connection { get; set; }
        public OracleTransaction Transaction { get; set; }
        public bool BindByName { get; set; }
        public int ArrayBindCount { get; set; }
        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        public int ExecuteNonQuery()
        {
            List<string> laStatements = Statements();
            int lnRows = 0;
            for (int lnElement = 0; lnElement < Math.Max(ArrayBindCount, 1); lnElement++)
            {
                foreach (string lcStatement in laStatements)
                {
                    using (NpgsqlCommand loCommand = Build(lcStatement, lnElement))
                    {
                        lnRows += OracleException.Run(loCommand.ExecuteNonQuery);
                    }
                }
            }
            return lnRows;
        }

        public void Dispose()
        {
        }

        private List<string> Statements()
        {
            if (CommandType == CommandType.StoredProcedure)
            {
                return new List<string> { "CALL " + CommandText + "(" + string.Join(",", Parameters.Select(loParameter => ":" + loParameter.mcName)) + ")" };
            }
            Match loBlock = Regex.Match(CommandText, @"^\s*BEGIN\b(.*)\bEND\s*;\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!loBlock.Success)
            {
                return new List<string> { CommandText };
            }
            return Regex.Matches(loBlock.Groups[1].Value, @"(?:'(?:[^']|'')*'|[^;'])+").Select(loMatch => loMatch.Value.Trim())
                .Where(lcStatement => lcStatement.Length > 0).ToList();
        }

        private static string Translate(string tcSql)
        {
            string lcSql = Regex.Replace(tcSql, @"'(?:[^']|'')*'|\bSYSDATE\b", loMatch => loMatch.Value.StartsWith("'") ? loMatch.Value : "LOCALTIMESTAMP(0)", RegexOptions.IgnoreCase);
            Match loUpdate = Regex.Match(lcSql, @"^\s*UPDATE\s+[\w.$#]+\s+(?!SET\b)(\w+)\s+SET\b", RegexOptions.IgnoreCase);
            if (!loUpdate.Success)
            {
                return lcSql;
            }
            Match loWhere = Regex.Match(lcSql.Substring(loUpdate.Length), @"\bWHERE\b", RegexOptions.IgnoreCase);
            int lnEnd = loWhere.Success ? loUpdate.Length + loWhere.Index : lcSql.Length;
            string lcTargets = Regex.Replace(lcSql.Substring(loUpdate.Length, lnEnd - loUpdate.Length),
                @"(^|,)(\s*)" + loUpdate.Groups[1].Value + @"\.(?=\w+\s*=)", "$1$2", RegexOptions.IgnoreCase);
            return lcSql.Substring(0, loUpdate.Length) + lcTargets + lcSql.Substring(lnEnd);
        }

        /// <summary>
        /// Makes the Npgsql command for one translated statement, with the values of one array
        /// element bound to its placeholders in PostgreSQL's $n form.
        /// </summary>
        internal NpgsqlCommand Build(string tcSql, int tnElement)
        {
            NpgsqlCommand loCommand = new NpgsqlCommand() { Connection = Connection.moConnection, Transaction = Transaction?.moTransaction };
            List<OracleParameter> laBound = new List<OracleParameter>();
            int lnPosition = 0;
            loCommand.CommandText = moPlaceholder.Replace(Translate(tcSql), loMatch =>
            {
                if (!loMatch.Groups[1].Success)
                {
                    return loMatch.Value;
                }
                string lcName = loMatch.Groups[1].Value;
                OracleParameter loParameter = BindByName ? Parameters.First(loItem => string.Equals(loItem.mcName, lcName, StringComparison.OrdinalIgnoreCase))
                    : Parameters[lnPosition++];
                // Each use gets a number of its own, so that PostgreSQL may give each its own type.
                laBound.Add(loParameter);
                return "$" + laBound.Count;
            });
            foreach (OracleParameter loParameter in laBound)
            {
                object loValue = ArrayBindCount > 0 && loParameter.Value is Array laValues ? laValues.GetValue(tnElement) : loParameter.Value;
                // Oracle converts text to the type that the statement needs; PostgreSQL does the
                // same with a value of unknown type.
                loCommand.Parameters.Add(loValue == null || loValue == DBNull.Value ? new NpgsqlParameter() { Value = DBNull.Value }
                    : loParameter.mnType == OracleDbType.Char || loParameter.mnType == OracleDbType.NChar
                    ? new NpgsqlParameter() { NpgsqlDbType = NpgsqlDbType.Unknown, Value = Convert.ToString(loValue, CultureInfo.InvariantCulture) }
                    : new NpgsqlParameter() { Value = loValue });
            }
            return loCommand;
        }
    }

    public sealed class OracleDataAdapter : IDisposable
    {
        public OracleDataAdapter(string tcSql, OracleConnection toConnection)
        {
            SelectCommand = new OracleCommand() { CommandText = tcSql, Connection = toConnection };
        }

        public OracleCommand SelectCommand { get; set; }

        public int Fill(DataTable toTable)
        {
            using (NpgsqlCommand loCommand = SelectCommand.Build(SelectCommand.CommandText, 0))
            using (NpgsqlDataAdapter loAdapter = new NpgsqlDataAdapter(loCommand))
            {
                return OracleException.Run(() => loAdapter.Fill(toTable));
            }
        }

        public void Dispose()
        {
        }
    }
}

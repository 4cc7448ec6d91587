/*
 * Every statement runs in one SQLite database held in memory, so nothing written outlives the
 * process, unlike SQL Server, which keeps its databases on disk. Statements from all sessions go
 * one at a time, under a lock, through a single shared connection, where SQL Server runs sessions
 * side by side.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>One result set as read from SQLite, with the declared type of each column.</summary>
    internal class ResultSet
    {
        public string[] Names;
        public string[] DeclaredTypes;
        public List<object[]> Rows = new List<object[]>();
    }

    /// <summary>An in-memory SQLite database shared by every session, one statement at a time.</summary>
    internal class Database
    {
        private readonly SqliteConnection conn;
        private readonly object sync = new object();

        public Database()
        {
            conn = new SqliteConnection("Data Source=:memory:");
            conn.Open();
        }

        public void ExecuteScript(string sql)
        {
            lock (sync)
            {
                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = Rewrite(sql);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Runs a batch; returns its result sets and the rows that its other statements changed.</summary>
        public List<ResultSet> Execute(string sql, IEnumerable<KeyValuePair<string, object>> parameters, out int recordsAffected)
        {
            List<ResultSet> results = new List<ResultSet>();
            lock (sync)
            {
                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = Rewrite(sql);
                    foreach (KeyValuePair<string, object> p in parameters)
                    {
                        cmd.Parameters.Add(new SqliteParameter(p.Key, p.Value ?? DBNull.Value));
                    }
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount == 0) continue;
                            ResultSet rs = new ResultSet();
                            rs.Names = new string[reader.FieldCount];
                            rs.DeclaredTypes = new string[reader.FieldCount];
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                rs.Names[i] = reader.GetName(i);
                                rs.DeclaredTypes[i] = reader.GetDataTypeName(i) ?? string.Empty;
                            }
                            while (reader.Read())
                            {
                                object[] row = new object[reader.FieldCount];
                                for (int i = 0; i < row.Length; i++)
                                {
                                    row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                }
                                rs.Rows.Add(row);
                            }
                            results.Add(rs);
                        } while (reader.NextResult());
                        recordsAffected = Math.Max(0, reader.RecordsAffected);
                    }
                }
            }
            return results;
        }

        /// <summary>Turns the T-SQL forms used by the program, its schema and its data into SQLite.</summary>
        internal static string Rewrite(string sql)
        {
            // N'...' strings
            sql = Regex.Replace(sql, @"(?<![\w'])N'", "'");
            // varchar(MAX), nvarchar(MAX) and the like
            sql = Regex.Replace(sql, @"(\w+)\s*\(\s*MAX\s*\)", "$1", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
            // TOP n in a subquery, then in the statement itself
            sql = Regex.Replace(sql, @"\(\s*SELECT\s+TOP\s*\(?\s*(\d+)\s*\)?\s+([^()]*)\)", "(SELECT $2 LIMIT $1)", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"^\s*SELECT\s+TOP\s*\(?\s*(\d+)\s*\)?\s+(.*?)[\s;]*$", "SELECT $2 LIMIT $1", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return sql;
        }
    }
}

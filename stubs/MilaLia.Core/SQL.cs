// Stand-in for the maker's MilaLia.Core library (not available here): runs the project's SQL on
// MariaDB through MySqlConnector, in place of SQL Server. Only the T-SQL forms of the given SQL that
// MariaDB does not take are rewritten.
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using MilaLia.Core.Shared;
using MySqlConnector;

namespace MilaLia.Core
{
  public static class SQL
  {
    public static readonly SqlParameter[] EmptyParam = new SqlParameter[0];

    public static SqlParameter Parameter(string name, object value)
    {
      return new SqlParameter("@" + name.TrimStart('@'), value);
    }

    public static string GetConnectionString(BdItem bd)
    {
      return ConfigurationManager.ConnectionStrings[bd.ToString()]?.ConnectionString;
    }

    public static bool CanConnectTo(BdItem bd)
    {
      try
      {
        using (var connection = new MySqlConnection(GetConnectionString(bd)))
          connection.Open();
        return true;
      }
      catch
      {
        return false;
      }
    }

    public static DataTable Q(BdItem bd, string sql, SqlParameter[] parameters, params SqlParameter[] more)
    {
      return Q(bd, sql, parameters.Concat(more).ToArray());
    }

    public static DataTable Q(BdItem bd, string sql, params SqlParameter[] parameters)
    {
      var table = new DataTable();
      Run(bd, sql, parameters, command => { using (var reader = command.ExecuteReader()) table.Load(reader); });
      return table;
    }

    public static int X(BdItem bd, string sql, params SqlParameter[] parameters)
    {
      var rows = 0;
      Run(bd, sql, parameters, command => rows = command.ExecuteNonQuery());
      return rows;
    }

    /// <summary>
    /// Runs an INSERT and gives the new row's identity.
    /// </summary>
    public static long I(BdItem bd, string sql, IEnumerable<SqlParameter> parameters)
    {
      long id = 0;
      Run(bd, sql, parameters, command => { command.ExecuteNonQuery(); id = command.LastInsertedId; });
      return id;
    }

    private static void Run(BdItem bd, string sql, IEnumerable<SqlParameter> parameters, System.Action<MySqlCommand> action)
    {
      using (var connection = new MySqlConnection(GetConnectionString(bd)))
      using (var command = new MySqlCommand(ToMariaDb(sql), connection))
      {
        foreach (var p in parameters)
          command.Parameters.AddWithValue("@" + p.ParameterName.TrimStart('@'), p.Value ?? System.DBNull.Value);
        connection.Open();
        action(command);
      }
    }

    /// <summary>
    /// [dbo].[Name] and dbo.Name, INT IDENTITY, getdate(), T-SQL's "if not exists (select from
    /// information_schema.tables ...) create table", and INFORMATION_SCHEMA.TABLES limited to the
    /// connection's own database, as SQL Server's is.
    /// </summary>
    private static string ToMariaDb(string sql)
    {
      const RegexOptions ic = RegexOptions.IgnoreCase;
      sql = Regex.Replace(sql, @"\[?\bdbo\]?\.\[?(\w+)\]?", "$1", ic);
      sql = Regex.Replace(sql, @"\bINT IDENTITY\b", "INT AUTO_INCREMENT", ic);
      sql = Regex.Replace(sql, @"\bgetdate\(\)", "now()", ic);
      sql = Regex.Replace(sql, @"^\s*if not exists\s*\(select [^)]* from information_schema\.tables[^)]*\)\s*create table\b", "create table if not exists", ic);
      return Regex.Replace(sql, @"\binformation_schema\.tables\s+where\b", "$0 table_schema = database() and", ic);
    }
  }
}

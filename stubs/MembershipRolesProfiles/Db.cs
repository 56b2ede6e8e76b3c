// Stand-in for the maker's MembershipRolesProfiles library (not available here): its database access
// over the user tables (Utilizador, Aplicacao, PerfilDaAplicacao, UtilizadorNoPerfil) on MariaDB, and
// the password hashing shared by UserAdministration and the membership provider.
using System;
using System.Data;
using System.Security.Cryptography;
using MySqlConnector;

namespace MembershipRolesProfiles
{
  internal static class Db
  {
    /// <summary>
    /// Reads rows, with the values as @p0, @p1, ...
    /// </summary>
    public static DataTable Query(string connectionString, string sql, params object[] values)
    {
      var table = new DataTable();
      Run(connectionString, sql, values, command => { using (var reader = command.ExecuteReader()) table.Load(reader); });
      return table;
    }

    /// <summary>
    /// Changes rows, with the values as @p0, @p1, ..., and gives how many it changed.
    /// </summary>
    public static int Execute(string connectionString, string sql, params object[] values)
    {
      var rows = 0;
      Run(connectionString, sql, values, command => rows = command.ExecuteNonQuery());
      return rows;
    }

    private static void Run(string connectionString, string sql, object[] values, Action<MySqlCommand> action)
    {
      using (var connection = new MySqlConnection(connectionString))
      using (var command = new MySqlCommand(sql, connection))
      {
        for (var i = 0; i < values.Length; i++)
          command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
        connection.Open();
        action(command);
      }
    }

    /// <summary>
    /// A random salt and the PBKDF2 hash of the password, as "salt:hash" in Base64.
    /// </summary>
    public static string HashPassword(string password)
    {
      using (var derive = new Rfc2898DeriveBytes(password, 16, 10000))
        return Convert.ToBase64String(derive.Salt) + ":" + Convert.ToBase64String(derive.GetBytes(32));
    }

    public static bool VerifyPassword(string password, string stored)
    {
      var parts = (stored ?? "").Split(':');
      if (parts.Length != 2 || password == null)
        return false;
      using (var derive = new Rfc2898DeriveBytes(password, Convert.FromBase64String(parts[0]), 10000))
        return Convert.ToBase64String(derive.GetBytes(32)) == parts[1];
    }
  }
}

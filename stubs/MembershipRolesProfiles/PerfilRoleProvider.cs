// Stand-in for the maker's MembershipRolesProfiles library (not available here): the role provider.
// Roles are the PerfilDaAplicacao rows of the configured application's Aplicacao row, held through
// UtilizadorNoPerfil. Only the members that Roles calls for this project work; the others throw
// NotSupportedException.
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web.Security;

namespace MembershipRolesProfiles
{
  public class PerfilRoleProvider : RoleProvider
  {
    private const string Held = "FROM UtilizadorNoPerfil UP JOIN Utilizador U ON U.PK_Utilizador = UP.FK_Utilizador " +
      "JOIN PerfilDaAplicacao PA ON PA.PK_PerfilDaAplicacao = UP.FK_PerfilDaAplicacao JOIN Aplicacao A ON A.PK_Aplicacao = PA.FK_Aplicacao WHERE A.Nome = @p0 ";
    private string _connectionString;

    public override string ApplicationName { get; set; }

    public override void Initialize(string name, NameValueCollection config)
    {
      base.Initialize(name, config);
      _connectionString = ConfigurationManager.ConnectionStrings[config["connectionStringName"]].ConnectionString;
      ApplicationName = config["applicationName"];
    }

    public override string[] GetAllRoles()
    {
      return Names("SELECT PA.Nome FROM PerfilDaAplicacao PA JOIN Aplicacao A ON A.PK_Aplicacao = PA.FK_Aplicacao WHERE A.Nome = @p0 ORDER BY PA.Nome");
    }

    public override string[] GetRolesForUser(string username)
    {
      return Names("SELECT PA.Nome " + Held + "AND U.Login = @p1 ORDER BY PA.Nome", username);
    }

    public override string[] GetUsersInRole(string roleName)
    {
      return Names("SELECT U.Login " + Held + "AND PA.Nome = @p1 ORDER BY U.Login", roleName);
    }

    public override void AddUsersToRoles(string[] usernames, string[] roleNames)
    {
      foreach (var user in usernames)
        foreach (var role in roleNames)
          Db.Execute(_connectionString, "INSERT INTO UtilizadorNoPerfil (FK_Utilizador, FK_PerfilDaAplicacao) SELECT U.PK_Utilizador, PA.PK_PerfilDaAplicacao " +
            "FROM Utilizador U, PerfilDaAplicacao PA JOIN Aplicacao A ON A.PK_Aplicacao = PA.FK_Aplicacao WHERE A.Nome = @p0 AND U.Login = @p1 AND PA.Nome = @p2",
            ApplicationName, user, role);
    }

    public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
    {
      foreach (var user in usernames)
        foreach (var role in roleNames)
          Db.Execute(_connectionString, "DELETE UP " + Held + "AND U.Login = @p1 AND PA.Nome = @p2", ApplicationName, user, role);
    }

    private string[] Names(string sql, params object[] values)
    {
      return Db.Query(_connectionString, sql, new object[] { ApplicationName }.Concat(values).ToArray()).Rows.Cast<DataRow>().Select(r => (string)r[0]).ToArray();
    }

    public override bool IsUserInRole(string username, string roleName) => throw new NotSupportedException();
    public override void CreateRole(string roleName) => throw new NotSupportedException();
    public override bool DeleteRole(string roleName, bool throwOnPopulatedRole) => throw new NotSupportedException();
    public override bool RoleExists(string roleName) => throw new NotSupportedException();
    public override string[] FindUsersInRole(string roleName, string usernameToMatch) => throw new NotSupportedException();
  }
}
